// Game code missing from the first commit: which mails the player has read and claimed.
using System.Collections.Generic;

public class ZUserMailData : IJsonUserData
{
    private const string KEY_READ_IDS = "readIds";
    private const string KEY_CONSUMED_IDS = "consumedIds";
    private const string KEY_DATE = "date";

    private ZUserData m_userData;
    /// <summary>
    /// Ids of opened mails; AddIds keeps duplicates out.
    /// </summary>
    private List<string> m_readIds = new List<string>();
    /// <summary>
    /// Ids of claimed mails, kept apart from the read ids.
    /// </summary>
    private List<string> m_consumedIds = new List<string>();
    private int m_date;

    public ZUserMailData(ZUserData userData)
    {
        m_userData = userData;
    }

    public bool IsReadId(string id)
    {
        return m_readIds.Contains(id);
    }

    public bool IsConsumedId(string id)
    {
        return m_consumedIds.Contains(id);
    }

    public void AddReadIds(List<string> ids)
    {
        // A save is announced only when at least one id was new, so sending the same ids again
        // changes nothing.
        if (AddIds(m_readIds, ids))
        {
            m_userData.NotifyDataChange();
        }
    }

    public void AddConsumeIds(List<string> ids)
    {
        if (AddIds(m_consumedIds, ids))
        {
            m_userData.NotifyDataChange();
        }
    }

    /// <summary>
    /// Called at the day refresh: records the new day (yyyyMMdd).
    /// </summary>
    public void UpdateDate()
    {
        // The day is taken from the normal refresh time, and the change is always announced.
        m_date = ZTimeUtils.TimeToDateInt(ZTimeUtils.GetNormalRefreshTime());
        m_userData.NotifyDataChange();
    }

    /// <summary>
    /// Adds each id not yet present; for list {a} and ids {a, b, b}, b is added once and the result
    /// is true. Null ids add nothing.
    /// </summary>
    private static bool AddIds(List<string> list, List<string> ids)
    {
        bool added = false;
        if (ids == null)
        {
            return false;
        }
        foreach (var id in ids)
        {
            if (!list.Contains(id))
            {
                list.Add(id);
                added = true;
            }
        }
        return added;
    }

    public JSONObject ToJson()
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        json.SetField(KEY_READ_IDS, ZUserDataUtils.ToJson(m_readIds));
        json.SetField(KEY_CONSUMED_IDS, ZUserDataUtils.ToJson(m_consumedIds));
        json.SetField(KEY_DATE, m_date);
        return json;
    }

    public void FromJson(JSONObject json)
    {
        m_readIds = ZUserDataUtils.ReadField<List<string>>(json, KEY_READ_IDS);
        m_consumedIds = ZUserDataUtils.ReadField<List<string>>(json, KEY_CONSUMED_IDS);
        // Zeroed first, so a null json or a missing key gives 0.
        m_date = 0;
        if (json != null)
        {
            json.GetField(ref m_date, KEY_DATE);
        }
    }
}
