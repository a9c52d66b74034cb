// Missing game code: the home screen (Main_Dialog): the room, resource counters and the buttons that start the home jobs.
using UnityEngine;
using UnityEngine.UI;

public class ZMainDialog : ZGameMainDialog
{
	/// <summary>Parent of the decoration panels.</summary>
	public GameObject uiDecorationParent;
	public Transform roomParent;
	/// <summary>The counters and buttons, hidden in photo mode.</summary>
	public GameObject uiRoot;
	/// <summary>The buttons, hidden while a style panel is open (the counters stay: icons fly to them).</summary>
	public GameObject menuRoot;

	public Button btnSettings;
	public Button btnEnergy;
	public Button btnInbox;
	public Button btnRoomList;
	public Button btnPlay;
	public Button btnDailyQuest;
	public Button btnBeauty;
	public Button btnBeginnerPack;
	public Button btnPhoto;
	public Button btnClosePhoto;
	public GameObject mailDot;
	public GameObject newRoomHint;

	/// <summary>
	/// The loaded room view; SetRoom destroys it before loading the next one.
	/// </summary>
	ZRoomView _roomView;
	/// <summary>
	/// Set by ZGH_ProtectMainDialogFromInterrupting; while true, the taps wired through Bind are
	/// dropped.
	/// </summary>
	bool _protected;

	void Awake()
	{
		Bind(btnSettings, () => Send(GameEvents.ShowSettingDialog.Create()));
		Bind(btnEnergy, () => Send(GameEvents.ShowEnergyDialog.Create()));
		Bind(btnInbox, () => Send(GameEvents.MailShowDialog.Create()));
		Bind(btnRoomList, () => Send(GameEvents.ZGH_EnterMainRoomChapterDialog.Create(UserData.ownedHouses.currentHouse.currentRoom.id)));
		Bind(btnPlay, () => Send(GameEvents.ErasePrepare.Create(UserData.GetLevel())));
		Bind(btnDailyQuest, () => (Singleton<ZUIManager>.Instance.PushDialog("Main_Daily_Quest_Dialog") as ZMainDailyQuestDialog).Init());
		Bind(btnBeauty, () => (Singleton<ZUIManager>.Instance.PushDialog("Main_Beauty_Detail_Dialog") as ZMainBeautyDetailDialog).Init());
		Bind(btnBeginnerPack, () => (Singleton<ZUIManager>.Instance.PushDialog("Main_Beginner_Pack_Detail_Dialog") as ZMainBeginnerPackDetailDialog).Init());
		Bind(btnPhoto, EnterPhotoMode);
		// The close-photo button is wired directly, not through Bind, so it still works while
		// _protected is set. It stays hidden until photo mode starts.
		btnClosePhoto.onClick.AddListener(ExitPhotoMode);
		btnClosePhoto.gameObject.SetActive(false);
	}

	void Start()
	{
		var ec = GetEventComp();
		ec.Listen<GameEvents.ZGH_ProtectMainDialogFromInterrupting>(evt => _protected = evt.protect);
		// The buttons under menuRoot are hidden while the decoration select panel is visible and
		// shown again when it closes.
		ec.Listen<GameEvents.AdjustMainDialogUiAccordingToDecorationSelectPanelVisibility>(evt => menuRoot.SetActive(!evt.visible));
		ec.Listen<GameEvents.ZGH_NewRoomHintChanged>(evt => UpdateNewRoomHint());
		UpdateNewRoomHint();
		ZMenuButtonManager.Instance.Changed += OnMenuButtonChanged;
		// One call at start shows the inbox button and its dot as they are now, before any Changed
		// arrives.
		OnMenuButtonChanged(ZMenuButtonManager.MenuButtonId.MAIL);
		PlayAnimation("main_dialog_show", () => Send(GameEvents.RALVOBEX_AllMainDialogUiElementAnimationCompleted.Create()));
	}

	void OnDestroy()
	{
		// Unsubscribing stops the manager from calling back into the destroyed dialog; the
		// destroyed event is sent only if the event manager instance exists.
		ZMenuButtonManager.Instance.Changed -= OnMenuButtonChanged;
		var em = Singleton<ZEventManager>.Instance;
		if (em != null)
		{
			em.Send(GameEvents.ZGH_MainDialogDestroyed.Create());
		}
	}

	/// <summary>Loads the room's view (&lt;BgRes&gt;/RoomDialog) into the dialog, replacing the previous one.</summary>
	public ZRoomView SetRoom(ZRoomData roomData)
	{
		if (_roomView != null)
		{
			// If LoadRoomView returns null, the old view is already gone and the dialog is left
			// with no room view.
			Destroy(_roomView.gameObject);
		}
		_roomView = ZRoomView.LoadRoomView(roomData);
		if (_roomView != null)
		{
			// Passing false keeps the view's local position and scale under roomParent.
			_roomView.transform.SetParent(roomParent, false);
		}
		return _roomView;
	}

	void EnterPhotoMode()
	{
		Send(GameEvents.ZGH_EnterPhotoMode.Create());
		Send(GameEvents.HideAllRoomUis.Create());
		// Photo mode hides the counters and buttons and shows only the close button; ExitPhotoMode
		// undoes these steps in reverse order.
		uiRoot.SetActive(false);
		btnClosePhoto.gameObject.SetActive(true);
		Send(GameEvents.PhotoCloseButtonShowUp.Create());
	}

	void ExitPhotoMode()
	{
		btnClosePhoto.gameObject.SetActive(false);
		uiRoot.SetActive(true);
		Send(GameEvents.ZGH_ExitPhotoMode.Create());
		Send(GameEvents.UpdateAllRoomUis.Create());
	}

	void UpdateNewRoomHint()
	{
		// The hint state is answered through the callback, which shows or hides the marker.
		Send(GameEvents.ZGH_CheckNewRoomHint.Create(hint => newRoomHint.SetActive(hint.shouldShowHintInMainDialog())));
	}

	void OnMenuButtonChanged(ZMenuButtonManager.MenuButtonId id)
	{
		// Changes to other menu buttons are ignored, as are calls that arrive after Unity has
		// destroyed this dialog.
		if (id != ZMenuButtonManager.MenuButtonId.MAIL || this == null)
		{
			return;
		}
		btnInbox.gameObject.SetActive(ZMenuButtonManager.Instance.IsVisible(id));
		mailDot.SetActive(ZMenuButtonManager.Instance.HasNotify(id));
	}

	/// <summary>Taps are ignored while a purchase or a style change is in progress.</summary>
	void Bind(Button button, UnityEngine.Events.UnityAction action)
	{
		button.onClick.AddListener(() =>
		{
			// _protected is checked when the tap happens, not when the button is bound.
			if (!_protected)
			{
				action();
			}
		});
	}

	void Send(ZGameEvent evt)
	{
		GetEventComp().Send(evt);
	}

	static ZUserData UserData
	{
		// The runtime's userData is read fresh on every use rather than kept in a field.
		get { return Singleton<ZGameRuntime>.Instance.userData; }
	}
}
