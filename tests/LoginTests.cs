/*
 * These tests run sign-in against a local GameServer from Boot.Server; they read and edit its
 * records and config under lock. Each test instance gets its own server, a fresh save directory
 * and an empty _seen log. Start subscribes a test object to the sign-in, day-refresh, stability
 * and conflict events, logs short tags to _seen, and boots the game. Tests wait with WaitFor and
 * then inspect several things: the dialog stack by name, the version map stored in PlayerPrefs,
 * the save file, and the server's record for the user. Dispose restores network reachability and
 * stops the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZGameServer;
using LS = ZLoginLogic.LoginState;
using MR = ZUserVersionMap.RecordMergeResult;

/// <summary>Sign-in with the server stand-in on a free loopback port, the save's merge, and ZGameLogic's handlers.</summary>
public class LoginTests : IDisposable
{
    /// <summary>
    /// Field initialisers run in declaration order for each test instance, so the server is up
    /// before Boot.Fresh resets the game.
    /// </summary>
    readonly GameServer _server = Boot.Server();
    readonly List<string> _seen = new List<string>();
    /// <summary>
    /// The returned path is kept so that Boot.Fresh(_dir) can reboot onto the same local data,
    /// which the server-data test relies on.
    /// </summary>
    readonly string _dir = Boot.Fresh();
    /// <summary>
    /// This is set only by Start, so State and the event sends need Start to have run.
    /// </summary>
    ZGameEventComponent _ec;

    /// <summary>
    /// Reachability is reset here because the offline test sets it to NotReachable on the shared
    /// EngineHost.
    /// </summary>
    public void Dispose() { EngineHost.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; _server.Stop(); }

    /// <summary>Starts the game; a test object notes the events the jobs end in.</summary>
    void Start()
    {
        _ec = new GameObject("test").AddComponent<ZComponentBase>().GetEventComp();
        _ec.Listen<GameEvents.UserDataLoaded>(e => _seen.Add("loaded"));
        _ec.Listen<GameEvents.LoginFinished>(e => _seen.Add("finished"));
        _ec.Listen<GameEvents.NormalDayRefresh>(e => _seen.Add("day"));
        _ec.Listen<GameEvents.NormalDayNotRefreshWhenLogin>(e => _seen.Add("sameday"));
        _ec.Listen<GameEvents.UserDataStableFromServer>(e => _seen.Add("stable " + e.stable));
        _ec.Listen<GameEvents.ProcessConflict>(e => _seen.Add("conflict"));
        Boot.Game();
    }

    /// <summary>
    /// The value starts as an invalid state, -1, so if no handler answers the request, it matches
    /// no real LoginState.
    /// </summary>
    LS State() { var state = (LS)(-1); _ec.Send(GameEvents.GetLoginStatus.Create(s => state = s)); return state; }

    /// <summary>
    /// After the condition holds, one more step runs the work queued in that frame before the test
    /// asserts.
    /// </summary>
    static void WaitFor(Func<bool> cond) { Assert.True(EngineHost.RunUntil(cond, 20, true), "timed out"); EngineHost.Step(); }

    /// <summary>Signed in, and the upload of the kept save has landed (the local versions are the record's).</summary>
    void SignedIn() => WaitFor(() => State() == LS.LOGIN_SUCCESS && Record()["Data"].HasValues
        && PlayerPrefs.GetString(VerKey) == Record()["VerMap"].ToString(Newtonsoft.Json.Formatting.None));
    const string VerKey = "zam.version.map";
    static ZUserData User => ZGameRuntime.Instance.userData;
    static Transform Stack => ZUIManager.Instance.contentTrans;
    /// <summary>
    /// Dialogs lists the content stack's children bottom to top, and Top is the last child.
    /// </summary>
    static List<string> Dialogs() { var names = new List<string>(); foreach (Transform t in Stack) names.Add(t.name); return names; }
    static Transform Top() => Stack.GetChild(Stack.childCount - 1);
    static string Text(Transform root, string path) => root.Find(path).GetComponent<Text>().text;
    /// <summary>
    /// Press finds the button by a path relative to root and then steps one frame so its handler's
    /// effects show.
    /// </summary>
    static void Press(Transform root, string path) { root.Find(path).GetComponent<Button>().Press(); EngineHost.Step(); }
    static void Back() { EngineHost.PressKey(KeyCode.Escape); EngineHost.Step(); }
    static string Saved() => File.ReadAllText(ZUserDataLogic.SavePath);
    /// <summary>
    /// The record is copied into a JObject while the lock is held, so later reads do not race the
    /// server's updates.
    /// </summary>
    JObject Record() { lock (_server.records) return JObject.FromObject(_server.records[User.GetUserId()]); }

    [Fact]
    public void NewDeviceSignsInKeepsAndUploadsLocalData()
    {
        Start();
        SignedIn();
        Assert.Equal(new[] { "Main_Dialog" }, Dialogs());
        // On a first sign-in this is the order: load, finish, the day refresh, then stable data.
        Assert.Equal(new[] { "loaded", "finished", "day", "stable True" }, _seen);
        Assert.True(ZGameRuntime.Instance.hasLoggedIn);
        // The server held no record for this new user, so the local save is kept and uploaded at
        // data version 1.
        Assert.Equal(MR.UseLocal, ZAccountManager.Instance.lastTimeMergeResult);
        Assert.Equal("{\"data\":1}", PlayerPrefs.GetString(VerKey));
        Assert.Equal(User.GetLevel(), (int)Record()["Data"]["level"]);
        Assert.Contains("\"lastRefreshNormalTime\":" + User.lastRefreshNormalTime, Saved());

        // The day refreshes once a day: signing in again the same day does not.
        _seen.Clear();
        // Signing in again the same day logs "sameday" in place of "day".
        _ec.Send(GameEvents.StartLogin.Create());
        WaitFor(() => _seen.Contains("finished"));
        Assert.Equal(new[] { "loaded", "finished", "sameday", "stable True" }, _seen);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void ServerDataOfTheUserIsChosenAndReplacesTheLocalSave()
    {
        // Another device of this user has saved more progress on the server.
        Start();
        SignedIn();
        // Coins are added after sign-in so the local coin count differs from the server's 900
        // below.
        User.AddItem(ZUserData.ItemType.COIN, 50);
        string coins = User.GetCoins().ToString(), gems = User.GetGems().ToString();
        lock (_server.records)
        {
            var r = _server.records[User.GetUserId()];
            r.Data["level"] = 7; r.Data["coins"] = 900; r.Data["gems"] = 35;
            // The server record now claims level 7, 900 coins and 35 gems at data version 5, which
            // differs from the local map.
            r.VerMap["data"] = 5;
        }

        // This reboots onto the same local save and user, so the next sign-in finds the edited
        // record.
        Boot.Fresh(_dir);
        _seen.Clear();
        Start();
        WaitFor(() => Dialogs().Contains("Main_Data_Change_Dialog"));
        Assert.Equal(new[] { "Main_Dialog", "Main_Data_Change_Dialog" }, Dialogs());
        // While the player has not chosen, sign-in stays in CONNECTING.
        Assert.Equal(LS.CONNECTING, State());
        var change = Top();
        // The dialog shows local level, coins and gems first, then the server's level, coins,
        // gems, house, room and beauty.
        Assert.Equal(new[] { "1", coins, gems, "7", "900", "35", "Sunny House", "Living Room", "0" },
            "Local/Level Local/Coin Local/Gem Server/Level Server/Coin Server/Gem Server/House Server/Room Server/Beauty".Split(' ').Select(p => Text(change, p)));

        // Local, then cancel: back at the choice.
        Press(change, "Local");
        Assert.Equal(coins, Text(Top(), "Coin"));
        Press(Top(), "Cancel");
        Assert.Equal("Main_Data_Change_Dialog", Top().name);

        // Choosing Server opens a confirmation showing the server's coins; Confirm then replaces
        // the local data.
        Press(change, "Server");
        var confirm = Top();
        Assert.Equal("900", Text(confirm, "Coin"));
        Assert.Equal("Use this data? The other progress will be lost.", Text(confirm, "Content"));
        Press(confirm, "Confirm");
        EngineHost.Step();

        Assert.Equal(new[] { "Main_Dialog" }, Dialogs());
        Assert.Equal("900", Text(Top(), "UI/Coin/Value"));
        Assert.Contains("\"coins\":900", Saved());
        Assert.Equal(MR.UseServer, ZAccountManager.Instance.lastTimeMergeResult);
        // The local version map takes the server record's version 5.
        Assert.Equal("{\"data\":5}", PlayerPrefs.GetString(VerKey));
        // The server's save was uploaded before that day's refresh, so it refreshes now.
        Assert.Equal(new[] { "loaded", "loaded", "finished", "day", "stable True" }, _seen);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void UnreachableServerLeavesThePlayerOnTheLocalSave()
    {
        // ZGAME_SERVER points the game at a free port where nothing listens, so sign-in fails and
        // "stable False" is logged.
        Environment.SetEnvironmentVariable("ZGAME_SERVER", "http://127.0.0.1:" + GameServer.FreePort() + "/");
        Start();
        WaitFor(() => _seen.Contains("stable False"));
        Assert.Equal(LS.NOT_LOGIN, State());
        Assert.Equal(new[] { "Main_Dialog" }, Dialogs());
        // No merge is attempted, so the merge result stays None and the main dialog shows the
        // local coins.
        Assert.Equal(MR.None, ZAccountManager.Instance.lastTimeMergeResult);
        Assert.Equal(User.GetCoins().ToString(), Text(Top(), "UI/Coin/Value"));
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void LoginEnsureTokenSignsInOnceTheServerIsBackAndFacebookFailureSignsInAgain()
    {
        // The port is kept so the server can be restarted at the same address the game was given.
        int port = new Uri(_server.url).Port;
        _server.Stop();
        Start();
        WaitFor(() => _seen.Contains("stable False"));
        var token = new List<bool>();
        // While the server is down, the ensure callback answers false and the state stays
        // NOT_LOGIN.
        _ec.Send(GameEvents.LoginEnsureToken.Create(token.Add));
        WaitFor(() => token.Count == 1);
        Assert.Equal(LS.NOT_LOGIN, State());

        _server.Start(port);
        // With the server back, this send starts a sign-in at once, as the CONNECTING state right
        // after it shows.
        _ec.Send(GameEvents.LoginEnsureToken.Create(token.Add));
        Assert.Equal(LS.CONNECTING, State());
        SignedIn();
        // Once signed in, the ensure callback answers true.
        _ec.Send(GameEvents.LoginEnsureToken.Create(token.Add));
        Assert.Equal(new[] { false, true, true }, token);

        // This event drops the state back to CONNECTING. The game then signs in again, so
        // "finished" is logged a second time.
        _ec.Send(GameEvents.FacebookVerifiedFailed.Create());
        Assert.Equal(LS.CONNECTING, State());
        _ec.Send(GameEvents.LoginEnsureToken.Create(token.Add));
        SignedIn();
        Assert.Equal(new[] { false, true, true, true }, token);
        Assert.Equal(2, _seen.FindAll(s => s == "finished").Count);
    }

    [Fact]
    public void ServerConfigKeepsShopUrlAndAsksForUpdates()
    {
        // These config values make the server require version 5 and offer version 6. After sign-in
        // only the compulsory update dialog is shown, and the shop URL is kept in ZGameConfig.
        _server.config["googleplay_url"] = "market://details?id=test";
        _server.config["min_version"] = "5";
        _server.config["current_version"] = "6";
        Start();
        SignedIn();
        var front = ZUIManager.Instance.transform.Find("Front");
        Assert.Equal("market://details?id=test", ZGameConfig.ShopUpdateUrl);
        Assert.Null(front.Find("Main_Recommend_Update_Dialog"));
        Assert.Equal("A new version is required. Please update the game.", Text(front, "Main_Compel_Update_Dialog/Message"));

        Action<string, string> config = (min, cur) =>
            _ec.Send(GameEvents.ServerConfigUpdated.Create(new JSONObject("{\"min_version\":\"" + min + "\",\"current_version\":\"" + cur + "\"}")));
        config("4", "4");
        EngineHost.Step();
        Assert.Null(front.Find("Main_Recommend_Update_Dialog"));
        config("4", "5");
        EngineHost.Step();
        Press(front, "Main_Recommend_Update_Dialog/Later");
        Assert.Null(front.Find("Main_Recommend_Update_Dialog"));
    }

    [Fact]
    public void FrameRatesAndBackKeyAskForQuit()
    {
        ZIntroManager.Instance.FinishGroup(ZIntroManager.Group.Welcome);
        ZIntroManager.Instance.FinishGroup(ZIntroManager.Group.FirstFurniture);
        Start();
        SignedIn();
        // At home, vsync is off and the frame rate is 30. Starting a match raises it to 60, and
        // turning high quality off lowers it back to 30.
        _ec.Send(GameEvents.GameToHome.Create());
        Assert.Equal(new[] { 0, 30 }, new[] { QualitySettings.vSyncCount, Application.targetFrameRate });
        _ec.Send(GameEvents.EraseStartGame.Create());
        Assert.Equal(60, Application.targetFrameRate);
        _ec.Send(ZSettingEvents.HighQualityEnabled.Create(false));
        Assert.Equal(30, Application.targetFrameRate);

        // Escape over the main dialog pushes the quit dialog. No closes it without quitting; Yes
        // sets quitRequested.
        Back();
        Assert.Equal(new[] { "Main_Dialog", "Main_Android_Quit_Dialog" }, Dialogs());
        Assert.Equal("Do you want to quit the game?", Text(Top(), "Message"));
        Press(Top(), "No");
        Assert.Equal(new[] { "Main_Dialog" }, Dialogs());
        Assert.False(EngineHost.quitRequested);
        Back();
        Press(Top(), "Yes");
        Assert.True(EngineHost.quitRequested);
    }

    [Fact]
    public void OfflineCheckAndUserConflictSignInAgain()
    {
        // No network: the sign-in fails without reaching the server; the check answers offline after its dialog.
        EngineHost.internetReachability = NetworkReachability.NotReachable;
        Start();
        WaitFor(() => _seen.Contains("stable False"));
        // The server holds no record at all, which shows no request reached it.
        lock (_server.records) Assert.Empty(_server.records);
        bool? online = null;
        _ec.Send(GameEvents.CheckUserOffline.Create(ok => online = ok));
        // The offline check answers only after its dialog's button is pressed.
        Press(Top(), "One");
        Assert.False(online);

        EngineHost.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        _ec.Send(GameEvents.StartLogin.Create());
        SignedIn();
        _ec.Send(GameEvents.CheckUserOffline.Create(ok => online = ok));
        // Once signed in, the check answers true right away, with no dialog.
        Assert.True(online);

        // The quit dialog pushed here is gone after the conflict dialog opens: only the main
        // dialog and the message dialog remain.
        ZUIManager.Instance.PushDialog("Main_Android_Quit_Dialog");
        _ec.Send(GameEvents.ShowUserConflict.Create());
        EngineHost.Step();
        Assert.Equal(new[] { "Main_Dialog", "Common_Message_text_Dialog" }, Dialogs());
        var dlg = Top();
        Assert.Equal("Your account was signed in on another device.", Text(dlg, "Message"));
        Assert.Equal("Reconnect", Text(dlg, "One/Label"));
        // Reconnect sends ProcessConflict and signs in again, so "finished" is logged a second
        // time.
        Press(dlg, "One");
        Assert.Contains("conflict", _seen);
        SignedIn();
        Assert.Equal(new[] { "Main_Dialog" }, Dialogs());
        Assert.Equal(2, _seen.FindAll(s => s == "finished").Count);
    }

    [Fact]
    public void VersionMapDecidesWhichSaveIsKept()
    {
        Start();
        SignedIn();
        Assert.Equal(MR.UseLocal, ZAccountManager.Instance.lastTimeMergeResult);
        long coins = User.GetCoins();
        string uid = User.GetUserId();
        // The reply helper builds a server answer for this user with the given version map and
        // data.
        Func<string, string, JSONObject> reply = (verMap, data) =>
            new JSONObject("{\"User\":{\"Uid\":\"" + uid + "\",\"VerMap\":" + verMap + "},\"Data\":" + data + "}");
        string copy = User.ToJson().ToString();
        // copy is the local data before the +5 coins below; other is the same data but with 777
        // coins.
        var other = User.ToJson();
        other.SetField("coins", 777L);
        Func<bool> dialogOpen = () => Dialogs().Contains("Main_Data_Change_Dialog");

        // Same versions as the local data descends from: local kept and uploaded. Before that
        // upload's reply, a record holding the uploaded copy with new versions is no conflict either.
        _ec.Send(GameEvents.ServerUserDataGot.Create(true, reply("{\"data\":1}", other.ToString())));
        User.AddItem(ZUserData.ItemType.COIN, 5);
        _ec.Send(GameEvents.ServerUserDataGot.Create(true, reply("{\"data\":2}", copy)));
        EngineHost.Step();
        Assert.False(dialogOpen());
        Assert.Equal(coins += 5, User.GetCoins());
        // The record's data version reaches 3 here and 4 after the next kept upload, and the local
        // coins, including the +5, are what the server holds.
        WaitFor(() => (int)Record()["VerMap"]["data"] == 3);

        // Differing versions: the player chooses; local chosen is kept and uploaded.
        _ec.Send(GameEvents.ServerUserDataGot.Create(true, reply("{\"data\":9}", other.ToString())));
        EngineHost.Step();
        Assert.True(dialogOpen());
        Press(Top(), "Local");
        Press(Top(), "Confirm");
        EngineHost.Step();
        Assert.False(dialogOpen());
        Assert.Equal(MR.UseLocal, ZAccountManager.Instance.lastTimeMergeResult);
        WaitFor(() => (int)Record()["VerMap"]["data"] == 4);
        Assert.Equal(coins, (long)Record()["Data"]["coins"]);

        // Not a record: nothing decided, the data is not stable.
        _seen.Clear();
        // A reply with no User object only logs "stable False"; no dialog opens and the merge
        // result is not changed.
        _ec.Send(GameEvents.ServerUserDataGot.Create(true, new JSONObject("{\"Data\":{}}")));
        Assert.Equal(new[] { "stable False" }, _seen);

        // Switching to an already bound account takes the server's data without asking.
        var accounts = ZAccountManager.Instance;
        // The parse has to succeed before the diff, which then applies the parsed server data with
        // its 777 coins.
        Assert.True(accounts.ParseServerFile(reply("{\"data\":8}", other.ToString()), true));
        accounts.DiffLocalRemoteData(true);
        EngineHost.Step();
        Assert.False(dialogOpen());
        Assert.Equal(777, User.GetCoins());
        Assert.Equal(MR.UseServer, accounts.lastTimeMergeResult);
        Assert.Empty(EngineHost.exceptions);
    }
}
