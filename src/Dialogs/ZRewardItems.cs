// Missing game code: rows and cards of the daily quest, level chest and beginner pack dialogs.
using System;
using EvlaTix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A level chest card: face down until picked. A tap on a face-down card (while no card is picked)
/// reveals a random reward of the chest on it and sends ChestReardPicked.
/// </summary>
public class ZChestCardItem : ZComponentBase
{
	public GameObject backRoot;
	public GameObject frontRoot;
	/// <summary>Shown on cards whose reward can still be bought with gems.</summary>
	public GameObject waitMark;
	public Image icon;
	public Text numLabel;
	public Button button;

	int _index;
	bool _claimed;

	void Awake()
	{
		button.onClick.AddListener(OnTap);
	}

	public void Init(int index)
	{
		_index = index;
	}

	public void SetNotClaimed()
	{
		_claimed = false;
		backRoot.SetActive(true);
		frontRoot.SetActive(false);
		waitMark.SetActive(false);
	}

	public void SetClaimed(EClaimedState state, ZTableItem.Entry item, int num)
	{
		_claimed = true;
		backRoot.SetActive(false);
		frontRoot.SetActive(true);
		waitMark.SetActive(state == EClaimedState.WaitClaimed);
		if (item != null)
		{
			icon.sprite = Singleton<ZResourceManager>.Instance.CreateSync<Sprite>(item.Icon);
		}
		numLabel.text = num.ToString();
		PlayAnimation(state == EClaimedState.WaitClaimed ? "UI_chest_wait" : "UI_chest_open", null);
	}

	void OnTap()
	{
		if (_claimed)
		{
			return;
		}
		var dialog = GetComponentInParent<ZMainChestOpenDialog>();
		if (dialog != null)
		{
			foreach (var card in dialog.cards)
			{
				if (card._claimed)
				{
					return;
				}
			}
		}
		var chest = ZTableManager.Instance.GetLevelChestByID(Singleton<ZGameRuntime>.Instance.GetLogic<ZChestLogic>().CurrentLevelChestId);
		int rewardIdx = Math.Min(2, (int)(ZRandom.NextDouble() * 3));
		SetClaimed(EClaimedState.Claimed, ZTableManager.Instance.GetItemByID(chest.GetItemIdByIndex(rewardIdx)), chest.GetItemNumByIndex(rewardIdx));
		GetEventComp().Send(GameEvents.ChestReardPicked.Create(rewardIdx, _index));
	}
}

/// <summary>
/// A daily quest row: name, progress, activity reward; claim when accomplished, go (DailyTaskFilter)
/// while not, a claimed mark once claimed.
/// </summary>
public class ZDailyTaskItem : ZComponentBase
{
	public Text txtName;
	public Text txtProgress;
	public Text txtActivity;
	public Button btnClaim;
	public Button btnGo;
	public GameObject claimedMark;

	ZTableDailyQuest.Entry _cfg;

	void Awake()
	{
		btnClaim.onClick.AddListener(() => GetEventComp().Send(GameEvents.ClaimDailyTask.Create(_cfg.Id)));
		btnGo.onClick.AddListener(() => GetEventComp().Send(GameEvents.DailyTaskFilter.Create(_cfg)));
	}

	public void Init(ZTableDailyQuest.Entry cfg)
	{
		_cfg = cfg;
		var data = Singleton<ZGameRuntime>.Instance.userData.dailyTaskData;
		bool claimed = data.IsDailyTaskClaimed(cfg.Id);
		bool done = data.IsDailyTaskAcommplished(cfg.Id);
		ZLocalizeLabel.SetText(txtName, cfg.Name, cfg.TaskPara);
		txtProgress.text = Math.Min(data.GetTaskProgress(cfg.Id), cfg.TaskPara) + "/" + cfg.TaskPara;
		txtActivity.text = cfg.RewardActivity.ToString();
		btnClaim.gameObject.SetActive(done && !claimed);
		btnGo.gameObject.SetActive(!done);
		claimedMark.SetActive(claimed);
	}
}

/// <summary>A beginner pack of the store: title, price and its boosters; buy starts the purchase.</summary>
public class ZBeginnerPackItem : ZComponentBase
{
	public Text txtTitle;
	public Text txtPrice;
	/// <summary>Holds a count label per booster, named as IapTableEntryExtension.ForAllBoosters names it.</summary>
	public Transform boosters;
	public Button btnBuy;

	ZTableIapStore.Entry _entry;
	string _source;

	void Awake()
	{
		btnBuy.onClick.AddListener(Buy);
	}

	public void Init(ZTableIapStore.Entry entry, string source)
	{
		_entry = entry;
		_source = source;
		ZLocalizeLabel.SetText(txtTitle, entry.Title);
		txtPrice.text = ZLocalizationManager.FormatDecimal(entry.Price);
		entry.ForAllBoosters((name, count) =>
		{
			var label = boosters.Find(name);
			if (label != null)
			{
				label.GetComponent<Text>().text = count.ToString();
				label.gameObject.SetActive(count > 0);
			}
		});
	}

	void Buy()
	{
		GetEventComp().Send(GameEvents.IAP_Purchase.Create(_entry.GetPlatformIdentifier(), _source));
	}
}
