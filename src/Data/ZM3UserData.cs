// Game code missing from the first commit: the player's match-3 state.
using System.Collections.Generic;

/// <summary>
/// Levels whose intro (tutorial maps) is done, and booster counts by booster id. A booster is
/// unlocked from its table UnlockLevel on.
/// </summary>
public class ZM3UserData : IJsonUserData
{
    private const string KEY_INTRO_FINISHED = "introFinished";
    private const string KEY_BOOSTERS = "boosters";

    private ZUserData m_userData;
    private List<int> m_introFinished = new List<int>();
    private Dictionary<string, long> m_boosters = new Dictionary<string, long>();

    public ZM3UserData(ZUserData userData)
    {
        m_userData = userData;
    }

    public bool IsIntroFinished(int levelId)
    {
        return m_introFinished.Contains(levelId);
    }

    public void SetIntroFinished(int levelId)
    {
        if (m_introFinished.Contains(levelId))
        {
            return;
        }
        m_introFinished.Add(levelId);
        m_userData.NotifyDataChange();
    }

    public bool IsBoosterUnlocked(string boosterId)
    {
        var entry = ZTableManager.Instance.GetBoosterByID(boosterId);
        return entry != null && m_userData.GetLevel() >= entry.UnlockLevel;
    }

    public long GetBoosterCount(string boosterId)
    {
        long count;
        return m_boosters.TryGetValue(boosterId, out count) ? count : 0;
    }

    /// <summary>
    /// Adds boosters (a negative count uses them).
    /// </summary>
    public void AddBoosterCount(string boosterId, long count)
    {
        m_boosters[boosterId] = GetBoosterCount(boosterId) + count;
        m_userData.NotifyDataChange();
    }

    public JSONObject ToJson()
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        json.SetField(KEY_INTRO_FINISHED, ZUserDataUtils.ToJson(m_introFinished));
        json.SetField(KEY_BOOSTERS, ZUserDataUtils.ToJson(m_boosters));
        return json;
    }

    public void FromJson(JSONObject json)
    {
        m_introFinished = ZUserDataUtils.ReadField<List<int>>(json, KEY_INTRO_FINISHED);
        m_boosters = ZUserDataUtils.ReadField<Dictionary<string, long>>(json, KEY_BOOSTERS);
    }
}
