/*
 * Boots the game in a cleared engine and checks its core paths: the loading order and progress
 * bar, a table reload when the AB test group changes, property events that replay the current
 * value, and the dialog stack under the back key. Each test records events into lists through a
 * throwaway probe object and compares them with the expected order. EngineHost advances frames, so
 * anything the game defers, such as destruction, delays or push-finish events, appears only after
 * Step, Run or RunUntil.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CoreTests
{
    /// <summary>
    /// A fresh GameObject per call, so each probe's handlers live and die with its own object.
    /// </summary>
    static ZGameEventComponent Probe() => new GameObject("probe").AddComponent<ZComponentBase>().GetEventComp();
    /// <summary>
    /// Names of the dialogs under the UI content root in sibling order, bottom first; the Where
    /// drops entries whose GameObject reads as destroyed through Unity's bool conversion.
    /// </summary>
    static string[] Stack() => ZUIManager.Instance.contentTrans.Cast<Transform>().Where(t => t.gameObject).Select(t => t.name).ToArray();

    [Fact]
    public void StartLoadsInOrderShowsProgressActivatesLogicsAndStartsSignIn()
    {
        Boot.Fresh();
        // Set to -1 so that the later check for 60 proves loading applied the quality setting.
        Application.targetFrameRate = -1;
        var sent = new List<string>();
        var ec = Probe();
        // Created by hand instead of through Boot.Game, so the listeners and the per-frame bar
        // sampling are attached before any frame runs.
        var runtime = new GameObject("ZGameRuntime").AddComponent<ZGameRuntime>();
        ec.Listen<GameEvents.LoadingFinish>(e => sent.Add("LoadingFinish"));
        ec.Listen<GameEvents.GameStart>(e => sent.Add("GameStart"));
        // Captures the progress label at the moment sign-in starts, so the expected entry also
        // proves the label read 100% by then.
        ec.Listen<GameEvents.StartLogin>(e => sent.Add("StartLogin " + runtime.loginDialog?.progressLabel.text));
        var bar = new List<float>();
        bool finished = false;
        InitTask.onFinishEvent += () => finished = true;
        Assert.True(EngineHost.RunUntil(() =>
        {
            if (!finished && runtime.loginDialog != null)
                bar.Add(runtime.loginDialog.progressBar.fillAmount);
            return finished;
        }, 30));

        // Bundles weigh 35 of 66; the bar only rises.
        Assert.Equal(35 / 66f, bar[0], 3);
        Assert.True(bar.Zip(bar.Skip(1), (a, b) => b >= a).All(up => up));
        Assert.Equal(new[] { "LoadingFinish", "StartLogin 100%", "GameStart" }, sent);
        Assert.Equal("Sunny House", ZLocalizationManager.Instance.Translate("TID_HOUSE_1"));
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<ZCommonPromptLayer>());
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<ZImagePromptLayer>());

        // The 27 logics are active and listen: ZGameLogic got the HighQuality setting at once.
        var logics = runtime.GetComponentsInChildren<ZLogicBase>(true);
        Assert.Equal(27, logics.Select(l => l.GetType()).Distinct().Count());
        Assert.All(logics, l => Assert.True(l.gameObject.activeSelf));
        Assert.Equal(60, Application.targetFrameRate);

        // The daily tasks were checked for refresh: the save holds the next midnight.
        long next = ZTimeUtils.LocalTimeToTimeStamp(DateTime.Now.Date.AddDays(1));
        // Searches the raw save text, so the key and the timestamp of the next local midnight must
        // be written exactly as concatenated here.
        Assert.Contains("\"nextDailyRefresh\":" + next, File.ReadAllText(ZUserDataLogic.SavePath));

        // The SDK's consent callback, with no loading step waiting on it, records the consent.
        runtime.OnGdprAgreed();
        Assert.Equal(1, PlayerPrefs.GetInt("zgr.gdpr.agreed"));
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void ChangingTheABTestGroupReloadsTablesResetsToolsAndTellsListeners()
    {
        Boot.Fresh();
        var runtime = Boot.Game();
        var chests = ZGameTableTools.GetDailyActivityChestItems();
        // Edits the loaded row so that the reload becomes visible: the handler below must read the
        // table's own text again.
        ZTableManager.Instance.GetStringByID("TID_ROOM_1").strCol[2] = "changed";
        int reloaded = 0;
        Probe().Listen<GameEvents.GroupTableReloaded>(e =>
        {
            reloaded++;
            // Asserted inside the handler, so the tables and the tool caches must already be
            // reloaded when the event is sent.
            Assert.Equal("Living Room", ZLocalizationManager.Instance.Translate("TID_ROOM_1"));
            Assert.NotSame(chests, ZGameTableTools.GetDailyActivityChestItems());
        });
        runtime.currentABTestGroup = 1;
        // Counted with no frame stepped: the setter reloads and notifies synchronously.
        Assert.Equal(1, reloaded);
        Assert.Equal(1, runtime.currentABTestGroup);
        Assert.Equal(12, ZTableManager.Instance.GetBoosterByID("pre_double_bomb").Price);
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
        settings.soundEnabled = true;
        // A destroyed listener's handlers are dropped.
        UnityEngine.Object.Destroy(probe.gameObject);
        // Destroy takes effect at the frame's end, so a step is needed before the probe's handler
        // is gone.
        EngineHost.Step();
        settings.soundEnabled = false;
        Assert.Equal(new[] { false, true }, sound);
    }

    [Fact]
    public void DialogsPushAndPopInOrderWithEventsAndBackKeyClosesTheTop()
    {
        Boot.Fresh();
        Boot.Game();
        var ui = ZUIManager.Instance;
        // ClearDialogs completes only after a frame, hence the step before checking for an empty
        // stack.
        ui.ClearDialogs();
        EngineHost.Step();
        Assert.Empty(Stack());
        var log = new List<string>();
        var ec = Probe();
        ec.Listen<ZUIEvents.DialogPush>(e => log.Add("push " + e.dialogName));
        ec.Listen<ZUIEvents.DialogPushFinish>(e => log.Add("finish " + e.dialogName));
        ec.Listen<ZUIEvents.DialogPop>(e => log.Add("pop " + e.dialogName));
        ec.Listen<GameEvents.GameAskForQuit>(e => log.Add("ask quit"));
        void Back()
        {
            EngineHost.PressKey(KeyCode.Escape);
            EngineHost.Step();
        }

        var first = ui.PushDialog("Main_Login_Dialog");
        ui.PushDialog("Main_Settings_Dialog");
        // Push-finish events arrive on the next frame, so both pushes are logged before either
        // finish.
        EngineHost.Step();
        // The back key closes the top dialog; with only the first one open it asks to quit.
        Back();
        Assert.Equal(new[] { "Main_Login_Dialog" }, Stack());
        Back();
        Assert.Equal(new[] { "push Main_Login_Dialog", "push Main_Settings_Dialog", "finish Main_Login_Dialog", "finish Main_Settings_Dialog",
            "pop Main_Settings_Dialog", "push Main_Android_Quit_Dialog", "ask quit" }, log);

        // A pop with a callback: the pop, then the callback; ClearDialogsTillLevel keeps the first n.
        log.Clear();
        ui.PushDialog("Main_Settings_Dialog");
        ui.PopDialog(first, () => log.Add("callback"));
        ui.PushDialog("Main_Login_Dialog");
        ui.ClearDialogsTillLevel(1);
        EngineHost.Step();
        Assert.Equal(new[] { "Main_Android_Quit_Dialog" }, Stack());
        // Traced: Settings goes onto Login and Quit, Login is popped from beneath it and then its
        // callback runs, Login is pushed again, and keeping one level pops Login, then Settings,
        // top down; neither of these gets a finish, because each was popped before a frame ran.
        Assert.Equal(new[] { "push Main_Settings_Dialog", "pop Main_Login_Dialog", "callback", "push Main_Login_Dialog", "pop Main_Login_Dialog", "pop Main_Settings_Dialog", "finish Main_Android_Quit_Dialog" }, log);
        Assert.Empty(EngineHost.exceptions);
    }
}
