/*
 * Acts as the game's singleton runtime. Awake fixes input and screen settings and registers the
 * GDPR callbacks. Start queues weighted InitTask steps in order: asset bundles, tables, saved user
 * data and settings, prompt layers, one inactive object per logic type, then funnel completion. It
 * runs these steps in a coroutine and feeds their progress to the login dialog. When loading
 * finishes, every logic object is activated and the login dialog starts authentication. The
 * runtime also holds the user data, the login and offline state, and the A/B test group that picks
 * the table folder.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using ZFramework;
using ZGame;
using ZMatch3;
using System.Collections.Generic;

public class ZGameRuntime : ZGameRuntimeBase<ZGameRuntime>
{
    /// <summary>
    /// PlayerPrefs key that OnGdprAgreed sets to 1.
    /// </summary>
    const string KEY_GDPR_AGREED = "zgr.gdpr.agreed";

    private ZUserData    _userData;

    /// <summary>
    /// Also names the table folder, as "Tables/" followed by this number, for the initial load and
    /// for every reload.
    /// </summary>
    int                 _currentABTestGroup = 0;
    public int currentABTestGroup
    {
        get { return _currentABTestGroup;  }
        set
        {
            // Runs only on an actual change: setting 0 to 2 reloads from "Tables/2", resets the
            // table tools cache and sends GroupTableReloaded, but setting 2 again does nothing.
            if(_currentABTestGroup != value)
            {
                _currentABTestGroup = value;
                Debug.LogWarning("TableManager ReloadTables " + _currentABTestGroup);
                ZTableManager.Instance.ReloadTables("Tables/" + _currentABTestGroup);
                ZGameTableTools.Reset();

                GetEventComp().Send(GameEvents.GroupTableReloaded.Create());
            }
        }
    }
    
    ZMainLoginDialog	        _loginDialog;
    public ZMainLoginDialog loginDialog { get { return _loginDialog; } }

    InitTask _gdprTask;

    public ZTableGameConfig.Entry GameConfig
    {
        // Always reads config entry ID 1, so it needs the tables to be loaded first.
        get { return ZTableManager.Instance.GetGameConfigByID(1); }
    }

    public ZUserData userData {
        get { return _userData; }
    }

    public bool hasLoggedIn
    {
        // The inverse of _isOffline, which starts true, so hasLoggedIn is false until something
        // sets it.
        get { return !_isOffline; }
        set { _isOffline = !value; }
    }

    bool _isOffline = true;
    public bool isOffline
    {
        get
        {
            // Combines device reachability with the login flag, so a logged-in user without
            // network counts as offline even though hasLoggedIn stays true.
            return (Application.internetReachability == NetworkReachability.NotReachable) || _isOffline;
        }
    }

    /// <summary>
    /// Queues one weight-1 step per logic type in list order; each step creates the logic's object
    /// inactive and records it in _logics for _OnLoadingFinished to activate.
    /// </summary>
    void AddLogicTasks() {
        List<System.Type> logicList = new List<System.Type>
        {
            typeof(ZUserDataLogic),
            typeof(ZGameLogic),
            typeof(ZLoginLogic),
            typeof(ZPurchaseLogic),
            typeof(ZBeginnerPackLogic),
            typeof(ZGameHomeLogic),
            typeof(ZEraseLogic),
            typeof(ZEraseGameLogic),
            typeof(ZSocialLogic),
            typeof(ZAudioLogic),
            typeof(ZPopDialogLogic),
            typeof(ZDailyTaskLogic),
            typeof(ZChestLogic),
            typeof(ZIntroLogic),
            typeof(ZRatingLogic),
            typeof(ZSevenDaysRewardLogic),
            typeof(ZStoryLogic),
            typeof(ZNotificationLogic),
            typeof(ZShareLogic),
            typeof(ZMailLogic),
            typeof(ZTakePhotoLogic),
            typeof(ZAccountLogic),
            typeof(ZMonthlySignInLogic),
            typeof(ZFunnelLogic),
            typeof(ZRoomChapterLogic),
            typeof(ZBiLogic),
            typeof(ZNewFeatureLogic),
        };

        // Each foreach iteration has its own loop variable in C# 5 and later, so every queued
        // lambda captures its own type.
        foreach (System.Type logic in logicList)
        {
            InitTask.AddTask((InitTask initTask) =>
            {
                AddLogicInactive(logic);
                initTask.Done();
            }, 1);
        }
    }

    #region Unity Event Functions

    void Awake() {

        // Only single touch, shaders compiled up front, and rotation limited to the two landscape
        // orientations.
        Input.multiTouchEnabled = false;
        Shader.WarmupAllShaders();

        Screen.orientation = ScreenOrientation.AutoRotation;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;

        if (Application.isEditor)
        {
            // Lets the editor keep running the game while its window is unfocused.
            Application.runInBackground = true;
        }

        // Registered in Awake, so the callbacks exist before Start queues any loading step.
        ZSDKManager.Instance.SetGdprCallbacks(OnGdprAgreed, OnGdprCancel, OnGdprOpenUlr);
    }

    void Start() {
        // The screen never dims while the game runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        ZMainThreadRunner.Instance.Init();

        if (Application.isEditor)
        {
            // In the editor Facebook starts without a result callback and the Adjust tracking
            // provider is not registered; on devices an init failure is only logged.
            ZSocialManagerFB.Instance.Init(null);
        }
        else
        {
            ZSocialManagerFB.Instance.Init((bool success) => {
                if (success)
                {
                    
                }
                else {
                    Debug.LogError("Facebook init failed");
                }
            });
            ZTrackingManager.Instance.RegisterAdjustProvider();
        }

        /* appLaunch have to be called after Singleton 
        // ZTrackingManager, ZSDKManager are initialized
        */
        ZFunnelLogic.appLaunch();
        ZFunnelLogic.startLoad();

        // The login dialog exists only when the active scene is "Main"; elsewhere _loginDialog
        // stays null and the progress and auth calls skip it.
        if (SceneManager.GetActiveScene().name == "Main")
        {
            CreateLoginDialog();
        }
        
        // 资源项。权重35，因为加载的文件比较多
        InitTask.AddTask((InitTask initTask) =>
        {
            // The step completes in the asset bundle manager's finish callback and reports that
            // manager's progress meanwhile.
            ZAssetBundleManager.Instance.Initialize(() =>
            {
                initTask.Done();
            }, (float progress) =>
            {
                initTask.SetProgress(progress);
            });
        }, 35);

        // 表格。权重为1，因为这一步的实际执行工作交由InitTask = 1的其他Step来处理
        InitTask.AddTask((InitTask initTask) =>
        {
            Debug.LogWarning("TableManager AddLoadTableTasks " + currentABTestGroup);
            // initTask is handed to the table manager instead of being completed here, so the
            // table manager decides when this step is done.
            ZTableManager.Instance.AddLoadTableTasks("Tables/" + currentABTestGroup, initTask);            
        }, 1);
        
        // Load UserData from last time
        InitTask.AddTask((InitTask initTask) =>
        {
            // Localization starts before settings because ZGameSettings.Init sets the current
            // language on it; user data starts fresh and is then filled from local storage.
            ZLocalizationManager.Instance.Init();
            ZGameSettings.Instance.Init();
            _userData = new ZUserData();
            ZUserDataLogic.LoadFromLocal(_userData);
            initTask.Done();
        }, 1);

        InitTask.AddTask((InitTask initTask) =>
        {
            ZUIManager.Instance.LoadPrefabToFront("Dialogs/Common_Prompt_Layer");
            ZUIManager.Instance.LoadPrefabToFront("Dialogs/Image_Prompt_Layer");
            InitNetwork();
            initTask.Done();
        }, 1);

        AddLogicTasks();

        InitTask.AddTask((InitTask initTask) =>
        {
            ZFunnelLogic.completeLoading();
            initTask.Done();
        }, 1);

        // Handlers are attached before the Execute coroutine starts, so no progress or finish
        // event is missed.
        InitTask.onProgresEvent += UpdateLoadingUI;
        InitTask.onFinishEvent += _OnLoadingFinished;
        StartCoroutine(InitTask.Execute());
    }

    void UpdateLoadingUI(float progress)
    {
        if (_loginDialog != null)
            _loginDialog.SetLoadingProgress(progress);
    }

    /// <summary>
    /// Pushes the login dialog and caches its ZMainLoginDialog component for progress and auth
    /// calls.
    /// </summary>
    public void CreateLoginDialog()
    {
        ZGameDialogBase dlgBase = ZUIManager.Instance.PushDialog("Main_Login_Dialog");
        _loginDialog = dlgBase.GetComponent<ZMainLoginDialog>();
    }

    public void DestroyLoginDialog()
    {
        if (_loginDialog != null)
        {
            // The reference is cleared after popping, so later progress updates and the finish
            // handler skip the dialog.
            ZUIManager.Instance.PopDialog(_loginDialog);
            _loginDialog = null;
        }
    }

    void _OnLoadingFinished()
    {
        foreach (var kvp in _logics)
        {
            // Logic objects were created inactive, so their Unity Awake and OnEnable run only now,
            // after tables and user data have loaded.
            kvp.Value.gameObject.SetActive(true);
        }

        GetEventComp().Send(GameEvents.LoadingFinish.Create());
        if(_loginDialog != null)
        {
            // Shows full progress before auth starts.
            _loginDialog.SetLoadingProgress(1.0f);
            _loginDialog.StartAuth();
        }

        // GameStart is sent only outside the editor.
        if(!Application.isEditor)
            GetEventComp().Send(GameEvents.GameStart.Create());

        // Runs after every other finish step; userData was created by the earlier load step.
        userData.dailyTaskData.CheckTaskRefresh();
    }

    void InitNetwork() { 
    }

    public void RateApp() { }

    /// <summary>
    /// The intro queries fall back when ZIntroLogic is absent: not running, group -1, or an error
    /// text.
    /// </summary>
    public bool IsIntroRunning() {
        var logic = GetLogic<ZIntroLogic>();
        if (logic == null) return false;
        return logic.IsIntroRunning();
    }

    public int GetIntroRunningGroup()
    {
        var logic = GetLogic<ZIntroLogic>();
        if (logic == null)
            return -1;
        return logic.GetRunningGroup();
    }

    public string GetIntroRunningStepName() {
        var logic = GetLogic<ZIntroLogic>();
        if (logic == null)
            return "Error intro logic is null";
        return logic.GetRunningStepName();
    }

    public bool IsIntroMaskActive() {
        var logic = GetLogic<ZIntroLogic>();
        if (logic == null) return false;
        return logic.IsMaskActive();
    }

    public bool IsIntroStepFinished(ZIntroManager.Group gp, string step)
    {
        // A finished group answers true without asking the logic; a missing logic also counts as
        // finished.
        if(ZIntroManager.Instance.IsGroupFinished(gp))
        {
            return true;
        }
        
        var logic = GetLogic<ZIntroLogic>();
        if (logic == null) return true;

        return logic.IsStepFinished(step);
    }

    #endregion

    void OnApplicationQuit()
    {

    }

    public void ConsolePrint(string key, string value)
    {
        // Sends a debug key and value pair as a DebugSetValue event.
        GetEventComp().Send(GameEvents.DebugSetValue.Create(key, value));
    }

    public void OnGdprAgreed()
    {
        PlayerPrefs.SetInt(KEY_GDPR_AGREED, 1);
        // _gdprTask, when a loading step waits on it, is cleared after Done so the same task
        // cannot be completed twice by this method.
        if (_gdprTask != null)
        {
            _gdprTask.Done();
            _gdprTask = null;
        }
        ZBiLogic.sendGdprProvisionBi("confirm");
    }
    public void OnGdprCancel()
    {
    }
    public void OnGdprOpenUlr()
    {
        // Only reports the policy link opening to BI.
        ZBiLogic.sendGdprProvisionBi("open_url");
    }

    private void ShowSystemGdpr()
    {
        // Looks up the localized title, body, policy link and accept text, then reports the show
        // action to BI.
        string strTitle = ZLocalizationManager.Instance.Translate("TID_UI_IMPORTANT_NEWS");
        string strBody = ZLocalizationManager.Instance.Translate("TID_UI_PRIVACY_UPDATA");
        string strUrl = ZLocalizationManager.Instance.Translate("TID_UI_PRIVACY_POLICY_URL");
        string strBtnRight = ZLocalizationManager.Instance.Translate("TID_UI_ACCEPT");
        string strBtnLeft = string.Empty;

        ZBiLogic.sendGdprProvisionBi("show");
    }
}
