/*
 * Registers this logic's handlers on the shared event component for game-wide events: it sets the
 * frame rate when entering home or the erase game, runs the quit flow, shows update and network
 * dialogs, applies the quality setting, and decides the daily refresh after login. Most handlers
 * only touch Unity settings or the UI manager. The login handler also updates user data through
 * RefreshNormalDayChange. Update sends the Android back key to the UI manager each frame unless an
 * intro is running.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using ZGame;

public class ZGameLogic : ZLogicBase
{
	protected override void registerEvents()
	{
        var eventComp = GetEventComp();

        eventComp.Listen<GameEvents.GameToHome>( (evt) => {
            // vSync is turned off first because Unity ignores targetFrameRate while vSyncCount is
            // non-zero; home runs at 30 fps and the erase game below at 60.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 30;
            
        } );

        eventComp.Listen<GameEvents.EraseStartGame>( (evt) => {
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 60;
		} );

        eventComp.Listen<GameEvents.GameAskForQuit>( (evt) =>
        {
            ZUIManager.Instance.PushDialog("Main_Android_Quit_Dialog");
        } );

        eventComp.Listen<GameEvents.GameQuit>( (evt) =>
        {
            // The notification logic gets its pause handling before Application.Quit; GetLogic
            // returns null when that logic was never added, so the call is skipped.
            ZNotificationLogic logic = ZGameRuntime.Instance.GetLogic<ZNotificationLogic>();
            if(logic != null)   
                logic.OnApplicationPause(true);

            Application.Quit();
        } );

        eventComp.Listen<GameEvents.GameVersionUpdate>((evt) => {
            // A forced update shows the compulsory dialog and any other update shows the
            // recommended one, both loaded from the Dialogs/ prefab folder.
            var dlgName = evt.force ? "Main_Compel_Update_Dialog" : "Main_Recommend_Update_Dialog";
            ZUIManager.Instance.LoadPrefabToFront("Dialogs/" + dlgName);
        });

        eventComp.Listen<ZSettingEvents.HighQualityEnabled>((evt) =>
        {   
            // Only the frame rate changes here; vSyncCount keeps whatever the home or erase-game
            // handler last set.
            if (evt.enabled)
            {
                
                Application.targetFrameRate = 60;
            }
            else
            {
                
                Application.targetFrameRate = 30;
            }
            Debug.Log(string.Format("[ Game Quality ]: frameRate={0}"
                                    , Application.targetFrameRate));
        });

        eventComp.Listen<GameEvents.CheckUserOffline>((evt) =>
        {
            // A logged-in user gets true at once; otherwise the answer arrives later, as false,
            // when the one-button no-network dialog's callback fires.
            if (ZGameRuntime.Instance.hasLoggedIn)
            {
                evt.callback(true);
            }
            else
            {
                var dlg = ZCommonMessageDialog.Show(false, (int ret) => {                    
                    evt.callback(false);
                });
                dlg.titleBar.SetActive(false);
                ZLocalizeLabel.SetText(dlg.messageLabel, "TID_UI_NO_NETWORK_SYSTEM_DESC");
                ZLocalizeLabel.SetText(dlg.buttonOneLabel, "TID_UI_CONFIRM");
            }
        });

        eventComp.Listen<GameEvents.ShowUserConflict>((evt) =>
            {
                // All stacked dialogs are cleared so the conflict message sits alone; confirming
                // it sends ProcessConflict before StartLogin.
                ZUIManager.Instance.ClearDialogsTillLevel(1); // clear all
                var dlg = ZCommonMessageDialog.Show(false, (int ret) =>
                    {
                    eventComp.Send(GameEvents.ProcessConflict.Create());
                    eventComp.Send(GameEvents.StartLogin.Create());
                });
                dlg.titleBar.SetActive(false);
                ZLocalizeLabel.SetText(dlg.messageLabel, "TID_UI_OTHER_LOGIN");
                ZLocalizeLabel.SetText(dlg.buttonOneLabel, "TID_UI_RECONNECT");
            });

        eventComp.Listen<GameEvents.LoginFinished>((evt) =>
        {
            if (RefreshNormalDayChange())
            {
                eventComp.Send(GameEvents.NormalDayRefresh.Create());
            }
            else
            {
                eventComp.Send(GameEvents.NormalDayNotRefreshWhenLogin.Create());
            }
        });
    }

    /// <summary>
    /// Compares the stored date int with the date int of the current normal refresh time. On any
    /// difference it stores the new value and returns true, so a second call for the same refresh
    /// date returns false. For example, if the stored value belongs to an earlier day, the first
    /// login sends NormalDayRefresh and later logins that day send NormalDayNotRefreshWhenLogin.
    /// </summary>
    private bool RefreshNormalDayChange()
    {
        int oldTime = ZGameRuntime.Instance.userData.lastRefreshNormalTime;
        int newTime = ZTimeUtils.TimeToDateInt(ZTimeUtils.GetNormalRefreshTime());
        if (oldTime != newTime)
        {
            ZGameRuntime.Instance.userData.lastRefreshNormalTime = newTime;
            return true;
        }

        return false;
    }

    void Update()
    {
        // The back key is ignored for the whole intro, so the player cannot pop dialogs the intro
        // depends on.
        if(!ZGameRuntime.Instance.IsIntroRunning())
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {   // android back key
                ZUIManager.Instance.OnBackKey();
            }
        }
    }
}
