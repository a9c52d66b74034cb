using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CoreTests
{
    static ZGameEventComponent Probe() => new GameObject("probe").AddComponent<ZComponentBase>().GetEventComp();
    static string[] Stack() => ZUIManager.Instance.contentTrans.Cast<Transform>().Where(t => t.gameObject).Select(t => t.name).ToArray();

    [Fact]
    public void StartLoadsInOrderShowsProgressActivatesLogicsAndStartsSignIn()
    {
        Boot.Fresh();
        Application.targetFrameRate = -1;
        var sent = new List<string>();
        string labelAtLogin = null;
        var ec = Probe();
        var runtime = new GameObject("ZGameRuntime").AddComponent<ZGameRuntime>();
        ec.Listen<GameEvents.LoadingFinish>(e => sent.Add("LoadingFinish"));
        ec.Listen<GameEvents.GameStart>(e => sent.Add("GameStart"));
        ec.Listen<GameEvents.StartLogin>(e => { sent.Add("StartLogin"); labelAtLogin ??= runtime.loginDialog?.progressLabel.text; });
        var bar = new List<float>();
        bool finished = false;
        InitTask.onFinishEvent += () => finished = true;
        Assert.True(EngineHost.RunUntil(() =>
        {
            if (!finished && runtime.loginDialog != null)
                bar.Add(runtime.loginDialog.progressBar.fillAmount);
            return finished;
        }, 30));

        // The login dialog shows the weighted progress rising step by step (bundles weigh 35 of 66); at the end 100%.
        Assert.Equal(35 / 66f, bar[0], 3);
        Assert.True(bar.Distinct().Count() > 25);
        Assert.True(bar.Zip(bar.Skip(1), (a, b) => b >= a).All(up => up));
        Assert.Equal(new[] { "LoadingFinish", "StartLogin", "GameStart" }, sent);
        Assert.Equal("100%", labelAtLogin);

        // Tables, localization, settings, user data and the front prompt layers are in place.
        Assert.Equal("Sunny House", ZLocalizationManager.Instance.Translate("TID_HOUSE_1"));
        Assert.NotNull(runtime.GameConfig);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<ZCommonPromptLayer>());
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<ZImagePromptLayer>());

        // The 27 logics are registered and active; their handlers listen (HighQuality set the frame rate).
        var logics = runtime.GetComponentsInChildren<ZLogicBase>(true);
        Assert.Equal(27, logics.Select(l => l.GetType()).Distinct().Count());
        foreach (var logic in logics)
        {
            Assert.True(logic.gameObject.activeSelf, logic.name);
            Assert.Same(logic, typeof(ZGameRuntime).GetMethod("GetLogic").MakeGenericMethod(logic.GetType()).Invoke(runtime, null));
        }
        Assert.Equal(60, Application.targetFrameRate);

        // The daily tasks were checked for refresh: the save holds the next midnight.
        long next = ZTimeUtils.LocalTimeToTimeStamp(DateTime.Now.Date.AddDays(1));
        Assert.Contains("\"nextDailyRefresh\":" + next, File.ReadAllText(ZUserDataLogic.SavePath));
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void ChangingTheABTestGroupReloadsTablesResetsToolsAndTellsListeners()
    {
        Boot.Fresh();
        var runtime = Boot.Game();
        int reloaded = 0;
        Probe().Listen<GameEvents.GroupTableReloaded>(e =>
        {
            reloaded++;
            Assert.Equal("Living Room", ZLocalizationManager.Instance.Translate("TID_ROOM_1"));
        });
        var chests = ZGameTableTools.GetDailyActivityChestItems();

        runtime.currentABTestGroup = 1;
        Assert.Equal(1, reloaded);
        Assert.NotSame(chests, ZGameTableTools.GetDailyActivityChestItems());
        Assert.Equal(chests.Select(c => c.Id), ZGameTableTools.GetDailyActivityChestItems().Select(c => c.Id));
        // Only group 0 ships: the first commit keeps the group at 0, so setting 0 changes nothing.
        Assert.Equal(0, runtime.currentABTestGroup);
        runtime.currentABTestGroup = 0;
        Assert.Equal(1, reloaded);
    }

    [Fact]
    public void PropertyListenerGetsTheCurrentValueAtOnceThenEachChange()
    {
        Boot.Fresh();
        Boot.Game();
        var settings = ZGameSettings.Instance;
        settings.soundEnabled = false;
        var sound = new List<bool>();
        var probe = Probe();
        probe.Listen<ZSettingEvents.SoundEnabled>(e => sound.Add(e.enabled));
        Assert.Equal(new[] { false }, sound);
        settings.soundEnabled = true;
        settings.soundEnabled = true;
        Assert.Equal(new[] { false, true, true }, sound);

        // ZGameLogic's HighQualityEnabled handler follows the setting.
        settings.highQualityEnabled = false;
        Assert.Equal(30, Application.targetFrameRate);
        settings.highQualityEnabled = true;
        Assert.Equal(60, Application.targetFrameRate);

        // A destroyed listener's handlers are dropped.
        UnityEngine.Object.Destroy(probe.gameObject);
        EngineHost.Step();
        settings.soundEnabled = false;
        Assert.Equal(3, sound.Count);
    }

    [Fact]
    public void DialogsPushAndPopInOrderWithEventsAndBackKeyClosesTheTop()
    {
        Boot.Fresh();
        Boot.Game();
        var ui = ZUIManager.Instance;
        ui.ClearDialogs();
        EngineHost.Step();
        Assert.Empty(Stack());
        var log = new List<string>();
        var ec = Probe();
        ec.Listen<ZUIEvents.DialogPush>(e => log.Add("push " + e.dialogName));
        ec.Listen<ZUIEvents.DialogPushFinish>(e => log.Add("finish " + e.dialogName));
        ec.Listen<ZUIEvents.DialogPop>(e => log.Add("pop " + e.dialogName));
        ec.Listen<GameEvents.GameAskForQuit>(e => log.Add("ask quit"));

        var first = ui.PushDialog("Main_Login_Dialog");
        ui.PushDialog("Main_Settings_Dialog");
        Assert.Equal(new[] { "push Main_Login_Dialog", "push Main_Settings_Dialog" }, log);
        EngineHost.Step();
        Assert.Equal(new[] { "Main_Login_Dialog", "Main_Settings_Dialog" }, Stack());
        Assert.Equal(new[] { "finish Main_Login_Dialog", "finish Main_Settings_Dialog" }, log.Skip(2));
        Assert.Null(ui.PushDialog("No_Such_Dialog"));

        // The back key closes the top dialog; with only the first one open it asks to quit.
        log.Clear();
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        Assert.Equal(new[] { "pop Main_Settings_Dialog" }, log);
        Assert.Equal(new[] { "Main_Login_Dialog" }, Stack());
        log.Clear();
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        Assert.Equal(new[] { "push Main_Android_Quit_Dialog", "ask quit" }, log);
        ui.PopDialog("Main_Android_Quit_Dialog");
        EngineHost.Step();

        // PopDialog with a callback: pop first, then the callback; by name pops the topmost of that name.
        log.Clear();
        ui.PushDialog("Main_Settings_Dialog");
        ui.PushDialog("Main_Settings_Dialog");
        ui.PopDialog(first, () => log.Add("callback"));
        ui.PopDialog("Main_Settings_Dialog");
        EngineHost.Step();
        Assert.Equal(new[] { "push Main_Settings_Dialog", "push Main_Settings_Dialog", "pop Main_Login_Dialog", "callback", "pop Main_Settings_Dialog", "finish Main_Settings_Dialog" }, log);
        Assert.Equal(new[] { "Main_Settings_Dialog" }, Stack());

        // ClearDialogsTillLevel keeps the first n.
        ui.PushDialog("Main_Login_Dialog");
        ui.PushDialog("Main_Login_Dialog");
        ui.ClearDialogsTillLevel(1);
        EngineHost.Step();
        Assert.Equal(new[] { "Main_Settings_Dialog" }, Stack());
        Assert.Empty(EngineHost.exceptions);
    }
}
