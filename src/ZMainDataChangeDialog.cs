/*
 * Lets the player settle a save conflict. Local and server user data are shown side by side:
 * level, gems, coins, newest house and room, and beauty. A confirm dialog is then pushed for
 * whichever side is chosen. Once that is confirmed, the choice goes to the account manager as
 * UseLocal or UseServer and this dialog closes.
 */
using UnityEngine;
using EvlaTix;
using UnityEngine.UI;

public class ZMainDataChangeDialog : ZGameDialogBase {
    public Text txtLevelLocal;
    public Text txtGemLocal;
    public Text txtCoinLocal;
    public Text txtHouseLocal;
    public Text txtRoomLocal;
    public Text txtBeautyLocal;

    public Text txtLevelSvr;
    public Text txtGemSvr;
    public Text txtCoinSvr;
    public Text txtHouseSvr;
    public Text txtRoomSvr;
    public Text txtBeautySvr;

    /// <summary>
    /// Both records are kept so the choice handlers can pass the chosen one to the confirm dialog.
    /// </summary>
    ZUserData _localData;
    ZUserData _serverData;
    /// <summary>
    /// Must run before either choice button is used. Each record needs its newest house and newest
    /// room entries set.
    /// </summary>
    public void Init(ZUserData localData, ZUserData serverData)
    {
        this._localData = localData;
        this._serverData = serverData;
        txtLevelLocal.text = localData.GetLevel().ToString();
        txtGemLocal.text = localData.GetGems().ToString();
        txtCoinLocal.text = localData.GetCoins().ToString();
        ZLocalizeLabel.SetText(txtHouseLocal, localData.ownedHouses.newestHouse.entry.Title);
        ZLocalizeLabel.SetText(txtRoomLocal, localData.ownedHouses.newestRoom.entry.Title);
        txtBeautyLocal.text = localData.ownedHouses.beautyValue.ToString();

        txtLevelSvr.text = serverData.GetLevel().ToString();
        txtGemSvr.text = serverData.GetGems().ToString();
        txtCoinSvr.text = serverData.GetCoins().ToString();
        ZLocalizeLabel.SetText(txtHouseSvr, serverData.ownedHouses.newestHouse.entry.Title);
        ZLocalizeLabel.SetText(txtRoomSvr, serverData.ownedHouses.newestRoom.entry.Title);
        txtBeautySvr.text = serverData.ownedHouses.beautyValue.ToString();
    }

    public void OnChooseServer()
    {
        // The `as` cast gives null if the pushed dialog is not a ZMainDataConfirmDialog, and the
        // Init call would then throw.
        var confirmDlg = Singleton<ZUIManager>.Instance.PushDialog("Main_Data_Confirm_Dialog") as ZMainDataConfirmDialog;
        confirmDlg.Init(_serverData, false, OnConfirmCallback);
        ZLocalizeLabel.SetText(confirmDlg.txtContent, "TID_CODE_DATE_CHOOSE");
    }

    public void OnChooseLocal()
    {
        var confirmDlg = Singleton<ZUIManager>.Instance.PushDialog("Main_Data_Confirm_Dialog") as ZMainDataConfirmDialog;
        confirmDlg.Init(_localData, true, OnConfirmCallback);
        ZLocalizeLabel.SetText(confirmDlg.txtContent, "TID_CODE_DATE_CHOOSE");
    }

    /// <summary>
    /// true maps to UseLocal and false to UseServer. In both cases this dialog closes afterwards.
    /// </summary>
    void OnConfirmCallback(bool isLocal)
    {
        if (isLocal)
        {
            Singleton<ZAccountManager>.Instance.ProcessUserChoice(ZUserVersionMap.RecordMergeResult.UseLocal);
        }
        else
        {
            Singleton<ZAccountManager>.Instance.ProcessUserChoice(ZUserVersionMap.RecordMergeResult.UseServer);
        }
        OnClose();
    }
}
