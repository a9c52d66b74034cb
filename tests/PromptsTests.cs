/*
 * Drives the prompt layer, image prompts, resource fly icons, screen and loading fades and message
 * dialogs through their game events and static Show helpers. The engine host is stepped in
 * simulated seconds, and each timing window is checked with one assertion just before its boundary
 * and one just after it. Each test restarts the game with Start and then reads the scene: label
 * texts, active flags, animation clips and positions, plus a sound log built from PlaySound
 * events. Every test ends by asserting that the engine host recorded no exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PromptsTests
{
    /// <summary>
    /// Each call creates a new scene object whose event component is used only to register
    /// listeners.
    /// </summary>
    static ZGameEventComponent Probe() => new GameObject("probe").AddComponent<ZComponentBase>().GetEventComp();
    static void Send(ZGameEvent e) => Singleton<ZEventManager>.Instance.Send(e);
    /// <summary>
    /// FindObjectOfType returns one ZCommonPromptLayer from the scene, and the tests read its tip,
    /// label and fade fields directly.
    /// </summary>
    static ZCommonPromptLayer Layer() => Object.FindObjectOfType<ZCommonPromptLayer>();
    /// <summary>
    /// Transform.Find returns null when the path is not under the main dialog, so a wrong path
    /// fails at the first member access.
    /// </summary>
    static Transform UI(string path) => Object.FindObjectOfType<ZMainDialog>().transform.Find(path);
    /// <summary>
    /// The tolerance is 0.01 units because tweened icons end only approximately on their target
    /// positions.
    /// </summary>
    static bool Near(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 0.01f;
    /// <summary>
    /// GetComponentsInChildren without includeInactive lists only active icons under the Fly child,
    /// so an icon that is deactivated or destroyed after landing drops out of the list.
    /// </summary>
    static List<ZFlyResIcon> Flying() => Layer().transform.Find("Fly").GetComponentsInChildren<ZFlyResIcon>().ToList();
    /// <summary>
    /// Returns a live list that the listener fills as PlaySound events arrive, so later assertions
    /// see every sound played after this call.
    /// </summary>
    static List<string> Sounds() { var s = new List<string>(); Probe().Listen<GameEvents.PlaySound>(e => s.Add(e.soundName)); return s; }
    static void Start() { Boot.Fresh(); Boot.Game(); }

    /// <summary>
    /// While the intro runs, a prompt shows no tip and plays no sound. Once the intro has ended, a
    /// prompt translates its key, plays ui_tips, pauses the intro once and starts form_tips_open.
    /// The intro resumes between 1.3 s and 1.5 s, and the tip is still shown at that point. By 2.5
    /// s the tip is hidden.
    /// </summary>
    [Fact]
    public void TipShowsPausesIntroResumesAfterOneAndHalfSecondsThenHides()
    {
        Start();
        var ec = Probe();
        var sounds = Sounds();
        int pauses = 0, resumes = 0;
        ec.Listen<GameEvents.IntroPause>(e => pauses++);
        ec.Listen<GameEvents.IntroResume>(e => resumes++);
        var layer = Layer();
        // The welcome intro runs on a new save.
        Assert.True(EngineHost.RunUntil(() => ZIntroManager.Instance.IsIntroRunning, 5));
        GameUtils.Prompt("TID_CODE_ENERGY_FULL");
        Assert.False(layer.tip.gameObject.activeSelf);
        Assert.Empty(sounds);
        // FteForceFinishAll is sent on every polled frame until the intro reports it has stopped,
        // allowing up to 5 s.
        Assert.True(EngineHost.RunUntil(() =>
        {
            Send(GameEvents.FteForceFinishAll.Create());
            return !ZIntroManager.Instance.IsIntroRunning;
        }, 5));

        GameUtils.Prompt("TID_CODE_ENERGY_FULL");
        Assert.Equal("Your energy is full!", layer.promptTipLabel.text);
        Assert.True(sounds.SequenceEqual(new[] { "ui_tips" }) && pauses == 1);
        // One Step lets the layer start its open clip before IsPlaying is checked.
        EngineHost.Step();
        Assert.True(layer.GetComponent<Animation>().IsPlaying("form_tips_open"));
        // The 1.3 s and 0.2 s runs bracket the 1.5 s resume: there are no resumes at 1.3 s and
        // exactly one at 1.5 s.
        EngineHost.Run(1.3f);
        Assert.Equal(0, resumes);
        EngineHost.Run(0.2f);
        Assert.True(resumes == 1 && layer.tip.gameObject.activeSelf);
        // The tip is hidden at 2.5 s in total, one second after the resume.
        EngineHost.Run(1f);
        Assert.False(layer.tip.gameObject.activeSelf);

        // A new tip completes the running one (its resume fires) and shows its own text as given.
        GameUtils.Prompt("first");
        // 0.5 s is well before the first tip's own 1.5 s resume. The count of 2 therefore comes
        // from the second prompt completing the first one.
        EngineHost.Run(0.5f);
        GameUtils.Prompt("second");
        Assert.True(resumes == 2 && layer.promptTipLabel.text == "second" && layer.tip.gameObject.activeSelf);

        // CloseTip hides it at once and never resumes the intro.
        Send(GameEvents.CloseTip.Create());
        Assert.False(layer.tip.gameObject.activeSelf);
        // 3 s is longer than any resume delay of the closed tip, so a count still at 2 shows that
        // nothing fired late.
        EngineHost.Run(3);
        Assert.Equal(2, resumes);
        Assert.Empty(EngineHost.exceptions);
    }

    /// <summary>
    /// Two queued texts are shown one at a time. After a Step only the first text is up,
    /// translated. Its callback fires between 1.9 s and 2.1 s, and the label then switches to the
    /// second text. After the last callback the label is hidden.
    /// </summary>
    [Fact]
    public void PromptTextsShowOneAtATimeEachCallbackAfterItsText()
    {
        Start();
        var label = Layer().promptLabel;
        var done = new List<string>();
        // The callback is done.Add, so done records whatever each text passes back. The assertions
        // show that this is the key as sent, not the translated text.
        Send(GameEvents.PromptShowText.Create("TID_CODE_ENERGY_FULL", done.Add));
        Send(GameEvents.PromptShowText.Create("second", done.Add));
        EngineHost.Step();
        Assert.True(label.gameObject.activeSelf && label.text == "Your energy is full!");
        EngineHost.Run(1.9f);
        Assert.Empty(done);
        EngineHost.Run(0.2f);
        Assert.Equal(new[] { "TID_CODE_ENERGY_FULL" }, done);
        Assert.Equal("second", label.text);
        EngineHost.Run(2.1f);
        Assert.Equal(new[] { "TID_CODE_ENERGY_FULL", "second" }, done);
        Assert.False(label.gameObject.activeSelf);
        Assert.Empty(EngineHost.exceptions);
    }

    /// <summary>
    /// A coin add with animation spawns one fly icon at the given start, labelled with the amount.
    /// The icon has moved by 0.8 s and sits on the counter by 1.3 s. The counter text changes only
    /// after the icon arrives, and the icon is gone 0.6 s later. The sounds are ui_coin, then
    /// ui_coin_fly, then a second ui_coin.
    /// </summary>
    [Fact]
    public void CoinAddedWithAnimFliesToTheCoinCounterWhichThenShowsTheSave()
    {
        Start();
        var sounds = Sounds();
        var coin = UI("UI/Coin");
        var label = coin.Find("Value").GetComponent<Text>();
        long before = ZGameRuntime.Instance.userData.GetCoins();
        Assert.Equal(before.ToString(), label.text);
        var from = new Vector3(200, -300, 0);

        Send(GameEvents.UserAddItemWithAnim.Create(ZUserData.ItemType.COIN, 50, "test", from));
        var icon = Assert.Single(Flying());
        Assert.Equal("50", icon.countLabel.text);
        Assert.Equal(from, icon.transform.position);
        EngineHost.Step();
        Assert.True(icon.GetComponent<Animation>().IsPlaying("fx_add_coin_appear"));
        EngineHost.Run(0.8f);
        Assert.NotEqual(from, icon.transform.position);
        // Mid-flight the counter still shows the old total: the label is updated on arrival, not
        // when the event is sent.
        Assert.Equal(before.ToString(), label.text);
        EngineHost.Run(0.5f);
        Assert.True(Near(coin.position, icon.transform.position));
        Assert.Equal(new[] { "ui_coin", "ui_coin_fly", "ui_coin" }, sounds);
        Assert.Equal((before + 50).ToString(), label.text);
        EngineHost.Run(0.6f);
        Assert.Empty(Flying());
        Assert.Empty(EngineHost.exceptions);
    }

    /// <summary>
    /// done counts every onFinish call. It reaches 2 after the two immediate finishes, 3 when the
    /// gem flight lands, 4 for the reversed flight and 5 for the energy booster flight.
    /// </summary>
    [Fact]
    public void FlyPicksTheLastActiveTargetReversesAndFinishesAtOnceWithoutItemOrTarget()
    {
        Start();
        int done = 0;
        // Every flight uses an amount of 1 and the shared done counter. curveType is set on the
        // created event before it is sent, and it defaults to Curve.
        void Fly(int id, Vector3 from, bool reverse, FlyCurveType curve = FlyCurveType.Curve)
        {
            var e = GameEvents.FlyUserResourceAnim.Create(id, from, 1, () => done++, reverse);
            e.curveType = curve;
            Send(e);
        }
        // Unknown item, and furniture with no furniture target on screen: onFinish at once.
        Fly(999, Vector3.zero, false);
        Fly(1001, Vector3.zero, false);
        Assert.Equal(2, done);
        Assert.Empty(Flying());

        // Two more gem targets after the main dialog's: the inactive last one is skipped.
        var second = new GameObject("Gem2").AddComponent<ZUserGemLabel>();
        second.transform.SetParent(ZUIManager.Instance.contentTrans, false);
        second.transform.position = new Vector3(500, 500, 0);
        // Instantiate copies Gem2, including its position (500, 500, 0), under the same parent.
        // Deactivating the copy leaves Gem2 as the last active gem target.
        Object.Instantiate(second.gameObject, second.transform.parent).SetActive(false);
        // A Line flight from (10, 10, 0) must end on Gem2 at (500, 500, 0) after 1.3 s.
        Fly(2, new Vector3(10, 10, 0), false, FlyCurveType.Line);
        EngineHost.Run(1.3f);
        Assert.True(Near(second.transform.position, Assert.Single(Flying()).transform.position));
        Assert.Equal(3, done);
        // The extra 0.6 s lets the landed icon leave the Fly list, so Flying()[0] below is the new
        // flight's icon.
        EngineHost.Run(0.6f);

        // Reversed: from the target back to the start.
        Fly(2, new Vector3(-40, 0, 0), true);
        // A reversed flight starts exactly on the target, Gem2, with no time run.
        Assert.Equal(second.transform.position, Flying()[0].transform.position);
        EngineHost.Run(1.3f);
        Assert.True(Near(new Vector3(-40, 0, 0), Flying()[0].transform.position));
        EngineHost.Run(0.6f);

        // The energy-fill booster flies the item icon to the energy counter.
        Fly(18, Vector3.zero, false);
        var icon = Assert.Single(Flying());
        // Item(Clone) is Unity's name for an instantiated copy of an object named Item.
        Assert.Equal("Item(Clone)", icon.name);
        EngineHost.Run(1.3f);
        Assert.True(Near(UI("UI/Energy").position, icon.transform.position));
        // After landing, the icon is deactivated rather than left showing.
        Assert.False(icon.gameObject.activeSelf);
        Assert.Equal(5, done);
        Assert.Empty(EngineHost.exceptions);
    }

    /// <summary>
    /// A screen fade-in calls back between 1.2 s and 1.4 s with alpha at 1. A fade-in requested
    /// while half faded out re-covers the screen. A fade-out then ends with the fade object off and
    /// alpha at 0. The loading fade uses the animated object instead of the image.
    /// </summary>
    [Fact]
    public void ScreenFadeAndLoadingFadeCoverThenUncover()
    {
        Start();
        var layer = Layer();
        var calls = new List<string>();
        Send(GameEvents.ScreenFade.Create(true, () => calls.Add("in")));
        Assert.True(layer.fade.activeSelf && layer.fadeImage.gameObject.activeSelf);
        EngineHost.Run(1.2f);
        Assert.Empty(calls);
        EngineHost.Run(0.2f);
        Assert.Equal(new[] { "in" }, calls);
        Assert.Equal(1f, layer.fadeImage.color.a, 3);
        // The screen is already covered, so this callback runs inside Send without any time being
        // run.
        Send(GameEvents.ScreenFade.Create(true, () => calls.Add("again")));
        Assert.Equal(new[] { "in", "again" }, calls);
        // A fade-in asked during a fade-out covers the screen again.
        Send(GameEvents.ScreenFade.Create(false, null));
        EngineHost.Run(0.5f);
        Send(GameEvents.ScreenFade.Create(true, () => calls.Add("in2")));
        EngineHost.Run(1.4f);
        Assert.Equal(1f, layer.fadeImage.color.a, 3);
        // The fade-out uses the same 1.4 s allowance as the fade-in and calls back once it is
        // done.
        Send(GameEvents.ScreenFade.Create(false, () => calls.Add("out")));
        EngineHost.Run(1.4f);
        Assert.Equal(new[] { "in", "again", "in2", "out" }, calls);
        Assert.False(layer.fade.activeSelf);
        Assert.Equal(0f, layer.fadeImage.color.a, 3);

        // Loading fade: the clip stops at its covered event until the fade-out plays it on.
        calls.Clear();
        // The loading fade shows fadeAnimation and hides fadeImage. covered fires within 0.6 s.
        Send(GameEvents.LoadingFade.Create(true, () => calls.Add("covered")));
        Assert.True(layer.fade.activeSelf && layer.fadeAnimation.gameObject.activeSelf);
        Assert.False(layer.fadeImage.gameObject.activeSelf);
        EngineHost.Run(0.6f);
        Assert.Equal(new[] { "covered" }, calls);
        // Running 2 s more checks that nothing ends the loading fade on its own.
        EngineHost.Run(2);
        Assert.True(layer.fadeAnimation.gameObject.activeSelf);
        Send(GameEvents.LoadingFade.Create(false, () => calls.Add("uncovered")));
        // uncovered arrives between 0.4 s and 0.6 s after the fade-out is requested.
        EngineHost.Run(0.4f);
        Assert.Single(calls);
        EngineHost.Run(0.2f);
        Assert.Equal(new[] { "covered", "uncovered" }, calls);
        Assert.False(layer.fade.activeSelf || layer.fadeAnimation.gameObject.activeSelf);
        // A loading fade-out while nothing is covered still calls back at once, which brings the
        // count to 3.
        Send(GameEvents.LoadingFade.Create(false, () => calls.Add("again")));
        Assert.Equal(3, calls.Count);
        Assert.Empty(EngineHost.exceptions);
    }

    /// <summary>
    /// Image prompts are queued and shown one at a time. Great is up until just over 4 s. Good
    /// appears within the next 0.1 s and finishes after another 4 s. Nope never shows and never
    /// calls back. Each callback receives the name that was sent.
    /// </summary>
    [Fact]
    public void ImagePromptsShowOneAtATimeForFourSecondsAndDropUnknownNames()
    {
        Start();
        var layer = Object.FindObjectOfType<ZImagePromptLayer>().transform;
        // layer.Find returns null for a name with no child, so On is called only for Great and
        // Good.
        bool On(string name) => layer.Find(name).gameObject.activeSelf;
        var done = new List<string>();
        foreach (var name in new[] { "Great", "Nope", "Good" })
            Send(GameEvents.PromptShowImage.Create(name, t => done.Add(t)));
        EngineHost.Step();
        Assert.True(On("Great") && !On("Good"));
        EngineHost.Run(3.9f);
        Assert.Empty(done);
        EngineHost.Run(0.2f);
        Assert.True(done.SequenceEqual(new[] { "Great" }) && !On("Great"));
        EngineHost.Run(0.1f);
        Assert.True(On("Good"));
        EngineHost.Run(4);
        Assert.True(done.SequenceEqual(new[] { "Great", "Good" }) && !On("Good"));
        Assert.Empty(EngineHost.exceptions);
    }

    /// <summary>
    /// The message dialog callback gets 1 for Right, 0 for One and -1 for Close, together with
    /// pops.Count at that moment. The counts 0, 1 and 2 show that each callback runs before its own
    /// dialog's DialogPop event.
    /// </summary>
    [Fact]
    public void MessageDialogsReportTheirButtonBeforeClosingAndImageDialogSettersKeepActionsApart()
    {
        Start();
        var pops = new List<string>();
        Probe().Listen<ZUIEvents.DialogPop>(e => pops.Add(e.dialogName));
        var got = new List<string>();
        void Tap(Component d, string path) => d.transform.Find(path).GetComponent<Button>().Press();

        // Show(true, true, cb) gives the two-button row and the close button. Show(false, cb)
        // gives one button and no close.
        var dlg = ZCommonMessageDialog.Show(true, true, i => got.Add(i + ":" + pops.Count));
        Assert.True(!dlg.buttonOne.activeSelf && dlg.buttonTwo.activeSelf && dlg.closeButtonGo.activeSelf);
        Tap(dlg, "Two/Right");
        Assert.Equal(new[] { "Common_Message_text_Dialog" }, pops);
        EngineHost.Step();
        // Unity's overloaded == treats a destroyed object as null, so one Step is enough to remove
        // the popped dialog.
        Assert.True(dlg == null);
        dlg = ZCommonMessageDialog.Show(false, i => got.Add(i + ":" + pops.Count));
        Assert.True(dlg.buttonOne.activeSelf && !dlg.buttonTwo.activeSelf && !dlg.closeButtonGo.activeSelf);
        Tap(dlg, "One");
        Tap(ZCommonMessageDialog.Show(false, true, i => got.Add(i + ":" + pops.Count)), "Close");
        Assert.Equal(new[] { "1:0", "0:1", "-1:2" }, got);

        // The setters chain by returning the dialog. The title key is translated to Energy, plain
        // description text is kept as given, and an empty button text stays empty.
        var img = ZCommonMessageImageDialog.Show().SetTitle("TID_CODE_ENERGY").SetDesc("Plain text").SetButtonText("")
            .SetImage("Icon/common/icon_energy").SetDoneAction(() => got.Add("done")).SetCloseAction(() => got.Add("close"));
        Assert.Equal("Energy|Plain text|", img.title.text + "|" + img.desc.text + "|" + img.buttonText.text);
        Assert.Equal("Icon/common/icon_energy", img.image.overrideSprite.name);
        Tap(img, "Done");
        // A new image dialog starts empty: no title and no sprite. SetDesc(null) leaves it without
        // errors.
        img = ZCommonMessageImageDialog.Show().SetDesc(null).SetCloseAction(() => got.Add("close2"));
        Assert.True(img.title.text == "" && img.image.overrideSprite == null);
        Tap(img, "Close");
        // The three button reports come first. Only done and close2 follow, so Done ran only its
        // own action, and the second dialog's Close ran only its own.
        Assert.Equal(new[] { "done", "close2" }, got.Skip(3));
        Assert.Empty(EngineHost.exceptions);
    }
}
