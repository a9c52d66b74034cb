// Game code missing from the first commit: the player's daily quests and activity chests.
using System;
using System.Collections.Generic;

/// <summary>
/// Task progress, accomplished and claimed tasks, daily and weekly activity and the chests opened.
/// Daily state resets at local midnight, weekly state at local Monday midnight (CheckTaskRefresh).
/// Claiming a task adds its activity to both the daily and the weekly activity.
/// </summary>
public class ZDailyTaskData : IJsonUserData
{
    private const string KEY_PROGRESS = "progress";
    private const string KEY_ACCOMPLISHED = "accomplished";
    private const string KEY_CLAIMED = "claimed";
    private const string KEY_DAILY_ACTIVITY = "dailyActivity";
    private const string KEY_WEEKLY_ACTIVITY = "weeklyActivity";
    private const string KEY_DAILY_CHESTS = "dailyChests";
    private const string KEY_WEEKLY_CHESTS = "weeklyChests";
    private const string KEY_NEXT_DAILY_REFRESH = "nextDailyRefresh";
    private const string KEY_NEXT_WEEKLY_REFRESH = "nextWeeklyRefresh";

    /// <summary>
    /// The owning user data, told through NotifyDataChange after each change so that it gets saved.
    /// </summary>
    private ZUserData m_userData;
    /// <summary>
    /// Task id to progress count. An id that is absent counts as 0.
    /// </summary>
    private Dictionary<int, int> m_progress = new Dictionary<int, int>();
    private List<int> m_accomplished = new List<int>();
    private List<int> m_claimed = new List<int>();
    private int m_dailyActivity;
    private int m_weeklyActivity;
    private List<int> m_dailyChests = new List<int>();
    private List<int> m_weeklyChests = new List<int>();
    /// <summary>
    /// A refresh stamp of 0 means none has been set yet. Since the current time is at least 0, the
    /// next CheckTaskRefresh resets that state.
    /// </summary>
    private long m_nextDailyRefresh;
    private long m_nextWeeklyRefresh;

    public ZDailyTaskData(ZUserData userData)
    {
        m_userData = userData;
    }

    public int DailyActivity() { return m_dailyActivity; }

    public int WeeklyActivity() { return m_weeklyActivity; }

    public int GetTaskProgress(int id)
    {
        int progress;
        return m_progress.TryGetValue(id, out progress) ? progress : 0;
    }

    /// <summary>
    /// Adds to a task's progress and returns the new progress.
    /// </summary>
    public int AddTaskProgress(int id, int count)
    {
        // No cap is applied and a negative count lowers the progress. Accomplishment is set
        // separately by SetTaskAccomplished.
        int progress = GetTaskProgress(id) + count;
        m_progress[id] = progress;
        m_userData.NotifyDataChange();
        return progress;
    }

    public bool IsDailyTaskAcommplished(int id) { return m_accomplished.Contains(id); }

    public bool IsDailyTaskClaimed(int id) { return m_claimed.Contains(id); }

    public void SetTaskAccomplished(int id)
    {
        AddId(m_accomplished, id);
    }

    public void ClaimTask(int id, int activity)
    {
        // A second claim of the same id adds no activity, so the reward cannot be counted twice.
        if (m_claimed.Contains(id))
        {
            return;
        }
        m_claimed.Add(id);
        // The same amount goes to both counters: claiming with activity 10 when daily is 20 and
        // weekly is 50 gives 30 and 60.
        m_dailyActivity += activity;
        m_weeklyActivity += activity;
        m_userData.NotifyDataChange();
    }

    public bool IsDailyChestOpened(int id) { return m_dailyChests.Contains(id); }

    public bool IsWeeklyChestOpened(int id) { return m_weeklyChests.Contains(id); }

    public bool IsDailyChestOpenable(int id)
    {
        // The chest's required activity comes from the table. An id not in the table is never
        // openable.
        var chest = ZGameTableTools.GetDailyActivityChestItems().Find(e => e.Id == id);
        return chest != null && m_dailyActivity >= chest.RequestActivityNum;
    }

    public bool IsWeeklyChestOpenable(int id)
    {
        var chest = ZGameTableTools.GetWeeklyActivityChestItems().Find(e => e.Id == id);
        return chest != null && m_weeklyActivity >= chest.RequestActivityNum;
    }

    /// <summary>Opens a daily or weekly chest that is openable and not opened yet; false otherwise.</summary>
    public bool OpenChest(ZTableQuestActivityReward.Entry cfg)
    {
        // A Type of 1 means a weekly chest; any other value is treated as daily.
        bool weekly = cfg.Type == 1;
        var opened = weekly ? m_weeklyChests : m_dailyChests;
        // On failure nothing changes and no change is reported. On success AddId records the chest
        // and notifies.
        if (opened.Contains(cfg.Id) || !(weekly ? IsWeeklyChestOpenable(cfg.Id) : IsDailyChestOpenable(cfg.Id)))
        {
            return false;
        }
        AddId(opened, cfg.Id);
        return true;
    }

