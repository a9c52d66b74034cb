// The start: does the engine's part and no more. Starts the game server stand-in at the address
// that ZGameConfig.MainServer names, makes the scene "Main" active, creates the scene's one
// object, ZGameRuntime, and runs the player loop until Application.Quit() or the given number of
// seconds (default 20), paced in real time; the log goes to the console.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : 20f;
        new ZGameServer.GameServer().Start(new Uri(ZGameConfig.MainServer).Port);
        EngineHost.Reset(Application.persistentDataPath);
        new GameObject("ZGameRuntime").AddComponent<ZGameRuntime>();
        var clock = Stopwatch.StartNew();
        for (int frame = 1; frame <= seconds * 30 && !EngineHost.quitRequested; frame++)
        {
            EngineHost.Step();
            int wait = (int)(frame * 1000 / 30 - clock.ElapsedMilliseconds);
            if (wait > 0)
                Thread.Sleep(wait);
        }
        UnityEngine.Debug.Log(EngineHost.quitRequested ? "Application.Quit: the player loop ends" : "Time is up: the player loop ends");
        return 0;
    }
}
