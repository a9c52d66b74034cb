using UnityEngine;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class ZRoomView : ZComponentBase
{
    public Transform BackgroundRoot;

    public const string PREFAB_NAME = "RoomDialog";
    public AnimationClip iconShowAnim;

    public GameObject iconRedPoint; // 小红点

    private ZRoomData m_data;

    private List<ZFurnitureGroupView> _groups = new List<ZFurnitureGroupView>();

    private void Awake()
    {
        GameUtils.FindChildTypeRecursive(transform, _groups);
        foreach (ZFurnitureGroupView groupView in _groups)
        {
            groupView.Init(this);
        }
        if (iconRedPoint != null)
        {
            iconRedPoint.SetActive(false);
        }
        if (BackgroundRoot == null)
            return;

        BackgroundRoot.localScale = new Vector3(1, Screen.height * 1f / Screen.width / 0.5625f, 1);
    }

    void Start()
    {
        ZGameEventComponent eventComponent = GetEventComp();

        eventComponent.Listen<GameEvents.HideAllRoomUis>(e =>
        {
            HideAllUIs();
        });

        eventComponent.Listen<GameEvents.UpdateAllRoomUis>(e =>
        {
            UpdateAllUIs();
        });

        eventComponent.Listen<GameEvents.ObtainFurnitureGroup>(e =>
        {
            UpdateFurnitureGroup(e.furnitureGroupId);
        });
    }

    public ZFurnitureGroupView GetGroupView(string name)
    {
        for (int i = 0; i < _groups.Count; ++i)
        {
            if (_groups[i].gameObject.name == name)
            {
                return _groups[i];
            }
        }
        Debug.LogFormat("can NOT find the furniture group ({0}).", name);
        return null;
    }

    public void SetData(ZRoomData data)
    {
        m_data = data;

        InitializeFurnitureGroups();
    }

    void InitializeFurnitureGroups()
    {
        foreach (var furnitureGroupData in m_data.furnitureGroups)
        {
            ZFurnitureGroupView furnitureGroupView = GetFurnitureGroupView(furnitureGroupData.id);
            if (furnitureGroupView != null)
            {
                furnitureGroupView.SetData(furnitureGroupData);  
            }
        }

        Singleton<ZEventManager>.Instance.Send(GameEvents.IsInMySweetHome.Create((isInMyHome, data) =>
            {
                if (!isInMyHome)
                {
                    HideAllUIs();
                }
            })
        );
    }

    public static ZRoomView LoadRoomView(ZRoomData roomData)
    {
        var path = roomData.entry.BgRes;
        GameObject prefab = Singleton<ZResourceManager>.Instance.CreateSync<GameObject>(path + "/" + PREFAB_NAME);

        if (prefab == null)
        {
            return null;
        }

        ZRoomView comp = prefab.GetOrAddComponent<ZRoomView>();
        comp.SetData(roomData);

        return comp;
    }

    public void SelectFurniture(ZFurnitureGroupView groupView)
    {
        foreach (ZFurnitureGroupView itemGroupView in _groups)
        {
            itemGroupView.SetSelected(itemGroupView == groupView);
        }

        GetEventComp().Send(GameEvents.HomeSelectFurnitureGroup.Create(groupView));
    }

    public void UpdateFurnitureGroups(ZFurnitureGroupView excluding)
    {
        foreach (var furnitureGroupData in m_data.furnitureGroups)
        {
            if (excluding != null && furnitureGroupData.id == excluding.GetData().id)
            {
                continue;
            }
            UpdateFurnitureGroup(furnitureGroupData.id);
        }
    }

    public void UpdateFurnitureGroup(int furnitureGroupId)
    {
        ZFurnitureGroupView furnitureGroupView = GetFurnitureGroupView(furnitureGroupId);
        if (furnitureGroupView != null)
        {
            furnitureGroupView.UpdateUI();
        }
    }

    private ZFurnitureGroupView GetFurnitureGroupView(int furnitureGroupId)
    {
        ZTableFurnitureGroup.Entry entry = ZTableManager.Instance.GetFurnitureGroupByID(furnitureGroupId);
        if (entry == null)
        {
            Debug.LogFormat("can NOT find the furniture group entry (id: {0}).", furnitureGroupId);
            return null;
        }

        return GetGroupView(entry.PositionParam);
    }

    public void HideAllUIs()
    {
        foreach (ZFurnitureGroupView itemGroupView in _groups)
        {
            itemGroupView.HideAllUIs();
        }
    }

    public void UpdateAllUIs()
    {
        foreach (ZFurnitureGroupView itemGroupView in _groups)
        {
            itemGroupView.UpdateUI();
        }
    }
}