    public DateTime NextLocalDailyRefreshDate()
    {
        // Before the first refresh stores a stamp, the next local midnight is computed on each
        // call.
        return ZTimeUtils.TimeStampToLocalTime(m_nextDailyRefresh > 0 ? m_nextDailyRefresh : NextDailyStamp());
    }

    public DateTime NextLocalWeeklyRefreshDate()
    {
        return ZTimeUtils.TimeStampToLocalTime(m_nextWeeklyRefresh > 0 ? m_nextWeeklyRefresh : NextWeeklyStamp());
    }

    /// <summary>
    /// Resets the daily (weekly) state once its refresh time has passed; true when anything reset.
    /// </summary>
    public bool CheckTaskRefresh()
    {
        long now = ZTimeUtils.StableServerTime;
        bool refreshed = false;
        // The daily reset also clears progress, accomplished and claimed tasks. Weekly activity
        // and weekly chests are kept.
        if (now >= m_nextDailyRefresh)
        {
            m_progress.Clear();
            m_accomplished.Clear();
            m_claimed.Clear();
            m_dailyChests.Clear();
            m_dailyActivity = 0;
            // The next stamp is taken from today's local date. After several missed days it is set
            // to the coming midnight, so there is only one reset.
            m_nextDailyRefresh = NextDailyStamp();
            refreshed = true;
        }
        if (now >= m_nextWeeklyRefresh)
        {
            m_weeklyChests.Clear();
            m_weeklyActivity = 0;
            m_nextWeeklyRefresh = NextWeeklyStamp();
            refreshed = true;
        }
        if (refreshed)
        {
            m_userData.NotifyDataChange();
        }
        return refreshed;
    }

    private static DateTime LocalToday()
    {
        return ZTimeUtils.TimeStampToLocalTime(ZTimeUtils.StableServerTime).Date;
    }

    private static long NextDailyStamp()
    {
        return ZTimeUtils.LocalTimeToTimeStamp(LocalToday().AddDays(1));
    }

    private static long NextWeeklyStamp()
    {
        var today = LocalToday();
        // Days until the next Monday. On Wednesday (3): (1 - 3 + 7) % 7 = 5. On Sunday (0) it
        // gives 1. On Monday it gives 0, which becomes 7, so the refresh falls on the following
        // Monday and not today.
        int days = ((int)DayOfWeek.Monday - (int)today.DayOfWeek + 7) % 7;
        return ZTimeUtils.LocalTimeToTimeStamp(today.AddDays(days == 0 ? 7 : days));
    }

    private void AddId(List<int> list, int id)
    {
        // Duplicates are ignored, and NotifyDataChange fires only when the list really grows.
        if (!list.Contains(id))
        {
            list.Add(id);
            m_userData.NotifyDataChange();
        }
    }

    public JSONObject ToJson()
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        // These keys are the same ones that FromJson reads back.
        json.SetField(KEY_PROGRESS, ZUserDataUtils.ToJson(m_progress));
        json.SetField(KEY_ACCOMPLISHED, ZUserDataUtils.ToJson(m_accomplished));
        json.SetField(KEY_CLAIMED, ZUserDataUtils.ToJson(m_claimed));
        json.SetField(KEY_DAILY_ACTIVITY, m_dailyActivity);
        json.SetField(KEY_WEEKLY_ACTIVITY, m_weeklyActivity);
        json.SetField(KEY_DAILY_CHESTS, ZUserDataUtils.ToJson(m_dailyChests));
        json.SetField(KEY_WEEKLY_CHESTS, ZUserDataUtils.ToJson(m_weeklyChests));
        json.SetField(KEY_NEXT_DAILY_REFRESH, m_nextDailyRefresh);
        json.SetField(KEY_NEXT_WEEKLY_REFRESH, m_nextWeeklyRefresh);
        return json;
    }

    public void FromJson(JSONObject json)
    {
        m_progress = ZUserDataUtils.ReadField<Dictionary<int, int>>(json, KEY_PROGRESS);
        m_accomplished = ZUserDataUtils.ReadField<List<int>>(json, KEY_ACCOMPLISHED);
        m_claimed = ZUserDataUtils.ReadField<List<int>>(json, KEY_CLAIMED);
        m_dailyChests = ZUserDataUtils.ReadField<List<int>>(json, KEY_DAILY_CHESTS);
        m_weeklyChests = ZUserDataUtils.ReadField<List<int>>(json, KEY_WEEKLY_CHESTS);
        // Counters and stamps are zeroed before reading, so values from before do not survive the
        // load. Zero stamps make the next CheckTaskRefresh reset.
        m_dailyActivity = m_weeklyActivity = 0;
        m_nextDailyRefresh = m_nextWeeklyRefresh = 0;
        // For null JSON the counters and stamps stay 0.
        if (json == null)
        {
            return;
        }
        json.GetField(ref m_dailyActivity, KEY_DAILY_ACTIVITY);
        json.GetField(ref m_weeklyActivity, KEY_WEEKLY_ACTIVITY);
        json.GetField(ref m_nextDailyRefresh, KEY_NEXT_DAILY_REFRESH);
        json.GetField(ref m_nextWeeklyRefresh, KEY_NEXT_WEEKLY_REFRESH);
    }
}
