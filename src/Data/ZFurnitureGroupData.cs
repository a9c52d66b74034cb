// Game code missing from the first commit: one furniture group of a room and its chosen style.
using System.Collections.Generic;

/// <summary>
/// A group is locked, then unlocked (can be bought), then decorated (bought). Its styles are the
/// show ids 1..n (show id i is the group's furniture at index i - 1); 0 = no style chosen yet.
/// The group's beauty is that of the chosen style's furniture.
/// </summary>
public class ZFurnitureGroupData : IJsonUserData
{
    private enum State
    {
        Locked,
        Unlocked,
        Decorated,
    }

    private const string KEY_ID = "id";
    private const string KEY_STATE = "state";
    private const string KEY_SELECT_SHOW_ID = "selectShowId";
    private const string KEY_OWNED_SHOW_IDS = "ownedShowIds";

    private const int INVALID_ID = -1;
    private const int INVALID_SELECT_SHOW_ID = 0;

    private ZRoomData m_roomData;
    private int m_id = INVALID_ID;
    private State m_state = State.Locked;
    private int m_selectShowId = INVALID_SELECT_SHOW_ID;
    private List<int> m_ownedShowIds = new List<int>();
    private int m_beautyValueDelta;

    public ZFurnitureGroupData(ZRoomData roomData)
    {
        m_roomData = roomData;
    }

    public ZFurnitureGroupData(ZRoomData roomData, int furnitureGroupId)
    {
        m_roomData = roomData;
        m_id = furnitureGroupId;
    }

    public int id { get { return m_id; } }

    public ZRoomData roomData { get { return m_roomData; } }

    public ZTableFurnitureGroup.Entry entry
    {
        get { return ZTableManager.Instance.GetFurnitureGroupByID(m_id); }
    }

    public bool locked { get { return m_state == State.Locked; } }

    public bool unlocked { get { return m_state == State.Unlocked; } }

    public bool decorated { get { return m_state == State.Decorated; } }

    public int selectShowId { get { return m_selectShowId; } }

    public List<int> availableSelectShowIds
    {
        get
        {
            var ids = new List<int>();
            var e = entry;
            if (e != null)
            {
                for (int i = 0; i < e.Furnitures.Count; i++)
                {
                    if (e.Furnitures[i] > 0)
                    {
                        ids.Add(i + 1);
                    }
                }
            }
            return ids;
        }
    }

    public bool selectShowIdInvalid
    {
        get { return !availableSelectShowIds.Contains(m_selectShowId); }
    }

    public int beautyValue
    {
        get
        {
            var furniture = getDecoratedFurnitureEntry(m_selectShowId);
            return furniture != null ? furniture.Beauty : 0;
        }
    }

    /// <summary>
    /// Beauty gained (or lost) by the last decorateWith.
    /// </summary>
    public int beautyValueDelta { get { return m_beautyValueDelta; } }

    public bool hasOwnedSelectShowId(int selectShowId)
    {
        return m_ownedShowIds.Contains(selectShowId);
    }

    public ZTableFurniture.Entry getDecoratedFurnitureEntry(int selectShowId)
    {
        var e = entry;
        if (e == null || selectShowId <= INVALID_SELECT_SHOW_ID || selectShowId > e.Furnitures.Count)
        {
            return null;
        }
        return ZTableManager.Instance.GetFurnitureByID(e.Furnitures[selectShowId - 1]);
    }

    public void unlock(bool notify)
    {
        if (m_state != State.Locked)
        {
            return;
        }
        m_state = State.Unlocked;
        if (notify)
        {
            m_roomData.notifyUnlockAFurnitureGroup(this);
        }
    }

    /// <summary>
    /// The group is bought: it is decorated (no style chosen yet) and the next group may unlock.
    /// </summary>
    public void decorate()
    {
        if (m_state == State.Decorated)
        {
            return;
        }
        m_state = State.Decorated;
        m_roomData.notifyObtainFurnitureGroup(m_id, ZGameTableTools.IsSpecialPriceType(entry));
        m_roomData.tryUnlockFurnitureGroup();
        m_roomData.notifyDataChange();
    }

    /// <summary>
    /// Chooses (and owns) a style; the room's beauty changes by beautyValueDelta, which may mark
    /// the room decorated and unlock the next room.
    /// </summary>
    public void decorateWith(int selectShowId)
    {
        int oldBeauty = beautyValue;
        m_selectShowId = selectShowId;
        if (!m_ownedShowIds.Contains(selectShowId))
        {
            m_ownedShowIds.Add(selectShowId);
        }
        m_beautyValueDelta = beautyValue - oldBeauty;
        var furniture = getDecoratedFurnitureEntry(selectShowId);
        if (furniture != null)
        {
            m_roomData.notifyObtainFurniture(furniture.Id, ZGameTableTools.IsSpecialPriceType(entry));
        }
        m_roomData.notifyDataChange();
        m_roomData.notifyCurRoomBeautyChanged(this);
        m_roomData.tryMarkDecorated(true);
        m_roomData.tryUnlockNextRoom();
    }

    public JSONObject ToJson()
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        json.SetField(KEY_ID, m_id);
        json.SetField(KEY_STATE, (int)m_state);
        json.SetField(KEY_SELECT_SHOW_ID, m_selectShowId);
        json.SetField(KEY_OWNED_SHOW_IDS, ZUserDataUtils.ToJson(m_ownedShowIds));
        return json;
    }

    public void FromJson(JSONObject json)
    {
        if (json == null)
        {
            return;
        }
        int state = (int)State.Locked;
        json.GetField(ref m_id, KEY_ID);
        json.GetField(ref state, KEY_STATE);
        json.GetField(ref m_selectShowId, KEY_SELECT_SHOW_ID);
        m_state = (State)state;
        m_ownedShowIds = ZUserDataUtils.ReadField<List<int>>(json, KEY_OWNED_SHOW_IDS);
    }
}
