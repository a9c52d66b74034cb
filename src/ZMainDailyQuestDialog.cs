/*
 * Drives the daily quest dialog, which has a scrolling task list, a daily activity bar with chests
 * placed along it, three weekly chests, and the refresh times. Init builds everything once and
 * then listens for updates. An activity refresh re-states the chests and the daily bar. A list
 * refresh re-sorts the tasks and redraws the rows on screen. A task's go request sends DailyTaskGo
 * and closes the dialog, at most once. Update advances the animated daily activity counter. The
 * weekly and daily times and the weekly total are set only during Init.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using EvlaTix;
using GameEvents;
using SuperScrollView;
using UnityEngine;
using UnityEngine.UI;

public class ZMainDailyQuestDialog : ZGameDialogBase
{

    public LoopListView2 loopListView;

    public Image imgDailyActivityFg;
    public RectMask2D imgDailyActivityFgMask;
    public Image imgDailyActivityBg;

    public Text txtDailyActivity;

    public ZDailyTaskChestItem dailyChestTemplate;
    public Text txtWeeklyActivityRefreshTime;
    public Text txtDailyActivityRefreshTime;
    public Text txtWeeklyActivity;
    public ZDailyTaskChestItem weeklyChest1;
    public ZDailyTaskChestItem weeklyChest2;
    public ZDailyTaskChestItem weeklyChest3;

    /// <summary>
    /// Keyed by chest config Id and filled only on the first build. Later refreshes look chests up
    /// by Id, so the set of daily chest items must stay the same.
    /// </summary>
    Dictionary<int, ZDailyTaskChestItem> dailyChests = new Dictionary<int, ZDailyTaskChestItem>();

    /// <summary>
    /// A sorted copy of the quest table. OnGetItemByIndex reads rows from it by list position.
    /// </summary>
    private List<ZTableDailyQuest.Entry> _sortedDailyTasks = new List<ZTableDailyQuest.Entry>();

    private NumberAnim _dailyActivityAnim;

    public void Init()
    {
        GameController.instance.OpenQianDao();
        InitTaskList();
        InitDailyActivity(true);
        InitWeeklyActivity();
        UpdateWeeklyRefreshTime();
        UpdateDailyRefreshTime();

        var ec = GetEventComp();
        ec.Listen<GameEvents.DailyTaskActivityRefreshed>(evt =>
        {
            InitDailyActivity(false);
            InitWeeklyActivity();
        });

        // The _hasGone guard makes a second go request, arriving before the dialog is gone, only
        // log a warning.
        ec.Listen<DailyTaskFilter>(evt =>
        {
            if (_hasGone)
            {
                Debug.LogWarning(">>>>> Already Exist!");
                return;
            }
            _hasGone = true;
            ec.Send(DailyTaskGo.Create(evt.cfg));
            OnClose();
        });

        // Passes false so the list view is refreshed rather than rebuilt.
        ec.Listen<GameEvents.DailyTaskListRefreshAll>(evt =>
        {
            InitTaskList(false);
        });
    }

    private bool _hasGone = false;

    public override float OnPop(System.Action callback)
    {
        return base.OnPop(callback);
    }


    /// <summary>
    /// maxVal is the sum of every task's RewardActivity and is the full length of the bar. Only the
    /// first chest's x comes from its required activity. Each later chest is placed 160 units
    /// further on. For example, 40 needed out of 200 gives 524*40/200 = 104.8, and the next chests
    /// go at 264.8 and 424.8.
    /// </summary>
    void InitDailyActivity(bool firstTimeCreate)
    {
        float offsetX1 = 0;
        float offsetX2 = 0;
        float width = 524;
        float startDis = offsetX1;
        float endDis = width - offsetX2;

        // Counts the chests cloned in this call. It starts from offsetX1, which is 0.
        float createdCount = offsetX1;

        if (firstTimeCreate)
        {
            // The template stays hidden and is only used as the source for clones.
            GameUtils.SetVisible(dailyChestTemplate, dailyChestTemplate.gameObject, false);
        }
        var dailyChestItems = ZGameTableTools.GetDailyActivityChestItems();
        int maxVal = 0;
        var allDailyTasks = ZTableManager.Instance.GetDailyQuest().entries;
        foreach (var rewardCfg in allDailyTasks)
        {
            maxVal += rewardCfg.RewardActivity;
        }
        ZDailyTaskData data = Singleton<ZGameRuntime>.Instance.userData.dailyTaskData;
        float x = 0;
        foreach (var item in dailyChestItems)
        {
            ZDailyTaskChestItem chestItemUI;
            if (firstTimeCreate)
            {
                createdCount += 1;
                chestItemUI = Instantiate<ZDailyTaskChestItem>(dailyChestTemplate);
                GameUtils.SetVisible(chestItemUI, chestItemUI.gameObject, true);
                dailyChests[item.Id] = chestItemUI;
                // Clones share the template's parent and keep its y and z.
                chestItemUI.transform.SetParent(dailyChestTemplate.transform.parent);
                var templatePos = dailyChestTemplate.gameObject.transform.localPosition;
                if (createdCount == 1)
                {
                    x = startDis + (endDis - startDis) * item.RequestActivityNum / maxVal;
                }
                chestItemUI.gameObject.transform.localPosition = new Vector3(createdCount == 1 ? x : x + 160 * (createdCount - 1), templatePos.y, templatePos.z);
                chestItemUI.gameObject.transform.localScale = Vector3.one;
            }
            else
            {
                chestItemUI = dailyChests[item.Id];
            }

            bool opened = data.IsDailyChestOpened(item.Id);
            bool openable = data.IsDailyChestOpenable(item.Id);
            chestItemUI.SetChestState(openable, opened, item);

        }


        int activity = Singleton<ZGameRuntime>.Instance.userData.dailyTaskData.DailyActivity();
        // The first call creates the counter animation and binds it to the label. Later calls read
        // the shown number back from the label, with thousands separators allowed. They play the
        // increase effect only if the activity went up, then animate to the new value.
        if (_dailyActivityAnim == null)
        {
            _dailyActivityAnim = new NumberAnim(NumberAnim.IncType.VALUE, "###,###", 0, 4294967295, activity);
            _dailyActivityAnim.AddUIText(txtDailyActivity);
            _dailyActivityAnim.SetSpeed(1);
        }
        else
        {
            int curActivity = 0;
            try
            {
                // A label that cannot be parsed is logged and the exception is rethrown.
                curActivity = int.Parse(txtDailyActivity.text, NumberStyles.AllowThousands);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            if (activity > curActivity)
            {
                txtDailyActivity.GetComponent<Animation>().Play("fx_num_add");
            }
            _dailyActivityAnim.ChangeTo(activity);
        }

        // Capped at 1, and the mask is sized as that fraction of the foreground width. For
        // example, 150 of 200 gives a mask 0.75 as wide.
        float percent = activity / (float)maxVal;
        if (percent > 1)
        {
            percent = 1;
        }
        RectTransform rect = imgDailyActivityFgMask.GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(percent * imgDailyActivityFg.GetComponent<RectTransform>().rect.width, rect.rect.height);


    }

    private void Update()
    {
        if (_dailyActivityAnim != null) _dailyActivityAnim.Update();
    }

    /// <summary>
    /// Exactly three weekly chests are expected. With fewer, the error is logged but the indexing
    /// below still throws.
    /// </summary>
    void InitWeeklyActivity()
    {
        var weeklyChestItems = ZGameTableTools.GetWeeklyActivityChestItems();
        if (weeklyChestItems.Count != 3)
        {
            Debug.LogError("Wrong weekly publicchests count");
        }

        ZDailyTaskData data = Singleton<ZGameRuntime>.Instance.userData.dailyTaskData;
        weeklyChest1.SetChestState(data.IsWeeklyChestOpenable(weeklyChestItems[0].Id), data.IsWeeklyChestOpened(weeklyChestItems[0].Id), weeklyChestItems[0]);
        weeklyChest2.SetChestState(data.IsWeeklyChestOpenable(weeklyChestItems[1].Id), data.IsWeeklyChestOpened(weeklyChestItems[1].Id), weeklyChestItems[1]);
        weeklyChest3.SetChestState(data.IsWeeklyChestOpenable(weeklyChestItems[2].Id), data.IsWeeklyChestOpened(weeklyChestItems[2].Id), weeklyChestItems[2]);
    }

    /// <summary>
    /// Shows the local time of the next daily refresh.
    /// </summary>
    void UpdateDailyRefreshTime()
    {
        DateTime nextDayDt = Singleton<ZGameRuntime>.Instance.userData.dailyTaskData.NextLocalDailyRefreshDate();
        string refreshTimeStr = nextDayDt.Hour.ToString("D2") + ":" + nextDayDt.Minute.ToString("D2");
        Debug.Log("Set txtDailyActivityRefreshTime " + refreshTimeStr);
        txtDailyActivityRefreshTime.text = refreshTimeStr;
    }

    /// <summary>
    /// If the refresh falls on the same day of the month as now, the label shows hours and minutes
    /// remaining. For example, at 20:30 with a refresh at 23:00 it shows "02:30". Otherwise it
    /// shows a weekday name, but only for Monday or Sunday; any other day gets an empty name.
    /// </summary>
    void UpdateWeeklyRefreshTime()
    {
        DateTime nextWeekDt = Singleton<ZGameRuntime>.Instance.userData.dailyTaskData.NextLocalWeeklyRefreshDate();
        DateTime nowDateTime = ZTimeUtils.TimeStampToLocalTime(ZTimeUtils.StableServerTime);
        TimeSpan subTimeSpan = nextWeekDt.Subtract(nowDateTime);
        if (nextWeekDt.Day == nowDateTime.Day)
        {
            string refreshTimeStr = subTimeSpan.Hours.ToString("D2") + ":" + subTimeSpan.Minutes.ToString("D2");
            Debug.Log("Set txtWeeklyActivityRefreshTime " + refreshTimeStr);
            txtWeeklyActivityRefreshTime.text = Singleton<ZLocalizationManager>.Instance.Translate("TID_CODE_WEEKLY_QUEST_RESET_TIME", refreshTimeStr);
        }
        else
        {
            string day = string.Empty;
            if (nextWeekDt.DayOfWeek == DayOfWeek.Monday)
            {
                day = Singleton<ZLocalizationManager>.Instance.Translate("TID_CODE_MONDAY");
                Debug.Log("Set txtWeeklyActivityRefreshTime TID_CODE_MONDAY");
            }
            else if (nextWeekDt.DayOfWeek == DayOfWeek.Sunday)
            {
                day = Singleton<ZLocalizationManager>.Instance.Translate("TID_CODE_SUNDAY");
                Debug.Log("Set txtWeeklyActivityRefreshTime TID_CODE_SUNDAY");
            }

            ZLocalizeLabel.SetText(txtWeeklyActivityRefreshTime, "TID_CODE_WEEKLY_QUEST_RESET_DAY", day);
        }

        // Reads the previous weekly total back from the label, so the label must hold a plain
        // integer.
        int oldWeekly = Convert.ToInt32(txtWeeklyActivity.text);
        int weekly = Singleton<ZGameRuntime>.Instance.userData.dailyTaskData.WeeklyActivity();
        if (weekly > oldWeekly)
        {
            txtWeeklyActivity.GetComponent<Animation>().Play("fx_num_add");
        }
        txtWeeklyActivity.text = weekly.ToString();
    }




    /// <summary>
    /// Sort order: unclaimed tasks come before claimed ones. Within each group, accomplished tasks
    /// come first, then tasks follow ascending Order. For example, A (unclaimed, done), B
    /// (unclaimed, not done) and C (claimed) sort as A, B, C.
    /// </summary>
    void InitTaskList(bool create = true)
    {
        _sortedDailyTasks.Clear();
        var data = Singleton<ZGameRuntime>.Instance.userData.dailyTaskData;
        var allTasks = ZTableManager.Instance.GetDailyQuest().entries;
        foreach (var c in allTasks)
        {
            _sortedDailyTasks.Add(c);
        }
        _sortedDailyTasks.Sort((a, b) =>
        {
            bool aClaimed = data.IsDailyTaskClaimed(a.Id);
            bool aComplished = data.IsDailyTaskAcommplished(a.Id);
            bool bClaimed = data.IsDailyTaskClaimed(b.Id);
            bool bComplished = data.IsDailyTaskAcommplished(b.Id);

            if (aClaimed && !bClaimed) return 1;
            else if (!aClaimed && bClaimed) return -1;

            if (aComplished && !bComplished) return -1;
            else if (!aComplished && bComplished) return 1;
            return a.Order - b.Order;
        });
        // A refresh does not pass a new count to the list view, so the number of tasks must not
        // change between calls.
        if (create)
        {
            loopListView.InitListView(_sortedDailyTasks.Count, OnGetItemByIndex);
        }
        else
        {
            loopListView.RefreshAllShownItem();
        }
    }

    /// <summary>
    /// Row callback for the list view. It returns null for any index outside the sorted list.
    /// </summary>
    LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
    {
        if (index < 0 || index >= _sortedDailyTasks.Count)
        {
            return null;
        }

        var item = listView.NewListViewItem("dailyTaskItem");
        var taskItem = item.GetComponent<ZDailyTaskItem>();
        taskItem.Init(_sortedDailyTasks[index]);
        return item;
    }

    /// <summary>
    /// Sends the close notice after the base close has run.
    /// </summary>
    public override void OnClose()
    {
        base.OnClose();
        GetEventComp().Send(DailyQuestDialogClose.Create());
    }
}
