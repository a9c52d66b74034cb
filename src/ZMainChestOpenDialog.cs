/*
 * Runs the level-chest dialog, which has three cards. The player can tap one card for a free
 * reward, or pay gems to take all three rewards, or pay to take the other two after a free pick.
 * Init reads the chest's config, resets the cards and panels, and listens for two events. A
 * ChestReardPicked event goes to PickOneReward. A DoPickAll event goes to DoPickRemaining or
 * DoPickAll, chosen by _hasPickedOne. PickAll and PickRemaining only send a gem-purchase request,
 * and the cards change only when DoPickAll arrives. Every claim adds into _pickedRewards, which
 * OnClose reads to play the reward animations.
 */
using System.Collections.Generic;
using EvlaTix;
using GameEvents;
using UnityEngine;
using UnityEngine.UI;

public class ZMainChestOpenDialog : ZGameDialogBase
{
    /// <summary>
    /// Read by index 0 to 2 in every pick path, so the list must hold at least three cards.
    /// </summary>
    public List<ZChestCardItem> cards = new List<ZChestCardItem>();
    public float CARD_INTERVAL = 350f;


    /// <summary>
    /// The three panel states are: before any pick, after one free pick, and after everything is
    /// claimed. Each transition below turns on exactly one of them.
    /// </summary>
    public GameObject goNotClaimed;
    public GameObject goOneClaimed;
    public GameObject goAllClaimed;
    public Text txtClaimAll;
    public Text txtClaimRemaining;
    public GameObject goBtnClose;    

    private int _chestId;
    private ZTableLevelChest.Entry _chestCfg;

    /// <summary>
    /// Filled by PickOneReward with the two cards that show the unpicked rewards.
    /// </summary>
    private List<ZChestCardItem> _remainingCards = new List<ZChestCardItem>();
    /// <summary>
    /// Maps item id to the total count claimed in this dialog. Counts for the same id are summed
    /// across all picks.
    /// </summary>
    private Dictionary<int, int> _pickedRewards = new Dictionary<int, int>();

    /// <summary>
    /// Set by the free pick. When a gem purchase arrives, this decides whether the dialog buys the
    /// remaining two rewards or all three.
    /// </summary>
    private bool _hasPickedOne = false;
    /// <summary>
    /// The reward slot and card taken by the free pick. DoPickRemaining uses them to rebuild the
    /// pairing of the two leftover slots.
    /// </summary>
    private int _onePickRewardIdx;
    private int _onePickCardIdx;

    public GameObject onePickBtn;
    public GameObject allPickBtn;
    public GameObject tapToContinueObj;

    /// <summary>
    /// Gem balance when the dialog opened. OnClose compares against it to pick the gem animation.
    /// </summary>
    private long _originalGems;



    public void Init()
    {
        // Taken before any reward or purchase can change the balance.
        _originalGems = Singleton<ZGameRuntime>.Instance.userData.GetGems();
        GetEventComp().Send(GameEvents.PlaySound.Create("ui_lv_chest"));
        ZChestLogic chestLogic = Singleton<ZGameRuntime>.Instance.GetLogic<ZChestLogic>();
        _chestId = chestLogic.CurrentLevelChestId;
        _chestCfg = ZTableManager.Instance.GetLevelChestByID(_chestId);

        onePickBtn.SetActive(false);
        allPickBtn.SetActive(false);

        InitCards();

        goNotClaimed.SetActive(true);
        goOneClaimed.SetActive(false);
        goAllClaimed.SetActive(false);
        tapToContinueObj.SetActive(false);

        // Both price labels show the same full-chest gem price.
        txtClaimAll.text = _chestCfg.GetAllNeedGem.ToString();
        txtClaimRemaining.text = _chestCfg.GetAllNeedGem.ToString();

        var comp = GetEventComp();

        // A free pick is logged as type "free" with a gem cost of 0 and only the one chosen
        // reward.
        comp.Listen<GameEvents.ChestReardPicked>(evt =>
        {
            int rewardItemId = _chestCfg.GetItemIdByIndex(evt.rewardIdx);
            int rewardItemNum = _chestCfg.GetItemNumByIndex(evt.rewardIdx);
            Dictionary<int, int> rewards = new Dictionary<int, int> {
            { rewardItemId, rewardItemNum },
            };
            BiOpneLevelChestType("free", 0, rewards);
            PickOneReward(evt.rewardIdx, evt.cardIndex);
            tapToContinueObj.SetActive(true);
        });

        // Logs the purchase type from the event, the full-chest price and every reward slot, then
        // routes on whether a free pick came first.
        comp.Listen<GameEvents.DoPickAll>(evt =>
        {
            int needGem = _chestCfg.GetAllNeedGem;
            var rewardItems = new Dictionary<int, int>();
            // Accumulates, as the picks do, because two reward slots may give the same item id.
            for (int i = 0; i < _chestCfg._ItemIdCount; i++)
            {
                int rewardItemId = _chestCfg.GetItemIdByIndex(i);
                int rewardItemNum = _chestCfg.GetItemNumByIndex(i);
                if (rewardItems.ContainsKey(rewardItemId))
                {
                    rewardItems[rewardItemId] += rewardItemNum;
                }
                else
                {
                    rewardItems[rewardItemId] = rewardItemNum;
                }
            }
            BiOpneLevelChestType(evt.type, needGem, rewardItems);

            if (_hasPickedOne)
            {
                DoPickRemaining();
            }
            else
            {
                DoPickAll();
            }

            // After a purchase, the one-pick button is swapped back out for the all-pick button.
            allPickBtn.SetActive(true);
            onePickBtn.SetActive(false);
            tapToContinueObj.SetActive(true);
        });

        foreach (var card in cards)
        {
            card.PlayAnimation("UI_chest_idle", () =>
            {
            });
        }

    }

