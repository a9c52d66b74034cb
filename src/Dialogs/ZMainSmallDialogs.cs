// Missing game code: the small dialogs: login progress, waiting, energy details, GetMoney, data confirm.
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Main_Login_Dialog: the loading progress; StartAuth begins the sign-in.</summary>
public class ZMainLoginDialog : ZGameDialogBase
{
	public Image progressBar;
	public Text progressLabel;

	public void SetLoadingProgress(float progress)
	{
		progress = Mathf.Clamp01(progress);
		progressBar.fillAmount = progress;
		string text = Mathf.RoundToInt(progress * 100) + "%";
		if (progressLabel.text != text)
		{
			progressLabel.text = text;
			Debug.Log("ZMainLoginDialog: loading " + text);
		}
	}

	public void StartAuth()
	{
		Debug.Log("ZMainLoginDialog: loading finished, sign-in starts");
		GetEventComp().Send(GameEvents.StartLogin.Create());
	}
}

/// <summary>Main_Waiting_Dialog: shown while a room cannot be entered yet.</summary>
public class ZMainWaitingDialog : ZGameDialogBase
{
	public static void ShowWaiting(Action onShown)
	{
		Singleton<ZUIManager>.Instance.PushDialog("Main_Waiting_Dialog");
		if (onShown != null)
		{
			onShown();
		}
	}
}

/// <summary>Main_Energy_Details_Dailog: the energy the player has, out of the maximum.</summary>
public class ZMainEnergyDetailsDialog : ZGameDialogBase
{
	public Text energyLabel;
	public Button btnClose;

	void Awake()
	{
		btnClose.onClick.AddListener(OnClose);
	}

	public void Init()
	{
		var energy = Singleton<ZGameRuntime>.Instance.userData.energyData;
		energyLabel.text = energy.energy + " / " + energy.maxEnergy;
	}
}

/// <summary>Main_GetMoney: a one-time coin reward; claiming adds the coins with their fly animation.</summary>
public class GetMoney : ZGameDialogBase
{
	public Text amountLabel;
	public Button btnClaim;

	int _amount;

	void Awake()
	{
		btnClaim.onClick.AddListener(Claim);
	}

	public void Open(int amount)
	{
		_amount = amount;
		amountLabel.text = amount.ToString();
	}

	void Claim()
	{
		if (_amount > 0)
		{
			GetEventComp().Send(GameEvents.UserAddItemWithAnim.Create(ZUserData.ItemType.COIN, _amount, "get_money", btnClaim.transform.position));
			_amount = 0;
		}
		OnClose();
	}
}

/// <summary>Main_Data_Confirm_Dialog: confirms the save chosen in Main_Data_Change_Dialog.</summary>
public class ZMainDataConfirmDialog : ZGameDialogBase
{
	public Text txtContent;
	public Text txtLevel;
	public Text txtGem;
	public Text txtCoin;
	public Button btnConfirm;
	public Button btnCancel;

	bool _isLocal;
	Action<bool> _onConfirm;

	void Awake()
	{
		btnConfirm.onClick.AddListener(Confirm);
		btnCancel.onClick.AddListener(OnClose);
	}

	public void Init(ZUserData data, bool isLocal, Action<bool> onConfirm)
	{
		_isLocal = isLocal;
		_onConfirm = onConfirm;
		txtLevel.text = data.GetLevel().ToString();
		txtGem.text = data.GetGems().ToString();
		txtCoin.text = data.GetCoins().ToString();
	}

	void Confirm()
	{
		Singleton<ZUIManager>.Instance.PopDialog(this, () => _onConfirm(_isLocal));
	}
}
