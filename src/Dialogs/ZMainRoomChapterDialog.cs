// Missing game code: the room list (Main_Room_Chapter_Dialog): the house's rooms, their download state, entering one.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ZMainRoomChapterDialog : ZGameDialogBase
{
	/// <summary>Rooms a house can have (ZTableHouse.Entry.GetRoomByIndex answers 0 past the last).</summary>
	const int MAX_ROOMS = 10;

	public ZRoomChapterItem itemTemplate;
	public Button btnClose;

	readonly List<ZRoomChapterItem> _items = new List<ZRoomChapterItem>();

	void Awake()
	{
		btnClose.onClick.AddListener(OnClose);
	}

	/// <summary>One row per room of the current house; roomId is the room the player is in.</summary>
	public void Init(int roomId)
	{
		var house = Singleton<ZGameRuntime>.Instance.userData.ownedHouses.currentHouse;
		int newRoomId = -1;
		GetEventComp().Send(GameEvents.ZGH_CheckNewRoomHint.Create(hint =>
		{
			if (hint.shouldShowHintInRoomListDialog())
			{
				newRoomId = hint.getNewRoomIdInRoomListDialog();
			}
		}));
		for (int i = 0; i < MAX_ROOMS; ++i)
		{
			var entry = ZTableManager.Instance.GetRoomByID(house.entry.GetRoomByIndex(i));
			if (entry == null)
			{
				break;
			}
			var item = Instantiate(itemTemplate, itemTemplate.transform.parent);
			item.gameObject.SetActive(true);
			ZRoomData unlockedRoom;
			item.Init(this, entry, house.isRoomUnlocked(entry, out unlockedRoom), entry.Id == roomId, entry.Id == newRoomId);
			_items.Add(item);
		}
	}

	/// <summary>Makes the room current and enters home with it.</summary>
	public void EnterRoom(ZTableRoom.Entry entry)
	{
		Singleton<ZGameRuntime>.Instance.userData.ownedHouses.setCurrentRoom(entry);
		var ec = GetEventComp();
		ec.Send(GameEvents.ZGH_TryClearNewRoomHintWhenEnterRoom.Create(entry.Id));
		ec.Send(GameEvents.GoBackToMySweetHome.Create());
	}
}

/// <summary>
/// One room of the list: title, locked, current, new-room hint and download marks. A tap on an
/// unlocked room enters it once its bundle is loaded (CheckRoomIsLoad), else downloads it.
/// </summary>
public class ZRoomChapterItem : ZComponentBase
{
	public Text txtTitle;
	public GameObject lockedMark;
	public GameObject currentMark;
	public GameObject newHint;
	public GameObject downloadMark;
	public GameObject downloadingMark;
	public Button button;

	ZMainRoomChapterDialog _dialog;
	ZTableRoom.Entry _entry;
	bool _unlocked;
	ZAssetBundleTask _task;

	void Awake()
	{
		button.onClick.AddListener(OnTap);
		// A download confirmed in the carrier-data dialog is queued as that dialog closes.
		GetEventComp().Listen<ZUIEvents.DialogPop>(e => UpdateDownloadState());
	}

	public void Init(ZMainRoomChapterDialog dialog, ZTableRoom.Entry entry, bool unlocked, bool current, bool isNew)
	{
		_dialog = dialog;
		_entry = entry;
		_unlocked = unlocked;
		ZLocalizeLabel.SetText(txtTitle, entry.Title);
		lockedMark.SetActive(!unlocked);
		currentMark.SetActive(current);
		newHint.SetActive(isNew);
		UpdateDownloadState();
	}

	void UpdateDownloadState()
	{
		GetEventComp().Send(GameEvents.InitRoomDownloadState.Create(_entry, (task, needDownload) =>
		{
			_task = task;
			downloadMark.SetActive(needDownload && task == null);
			downloadingMark.SetActive(task != null);
		}));
	}

	void OnTap()
	{
		if (!_unlocked)
		{
			return;
		}
		var ec = GetEventComp();
		ec.Send(GameEvents.CheckRoomIsLoad.Create(_entry.Id, loaded =>
		{
			if (loaded)
			{
				_dialog.EnterRoom(_entry);
				return;
			}
			ec.Send(GameEvents.DownloadRoom.Create(_task != null ? _task.SerialId : -1, _entry, serialId =>
			{
				// -1: nothing to download, the room is local.
				if (serialId == -1)
				{
					_dialog.EnterRoom(_entry);
				}
				else if (this != null)
				{
					UpdateDownloadState();
				}
			}));
			if (this != null)
			{
				UpdateDownloadState();
			}
		}));
	}
}
