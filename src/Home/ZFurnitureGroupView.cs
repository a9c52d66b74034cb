// Missing game code: one furniture group in a room prefab (named by its PositionParam): its styles, icon and tap.
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the decorated style (styles[selectShowId - 1]) and the group's icon: a lock while locked,
/// the price while it can be bought, a style hint while decorated without a style. A tap (the
/// object's Button) selects the group through the room view.
/// </summary>
public class ZFurnitureGroupView : ZComponentBase
{
	public GameObject lockedUI;
	public GameObject buyUI;
	public Text priceLabel;
	public GameObject coinIcon;
	public GameObject gemIcon;
	public GameObject chooseStyleUI;
	public GameObject selectedUI;
	/// <summary>One object per style, index = select show id - 1.</summary>
	public GameObject[] styles;

	ZRoomView _roomView;
	ZFurnitureGroupData _data;
	bool _uiHidden;

	void Awake()
	{
		GetComponent<Button>().onClick.AddListener(OnTap);
	}

	public void Init(ZRoomView roomView)
	{
		_roomView = roomView;
		SetSelected(false);
	}

	public void SetData(ZFurnitureGroupData data)
	{
		_data = data;
		UpdateDecoratedFurniture(null);
		UpdateUI();
	}

	public ZFurnitureGroupData GetData()
	{
		return _data;
	}

	void OnTap()
	{
		// Nothing to select while the room's UIs are hidden (photo mode, a friend's room).
		if (_data == null || _uiHidden || _roomView == null)
		{
			return;
		}
		_roomView.SelectFurniture(this);
	}

	public void SetSelected(bool selected)
	{
		selectedUI.SetActive(selected);
	}

	public void UpdateUI()
	{
		_uiHidden = false;
		if (_data == null)
		{
			return;
		}
		lockedUI.SetActive(_data.locked);
		buyUI.SetActive(_data.unlocked);
		chooseStyleUI.SetActive(_data.decorated && _data.selectShowIdInvalid);
		if (_data.unlocked)
		{
			var entry = _data.entry;
			priceLabel.text = entry.PriceNum.ToString();
			coinIcon.SetActive(entry.PriceType == 0);
			gemIcon.SetActive(entry.PriceType != 0);
		}
	}

	public void HideAllUIs()
	{
		_uiHidden = true;
		lockedUI.SetActive(false);
		buyUI.SetActive(false);
		chooseStyleUI.SetActive(false);
		SetSelected(false);
	}

	/// <summary>Shows the style the data holds (none until decorated with a style).</summary>
	public void UpdateDecoratedFurniture(Action onDone)
	{
		ShowStyle(_data != null && _data.decorated && !_data.selectShowIdInvalid ? _data.selectShowId : 0);
		if (onDone != null)
		{
			onDone();
		}
	}

	/// <summary>Shows one style (0: none) without changing the data; used to preview a choice.</summary>
	public void ShowStyle(int selectShowId)
	{
		for (int i = 0; i < styles.Length; ++i)
		{
			styles[i].SetActive(i == selectShowId - 1);
		}
	}

	/// <summary>After a style is set: this group and the groups it unlocked refresh.</summary>
	public void UpdateRoomView()
	{
		UpdateUI();
		if (_roomView != null)
		{
			_roomView.UpdateFurnitureGroups(this);
		}
	}

	public Vector3 GetIconWorldPos()
	{
		return transform.position;
	}

	public void PlayAppearFx()
	{
		PlayAnimation("fx_furniture_appear", null);
	}
}
