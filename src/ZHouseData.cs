/*
 * Keeps one house's save state: its unlocked rooms in unlock order and which one is current. Rooms
 * are unlocked one at a time from the house's table row, and the next table index is the number of
 * rooms already owned. When the row has no further room, the owning ZOwnedHousesData is asked to
 * unlock a house instead. FromJson restores the state and then drops duplicate room ids, and every
 * event is passed on to the owner through the notify methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZHouseData : IJsonUserData
{
    private const string KEY_HOUSE_ID = "houseId";
    private const string KEY_ROOMS = "rooms";
    private const string KEY_ROOM_INDEX = "roomIndex";

    private const int INVALID_ROOM_INDEX = -1;
    private const int INVALID_HOUSE_ID = -1;
    private const int FIRST_ROOM_INDEX = 0;
    /// <summary>
    /// tryUnlockRoom compares the current room index with this value minus one, so with room index
    /// 9 current it asks for a new house without calling addRoom.
    /// </summary>
    private const int MAX_ROOM_NUMBER = 10;

    private ZOwnedHousesData m_ownedHousesData;

    // Save data fields:
    private int m_houseId = INVALID_HOUSE_ID;
    /// <summary>
    /// addRoom uses the count of this list as the next table index to fetch, so rooms stay in
    /// unlock order.
    /// </summary>
    private List<ZRoomData> m_rooms = new List<ZRoomData>();
    /// <summary>
    /// Stays -1 until the first room is added; addRoom reads that value to decide to fetch table
    /// index 0.
    /// </summary>
    private int m_roomIndex = INVALID_ROOM_INDEX;

    public ZHouseData(ZOwnedHousesData ownedHousesData, int houseId)
    {
        m_ownedHousesData = ownedHousesData;
        m_houseId = houseId;
        initialize();
    }

    /// <summary>
    /// For loading: no room is added and the id stays -1 until FromJson runs.
    /// </summary>
    public ZHouseData(ZOwnedHousesData ownedHousesData)
    {
        m_ownedHousesData = ownedHousesData;
    }

    public int id
    {
        get { return m_houseId; }
    }

    public ZTableHouse.Entry entry
    {
        get { return ZTableManager.Instance.GetHouseByID(m_houseId); }
    }

    public ZOwnedHousesData ownedHousesData
    {
        get { return m_ownedHousesData; }
    }

    public ZRoomData currentRoom
    {
        get
        {
            // Null while no room is current, as when correctRooms fails to re-find the saved room
            // and leaves the index at -1.
            if (m_rooms == null || (m_roomIndex < 0 || m_roomIndex >= m_rooms.Count))
            {
                return null;
            }
            return m_rooms[m_roomIndex];
        }
    }

    public ZRoomData newestRoom
    {
        get
        {
            if (m_rooms == null || m_rooms.Count == 0)
            {
                return null;
            }
            return m_rooms[m_rooms.Count - 1];
        }
    }

    public int beautyValue
    {
        get
        {
            int total = 0;
            foreach (ZRoomData roomData in m_rooms)
            {
                total += roomData.beautyValue;
            }
            return total;
        }
    }

    public void tryUnlockRoom()
    {
        if (m_roomIndex == MAX_ROOM_NUMBER -1)
        {
            this.m_ownedHousesData.tryUnlockHouse();
        }
        else
        {
            // addRoom fails when the table row has no room at the next index, meaning this house
            // is fully unlocked.
            if (!this.addRoom(true))
            {
                this.m_ownedHousesData.tryUnlockHouse();
            }
        }
    }

    public bool isRoomUnlocked(ZTableRoom.Entry roomEntry, out ZRoomData unlockedRoom)
    {
        bool unlocked = false;
        unlockedRoom = null;
        if (roomEntry == null)
        {
            return unlocked;
        }
        foreach (ZRoomData roomData in this.m_rooms)
        {
            if (roomData.entry.Id == roomEntry.Id)
            {
                unlocked = true;
                unlockedRoom = roomData;
                break;
            }
        }
        return unlocked;
    }

    public bool setCurrentRoom (ZTableRoom.Entry roomEntry)
    {
        bool found = false;
        int index = 0;
        for (; index < this.m_rooms.Count; index++)
        {
            ZRoomData roomData = this.m_rooms[index];
            if (roomData.entry.Id == roomEntry.Id)
            {
                found = true;
                break;
            }
        }
        // Returns true whenever the room is owned, but notifies only when the index moves: with A
        // current in [A, B, C], choosing C sets index 2 and notifies, while choosing A again does
        // neither.
        if (found && m_roomIndex != index)
        {
            m_roomIndex = index;
            this.notifyDataChange();
        }
        return found;
    }

    public void resetCurrentRoom()
    {
        // Drops the current room's state by swapping in a fresh room with the same id; the index
        // must point at an existing room or the list indexer throws.
        m_rooms[m_roomIndex] = new ZRoomData(this, m_rooms[m_roomIndex].id);
        notifyDataChange();
    }

    public JSONObject ToJson()
    {
        JSONObject jsonObject = new JSONObject(JSONObject.Type.OBJECT);
        jsonObject.SetField(KEY_HOUSE_ID, m_houseId);

        JSONObject roomsJson = new JSONObject(JSONObject.Type.ARRAY);
        foreach (ZRoomData roomData in m_rooms)
        {
            roomsJson.Add(roomData.ToJson());
        }
        jsonObject.SetField(KEY_ROOMS, roomsJson);
        jsonObject.SetField(KEY_ROOM_INDEX, m_roomIndex);
        return jsonObject;
    }

    public void FromJson(JSONObject json)
    {
        if (json == null)
        {
            return;
        }
        json.GetField(ref m_houseId, KEY_HOUSE_ID);
        var roomsJson =json[KEY_ROOMS];
        // Rooms are only replaced when the saved value is an array; otherwise the rooms already
        // held are kept.
        if (roomsJson.IsArray)
        {
            m_rooms.Clear();
            for (int i = 0; i < roomsJson.Count; i++)
            {
                var roomJson = roomsJson[i];
                ZRoomData roomData = new ZRoomData(this);
                roomData.FromJson(roomJson);
                m_rooms.Add(roomData);
            }
        }
        json.GetField(ref m_roomIndex, KEY_ROOM_INDEX);

        // Runs after m_roomIndex is read, because it re-finds the saved current room after
        // removing duplicates.
        correctRooms();
    }

    /// <summary>
    /// Like each notify method below, passes the call straight on to the owning ZOwnedHousesData.
    /// </summary>
    public void notifyDataChange()
    {
        m_ownedHousesData.notifyDataChange();
    }

    public void notifyUnlockAFurnitureGroup(ZFurnitureGroupData furnitureGroupData)
    {
        m_ownedHousesData.notifyUnlockAFurnitureGroup(furnitureGroupData);
    }

    public void notifyCurRoomBeautyChanged()
    {
        m_ownedHousesData.notifyCurRoomBeautyChanged();
    }

    public void notifyNewRoomUnlocked(ZRoomData roomData)
    {
       m_ownedHousesData.notifyNewRoomUnlocked(roomData);
    }

    public void notifyObtainFurnitureGroup(int furnitureGroupId, bool isSpecial)
    {
        m_ownedHousesData.notifyObtainFurnitureGroup(furnitureGroupId, isSpecial);
    }

    public void notifyObtainFurniture(int furnitureId, bool isSpecial)
    {
        m_ownedHousesData.notifyObtainFurniture(furnitureId, isSpecial);
    }

    public void notifyRoomDecoratedMark(ZRoomData roomData)
    {
        m_ownedHousesData.notifyRoomDecoratedMark(roomData);
    }

    private void initialize()
    {
        // Room 0 is added only for a valid id that has a table row, and without notifyDataChange,
        // though notifyNewRoomUnlocked still fires.
        if (m_houseId == INVALID_HOUSE_ID)
        {
            return;
        }
        if (entry == null)
        {
            return;
        }
        this.addRoom(false);
    }

    private bool addRoom(bool needNotifyDataChange)
    {
        int roomIndex;
        // With no current room table index 0 is fetched; otherwise the owned count is used, so a
        // house with 3 rooms asks the table for index 3.
        if (m_roomIndex == INVALID_ROOM_INDEX)
        {
            roomIndex = FIRST_ROOM_INDEX;
        }
        else
        {
            roomIndex = m_rooms.Count;
        }

        int roomID = entry.GetRoomByIndex(roomIndex);
        // A room id of zero or less ends this house's rooms: nothing changes and false is
        // returned.
        if (roomID <= 0)
        {
            return false;
        }
        var roomData = new ZRoomData(this, roomID);
        m_rooms.Add(roomData);

        // Only the first room becomes current; later unlocks leave the current room alone.
        if (roomIndex == FIRST_ROOM_INDEX)
        {
            m_roomIndex = roomIndex;
        }

        if (needNotifyDataChange)
        {
            notifyDataChange();
        }
        notifyNewRoomUnlocked(roomData);
        return true;
    }

    // For the version earlier than 1.1.8. Reset the roomInfo.
    private void correctRooms()
    {
        ZRoomData curRoom = currentRoom;
        if (curRoom == null)
        {
            return;
        }
        int currentRoomId = curRoom.id;
        List<ZRoomData> correctedRooms = new List<ZRoomData>();
        foreach (var room in m_rooms)
        {
            // Keeps the first room of each id, so ids [5, 7, 5, 9] become [5, 7, 9]; with no
            // current room the method returned earlier and duplicates stay.
            if (correctedRooms.FindIndex((ZRoomData aRoom) => aRoom.id == room.id) < 0)
            {
                correctedRooms.Add(room);
            }
        }
        m_rooms.Clear();
        m_rooms.AddRange(correctedRooms);
        // The current room is found again by id, so index 2 (id 5) in the example above becomes 0.
        m_roomIndex = this.m_rooms.FindIndex((ZRoomData room) => room.id == currentRoomId);
    }
}
