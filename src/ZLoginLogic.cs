/*
 * Drives sign-in through the event component. A StartLogin event records the user id, asks the
 * social layer for its sign-in state, then StartLogin marks CONNECTING and requests IAP init and
 * local user data. Server data replies are parsed by ZAccountManager. A chosen profile marks
 * LOGIN_SUCCESS and sends UserDataStableFromServer, as does a failed fetch or parse. That event
 * answers and clears all callbacks queued by LoginEnsureToken with whether login succeeded, while
 * server config updates set the shop URL and may request a forced or suggested update.
 */
using System;
using UnityEngine;
using ZJson;

public class ZLoginLogic : ZLogicBase
{
	// Properties --------------------------------------------------------
    public enum LoginState
    {
        NOT_LOGIN,
        CONNECTING,
        LOGIN_SUCCESS
    }

    /// <summary>
    /// Starts as NOT_LOGIN, the enum's default value.
    /// </summary>
    LoginState _loginState;

	// 如果账号已经被绑定，就进行替换
	bool _switchAccountWhenAlreadyBind;

	// LoginEnsureToken's callbacks, answered when the sign-in under way ends
	Action<bool> _ensureTokenCallbacks;


    // Api ----------------------------------------------------------

    protected override void registerEvents ()
	{
        var eventComponent = GetEventComp();

		eventComponent.Listen<GameEvents.StartLogin>(evt =>
			{
                		Singleton<ZGameRuntime>.Instance.userData.SetUserId(ZUserData.UUID);
				TrySocialLogin();
			}
        );

		eventComponent.Listen<GameEvents.LoginEnsureToken>(evt =>
			{
			    // 成功才进行下面三步: 获取Token, login, 连接server
			    eventComponent.Send(GameEvents.SocialRetriveLogin.Create(((isSocialLogInOK) =>
			        {
			            // EnsureToken runs whatever the social result; the flag only chooses
			            // between Facebook and device sign-in.
			            EnsureToken(isSocialLogInOK, Singleton<ZGameRuntime>.Instance.userData.GetClientId(), evt.callback);
			        })));
			});

        eventComponent.Listen<GameEvents.UserDataLoaded>(evt =>
            {
                Singleton<ZGameRuntime>.Instance.DestroyLoginDialog();
            }
        );

        eventComponent.Listen<GameEvents.GetLoginStatus>(evt =>
            {
                // Answers synchronously with the current state.
                evt.callback(_loginState);
            }
        );

        eventComponent.Listen<GameEvents.UserProfileChosen>(evt =>
            {
                OnUserProfileChosen();

                // The state was just set to LOGIN_SUCCESS, so the callbacks queued in EnsureToken
                // receive true.
                eventComponent.Send(GameEvents.UserDataStableFromServer.Create(true));
            }
        );

        eventComponent.Listen<GameEvents.ServerUserDataGot>(evt =>
            {
                // OnServerDataGot returns false for a failed fetch or a rejected file, and only
                // then is the stable event sent here, answering waiters with false. On success the
                // answer waits for UserProfileChosen.
                var retry = !OnServerDataGot(evt.isSuccess, evt.jsonFile);
                if (retry)
                {
                    eventComponent.Send(GameEvents.UserDataStableFromServer.Create(false));
                }
            }
        );

        eventComponent.Listen<GameEvents.UserDataStableFromServer>(evt =>
            {
                // The delegate is detached before it is invoked. A callback that asks for a token
                // again therefore queues for the next sign-in instead of being cleared with this
                // batch.
                var callbacks = _ensureTokenCallbacks;
                _ensureTokenCallbacks = null;
                if (callbacks != null)
                {
                    callbacks(_loginState == LoginState.LOGIN_SUCCESS);
                }
            }
        );

        eventComponent.Listen<GameEvents.FacebookVerifiedFailed>(evt =>
            {
                // 注销账号，使用默认账号重新登录
                GetEventComp().Send(ZGameEventBase<GameEvents.SocialLogout>.Create());
                TrySocialLogin();
            }
        );

        eventComponent.Listen<GameEvents.ServerConfigUpdated>(evt =>
            {
                OnServerConfigUpdated(evt.config);
            }
        );
    }



    /// <summary>
    /// Each call asks the social layer afresh and starts a login with its answer, whatever the
    /// current state.
    /// </summary>
    void TrySocialLogin()
	{
		GetEventComp().Send (GameEvents.SocialRetriveLogin.Create ((socialLoginOK) =>
			{
                StartLogin(socialLoginOK, Singleton<ZGameRuntime>.Instance.userData.GetClientId());
            }
        ));
    }


    void EnsureToken(bool isSocialLogInOK, string deviceId, Action<bool> callback)
    {
        var tokenType = CredentialType.Device;
        var tokenUserID = string.Empty;
        if (isSocialLogInOK)
        {
            tokenType = CredentialType.Facebook;
        }

        if (tokenType == CredentialType.Facebook)
        {
            tokenUserID = Singleton<ZGameRuntime>.Instance.userData.FacebookId;
        }

        // Not signed in: sign in (unless a sign-in is under way) and answer when it ends.
        if (_loginState == LoginState.NOT_LOGIN)
        {
            StartLogin(isSocialLogInOK, deviceId);
        }
        // Unless the state is already LOGIN_SUCCESS, the callback joins the multicast delegate and
        // fires when UserDataStableFromServer arrives. Example: CONNECTING means it is queued
        // without a new login; NOT_LOGIN means StartLogin runs first and then it is queued.
        if (_loginState != LoginState.LOGIN_SUCCESS)
        {
            // Adding a null callback leaves the delegate unchanged.
            _ensureTokenCallbacks += callback;
        }
        else if (callback != null)
        {
            // This branch is only reached on success, so it always passes true.
            callback(_loginState == LoginState.LOGIN_SUCCESS);
        }
    }

