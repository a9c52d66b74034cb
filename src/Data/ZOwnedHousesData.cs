// Game code missing from the first commit: the houses a player (or a visited friend) owns.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owned houses in unlock order and the current one. Changes go to the owning ZUserData.
/// </summary>
public class ZOwnedHousesData : IJsonUserData
{
    /// <summary>
    /// These keys name the fields that ToJson writes and FromJson reads back, so renaming one makes
    /// existing saves lose that field.
    /// </summary>
    private const string KEY_HOUSES = "houses";
    private const string KEY_HOUSE_INDEX = "houseIndex";
    /// <summary>
    /// -1 means no current house; currentHouse returns null for it until Init, setCurrentRoom or
    /// FromJson sets a real index.
    /// </summary>
    private const int INVALID_HOUSE_INDEX = -1;

    private ZUserData m_userData;
    private List<ZHouseData> m_houses = new List<ZHouseData>();
    private int m_houseIndex = INVALID_HOUSE_INDEX;

    public ZOwnedHousesData(ZUserData userData)
    {
        m_userData = userData;
    }

    /// <summary>
    /// A new player's houses: the first house with its first room current.
    /// </summary>
    public void Init(int firstHouseId)
    {
        // Clearing first makes Init replace any earlier state rather than add to it; it announces
        // no change itself.
        m_houses.Clear();
        m_houses.Add(new ZHouseData(this, firstHouseId));
        m_houseIndex = 0;
    }

    public ZHouseData currentHouse
    {
        // The bounds check covers both the -1 marker and a saved index past the houses read back;
        // for example, houseIndex 3 with two houses gives null.
        get { return (m_houseIndex >= 0 && m_houseIndex < m_houses.Count) ? m_houses[m_houseIndex] : null; }
    }

    public ZHouseData newestHouse
    {
        // Houses are only appended (Init, tryUnlockHouse, FromJson in saved order), so the last
        // one is the newest unlocked; with no houses this is null.
        get { return m_houses.Count > 0 ? m_houses[m_houses.Count - 1] : null; }
    }

    public ZRoomData newestRoom
    {
        get { return newestHouse != null ? newestHouse.newestRoom : null; }
    }

    public int beautyValue
    {
        get
        {
            // Total beauty is the sum over every owned house, and 0 when there are none.
            int ret = 0;
            foreach (var house in m_houses)
            {
                ret += house.beautyValue;
            }
            return ret;
        }
    }

    /// <summary>
    /// True when a room after the current one is already unlocked (the current room is not the
    /// newest one).
    /// </summary>
    public bool isNextRoomUnlocked()
    {
        var house = currentHouse;
        // True when the current house is an older one, or when it is the newest house but its
        // current room is not its newest room; with no current house it is false.
        return house != null && (house != newestHouse || house.currentRoom != house.newestRoom);
    }

    public bool setCurrentRoom(ZTableRoom.Entry roomEntry)
    {
        // Houses are scanned in unlock order and the first that reports the room unlocked becomes
        // current; if none does, nothing changes and false is returned.
        for (int i = 0; i < m_houses.Count; i++)
        {
            ZRoomData room;
            if (m_houses[i].isRoomUnlocked(roomEntry, out room))
            {
                bool houseChanged = m_houseIndex != i;
                m_houseIndex = i;
                m_houses[i].setCurrentRoom(roomEntry);
                // Only a change of house is announced here; the room change inside the house is
                // left to ZHouseData.setCurrentRoom.
                if (houseChanged)
                {
                    notifyDataChange();
                }
                return true;
            }
        }
        return false;
    }

    public void setFirstRoomAsCurrentOne()
    {
        if (m_houses.Count == 0)
        {
            return;
        }
        // The first room id of the first house is looked up in the room table; a missing row
        // leaves the current room as it is.
        var roomEntry = ZTableManager.Instance.GetRoomByID(m_houses[0].entry.GetRoomByIndex(0));
        if (roomEntry != null)
        {
            setCurrentRoom(roomEntry);
        }
    }

    /// <summary>
    /// Unlocks the house after the newest one (the next house id), if the table has it.
    /// </summary>
    public void tryUnlockHouse()
    {
        var newest = newestHouse;
        // The next house is always id + 1, so the house table's ids must run on without gaps; with
        // no houses the log shows -1.
        if (newest == null || ZTableManager.Instance.GetHouseByID(newest.id + 1) == null)
        {
            Debug.LogFormat("no house after house {0}", newest != null ? newest.id : -1);
            return;
        }
        m_houses.Add(new ZHouseData(this, newest.id + 1));
        notifyDataChange();
    }

    public JSONObject ToJson()
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        // Houses go out as an array in list order, and the index is saved beside it, so FromJson
        // restores the same current house.
        JSONObject housesJson = new JSONObject(JSONObject.Type.ARRAY);
        foreach (var house in m_houses)
        {
            housesJson.Add(house.ToJson());
        }
        json.SetField(KEY_HOUSES, housesJson);
        json.SetField(KEY_HOUSE_INDEX, m_houseIndex);
        return json;
    }

    public void FromJson(JSONObject json)
    {
        // Reset before reading, so a null or partial json leaves no houses and no current house
        // rather than the old state.
        m_houses.Clear();
        m_houseIndex = INVALID_HOUSE_INDEX;
        if (json == null)
        {
            return;
        }
        var housesJson = json[KEY_HOUSES];
        if (housesJson != null && housesJson.IsArray)
        {
            for (int i = 0; i < housesJson.Count; i++)
            {
                // Built without an id; its fields come from the saved house object.
                var house = new ZHouseData(this);
                house.FromJson(housesJson[i]);
                m_houses.Add(house);
            }
        }
        // The -1 set above remains if no index is read, so currentHouse then stays null.
        json.GetField(ref m_houseIndex, KEY_HOUSE_INDEX);
    }

    public void notifyDataChange()
    {
        m_userData.NotifyDataChange();
    }

    /// <summary>
    /// Unlocking a furniture group only marks the data as changed.
    /// </summary>
    public void notifyUnlockAFurnitureGroup(ZFurnitureGroupData furnitureGroupData)
    {
        notifyDataChange();
    }

    public void notifyCurRoomBeautyChanged()
    {
        // Beauty changes raise BeautyChanged instead of DataChanged.
        m_userData.NotifyBeautyChanged();
    }

    public void notifyNewRoomUnlocked(ZRoomData roomData)
    {
        // While ZUserData is being built from InitNewUser or FromJson, no unlock event is sent, so
        // loading a save does not replay old unlocks.
        if (m_userData.isBuilding)
        {
            return;
        }
        Singleton<ZEventManager>.Instance.Send(GameEvents.ZGH_UnlockANewRoom.Create(roomData.id));
    }

    public void notifyObtainFurnitureGroup(int furnitureGroupId, bool isSpecial)
    {
        if (m_userData.isBuilding)
        {
            return;
        }
        Singleton<ZEventManager>.Instance.Send(GameEvents.ObtainFurnitureGroup.Create(furnitureGroupId));
    }

    public void notifyObtainFurniture(int furnitureId, bool isSpecial)
    {
        if (m_userData.isBuilding)
        {
            return;
        }
        Singleton<ZEventManager>.Instance.Send(GameEvents.ObtainFurniture.Create());
    }

    public void notifyRoomDecoratedMark(ZRoomData roomData)
    {
        // A fully decorated room is only logged.
        Debug.LogFormat("room {0} fully decorated", roomData.id);
    }
}
