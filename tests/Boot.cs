using System;
using System.IO;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots what a test needs: an emptied scene with its own persistentDataPath, and the game's start.
/// </summary>
public static class Boot
{
    /// <summary>dir: a former test's folder to start again on its saves (a restart); null = a new one.</summary>
    public static string Fresh(string dir = null)
    {
        dir = dir ?? Path.Combine(Path.GetTempPath(), "zgame-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        EngineHost.Reset(dir);
        DG.Tweening.DOTween.Clear();
        UnityEngine.Random.InitState(0);
        SingletonState.applicationIsQuitting = false;
        AppStore.Store.paidPurchases.Clear();
        InitTask.initTasks.Clear();
        InitTask.doneCount = 0;
        InitTask.totalCount = 0;
        foreach (string name in new[] { "onProgresEvent", "onFinishEvent" })
            typeof(InitTask).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        typeof(ZMenuButtonManager).GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        ZTimeUtils.SyncServerTime(ZTimeUtils.GetLocalNowTime());
        return dir;
    }

    /// <summary>Starts ZGameRuntime as Player/ does and runs frames until loading has finished.</summary>
    public static ZGameRuntime Game(float maxSeconds = 30)
    {
        var runtime = new GameObject("ZGameRuntime").AddComponent<ZGameRuntime>();
        bool finished = false;
        InitTask.onFinishEvent += () => finished = true;
        Assert(EngineHost.RunUntil(() => finished, maxSeconds), "loading did not finish");
        EngineHost.Step();
        return runtime;
    }

    /// <summary>Starts the game server stand-in on a free loopback port as ZGameConfig's server.</summary>
    public static ZGameServer.GameServer Server()
    {
        var server = new ZGameServer.GameServer();
        server.Start(ZGameServer.GameServer.FreePort());
        Environment.SetEnvironmentVariable("ZGAME_SERVER", server.url);
        return server;
    }

    static void Assert(bool ok, string what)
    {
        if (!ok)
            throw new Exception(what);
    }
}
