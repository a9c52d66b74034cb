/*
 * Turns login, level-play and furniture-group events into progress on matching daily quests in the
 * save, then sends the list and activity refresh events so views redraw. Claims pass rewards on
 * through UserAddItemWithAnim rather than adding items directly. Before counting progress,
 * AddProgress calls CheckRefresh, so a new day's reset lands before the new progress is added. The
 * chest-opening flag lives only in memory: DailyChestSetOpen sets it, DailyChestIsOpen reports it
 * through its callback, and every chest claim clears it.
 */
using UnityEngine;
using Zealot.Common;
using ZMatch3;

/// <summary>
/// Daily quests: counts the game's own events into the tasks of the save (ZDailyTaskData), claims
/// tasks and activity chests, refreshes on a new day, and guards a chest being opened.
/// </summary>
public class ZDailyTaskLogic : ZLogicBase
{
    /// <summary>
    /// Not saved, so it starts false whenever this logic is created.
    /// </summary>
    bool _chestOpening;

    static ZDailyTaskData Data
    {
        get { return Singleton<ZGameRuntime>.Instance.userData.dailyTaskData; }
    }

    protected override void registerEvents()
    {
        var ec = GetEventComp();
        ec.Listen<GameEvents.LoginFinished>(evt => AddProgress(ZDailyTaskType.Login, 1));
        ec.Listen<GameEvents.ErasePlayLevel>(evt => AddProgress(ZDailyTaskType.PlayLevel, 1));
        ec.Listen<GameEvents.ObtainFurnitureGroup>(evt => AddProgress(ZDailyTaskType.Decorate, 1));
        ec.Listen<GameEvents.NormalDayRefresh>(evt => CheckRefresh());

        ec.Listen<GameEvents.ClaimDailyTask>(evt =>
        {
            var cfg = ZTableManager.Instance.GetDailyQuestByID(evt.taskId);
            // An unknown id, an unaccomplished task or an already claimed one is rejected, so
            // repeating ClaimDailyTask for the same task grants nothing a second time.
            if (cfg == null || !Data.IsDailyTaskAcommplished(cfg.Id) || Data.IsDailyTaskClaimed(cfg.Id))
                return;
            // The claim and its activity points are recorded in the save before any item event is
            // sent.
            Data.ClaimTask(cfg.Id, cfg.RewardActivity);
            Grant(ZUserData.ItemType.COIN, cfg.RewardCoin);
            Grant(ZUserData.ItemType.GEM, cfg.RewardDiamond);
            Grant(ZUserData.ItemType.ENERGY, cfg.RewardEnergy);
            Debug.Log("ZDailyTaskLogic: task " + cfg.Id + " claimed, activity +" + cfg.RewardActivity);
            ec.Send(GameEvents.DailyTaskActivityRefreshed.Create());
            ec.Send(GameEvents.DailyTaskListRefreshAll.Create());
        });

        ec.Listen<GameEvents.DailyChestIsOpen>(evt =>
        {
            if (evt.callback != null)
                evt.callback(_chestOpening);
        });
        ec.Listen<GameEvents.DailyChestSetOpen>(evt => _chestOpening = true);

        ec.Listen<GameEvents.ClaimDailyTaskChest>(evt =>
        {
            // Cleared before the checks, so even a rejected chest claim ends the opening guard.
            _chestOpening = false;
            var cfg = ZTableManager.Instance.GetQuestActivityRewardByID(evt.chestId);
            // When OpenChest returns false nothing is granted and no refresh is sent.
            if (cfg == null || !Data.OpenChest(cfg))
                return;
            for (int i = 0; i < cfg.RewardItem.Count; i++)
            {
                // Reward slots with a count of zero or less send no event.
                if (cfg.GetRewardItemNumByIndex(i) > 0)
                    ec.Send(GameEvents.UserAddItemWithAnim.Create(cfg.GetRewardItemByIndex(i), cfg.GetRewardItemNumByIndex(i), "daily_chest"));
            }
            Debug.Log("ZDailyTaskLogic: chest " + cfg.Id + " opened");
            ec.Send(GameEvents.DailyTaskActivityRefreshed.Create());
        });

        ec.Listen<GameEvents.DailyTaskGo>(evt =>
        {
            // The table stores the task type as text, so it is compared with the enum's name.
            if (evt.cfg.TaskType == ZDailyTaskType.PlayLevel.ToString())
                Singleton<ZUIManager>.Instance.PushDialog(ZEraseLogic.PregameDialog).InitForDailyTask(evt.cfg.Id);
            else
                Debug.Log("ZDailyTaskLogic: task " + evt.cfg.Id + " is done on the home screen");
        });
    }

    /// <summary>Adds to every unaccomplished task of that kind; a task reaching its TaskPara is accomplished.</summary>
    public void AddProgress(ZDailyTaskType type, int amount)
    {
        CheckRefresh();
        bool changed = false;
        foreach (var cfg in ZTableManager.Instance.GetDailyQuest().entries)
        {
            if (cfg.TaskType != type.ToString() || Data.IsDailyTaskAcommplished(cfg.Id))
                continue;
            // Whatever AddTaskProgress returns is compared with TaskPara: with TaskPara 3, a
            // return of 3 marks the task accomplished and a return of 2 leaves it open.
            if (Data.AddTaskProgress(cfg.Id, amount) >= cfg.TaskPara)
                Data.SetTaskAccomplished(cfg.Id);
            // Set on any progress, not only on completion, so the list redraws its counters.
            changed = true;
        }
        if (changed)
            GetEventComp().Send(GameEvents.DailyTaskListRefreshAll.Create());
    }

    void Grant(ZUserData.ItemType type, int count)
    {
        // Zero or negative amounts are dropped, so a row without coins sends no coin event.
        if (count > 0)
            GetEventComp().Send(GameEvents.UserAddItemWithAnim.Create(type, count, "daily_task", Vector3.zero));
    }

    void CheckRefresh()
    {
        // Only a refresh that actually happened sends the two refresh events.
        if (Data.CheckTaskRefresh())
        {
            GetEventComp().Send(GameEvents.DailyTaskActivityRefreshed.Create());
            GetEventComp().Send(GameEvents.DailyTaskListRefreshAll.Create());
        }
    }
}
