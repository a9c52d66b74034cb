/*
 * Checks room bundle downloads and the room list. Each test starts the game on a chosen network
 * reachability, waits for UserDataStableFromServer unless it is restarting, and then presses room
 * list buttons or sends room events. It reads the asset bundle task pool and the cached
 * room_3_1.json file. Of rooms 1 to 3, only room 3 needs a download. Dispose restores Wi-Fi and
 * OTA and stops the server after every test.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Room bundles and the room list, with the game server stand-in on a free loopback port.</summary>
public class RoomsTests : IDisposable
{
    /// <summary>
    /// The resource path of room 3's prefab, loaded from its bundle to compare object identity
    /// between room switches.
    /// </summary>
    const string Room3Asset = "Rooms/Room3/RoomDialog";
    const NetworkReachability Wifi = NetworkReachability.ReachableViaLocalAreaNetwork, Carrier = NetworkReachability.ReachableViaCarrierDataNetwork;
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets its own server, which
    /// Dispose stops.
    /// </summary>
    readonly ZGameServer.GameServer _server = Boot.Server();
    /// <summary>
    /// Set by Start from Boot.Fresh. A restart passes it back in so that saves and cached bundles
    /// under it carry over, and Cache builds its path from it.
    /// </summary>
    string _dir;

    /// <summary>
    /// Puts back the static reachability and useOTA values that tests change, so later tests start
    /// on Wi-Fi with OTA on.
    /// </summary>
    public void Dispose()
    {
        EngineHost.internetReachability = Wifi;
        ZOTAConfig.useOTA = true;
        _server.Stop();
    }

    static ZUserData User => Singleton<ZGameRuntime>.Instance.userData;
    static ZTableRoom.Entry Room(int id) => ZTableManager.Instance.GetRoomByID(id);
    static ZAssetBundleTaskPool Pool => ZAssetBundleManager.Instance.AssetBundleTaskPool;
    /// <summary>
    /// Working and waiting tasks together; a length of 0 means nothing is queued or downloading.
    /// </summary>
    static ZAssetBundleTask[] Tasks => Pool.GetWorkIngTaskList().Concat(Pool.GetWaitTaskList()).ToArray();
    static void Send(ZGameEvent e) => Singleton<ZEventManager>.Instance.Send(e);
    static ZMainDialog Home => Object.FindObjectOfType<ZMainDialog>();
    /// <summary>
    /// The name of the room view's first child: Sofa for room 1 and Bath for room 3 in these tests.
    /// </summary>
    static string ShownRoom => Home.GetComponentInChildren<ZRoomView>().transform.GetChild(0).name;
    static ZCommonPromptLayer Prompts => Object.FindObjectOfType<ZCommonPromptLayer>();
    string Cache => Path.Combine(_dir, "AssetBundles", "room_3_1.json");

    /// <summary>Starts the game with the intros done; a restart runs on _dir's saves and does not wait for the sign-in.</summary>
    void Start(NetworkReachability net, bool restart = false, Action beforeGame = null)
    {
        EngineHost.internetReachability = net;
        _dir = Boot.Fresh(restart ? _dir : null);
        foreach (ZIntroManager.Group g in Enum.GetValues(typeof(ZIntroManager.Group)))
            ZIntroManager.Instance.SetSaveBeforeFinish(g);
        bool stable = false;
        // The listener is registered before Boot.Game so that the first stable event from the
        // sign-in is not missed.
        new GameObject("probe").AddComponent<ZComponentBase>().GetEventComp().Listen<GameEvents.UserDataStableFromServer>(e => stable = true);
        beforeGame?.Invoke();
        Boot.Game();
        // On a restart the assertion passes without waiting. Otherwise RunUntil polls for up to 30
        // s.
        Assert.True(restart || EngineHost.RunUntil(() => stable, 30, true));
    }

    /// <summary>Unlocks rooms 2 and 3 (each unlock adds the room after the newest one).</summary>
    static void UnlockAll()
    {
        var house = User.ownedHouses.currentHouse;
        house.tryUnlockRoom();
        house.tryUnlockRoom();
    }

    static ZRoomChapterItem[] OpenList()
    {
        Home.btnRoomList.Press();
        return Object.FindObjectOfType<ZMainRoomChapterDialog>().GetComponentsInChildren<ZRoomChapterItem>();
    }

    static bool Loaded(int roomId)
    {
        // loaded.Value throws InvalidOperationException if the callback has not run during Send,
        // so the answer must come synchronously.
        bool? loaded = null;
        Send(GameEvents.CheckRoomIsLoad.Create(roomId, b => loaded = b));
        return loaded.Value;
    }

    static (ZAssetBundleTask task, bool need) State(int roomId)
    {
        (ZAssetBundleTask, bool) state = (null, false);
        Send(GameEvents.InitRoomDownloadState.Create(Room(roomId), (t, n) => state = (t, n)));
        return state;
    }

    /// <summary>
    /// The download counts as finished only when no task remains and the cache file exists, within
    /// 30 s.
    /// </summary>
    bool Downloaded() => EngineHost.RunUntil(() => Tasks.Length == 0 && File.Exists(Cache), 30, true);

    /// <summary>
    /// While locked, tapping room 3 opens nothing. After unlocking, an offline tap shows a tip, and
    /// on carrier data a confirm dialog appears: Left queues nothing, Right queues the download.
    /// Tapping while queued shows a tip. After the download, a tap closes the list and enters room
    /// 3.
    /// </summary>
    [Fact]
    public void DownloadFromRoomListAsksOnCarrierDataTipsOfflineAndWhileQueuedThenEntersTheRoom()
    {
        Start(Carrier);
        var rows = OpenList();
        Assert.Equal(new[] { false, true, true }, rows.Select(r => r.lockedMark.activeSelf));
        rows[2].button.Press();
        Assert.Null(Object.FindObjectOfType<ZCommonMessageDialog>());
        Object.FindObjectOfType<ZMainRoomChapterDialog>().btnClose.Press();
        EngineHost.Step();
        Assert.Null(Object.FindObjectOfType<ZMainRoomChapterDialog>());

        UnlockAll();
        rows = OpenList();
        Assert.All(rows, r => Assert.False(r.lockedMark.activeSelf));
        Assert.Equal(new[] { "Living Room", "Bedroom", "Bathroom" }, rows.Select(r => r.txtTitle.text));
        Assert.Equal(new[] { true, false, false }, rows.Select(r => r.currentMark.activeSelf));
        Assert.Equal(new[] { false, false, true }, rows.Select(r => r.newHint.activeSelf));
        Assert.Equal(new[] { false, false, true }, rows.Select(r => r.downloadMark.activeSelf));
        var row = rows[2];

        EngineHost.internetReachability = NetworkReachability.NotReachable;
        row.button.Press();
        Assert.Equal("No internet connection.", Prompts.promptTipLabel.text);
        Assert.Null(Object.FindObjectOfType<ZCommonMessageDialog>());

        // Carrier data: the confirm dialog; "no" queues nothing, "yes" the room's download.
        EngineHost.internetReachability = Carrier;
        // Left is tried first and must leave 0 tasks. Right then queues exactly 1.
        foreach (string answer in new[] { "Left", "Right" })
        {
            row.button.Press();
            var dlg = Object.FindObjectOfType<ZCommonMessageDialog>();
            Assert.Equal("Download this room over mobile data?", dlg.messageLabel.text);
            dlg.buttonTwo.transform.Find(answer).GetComponent<Button>().Press();
            EngineHost.Step();
            Assert.Equal(answer == "Left" ? 0 : 1, Tasks.Length);
        }
        // The task's UserData holds the same table entry object as GetRoomByID.
        Assert.Same(Room(3), Tasks[0].UserData);
        Assert.True(row.downloadingMark.activeSelf);
        Assert.False(row.downloadMark.activeSelf);

        row.button.Press();
        Assert.Equal("This room is already downloading.", Prompts.promptTipLabel.text);
        Assert.Single(Tasks);

        // Done: the row hears of it (marks off) and a tap enters the room, shown from the bundle.
        Assert.True(EngineHost.RunUntil(() => !row.downloadingMark.activeSelf, 30, true));
        Assert.False(row.downloadMark.activeSelf);
        row.button.Press();
        EngineHost.Step();
        Assert.Null(Object.FindObjectOfType<ZMainRoomChapterDialog>());
        Assert.Equal(3, User.ownedHouses.currentHouse.currentRoom.id);
        Assert.Equal("Bath", ShownRoom);
        Assert.Empty(EngineHost.exceptions);
    }

    /// <summary>
    /// Rooms 1 and 2 need nothing. Room 3 needs a download, and it reports its task both while the
    /// task waits and while it works. Once cached, room 3 reports (null, false).
    /// </summary>
    [Fact]
    public void InitRoomDownloadStateReportsTheWaitingOrWorkingTaskOrWhetherADownloadIsNeeded()
    {
        Start(Carrier);
        Assert.Equal((null, false), State(1));
        Assert.Equal((null, false), State(2));
        Assert.Equal((null, true), State(3));

        // On Wi-Fi a download is queued at once; the callback gets the task's serial id.
        EngineHost.internetReachability = Wifi;
        int serial = 0;
        // The callback receives an id that is later compared with the task's SerialId.
        Send(GameEvents.DownloadRoom.Create(-1, Room(3), id => serial = id));
        var waiting = Pool.GetWaitTaskList().Single();
        Assert.Equal((waiting, true), State(3));
        // After one Step the same task moves from the wait list to the working list.
        EngineHost.Step();
        Assert.Same(waiting, Pool.GetWorkIngTaskList().Single());
        Assert.Equal((waiting, true), State(3));

        Assert.True(Downloaded());
        Assert.Equal(waiting.SerialId, serial);
        Assert.Equal((null, false), State(3));
    }

    /// <summary>
    /// The sign-in event queues downloads only on Wi-Fi, and never twice for a room that already
    /// has a task or a cache file.
    /// </summary>
    [Fact]
    public void DataStableFromServerOnWifiQueuesEachRoomThatNeedsADownloadOnce()
    {
        // On carrier data nothing is queued, at the sign-in or later.
        Start(Carrier);
        Send(GameEvents.UserDataStableFromServer.Create(true));
        Assert.Empty(Tasks);

        // On Wi-Fi the sign-in queues the remote room; asking again, waiting or working, adds none.
        Start(Wifi);
        Assert.Same(Room(3), Tasks.Single().UserData);
        Send(GameEvents.UserDataStableFromServer.Create(true));
        // The event is sent once while the task waits and once after a Step has moved it to
        // working. Tasks stays at one.
        EngineHost.Step();
        Send(GameEvents.UserDataStableFromServer.Create(true));
        Assert.Single(Tasks);
        Assert.True(Downloaded());
        // After caching, a further sign-in event queues nothing.
        Send(GameEvents.UserDataStableFromServer.Create(true));
        Assert.Empty(Tasks);
    }

    /// <summary>
    /// Rooms 1 and 2 report loaded. Room 3 reports loaded only once its bundle is cached, or at
    /// once when useOTA is off.
    /// </summary>
    [Fact]
    public void CheckRoomIsLoadAnswersWhetherTheBundleIsCachedAndOpen()
    {
        Start(Carrier);
        Assert.True(Loaded(1));
        Assert.True(Loaded(2));
        Assert.False(Loaded(3));
        ZOTAConfig.useOTA = false;
        Assert.True(Loaded(3));
        ZOTAConfig.useOTA = true;

        // A failed download caches nothing; the row hears of it, and the next tap retries.
        string served = _server.assetFolder;
        // Pointing the server at a new empty folder makes room 3's download fail.
        _server.assetFolder = Directory.CreateDirectory(Path.Combine(_dir, "empty")).FullName;
        EngineHost.internetReachability = Wifi;
        UnlockAll();
        var row = OpenList()[2];
        row.button.Press();
        Assert.True(row.downloadingMark.activeSelf);
        Assert.True(EngineHost.RunUntil(() => !row.downloadingMark.activeSelf, 30, true));
        // After the failure the download mark is back on and no cache file exists.
        Assert.True(row.downloadMark.activeSelf);
        Assert.False(File.Exists(Cache));
        Assert.False(Loaded(3));

        _server.assetFolder = served;
        row.button.Press();
        Assert.True(Downloaded());
        Assert.True(Loaded(3));
    }

    [Fact]
    public void EnteringAnotherRoomReleasesThePreviousRoomsBundleAndUnusedAssets()
    {
        GameObject room1 = null;
        // beforeGame runs before Boot.Game, so room 1's prefab object is captured before any room
        // is entered.
        Start(Wifi, false, () => room1 = Resources.Load<GameObject>("Rooms/Room1/RoomDialog"));
        Assert.True(Downloaded());
        Assert.Same(room1, Resources.Load<GameObject>("Rooms/Room1/RoomDialog"));
        UnlockAll();

        OpenList()[2].button.Press();
        EngineHost.Step();
        Assert.Equal("Bath", ShownRoom);
        // Resources.Load now returns a different object, so room 1's loaded prefab was released on
        // entering room 3.
        Assert.NotSame(room1, Resources.Load<GameObject>("Rooms/Room1/RoomDialog"));
        var room3 = ZAssetBundleManager.Instance.LoadAsset(Room3Asset);

        OpenList()[2].button.Press();
        EngineHost.Step();
        // Entering the room that is already shown keeps the same loaded asset object.
        Assert.Same(room3, ZAssetBundleManager.Instance.LoadAsset(Room3Asset));

        OpenList()[0].button.Press();
        EngineHost.Step();
        Assert.Equal("Sofa", ShownRoom);
        // Going back to room 1 releases room 3's bundle, so loading the asset again yields a new
        // object.
        Assert.NotSame(room3, ZAssetBundleManager.Instance.LoadAsset(Room3Asset));
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void StartInARemoteRoomShowsItFromTheCacheElseFallsBackToTheFirstRoom()
    {
        Start(Wifi);
        Assert.True(Downloaded());
        UnlockAll();
        User.ownedHouses.setCurrentRoom(Room(3));

        // Restarting on carrier data with the cache in place shows Bath, with no download.
        Start(Carrier, true);
        Assert.Equal("Bath", ShownRoom);

        // Deleting the AssetBundles folder removes the cache. The next restart falls back to room
        // 1, both on screen and in the save.
        Directory.Delete(Path.GetDirectoryName(Cache), true);
        Start(Carrier, true);
        Assert.Equal("Sofa", ShownRoom);
        Assert.Equal(1, User.ownedHouses.currentHouse.currentRoom.id);
        Assert.Empty(EngineHost.exceptions);
    }
}
