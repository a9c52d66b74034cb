/*
 * Shows the rewards of a daily activity chest and claims it. Init builds one row for each distinct
 * reward item with a positive count. The Claim button and closing the dialog both send the claim
 * event for the chest's Id and then close.
 */
using System.Collections.Generic;
using EvlaTix;
using GameEvents;
using UnityEngine;

public class ZMainDailyQuestRewardCollectDialog : ZGameDialogBase
{

    public ZMainDailyQuestRewardItem rewardTemplate;
    private ZTableQuestActivityReward.Entry _cfg;

    List<ZMainDailyQuestRewardItem> _rewardItems = new List<ZMainDailyQuestRewardItem>();

    public void Init(ZTableQuestActivityReward.Entry cfg)
    {
        GetEventComp().Send(GameEvents.PlaySound.Create("ui_daily_activity_reward"));
        _cfg = cfg;
        GameUtils.SetVisible(rewardTemplate, rewardTemplate.gameObject, false);
        Dictionary<int, int> allRewards = new Dictionary<int, int>();
        // Reads up to three reward slots and skips slots with a count of zero. If a later slot has
        // the same item id, its count replaces the earlier one rather than adding to it.
        for (int i = 0; i < 3; i++)
        {
            if (cfg.GetRewardItemNumByIndex(i) > 0)
            {
                allRewards[cfg.GetRewardItemByIndex(i)] = cfg.GetRewardItemNumByIndex(i);
            }
        }
        foreach (int itemId in allRewards.Keys)
        {
            var entry = ZTableManager.Instance.GetItemByID(itemId);
            var item = Instantiate<ZMainDailyQuestRewardItem>(rewardTemplate);
            item.Init(entry, allRewards[itemId]);
            item.transform.SetParent(rewardTemplate.transform.parent, false);
            item.transform.localPosition = rewardTemplate.transform.localPosition;
            GameUtils.SetVisible(item, item.gameObject, true);
            _rewardItems.Add(item);
        }
    }
    /// <summary>
    /// Calls base.OnClose directly, because the overridden OnClose calls back into this method.
    /// </summary>
    public void OnClaim()
    {
        Debug.LogWarning("Not claim implementation");
        GetEventComp().Send(ClaimDailyTaskChest.Create(_cfg.Id));
        base.OnClose();
    }

    /// <summary>The back key claims as the Claim button does, so no reward is lost.</summary>
    public override void OnClose()
    {
        OnClaim();
    }
}
