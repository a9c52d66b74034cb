// Game code missing from the first commit: the player's saved state.
using System;
using UnityEngine;

/// <summary>
/// Level, coins, gems, energy, owned houses, daily tasks, match-3 and mail data, ids and names.
/// Changes raise DataChanged (ZUserDataLogic saves) and BeautyChanged; nothing is raised while
/// the data is being built (InitNewUser, FromJson).
/// </summary>
public class ZUserData
{
    /// <summary>
    /// Kinds of item; an item table row names its kind in its Type column.
    /// </summary>
    public enum ItemType
    {
        COIN = 1,
        GEM = 2,
        ENERGY = 3,
        UNLIMITED_ENERGY = 4,
        BEAUTY = 5,
        BOOSTER = 6,
        FURNITURE = 7,
        FURNITURE_GROUP = 8,
    }

    private const string KEY_UUID = "zud.uuid";
    private const int FIRST_LEVEL = 1;
    private const int GAME_CONFIG_ID = 1;

    private const string KEY_USER_ID = "userId";
    private const string KEY_CLIENT_ID = "clientId";
    private const string KEY_USER_NAME = "userName";
    private const string KEY_FACEBOOK_ID = "facebookId";
    private const string KEY_LEVEL = "level";
    private const string KEY_COINS = "coins";
    private const string KEY_GEMS = "gems";
    private const string KEY_LAST_REFRESH_NORMAL_TIME = "lastRefreshNormalTime";
    private const string KEY_ENERGY = "energy";
    private const string KEY_OWNED_HOUSES = "ownedHouses";
    private const string KEY_DAILY_TASK = "dailyTask";
    private const string KEY_M3 = "m3";
    private const string KEY_MAIL = "mail";

    /// <summary>
    /// The device id: made once and kept in PlayerPrefs.
    /// </summary>
    public static string UUID
    {
        get
        {
            if (!PlayerPrefs.HasKey(KEY_UUID))
            {
                PlayerPrefs.SetString(KEY_UUID, Guid.NewGuid().ToString("N"));
            }
            return PlayerPrefs.GetString(KEY_UUID);
        }
    }

    public event Action DataChanged;
    public event Action BeautyChanged;

    private string m_userId = string.Empty;
    private string m_clientId = string.Empty;
    private string m_userName = string.Empty;
    private int m_level = FIRST_LEVEL;
    private long m_coins;
    private long m_gems;
    private int m_lastRefreshNormalTime;

    public string FacebookId = string.Empty;

    public ZOwnedHousesData ownedHouses { get; private set; }
    public ZEnergyData energyData { get; private set; }
    public ZDailyTaskData dailyTaskData { get; private set; }
    public ZM3UserData m3UserData { get; private set; }
    public ZUserMailData userMailData { get; private set; }

    /// <summary>
    /// True while InitNewUser or FromJson builds the data: no change is announced then.
    /// </summary>
    public bool isBuilding { get; private set; }

    public ZUserData()
    {
        CreateParts();
    }

    private void CreateParts()
    {
        ownedHouses = new ZOwnedHousesData(this);
        energyData = new ZEnergyData(this);
        dailyTaskData = new ZDailyTaskData(this);
        m3UserData = new ZM3UserData(this);
        userMailData = new ZUserMailData(this);
    }

    /// <summary>
    /// A new player: the first level, the first house of the house table, full energy (game config
    /// row) and the config's starting coins and gems.
    /// </summary>
    public void InitNewUser()
    {
        var config = ZTableManager.Instance.GetGameConfigByID(GAME_CONFIG_ID);
        isBuilding = true;
        CreateParts();
        m_level = FIRST_LEVEL;
        m_coins = config.InitCoins;
        m_gems = config.InitGems;
        m_clientId = UUID;
        energyData.Init(config.MaxEnergy);
        ownedHouses.Init(ZTableManager.Instance.GetHouse().entries[0].Id);
        isBuilding = false;
    }

    public int lastRefreshNormalTime
    {
        get { return m_lastRefreshNormalTime; }
        set
        {
            m_lastRefreshNormalTime = value;
            NotifyDataChange();
        }
    }

    public int GetLevel() { return m_level; }

    public void SetLevel(int level)
    {
        m_level = level;
        NotifyDataChange();
    }

    public long GetCoins() { return m_coins; }

    public long GetGems() { return m_gems; }

    public string GetUserId() { return m_userId; }

    public void SetUserId(string userId)
    {
        if (m_userId == userId)
        {
            return;
        }
        m_userId = userId;
        NotifyDataChange();
    }

    public string GetClientId()
    {
        return string.IsNullOrEmpty(m_clientId) ? UUID : m_clientId;
    }

    public string GetUserName() { return m_userName; }