    /// <summary>
    /// The reward slot and the card are separate indexes, so the tapped card can reveal any of the
    /// three rewards.
    /// </summary>
    void PickOneReward(int rewardIdx, int cardIdx)
    {
        _onePickCardIdx = cardIdx;
        _onePickRewardIdx = rewardIdx;
        int rewardItemId = _chestCfg.GetItemIdByIndex(rewardIdx);
        int rewardItemNum = _chestCfg.GetItemNumByIndex(rewardIdx);
        if (_pickedRewards.ContainsKey(rewardItemId))
        {
            _pickedRewards[rewardItemId] += rewardItemNum;
        }
        else
        {
            _pickedRewards[rewardItemId] = rewardItemNum;
        }
        _hasPickedOne = true;

        // The leftover slots and cards are paired in ascending order. For example, with rewardIdx
        // 2 and cardIdx 0, reward slots [0,1] go to cards [1,2]: card 1 previews reward 0 and card
        // 2 previews reward 1.
        var remainingRewardIndexes = new List<int> { 0, 1, 2 };
        remainingRewardIndexes.Remove(rewardIdx);
        var remainingCardIndexes = new List<int> { 0, 1, 2 };
        remainingCardIndexes.Remove(cardIdx);
        for (int i = 0; i < 2; i++)
        {
            int otherRewardIdx = remainingRewardIndexes[i];
            int otherCardIdx = remainingCardIndexes[i];
            int otherItemId = _chestCfg.GetItemIdByIndex(otherRewardIdx);
            int otherItemNum = _chestCfg.GetItemNumByIndex(otherRewardIdx);
            // The other two cards show their rewards as still waiting to be claimed.
            cards[otherCardIdx].SetClaimed(EClaimedState.WaitClaimed, ZTableManager.Instance.GetItemByID(otherItemId), otherItemNum);
            _remainingCards.Add(cards[otherCardIdx]);
        }

        goNotClaimed.SetActive(false);
        goOneClaimed.SetActive(true);
        goAllClaimed.SetActive(false);
        goBtnClose.SetActive(true);

        // At this point _pickedRewards holds only the free reward.
        GetEventComp().Send(ClaimLevelChest.Create(_chestId, _pickedRewards));

        onePickBtn.SetActive(true);
        allPickBtn.SetActive(false);

    }

    /// <summary>
    /// Resets each of the first three cards and gives each one its position index.
    /// </summary>
    void InitCards()
    {
        for (int i = 0; i < 3; ++i)
        {
            ZChestCardItem card = cards[i];
            card.SetNotClaimed();
            card.Init(i);
        }
    }

    /// <summary>
    /// Reward slot i is shown on card i. Copying the values into per-iteration locals gives each
    /// delayed reveal its own values. The reveals are staggered at 0, 0.1 and 0.2 seconds.
    /// </summary>
    void DoPickAll()
    {
        for (int i = 0; i < 3; i++)
        {
            int rewardIdx = i;

            int maskedCardIdx = i;
            int rewardItemId = _chestCfg.GetItemIdByIndex(rewardIdx);
            int rewardItemNum = _chestCfg.GetItemNumByIndex(rewardIdx);
            if (_pickedRewards.ContainsKey(rewardItemId))
            {
                _pickedRewards[rewardItemId] += rewardItemNum;
            }
            else
            {
                _pickedRewards[rewardItemId] = rewardItemNum;
            }
            this.Delay(i * 0.1f, () =>
            {
                cards[maskedCardIdx].SetClaimed(EClaimedState.Claimed, ZTableManager.Instance.GetItemByID(rewardItemId), rewardItemNum);
            });

        }
        // At 0.2 seconds the claim is sent at once. The panel switch waits until the
        // button-disappear animation ends.
        this.Delay(0.2f, () =>
        {
            goNotClaimed.GetComponent<ZComponentBase>().PlayAnimation("UI_Cheset_Open_button_disapper", () =>
            {

                goNotClaimed.SetActive(false);
                goOneClaimed.SetActive(false);
                goAllClaimed.SetActive(true);
                goBtnClose.SetActive(true);
            });
            GetEventComp().Send(ClaimLevelChest.Create(_chestId, _pickedRewards));
        });


    }

