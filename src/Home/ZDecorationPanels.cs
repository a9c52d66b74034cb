// Missing game code: the decoration panels shown over the room: buy a furniture group, choose its style.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A panel that animates in and out; hidden (inactive) at the end of its hide animation.</summary>
public class ZDecorationPanelBase : ZComponentBase
{
	public void PlayShowAnimation()
	{
		PlayAnimation("panel_show", null);
	}

	public void PlayHideAnimation(Action onHidden)
	{
		PlayAnimation("panel_hide", () =>
		{
			gameObject.SetActive(false);
			if (onHidden != null)
			{
				onHidden();
			}
		});
	}
}

/// <summary>Buy panel of an unlocked group: its price; confirm or cancel send TryBuyFurnitureGroup.</summary>
public class ZDecorationBuyPanel : ZDecorationPanelBase
{
	public Text titleLabel;
	public Text priceLabel;
	public GameObject coinIcon;
	public GameObject gemIcon;
	public Button btnConfirm;
	public Button btnCancel;

	ZFurnitureGroupView _view;

	void Awake()
	{
		btnConfirm.onClick.AddListener(() => Close(true));
		btnCancel.onClick.AddListener(() => Close(false));
	}

	public void initialize(ZFurnitureGroupView furnitureGroupView)
	{
		_view = furnitureGroupView;
		var entry = furnitureGroupView.GetData().entry;
		ZLocalizeLabel.SetText(titleLabel, entry.Title);
		priceLabel.text = entry.PriceNum.ToString();
		coinIcon.SetActive(entry.PriceType == 0);
		gemIcon.SetActive(entry.PriceType != 0);
	}

	void Close(bool confirmed)
	{
		if (_view == null)
		{
			return;
		}
		var view = _view;
		_view = null;
		PlayHideAnimation(null);
		GetEventComp().Send(GameEvents.TryBuyFurnitureGroup.Create(view, confirmed));
	}
}

/// <summary>
/// Style panel of a decorated group (prefab Main_Decoration_Select_Dialog_N for N styles): one
/// option per available style with its price or owned mark; choosing one previews it on the room
/// and its beauty change; confirm or cancel send FinishDecorationSelect.
/// </summary>
public class ZDecorationSelectPanel : ZDecorationPanelBase
{
	public Button[] options;
	public Text[] priceLabels;
	public GameObject[] coinIcons;
	public GameObject[] gemIcons;
	public GameObject[] ownedMarks;
	public GameObject[] selectedMarks;
	public Button btnConfirm;
	public Button btnCancel;

	ZFurnitureGroupView _view;
	List<int> _showIds;
	int _selected;

	void Awake()
	{
		for (int i = 0; i < options.Length; ++i)
		{
			int index = i;
			options[i].onClick.AddListener(() => Choose(index));
		}
		btnConfirm.onClick.AddListener(() => Close(true));
		btnCancel.onClick.AddListener(() => Close(false));
	}

	/// <summary>In first-set mode a style must be chosen, so there is no cancel.</summary>
	public void initialize(ZFurnitureGroupView furnitureGroupView, bool firstSet)
	{
		_view = furnitureGroupView;
		var data = furnitureGroupView.GetData();
		_showIds = data.availableSelectShowIds;
		btnCancel.gameObject.SetActive(!firstSet);
		for (int i = 0; i < options.Length; ++i)
		{
			bool used = i < _showIds.Count;
			options[i].gameObject.SetActive(used);
			if (!used)
			{
				continue;
			}
			int showId = _showIds[i];
			bool owned = data.hasOwnedSelectShowId(showId);
			bool gem = data.entry.GetShowPriceTypeByIndex(showId - 1) == 1;
			ownedMarks[i].SetActive(owned);
			coinIcons[i].SetActive(!owned && !gem);
			gemIcons[i].SetActive(!owned && gem);
			priceLabels[i].gameObject.SetActive(!owned);
			priceLabels[i].text = data.entry.GetShowPriceNumByIndex(showId - 1).ToString();
		}
		int current = data.selectShowIdInvalid ? _showIds[0] : data.selectShowId;
		Choose(Mathf.Max(0, _showIds.IndexOf(current)));
	}

	public void selectFurniture(ZTableFurniture.Entry furnitureEntry)
	{
		var data = _view.GetData();
		for (int i = 0; i < _showIds.Count; ++i)
		{
			var entry = data.getDecoratedFurnitureEntry(_showIds[i]);
			if (entry != null && entry.Id == furnitureEntry.Id)
			{
				Choose(i);
				return;
			}
		}
	}

	void Choose(int index)
	{
		if (_view == null || index >= _showIds.Count)
		{
			return;
		}
		_selected = _showIds[index];
		for (int i = 0; i < options.Length; ++i)
		{
			selectedMarks[i].SetActive(i == index);
		}
		_view.ShowStyle(_selected);
		var data = _view.GetData();
		var entry = data.getDecoratedFurnitureEntry(_selected);
		GetEventComp().Send(GameEvents.BeautyChangedDueToFurnitureGroupSelection.Create((entry != null ? entry.Beauty : 0) - data.beautyValue));
	}

	/// <summary>The logic hides the panel, or leaves it open when an unowned style cannot be paid.</summary>
	void Close(bool confirmed)
	{
		if (_view != null)
		{
			GetEventComp().Send(GameEvents.FinishDecorationSelect.Create(confirmed, _view, _selected, gameObject));
		}
	}
}