	void StartLogin(bool isSocialLogInOK, string deviceId)
    {
		ZGameEventComponent ec = GetEventComp ();

		Debug.LogFormat ("LoginProcedure >> Login: start login clientId: {0}, isOk: {1}", deviceId, isSocialLogInOK);
        ec.Send(GameEvents.DebugSetValue.Create("login", "connecting"));
        ec.Send(GameEvents.DebugSetValue.Create("server", ZGameConfig.MainServer));

        // CONNECTING is set before the sends, so EnsureToken calls made meanwhile queue instead of
        // starting a second login.
        _loginState = LoginState.CONNECTING;

		// os login
		CredentialType credentialType = CredentialType.Device;
		string credentialUserID = string.Empty;
		if (isSocialLogInOK)
		{
			credentialType = CredentialType.Facebook;
		}

		if (credentialType == CredentialType.Facebook)
		{
			credentialUserID = Singleton<ZGameRuntime>.Instance.userData.FacebookId;
		}

        ec.Send(GameEvents.IAP_Init.Create(Singleton<ZGameRuntime>.Instance.userData.GetUserId()));

        // The state stays CONNECTING until UserProfileChosen or a failed ServerUserDataGot changes
        // it.
        ec.Send(ZGameEventBase<GameEvents.LoadLocalUserData>.Create ());
    }

    /// <summary>
    /// Returns true only when the fetch succeeded and ZAccountManager accepted the file.
    /// </summary>
    bool OnServerDataGot(bool isSuccess, JSONObject jsonFile)
    {
        ZGameEventComponent ec = GetEventComp();

        if (!isSuccess)
        {
            // A failed fetch resets to NOT_LOGIN, so the next EnsureToken starts a new login.
            _loginState = LoginState.NOT_LOGIN;
            ec.Send(GameEvents.DebugSetValue.Create("login", "failed"));
            return false;
        }

        Debug.LogWarningFormat("LoginProcedure >> server data got, state = {0}", _loginState);

        bool ret;

        // When the file is rejected, the state stays CONNECTING, so later EnsureToken calls queue
        // without starting a new login.
        if (Singleton<ZAccountManager>.Instance.ParseServerFile(jsonFile, _switchAccountWhenAlreadyBind))
        {
            Singleton<ZAccountManager>.Instance.DiffLocalRemoteData(_switchAccountWhenAlreadyBind);
            ret = true;

            // The replace flag is one-shot: it is cleared after the first accepted file, and then
            // the social sign-in is confirmed.
            if (_switchAccountWhenAlreadyBind)
            {
                _switchAccountWhenAlreadyBind = false;

                ec.Send(GameEvents.SocialConfirmLogIn.Create(true, "from_replacing"));
            }
        }
        else
        {
            ec.Send(GameEvents.DebugSetValue.Create("login", "invalid file"));
            ret = false;
        }

        return ret;
    }

    void OnServerConfigUpdated(JSONObject config)
    {
        if (config == null || !config.IsObject)
        {
            return;
        }

        string platform = ZPlatformUtils.Instance.GetPlatform();
        // Only the exact string "iOS" selects ios_url; every other platform reads googleplay_url.
        if (platform == "iOS")
        {
            config.GetFieldUnescape(ref ZGameConfig.ShopUpdateUrl, "ios_url", string.Empty);
        }
        else
        {
            config.GetFieldUnescape(ref ZGameConfig.ShopUpdateUrl, "googleplay_url", string.Empty);
        }

		Debug.LogFormat ("shop update url = {0}", ZGameConfig.ShopUpdateUrl);

        // 强制更新
        int forceInt = 0;
        string fVer = string.Empty;
        // A missing key or a non-integer string leaves the version at 0, which never exceeds
        // vCode.
        if (config.GetField(ref fVer, "min_version") && Int32.TryParse(fVer, out forceInt))
        {
			Debug.LogFormat("Force update version {0}", forceInt);
        }

        // 推荐更新
        int remindInt = 0;
        string rVer = string.Empty;
        if (config.GetField(ref rVer, "current_version") && Int32.TryParse(rVer, out remindInt))
        {
			Debug.LogFormat("Remaind update version {0}", remindInt);
        }

        // Example: min_version "5" against 4 sends a forced update. min_version "3" with
        // current_version "6" sends a suggested one. When both exceed 4, only the forced update is
        // sent.
        int vCode = 4;
        if (forceInt > vCode)
        {
            GetEventComp().Send(GameEvents.GameVersionUpdate.Create(true));
        }
        else if (remindInt > vCode)
        {
            GetEventComp().Send(GameEvents.GameVersionUpdate.Create(false));
        }
    }

    void OnUserProfileChosen()
    {
		Debug.LogFormat ("LoginProcedure >> OnUserProfileChosen");

        // hasLoggedIn is set together with the state and is not cleared anywhere in this class.
        _loginState = LoginState.LOGIN_SUCCESS;
		Singleton<ZGameRuntime>.Instance.hasLoggedIn = true;

        ZGameEventComponent ec = GetEventComp();

        ec.Send(GameEvents.DebugSetValue.Create("login", "success"));
        ec.Send(GameEvents.DebugSetValue.Create("user id", Singleton<ZGameRuntime>.Instance.userData.GetUserId()));

        ec.Send(ZGameEventBase<GameEvents.LoginFinished>.Create ());

        Singleton<ZSocialManagerFB>.Instance.Binding = false;
    }
}