    /// <summary>
    /// Only requests the gem purchase. The cards are revealed later, by the DoPickAll handler.
    /// </summary>
    public void PickAll()
    {
        GetEventComp().Send(PickAllChestByGem.Create(_chestId));
    }



    /// <summary>
    /// Rebuilds the same slot-to-card pairing as PickOneReward from the stored indexes, so each
    /// previewed card opens the reward it showed.
    /// </summary>
    void DoPickRemaining()
    {
        var remainingRewardIndexes = new List<int> { 0, 1, 2 };
        remainingRewardIndexes.Remove(_onePickRewardIdx);
        var remainingCardIndexes = new List<int> { 0, 1, 2 };
        remainingCardIndexes.Remove(_onePickCardIdx);

        // Holds only the two bought slots. The free reward was already sent in PickOneReward, so
        // it stays out of this claim. _pickedRewards still gets everything for OnClose.
        Dictionary<int, int> boughtRewards = new Dictionary<int, int>();


        for (int i = 0; i < 2; i++)
        {
            int rewardIdx = remainingRewardIndexes[i];
            int maskedCardIdx = remainingCardIndexes[i];
            int rewardItemId = _chestCfg.GetItemIdByIndex(rewardIdx);
            int rewardItemNum = _chestCfg.GetItemNumByIndex(rewardIdx);
            if (_pickedRewards.ContainsKey(rewardItemId))
            {
                _pickedRewards[rewardItemId] += rewardItemNum;
            }
            else
            {
                _pickedRewards[rewardItemId] = rewardItemNum;
            }
            if (boughtRewards.ContainsKey(rewardItemId))
            {
                boughtRewards[rewardItemId] += rewardItemNum;
            }
            else
            {
                boughtRewards[rewardItemId] = rewardItemNum;
            }
            this.Delay(i * 0.1f, () =>
            {
                cards[maskedCardIdx].SetClaimed(EClaimedState.OpenClaimed, ZTableManager.Instance.GetItemByID(rewardItemId), rewardItemNum);
            });
        }
        // The close button is not switched on here; PickOneReward already did that.
        goOneClaimed.GetComponent<ZComponentBase>().PlayAnimation("UI_Cheset_Open_button_disapper", () =>
        {
            goNotClaimed.SetActive(false);
            goOneClaimed.SetActive(false);
            goAllClaimed.SetActive(true);
        });


        GetEventComp().Send(ClaimLevelChest.Create(_chestId, boughtRewards));

    }
    /// <summary>
    /// Sends the same request as PickAll. The DoPickAll handler tells the two cases apart through
    /// _hasPickedOne.
    /// </summary>
    public void PickRemaining()
    {
        // cost gem to collect all
        GetEventComp().Send(PickAllChestByGem.Create(_chestId));
    }

    /// <summary>
    /// Plays one reward animation for each claimed item id. The gem branch compares only the
    /// current balance against the opening snapshot. For example, opening with 100 gems, paying 50
    /// and getting 20 leaves 70, which is not above 100, so only the balance sync animation is
    /// sent.
    /// </summary>
    public override void OnClose()
    {
        base.OnClose();
        var comp = GetEventComp();

        foreach (var reward in _pickedRewards)
        {
            var item = ZTableManager.Instance.GetItemByID(reward.Key);
            if (ZUserDataUtils.GetSubType(item) == ZUserData.ItemType.GEM)
            {
                var curGems = Singleton<ZGameRuntime>.Instance.userData.GetGems();
                // 宝箱给的宝石会播用道具奖励动画
                if (curGems > _originalGems)
                {
                    comp.Send(GameEvents.UserAddItemWithAnim.Create(reward.Key, 0, "chest"));
                }
                else // chest已经结算过奖励，所以现在默认给玩家加上宝石了，只需要飘forma，不需要加宝石
                {
                    comp.Send(GameEvents.UserResSyncAnim.Create<LableUpdateAnimNone>(ZUserData.ItemType.GEM, true));
                }
            }
            else
            {
                comp.Send(GameEvents.UserAddItemWithAnim.Create(reward.Key, 0, "chest"));
            }
        }
    }


    //打开关卡宝箱埋点
    private void BiOpneLevelChestType(string openType, int gemCost, Dictionary<int,int> rewards)
    {
        // Sends a "level" chest analytics event with the gem balance as it stands when this is
        // called.
        GetEventComp().Send(GameEvents.ZGB_SendChestOpenBi.Create("level", _chestId, openType, gemCost, Singleton<ZGameRuntime>.Instance.userData.GetGems(), rewards));
    }

}