    /// <summary>
    /// How many the player has of a counted kind (coins, gems, energy, beauty).
    /// </summary>
    public long GetItemCount(ItemType type)
    {
        switch (type)
        {
            case ItemType.COIN: return m_coins;
            case ItemType.GEM: return m_gems;
            case ItemType.ENERGY: return energyData.energy;
            case ItemType.BEAUTY: return ownedHouses.beautyValue;
        }
        throw new ArgumentException("no count kept for item type " + type);
    }

    /// <summary>
    /// Adds coins, gems, energy or unlimited energy (count in minutes). Beauty comes from the rooms
    /// and is already counted when it is shown.
    /// </summary>
    public void AddItem(ItemType type, int count)
    {
        switch (type)
        {
            case ItemType.COIN: m_coins += count; break;
            case ItemType.GEM: m_gems += count; break;
            case ItemType.ENERGY: energyData.Add(count); return;
            case ItemType.UNLIMITED_ENERGY: energyData.AddUnlimitedMinutes(count); return;
            case ItemType.BEAUTY: return;
            default: throw new ArgumentException("not a counted item type: " + type);
        }
        NotifyDataChange();
    }

    /// <summary>
    /// Adds an item of the item table: boosters by their booster id (TypeParam), the rest by kind.
    /// </summary>
    public void AddItem(ZTableItem.Entry item, int count)
    {
        var type = ZUserDataUtils.GetSubType(item);
        if (type == ItemType.BOOSTER)
        {
            m3UserData.AddBoosterCount(item.TypeParam, count);
        }
        else
        {
            AddItem(type, count);
        }
    }

    /// <summary>
    /// Spends coins, gems or energy; false (and nothing spent) when there are not enough.
    /// </summary>
    public bool CostItem(ItemType type, int count)
    {
        switch (type)
        {
            case ItemType.COIN:
                if (m_coins < count) return false;
                m_coins -= count;
                break;
            case ItemType.GEM:
                if (m_gems < count) return false;
                m_gems -= count;
                break;
            case ItemType.ENERGY:
                return energyData.Cost(count);
            default:
                throw new ArgumentException("item type " + type + " cannot be spent");
        }
        NotifyDataChange();
        return true;
    }

    public void NotifyDataChange()
    {
        if (!isBuilding && DataChanged != null)
        {
            DataChanged();
        }
    }

    public void NotifyBeautyChanged()
    {
        if (!isBuilding && BeautyChanged != null)
        {
            BeautyChanged();
        }
    }

    public JSONObject ToJson()
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        json.SetField(KEY_USER_ID, m_userId);
        json.SetField(KEY_CLIENT_ID, m_clientId);
        json.SetField(KEY_USER_NAME, m_userName);
        json.SetField(KEY_FACEBOOK_ID, FacebookId ?? string.Empty);
        json.SetField(KEY_LEVEL, m_level);
        json.SetField(KEY_COINS, m_coins);
        json.SetField(KEY_GEMS, m_gems);
        json.SetField(KEY_LAST_REFRESH_NORMAL_TIME, m_lastRefreshNormalTime);
        json.SetField(KEY_ENERGY, energyData.ToJson());
        json.SetField(KEY_OWNED_HOUSES, ownedHouses.ToJson());
        json.SetField(KEY_DAILY_TASK, dailyTaskData.ToJson());
        json.SetField(KEY_M3, m3UserData.ToJson());
        json.SetField(KEY_MAIL, userMailData.ToJson());
        return json;
    }

    /// <summary>
    /// Replaces the whole state with the saved one.
    /// </summary>
    public void FromJson(JSONObject json)
    {
        isBuilding = true;
        CreateParts();
        m_userId = m_clientId = m_userName = FacebookId = string.Empty;
        m_level = FIRST_LEVEL;
        m_coins = m_gems = 0;
        m_lastRefreshNormalTime = 0;
        json.GetField(ref m_userId, KEY_USER_ID);
        json.GetField(ref m_clientId, KEY_CLIENT_ID);
        json.GetField(ref m_userName, KEY_USER_NAME);
        json.GetField(ref FacebookId, KEY_FACEBOOK_ID);
        json.GetField(ref m_level, KEY_LEVEL);
        json.GetField(ref m_coins, KEY_COINS);
        json.GetField(ref m_gems, KEY_GEMS);
        json.GetField(ref m_lastRefreshNormalTime, KEY_LAST_REFRESH_NORMAL_TIME);
        energyData.FromJson(json.GetField(KEY_ENERGY));
        ownedHouses.FromJson(json.GetField(KEY_OWNED_HOUSES));
        dailyTaskData.FromJson(json.GetField(KEY_DAILY_TASK));
        m3UserData.FromJson(json.GetField(KEY_M3));
        userMailData.FromJson(json.GetField(KEY_MAIL));
        isBuilding = false;
    }
}
