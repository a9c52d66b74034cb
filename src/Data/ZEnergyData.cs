// Game code missing from the first commit: the player's energy (spent to play levels).
using System;

/// <summary>
/// Energy count and its maximum, and unlimited energy until a time stamp (seconds).
/// </summary>
public class ZEnergyData : IJsonUserData
{
    private const string KEY_ENERGY = "energy";
    private const string KEY_MAX_ENERGY = "maxEnergy";
    private const string KEY_UNLIMITED_END_TIME = "unlimitedEndTime";

    private ZUserData m_userData;
    private int m_energy;
    private int m_maxEnergy;
    private long m_unlimitedEndTime;

    public ZEnergyData(ZUserData userData)
    {
        m_userData = userData;
    }

    /// <summary>
    /// A new player starts with full energy.
    /// </summary>
    public void Init(int maxEnergy)
    {
        m_maxEnergy = maxEnergy;
        m_energy = maxEnergy;
        m_unlimitedEndTime = 0;
    }

    public int energy { get { return m_energy; } }

    public int maxEnergy { get { return m_maxEnergy; } }

    public bool hasFullEnergy { get { return m_energy >= m_maxEnergy; } }

    public bool hasUnlimitedEnergy { get { return m_unlimitedEndTime > ZTimeUtils.GetLocalStableTime(); } }

    public void Add(int count)
    {
        m_energy += count;
        m_userData.NotifyDataChange();
    }

    /// <summary>
    /// Spends energy (nothing while energy is unlimited); false when there is not enough.
    /// </summary>
    public bool Cost(int count)
    {
        if (hasUnlimitedEnergy)
        {
            return true;
        }
        if (m_energy < count)
        {
            return false;
        }
        m_energy -= count;
        m_userData.NotifyDataChange();
        return true;
    }

    /// <summary>
    /// Unlimited energy for some more minutes, from now or from the end of the running period.
    /// </summary>
    public void AddUnlimitedMinutes(int minutes)
    {
        long start = Math.Max(m_unlimitedEndTime, ZTimeUtils.GetLocalStableTime());
        m_unlimitedEndTime = start + minutes * 60L;
        m_userData.NotifyDataChange();
    }

    public JSONObject ToJson()
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        json.SetField(KEY_ENERGY, m_energy);
        json.SetField(KEY_MAX_ENERGY, m_maxEnergy);
        json.SetField(KEY_UNLIMITED_END_TIME, m_unlimitedEndTime);
        return json;
    }

    public void FromJson(JSONObject json)
    {
        if (json == null)
        {
            return;
        }
        json.GetField(ref m_energy, KEY_ENERGY);
        json.GetField(ref m_maxEnergy, KEY_MAX_ENERGY);
        json.GetField(ref m_unlimitedEndTime, KEY_UNLIMITED_END_TIME);
    }
}
