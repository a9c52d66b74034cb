using UnityEngine;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class ZRoomData : IJsonUserData
{
    public int id { get { return m_roomId; } }

    public ZTableRoom.Entry entry
    {
        get { return ZTableManager.Instance.GetRoomByID(m_roomId); }
    }

    public ZHouseData houseData { get { return m_houseData; } }

    public bool decorated { get { return m_decorated; } }

    public List<ZFurnitureGroupData> furnitureGroups { get { return m_furnitureGroups; } }

    public List<ZFurnitureGroupData> lockedFurnitureGroups
    {
        get
        {
            return m_furnitureGroups.FindAll(furnitureGroup =>
                {
                    return furnitureGroup.locked;
                }
            );
        }
    }

    public List<ZFurnitureGroupData> unlockedFurnitureGroups
    {
        get
        {
            return m_furnitureGroups.FindAll(furnitureGroup =>
                {
                    return furnitureGroup.unlocked;
                }
            );
        }
    }


    public List<ZFurnitureGroupData> decoratedFurnitureGroups
    {
        get
        {
            return m_furnitureGroups.FindAll(furnitureGroup =>
                {
                    return furnitureGroup.decorated;
                }
            );
        }
    }

    public int beautyValue
    {
        get
        {
            int ret = 0;
            System.Action<ZFurnitureGroupData> visitor = (furnitureGroupData) =>
            {
                if (furnitureGroupData.decorated)
                {
                    if (!furnitureGroupData.selectShowIdInvalid)
                    {
                        ret += furnitureGroupData.beautyValue;
                    }
                }

            };

            iterateFurnitureGroups(visitor);
            return ret;
        }
    }

    public ZFurnitureGroupData operatedFurnitureGroupData
    {
        get
        {
            return m_operatedFurnitureGroupData;
        }
    }


    public ZRoomData(ZHouseData houseData, int roomId)
    {
        m_houseData = houseData;
        m_roomId = roomId;
        initialize();
    }

    public ZRoomData(ZHouseData houseData)
    {
        m_houseData = houseData;
    }

    public void initialize()
    {
        if (m_roomId == INVALID_ROOM_ID)
        {
            return ;
        }

        if (entry == null)
        {
            return ;
        }

        List<ZTableFurnitureGroup.Entry> furnitureGroupEntries = ZTableManager.Instance.GetFurnitureGroup().entries;

        List<ZTableFurnitureGroup.Entry> furnitureGroupEntriesInRoom = new List<ZTableFurnitureGroup.Entry>();

        foreach (var furnitureGroupEntry in furnitureGroupEntries)
        {
            if (furnitureGroupEntry.RoomId != m_roomId)
            {
                continue;
            }
            furnitureGroupEntriesInRoom.Add(furnitureGroupEntry);
        }

        furnitureGroupEntriesInRoom.Sort((ZTableFurnitureGroup.Entry lhs, ZTableFurnitureGroup.Entry rhs) =>
        {
            return lhs.Order - rhs.Order;
        });

        int theInDesign = entry.InDesignFurGroup;
        int currentIndesign = 0;
        HashSet<int> mapSet = new HashSet<int>() { 0 };
        m_furnitureGroups.Clear();
        foreach (var furnitureGroupEntry in furnitureGroupEntriesInRoom)
        {
            ZFurnitureGroupData furnitureGroup = new ZFurnitureGroupData(this, furnitureGroupEntry.Id);
            m_furnitureGroups.Add(furnitureGroup);

            if (currentIndesign >= theInDesign)
            {
                continue;
            }
            if (mapSet.Contains(furnitureGroupEntry.PreFurGroup))
            {
                furnitureGroup.unlock(false);
                mapSet.Add(furnitureGroupEntry.Id);
                ++currentIndesign;
            }
        }
    }

    public void tryUnlockFurnitureGroup()
    {
        System.Predicate<ZFurnitureGroupData> selector = (furnitureGroup) =>
        {
            if (!furnitureGroup.locked)
            {
                return false;
            }

            int preFurnitureGroupId = furnitureGroup.entry.PreFurGroup;

            if (preFurnitureGroupId == 0)
            {
                return true;
            }

            ZFurnitureGroupData preFurnitureGroup = getFurnitureGroup(preFurnitureGroupId);
            if (preFurnitureGroup == null)
            {
                return false;
            }

            return preFurnitureGroup.decorated;
        };

        ZFurnitureGroupData furnitureGroup = m_furnitureGroups.Find(selector);
        if (furnitureGroup != null)
        {
            furnitureGroup.unlock(true);
        }
    }

    public void tryUnlockNextRoom()
    {
        if (m_houseData.ownedHousesData.isNextRoomUnlocked())
        {
            return;
        }

        if (beautyValue >= entry.BeautyNextRoom)
        {
            if (PlayerPrefs.GetInt("hadJiangLi", -1) == 1)
                return;
            if (beautyValue > 1300)
            {
                GetMoney getMoney = Singleton<ZUIManager>.Instance.PushDialog("Main_GetMoney", null) as GetMoney;
                getMoney.Open(1000);
                PlayerPrefs.SetInt("hadJiangLi", 1);
                if (GameObject.FindObjectOfType<ZBeautyValueComp>() == null)
                    return;
                GameObject.FindObjectOfType<ZBeautyValueComp>().gameObject.SetActive(false);
            }
            else
            {
                m_houseData.tryUnlockRoom();
            }
        }
    }

    public void tryMarkDecorated(bool isNotifyDataChange)
    {
        if (m_decorated)
        {
            return;
        }

        m_decorated = true;
        foreach (var furnitureGroup in m_furnitureGroups)
        {
            if (!furnitureGroup.decorated || furnitureGroup.selectShowIdInvalid)
            {
                m_decorated = false;
                break;
            }
        }

        if (m_decorated)
        {
            if (isNotifyDataChange)
            {
                notifyDataChange();
                notifyRoomDecoratedMark(this);
            }
        }
    }

    public ZFurnitureGroupData getFurnitureGroup(int furnitureGroupId)
    {
        return m_furnitureGroups.Find(
            (furnitureGroup) =>
            {
                return furnitureGroup.id == furnitureGroupId;
            }
        );
    }

    private void iterateFurnitureGroups(System.Action<ZFurnitureGroupData> visitor)
    {
        if (visitor == null)
        {
            return;
        }

        foreach (var furnitureGroup in m_furnitureGroups)
        {
            visitor(furnitureGroup);
        }
    }

    public JSONObject ToJson()
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);

        json.SetField(KEY_ROOM_ID, m_roomId);
        json.SetField(KEY_DECORATED, m_decorated);

        JSONObject jsonArray = new JSONObject(JSONObject.Type.ARRAY);
        foreach (var furnitureGroupData in m_furnitureGroups)
        {
            jsonArray.Add(furnitureGroupData.ToJson());
        }
        json.SetField(KEY_FURNITURE_GROUPS, jsonArray);

        return json;
    }

    public void FromJson(JSONObject json)
    {
        if (json == null)
        {
            return;
        }

        json.GetField(ref m_roomId, KEY_ROOM_ID);
        json.GetField(ref m_decorated, KEY_DECORATED);

        var jsonArray = json[KEY_FURNITURE_GROUPS];
        if (jsonArray.IsArray)
        {
            m_furnitureGroups.Clear();
            for (int i = 0; i < jsonArray.Count; ++i)
            {
                var elementJson = jsonArray[i];
                ZFurnitureGroupData furnitureGroup = new ZFurnitureGroupData(this);
                furnitureGroup.FromJson(elementJson);
                m_furnitureGroups.Add(furnitureGroup);
            }

        }

        addNewConfiguredFurnitureGroups();

        tryMarkDecorated(false);
    }

    public void notifyDataChange()
    {
        m_houseData.notifyDataChange();
    }

    public void notifyUnlockAFurnitureGroup(ZFurnitureGroupData furnitureGroupData)
    {
        m_houseData.notifyUnlockAFurnitureGroup(furnitureGroupData);
    }

    public void notifyCurRoomBeautyChanged(ZFurnitureGroupData theOperatedFurnitureGroupData)
    {
        m_operatedFurnitureGroupData = theOperatedFurnitureGroupData;

        m_houseData.notifyCurRoomBeautyChanged();
    }

    public void notifyObtainFurnitureGroup(int furnitureGroupId, bool isSpecial)
    {
        m_houseData.notifyObtainFurnitureGroup(furnitureGroupId, isSpecial);
    }

    public void notifyObtainFurniture(int furnitureId, bool isSpecial)
    {
        m_houseData.notifyObtainFurniture(furnitureId, isSpecial);
    }

    public void notifyRoomDecoratedMark(ZRoomData roomData)
    {
        m_houseData.notifyRoomDecoratedMark(roomData);
    }

    const string KEY_ROOM_ID = "roomId";
    const string KEY_FURNITURE_GROUPS = "furnitureGroups";
    const string KEY_DECORATED = "decorated";

    const int INVALID_ROOM_ID = -1;

    private void addNewConfiguredFurnitureGroups()
    {
        if(m_roomId == INVALID_ROOM_ID)
        {
            return ;
        }

        if(entry == null)
        {
            return ;
        }

        List<ZTableFurnitureGroup.Entry> furnitureGroupEntries = ZTableManager.Instance.GetFurnitureGroup().entries;
        List<ZTableFurnitureGroup.Entry> furnitureGroupEntriesInRoom = new List<ZTableFurnitureGroup.Entry>();
        foreach (var furnitureGroupEntry in furnitureGroupEntries)
        {
            if (furnitureGroupEntry.RoomId != m_roomId)
            {
                continue;
            }
            furnitureGroupEntriesInRoom.Add(furnitureGroupEntry);
        }
        furnitureGroupEntriesInRoom.Sort((ZTableFurnitureGroup.Entry lhs, ZTableFurnitureGroup.Entry rhs) =>
        {
            return lhs.Order - rhs.Order;
        });

        int theInDesign = entry.InDesignFurGroup;               

        int currentInDesign = unlockedFurnitureGroups.Count;
        HashSet<int> mapSet = new HashSet<int>() { 0 };
        foreach (var furnitureGroup in m_furnitureGroups)
        {
            if (furnitureGroup.unlocked || furnitureGroup.decorated)
            {
                mapSet.Add(furnitureGroup.id);
            }
        }

        List<ZFurnitureGroupData> theNewFurnitureGroups = new List<ZFurnitureGroupData>();
        foreach (var furnitureGroupEntryInRoom in furnitureGroupEntriesInRoom)
        {
            ZFurnitureGroupData furnitureGroup = m_furnitureGroups.Find(aFurnitureGroup =>
            {
                return aFurnitureGroup.id == furnitureGroupEntryInRoom.Id;
            });

            if(furnitureGroup == null)
            {
                furnitureGroup = new ZFurnitureGroupData(this, furnitureGroupEntryInRoom.Id);

                if (currentInDesign < theInDesign && mapSet.Contains(furnitureGroupEntryInRoom.PreFurGroup))
                {
                    furnitureGroup.unlock(false);
                    mapSet.Add(furnitureGroupEntryInRoom.Id);
                    ++currentInDesign;
                }
            }
            theNewFurnitureGroups.Add(furnitureGroup);
        }

        m_furnitureGroups.Clear();
        m_furnitureGroups.AddRange(theNewFurnitureGroups);
    }

    private ZHouseData m_houseData = null;
    private int m_roomId = INVALID_ROOM_ID;
    private List<ZFurnitureGroupData> m_furnitureGroups = new List<ZFurnitureGroupData>();
    private ZFurnitureGroupData m_operatedFurnitureGroupData = null;
    private bool m_decorated = false;
}
