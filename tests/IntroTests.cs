/*
 * Tests the intro steps that guide a new player: the welcome and first furniture groups, each a
 * chain of steps started by home entries or dialog pushes. Tests drive them through game events
 * and taps on a step's mask, and read the state back from the runtime and ZIntroManager. Start
 * boots the game and a probe in the static rt and ec, so each call replaces what the helpers use.
 * Home waits until the first step runs. Passing an earlier save directory to Start restarts on the
 * same saved progress.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZMatch3;
using Group = ZIntroManager.Group;

public class IntroTests
{
    static ZGameRuntime rt;
    static ZGameEventComponent ec;
    static string Now => rt.GetIntroRunningStepName();
    static bool Running => rt.IsIntroRunning();
    static void Send(ZGameEvent e) => ec.Send(e);
    static void EnterHome() => Send(GameEvents.GoBackToMySweetHome.Create());
    static void ForceFinish() => Send(GameEvents.FteForceFinishAll.Create());
    /// <summary>
    /// Names of the UI stack's children in sibling order; the last one is the topmost dialog.
    /// </summary>
    static string[] Stack() => ZUIManager.Instance.contentTrans.Cast<Transform>().Where(t => t.gameObject).Select(t => t.name).ToArray();
    /// <summary>
    /// When several step objects share a name, the last one found is used.
    /// </summary>
    static ZIntroBase Step(string name) => Object.FindObjectsOfType<ZIntroBase>().Last(s => s.stepName == name);
    static ZIntroDialog Dialog(string step) => Step(step).GetComponentInChildren<ZIntroDialog>(true);
    /// <summary>
    /// A tap goes to the mask's click area, as a player's tap on the screen would.
    /// </summary>
    static void Tap(ZIntroDialog d) => d.GetComponent<ZIntroMask>().clickArea.Press();
    static string Tr(string tid) => ZLocalizationManager.Instance.Translate(tid);
    static ZFurnitureGroupView Sofa() => Object.FindObjectsOfType<ZFurnitureGroupView>().Single(v => v.name == "Sofa");

    static string Start(string dir = null)
    {
        dir = Boot.Fresh(dir);
        rt = Boot.Game();
        ec = new GameObject("probe").AddComponent<ZComponentBase>().GetEventComp();
        return dir;
    }

    /// <summary>Starts the game and runs until the welcome step shows on the home screen.</summary>
    static void Home()
    {
        Start();
        Assert.True(EngineHost.RunUntil(() => Running, 10));
    }

    [Fact]
    public void WelcomeIntroTypesItsMessageWaitsForTapsChainsStepsAndIsSavedForRestarts()
    {
        string dir = Start();
        var sent = new List<string>();
        ec.Listen<IntroEvents.Intro0_WelcomeFinished>(e => sent.Add("WelcomeFinished"));
        ec.Listen<GameEvents.FteEnd>(e => sent.Add("FteEnd " + e.fteId));

        // It waits for the main dialog's show animation (0.5 s).
        Assert.True(EngineHost.RunUntil(() => Stack().Contains("Main_Dialog"), 10));
        EngineHost.Run(0.4f);
        Assert.False(Running);
        // The 0.4 s and 0.3 s runs bracket the 0.5 s wait: the step is not running before it and
        // is running soon after.
        Assert.True(EngineHost.RunUntil(() => Running, 0.3f));
        Assert.Equal("welcome_0", Now);
        var d = Dialog("welcome_0");
        var ui = d.themeUIs[0];
        Assert.Equal("Lily", ui.title.text);

        // Samples the message over 25 frames while it types out; every sample must have as many
        // opening as closing color tags, so a tag is never shown half-typed.
        var shown = Enumerable.Range(0, 25).Select(_ => { EngineHost.Step(); return ui.msg.text; }).ToList();
        Assert.Contains("Welcome to your <color=#ff8a00>new</color>", shown);
        Assert.All(shown, t => Assert.Equal(Regex.Matches(t, "<color").Count, Regex.Matches(t, "</color>").Count));
        Assert.False(ui.tapContinue.activeSelf);

        // The first tap while typing shows the whole translated text and the continue hint but
        // keeps the step; the next tap moves on.
        Tap(d);
        Assert.Equal(Tr("TID_INTRO_WELCOME_0"), ui.msg.text);
        Assert.True(ui.tapContinue.activeSelf);
        Assert.Equal("welcome_0", Now);
        Tap(d);
        Assert.Equal("welcome_1", Now);
        Assert.True(EngineHost.RunUntil(() => ui.tapContinue.activeSelf, 5));
        // The last welcome step's tap ends the group: WelcomeFinished first, then FteEnd naming
        // the group.
        Tap(d);
        Assert.False(Running);
        Assert.Equal(new[] { "WelcomeFinished", "FteEnd Welcome" }, sent);

        // Restarting on the same save directory does not replay a finished group.
        Start(dir);
        Assert.True(EngineHost.RunUntil(() => Stack().Contains("Main_Dialog"), 10));
        EngineHost.Run(2);
        Assert.False(Running);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void StepsRunInOrderOneAtATimeAndTheFurnitureIntroEndsWhenFurnitureIsSet()
    {
        Home();
        var welcome0 = Step("welcome_0");
        welcome0.canRepeat = welcome0.saveStep = true;

        // The main dialog's push does not start the furniture intro while the welcome runs.
        EnterHome();
        EngineHost.Run(1);
        Assert.Equal("welcome_0", Now);

        // saveStep saves the group at once but it runs on; a canRepeat step is not recorded and runs again.
        Send(GameEvents.IntroEnable.Create(Group.FirstFurniture, false));
        ForceFinish();
        Assert.Equal(1, PlayerPrefs.GetInt("intro.finished.Welcome"));
        Assert.False(ZIntroManager.Instance.IsGroupFinished(Group.Welcome));
        Assert.False(rt.IsIntroStepFinished(Group.Welcome, "welcome_0"));
        EnterHome();
        Assert.True(EngineHost.RunUntil(() => Now == "welcome_0", 2));

        // finalStep ends the group: welcome_1 never runs.
        welcome0.canRepeat = false;
        welcome0.finalStep = true;
        ForceFinish();
        Assert.False(Running);
        Assert.True(ZIntroManager.Instance.IsGroupFinished(Group.Welcome));
        Send(GameEvents.IntroEnable.Create(Group.FirstFurniture, true));

        // A DialogPush step waits for DialogPushFinish; with dialogPushBegin it runs at the push.
        EnterHome();
        // The push itself starts nothing; ff_sofa starts one frame later, when the push finishes.
        Assert.False(Running);
        EngineHost.Step();
        Assert.Equal("ff_sofa", Now);
        // Clearing the running step lets the next entry start ff_sofa again, this time at the
        // push.
        Send(GameEvents.IntroPause.Create(true));
        Step("ff_sofa").dialogPushBegin = true;
        EnterHome();
        Assert.Equal("ff_sofa", Now);
        EngineHost.Run(1);

        // Another trigger or a tap on the dialog does not finish a step bound to a target.
        Send(GameEvents.ObtainFurniture.Create());
        var d = Dialog("ff_sofa");
        Tap(d);
        Assert.Equal("ff_sofa", Now);

        Sofa().GetComponent<Button>().Press();
        Assert.False(Running);
        Assert.True(rt.IsIntroStepFinished(Group.FirstFurniture, "ff_sofa"));
        // The coins let the buy panel's confirm go through; ff_buy starts at once and ends after
        // one frame.
        rt.userData.AddItem(ZUserData.ItemType.COIN, 500);
        Object.FindObjectOfType<ZDecorationBuyPanel>().btnConfirm.Press();
        Assert.Equal("ff_buy", Now);
        EngineHost.Step();
        Assert.False(Running);

        // The first furniture set (ZGH_FirstFurnitureSetInFurnitureGroup) starts the final step.
        string atFirstSet = null;
        var ended = new List<Group>();
        ec.Listen<GameEvents.ZGH_FirstFurnitureSetInFurnitureGroup>(e => atFirstSet = Now);
        ec.Listen<GameEvents.FteEnd>(e => ended.Add(e.fteId));
        // Confirming the select panel sets the first furniture, which starts ff_done; the next tap
        // ends the group with a single FteEnd.
        Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<ZDecorationSelectPanel>() != null, 5));
        Object.FindObjectOfType<ZDecorationSelectPanel>().btnConfirm.Press();
        Assert.True(EngineHost.RunUntil(() => atFirstSet != null, 5));
        Assert.Equal("ff_done", atFirstSet);
        Assert.True(EngineHost.RunUntil(() => d.themeUIs[0].tapContinue.activeSelf, 5));
        Tap(d);
        Assert.Equal(new[] { Group.FirstFurniture }, ended);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void PauseResumeEnableLoadAndForceFinish()
    {
        Home();
        var d = Dialog("welcome_0");
        // Pause keeps the step running but hides its dialog and mask; resume shows both again on
        // the same step.
        Send(GameEvents.IntroPause.Create());
        Assert.True(Running && !d.gameObject.activeSelf && !rt.IsIntroMaskActive());
        Send(GameEvents.IntroResume.Create());
        Assert.True(d.gameObject.activeSelf && rt.IsIntroMaskActive());
        Assert.Equal("welcome_0", Now);

        // IntroPause(clear) drops the step: the next home entry's push starts the furniture intro.
        Send(GameEvents.IntroPause.Create(true));
        Assert.False(Running);
        EnterHome();
        EngineHost.Run(1);
        Assert.Equal("ff_sofa", Now);

        // IntroEnable(false) pauses and drops the running step, and its group ignores triggers.
        Send(GameEvents.IntroEnable.Create(Group.FirstFurniture, false));
        // Disabling stops ff_sofa and hides its dialog; the home entry then runs the unfinished
        // welcome again.
        Assert.False(Running || Dialog("ff_sofa").gameObject.activeSelf);
        EnterHome();
        Assert.True(EngineHost.RunUntil(() => Running, 2));
        Assert.Equal("welcome_0", Now);

        // Each forced finish moves one step on; after welcome_1 the group is marked finished.
        ForceFinish();
        Assert.Equal("welcome_1", Now);
        ForceFinish();
        Assert.True(!Running && ZIntroManager.Instance.IsGroupFinished(Group.Welcome));

        // IntroLoad with true makes the finished welcome group play again from its first step at
        // the next home entry.
        Send(GameEvents.IntroLoad.Create(Group.Welcome, true));
        EnterHome();
        Assert.True(EngineHost.RunUntil(() => Running, 2));
        Assert.Equal("welcome_0", Now);
        // The replay's last step ends the intro.
        ForceFinish();
        ForceFinish();
        Assert.False(Running);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void IntroDialogPlacesHandArrowAndGuide()
    {
        Home();
        // Two forced finishes end the welcome, so the home entry after a frame starts ff_sofa.
        ForceFinish();
        ForceFinish();
        EnterHome();
        EngineHost.Step();
        var step = Step("ff_sofa");
        var d = Dialog("ff_sofa");
        var ui = d.themeUIs[0];
        var hand = d.hand.GetComponent<Animation>();
        var handRoot = d.handRoot.GetComponent<RectTransform>();
        var sofa = Sofa().GetComponent<RectTransform>();
        var canvas = ZUIManager.Instance.GetComponent<RectTransform>();
        // The sofa's position relative to the canvas, the base for the hand's expected anchored
        // position.
        Vector3 centre = sofa.position - canvas.position;

        // The hand: at the sofa's canvas rect centre + handPos, turned by handRotation, default pose then its gesture.
        Assert.True(d.handRoot.activeSelf && d.anmAvatar.IsPlaying("form_slow_appear") && hand.IsPlaying("hand_move_default"));
        EngineHost.Step();
        Assert.True(hand.IsPlaying("hand_move_up"));
        // The step turns the hand 30 degrees and offsets it 40 units down from the sofa's centre.
        Assert.Equal(30f, handRoot.eulerAngles.z, 3);
        Assert.Equal(new Vector2(centre.x, centre.y - 40), handRoot.anchoredPosition);

        // The right side mirrors the content and flips the pivot; the offset is a share of the canvas.
        Assert.True(ui.arrow.gameObject.activeSelf && d.GetComponent<ZIntroMask>().maskRoot.activeSelf);
        // The arrow sits at x = -120, and the guide node's y is a quarter of the canvas height
        // below centre.
        Assert.Equal(-120f, ui.arrow.anchoredPosition.x);
        Assert.Equal(new Vector3(-1, 1, 1), d.guideContent.transform.localScale);
        Assert.Equal(new Vector2(0.8f, 0.5f), d.guideContent.GetComponent<RectTransform>().pivot);
        Assert.Equal(new Vector2(0, canvas.rect.height * -0.25f), d.guideNode.GetComponent<RectTransform>().anchoredPosition);

        // Pause and resume lay the dialog out again, so the hand follows the moved sofa: centre +
        // (200, -100) + (0, -40). The arrow and guide stay hidden with their flags off.
        sofa.anchoredPosition += new Vector2(200, -100);
        step.showArrow = step.showGuide = false;
        Send(GameEvents.IntroPause.Create());
        Send(GameEvents.IntroResume.Create());
        Assert.Equal(new Vector2(centre.x + 200, centre.y - 140), handRoot.anchoredPosition);
        Assert.False(ui.arrow.gameObject.activeSelf || d.guideNode.activeSelf);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void CoordinateChecksQueriesAndTheBackKeyFollowTheRunningStep()
    {
        Home();
        var c = new[] { new ZCoordinate(2, 3), new ZCoordinate(5, 4), new ZCoordinate(6, 3), new ZCoordinate(2, 5) };
        // Each query answers through a callback; r starts false, so a query left unanswered reads
        // as invalid.
        bool One(ZCoordinate x) { bool r = false; Send(GameEvents.IsCoordValidInFTE.Create(x, v => r = v)); return r; }
        bool All(params ZCoordinate[] xs) { bool r = false; Send(GameEvents.IsCoordsValidInFTE.Create(xs.ToList(), v => r = v)); return r; }

        Assert.True(ZIntroManager.Instance.IsIntroRunning);
        Assert.Equal((int)Group.Welcome, rt.GetIntroRunningGroup());
        // A step with no coords allows every coordinate.
        Assert.True(One(c[2]));
        // The results fit a rectangle from (2, 3) that is 4 wide and 2 high, covering x 2 to 5 and
        // y 3 to 4: (6, 3) and (2, 5) fall outside.
        Step("welcome_0").coords = new List<Vector4> { new Vector4(2, 3, 4, 2) };
        Assert.Equal(new[] { true, true, false, false }, c.Select(One));
        // The list check holds only when every coordinate in it is valid.
        Assert.True(All(c[0], c[1]));
        Assert.False(All(c[0], c[2]));

        Send(GameEvents.ShowSettingDialog.Create());
        // While a step runs, Escape leaves the settings dialog open on top.
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Run(0.2f);
        Assert.Equal("Main_Settings_Dialog", Stack().Last());

        ForceFinish();
        ForceFinish();
        Assert.False(ZIntroManager.Instance.IsIntroRunning);
        // With no step running the group reads -1, every coordinate is valid again, and Escape
        // closes the settings dialog, leaving Main_Dialog on top.
        Assert.Equal(-1, rt.GetIntroRunningGroup());
        Assert.True(One(c[2]));
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Run(0.2f);
        Assert.Equal("Main_Dialog", Stack().Last());
        Assert.Empty(EngineHost.exceptions);
    }
}
