using UnityEngine;

/// <summary>
/// The level chest: the current one is the chest table row with the highest Level not above the
/// player's level. Picking all by gem spends GetAllNeedGem gems and answers DoPickAll; a claim
/// grants exactly the rewards it names.
/// </summary>
public class ZChestLogic : ZLogicBase
{
    public int CurrentLevelChestId
    {
        get
        {
            int level = Singleton<ZGameRuntime>.Instance.userData.GetLevel();
            ZTableLevelChest.Entry current = null;
            foreach (var entry in ZTableManager.Instance.GetLevelChest().entries)
            {
                if (entry.Level <= level && (current == null || entry.Level > current.Level))
                    current = entry;
            }
            return current != null ? current.Id : 0;
        }
    }

    protected override void registerEvents()
    {
        var ec = GetEventComp();
        ec.Listen<GameEvents.PickAllChestByGem>(evt =>
        {
            var cfg = ZTableManager.Instance.GetLevelChestByID(evt.chestId);
            if (cfg == null)
            {
                Debug.LogError("ZChestLogic: unknown chest " + evt.chestId);
                return;
            }
            ec.Send(GameEvents.UserCheckAndCostItem.Create(ZUserData.ItemType.GEM, cfg.GetAllNeedGem, success =>
            {
                if (success)
                    ec.Send(GameEvents.DoPickAll.Create("gem"));
            }, "level_chest"));
        });

        ec.Listen<GameEvents.ClaimLevelChest>(evt =>
        {
            var userData = Singleton<ZGameRuntime>.Instance.userData;
            foreach (var reward in evt.rewards)
            {
                var item = ZTableManager.Instance.GetItemByID(reward.Key);
                if (item == null)
                {
                    Debug.LogError("ZChestLogic: unknown item " + reward.Key);
                    continue;
                }
                userData.AddItem(item, reward.Value);
            }
            Debug.Log("ZChestLogic: chest " + evt.chestId + " claimed " + evt.rewards.Count + " rewards");
        });
    }
}
