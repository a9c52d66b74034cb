/*
 * These tests drive the pre-level dialog and the level-failed dialog in the running game. Each
 * test boots a fresh game with Start and opens the dialog in one of three ways: sending
 * ErasePrepare, pressing the main play button, or sending a daily-task event. It then steps the
 * engine and reads the dialog's widgets, PlayerPrefs and the user data. Plays subscribes to
 * ErasePlayLevel so a test can inspect the maps and boosters each Play sends. Every test ends by
 * checking that EngineHost recorded no exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZMatch3;

public class LevelTests
{
    /// <summary>
    /// This is evaluated on each access, so it always returns the user data of the game booted most
    /// recently.
    /// </summary>
    static ZUserData User => Singleton<ZGameRuntime>.Instance.userData;
    /// <summary>
    /// FindObjectOfType returns null when no active object of the type exists, which is how tests
    /// check that a dialog has closed.
    /// </summary>
    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
    /// <summary>
    /// Every access creates another GameObject in the scene. A listener added through it, as in
    /// Plays, stays attached to that object for the rest of the test.
    /// </summary>
    static ZComponentBase Sender => new GameObject("sender").AddComponent<ZComponentBase>();

    /// <summary>A player past the intros, the game started (at clock's local time if given) and signed in.</summary>
    public static void Start(System.DateTime? clock = null)
    {
        // The reset comes first, then the clock sync and the marking of every intro group. This
        // way Boot.Game starts on the new state with all intros already past.
        Boot.Fresh();
        if (clock.HasValue)
            ZTimeUtils.SyncServerTime(ZTimeUtils.LocalTimeToTimeStamp(clock.Value));
        foreach (ZIntroManager.Group g in System.Enum.GetValues(typeof(ZIntroManager.Group)))
            Singleton<ZIntroManager>.Instance.SetSaveBeforeFinish(g);
        Boot.Game();
        // The condition is never true, so the whole limit of 3 always runs and lets startup work
        // settle; the result is ignored.
        EngineHost.RunUntil(() => false, 3, true);
    }

    static ZM3PregameDialog Open(int level)
    {
        // One step after the send gives the dialog time to be built. The result is null if no
        // dialog opened for that level.
        Sender.GetEventComp().Send(GameEvents.ErasePrepare.Create(level));
        EngineHost.Step();
        return Find<ZM3PregameDialog>();
    }

    /// <summary>
    /// Results come in child order. The tests index items by that order, which the first test shows
    /// is line erase, double bomb, colour erase.
    /// </summary>
    static ZM3BoosterItem[] Boosters(ZM3PregameDialog d) => d.boosterParent.GetComponentsInChildren<ZM3BoosterItem>();

    static string[] Targets(ZM3PregameDialog d) =>
        d.targets.Where(t => t.root.gameObject.activeSelf).Select(t => t.icon.overrideSprite.name.Split('/').Last() + "=" + t.num.text).ToArray();

    /// <summary>
    /// This throws if no prompt layer exists, so it is read only after a step that shows a prompt.
    /// </summary>
    static string Tip => Find<ZCommonPromptLayer>().promptTipLabel.text;

    static List<GameEvents.ErasePlayLevel> Plays()
    {
        var list = new List<GameEvents.ErasePlayLevel>();
        // The list fills only with events sent after this call, so it must be created before Play
        // is pressed.
        Sender.GetEventComp().Listen<GameEvents.ErasePlayLevel>(list.Add);
        return list;
    }

    [Fact]
    public void PlayButtonOpensPreLevelDialogWithSummedTargetsAndBoosters()
    {
        Start();
        // A fresh player is on level 1, so the play button opens that level's dialog after one
        // step.
        Find<ZMainDialog>().btnPlay.Press();
        EngineHost.Step();
        var d = Find<ZM3PregameDialog>();
        Assert.Equal("Level 1", d.title.text);
        // The tutorial map (Red 5) and the level's map (Red 20, Blue 15) are summed.
        Assert.Equal(new[] { "goal_red=25", "goal_blue=15" }, Targets(d));
        Assert.True(d.targetParent.activeSelf);
        // A level with targets hides the gold panel; the coin level at the end of the play test
        // shows the reverse.
        Assert.False(d.gold.activeSelf);
        var items = Boosters(d);
        Assert.Equal(new[] { "pre_line_erase", "pre_double_bomb", "pre_color_erase" }, items.Select(b => b.boosterId));
        // At level 1 only the first booster is unlocked, and a fresh save holds none of it.
        Assert.Equal(new[] { false, true, true }, items.Select(b => b.lockObj.activeSelf));
        Assert.Equal("0", items[0].countLabel.text);
        Assert.Equal(new List<string> { "PreBooster_Choose" }, items[0].GetComponent<ZIntroHighlight>().bindIntroSteps);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void MoveLimitsAndTargetsFollowTheMapsLoaded()
    {
        Start();
        var plays = Plays();
        // Limits sets the player level, opens the level and presses Play. It then returns the move
        // limit of each map in the last ErasePlayLevel sent, and Play also closes the dialog.
        int[] Limits(int level, int playerLevel)
        {
            User.SetLevel(playerLevel);
            Open(level).Play();
            EngineHost.Step();
            return plays.Last().mapDatas.Select(m => m.limit).ToArray();
        }
        // "_" files 99, plain maps 60; tutorial maps only until the level's intro is done.
        Assert.Equal(new[] { 99, 60 }, Limits(1, 1));
        // Once level 1's intro is finished, its tutorial map is dropped and only the plain map's
        // 60 remains.
        User.m3UserData.SetIntroFinished(1);
        Assert.Equal(new[] { 60 }, Limits(1, 1));
        // TutorialCompleteIsShow keeps the tutorial map after the intro; Ice is summed over both maps.
        User.m3UserData.SetIntroFinished(4);
        Assert.Equal(new[] { 99, 60 }, Limits(4, 4));
        Assert.Equal(new[] { "goal_ice=12", "goal_green=25", "goal_yellow=25" }, Targets(Open(4)));
        // This dialog was opened without playing, so it is closed here before the next Find could
        // pick it up.
        Find<ZM3PregameDialog>().OnClose();
        // Board blockers: 25 plus the bonus of the player's level.
        Assert.Equal(new[] { 25 }, Limits(2, 2));
        // The bonus is 0 at player level 2, 10 at 17, 15 at 120 and 30 at 170, giving 25, 35, 40
        // and 55.
        Assert.Equal(new[] { 35 }, Limits(2, 17));
        Assert.Equal(new[] { 40 }, Limits(2, 120));
        Assert.Equal(new[] { 55 }, Limits(2, 170));
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void ChoosingBoostersTogglesBuysOrExplainsTheLock()
    {
        Start();
        User.SetLevel(3);
        User.m3UserData.AddBoosterCount("pre_line_erase", 2);
        // Spending the whole current gem count leaves zero gems, so the first buy below has to
        // fail.
        User.CostItem(ZUserData.ItemType.GEM, (int)User.GetGems());
        var d = Open(3);
        var items = Boosters(d);

        // The first press selects the booster and stores 1 under "m3.booster." plus its id; the
        // second press deselects it and stores 0.
        items[0].button.Press();
        Assert.Equal(1, PlayerPrefs.GetInt("m3.booster.pre_line_erase"));
        items[0].button.Press();
        Assert.False(items[0].selectedObj.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("m3.booster.pre_line_erase"));

        // None in stock: the buy dialog; without gems a prompt and nothing bought.
        items[1].button.Press();
        var buy = Find<ZM3BuyBoosterDialog>();
        Assert.Equal("15", buy.priceLabel.text);
        buy.buyButton.Press();
        EngineHost.Step();
        Assert.Equal("Not enough gems!", Tip);
        Assert.Equal(0, User.m3UserData.GetBoosterCount("pre_double_bomb"));
        // From zero gems, adding 20 and paying the price of 15 leaves the 5 checked next. The
        // bought pack brings the count to 3 and selects the booster at once.
        User.AddItem(ZUserData.ItemType.GEM, 20);
        buy.buyButton.Press();
        EngineHost.Step();
        Assert.Null(Find<ZM3BuyBoosterDialog>());
        Assert.Equal(5, User.GetGems());
        Assert.Equal("3", items[1].countLabel.text);
        Assert.True(items[1].selectedObj.activeSelf);

        // The third booster is locked at player level 3, so pressing it only prompts its unlock
        // level.
        items[2].button.Press();
        EngineHost.Step();
        Assert.Equal("Unlocks at level 4", Tip);

        // UseBooster selects by id without a press and gives the same selected state as the
        // button.
        d.UseBooster("pre_line_erase");
        Assert.True(items[0].selectedObj.activeSelf);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void PlaySendsTheLevelOnceAndClosesTheDialog()
    {
        Start();
        User.SetLevel(2);
        User.m3UserData.AddBoosterCount("pre_line_erase", 1);
        User.m3UserData.AddBoosterCount("pre_double_bomb", 1);
        var plays = Plays();
        var d = Open(2);
        d.UseBooster("pre_line_erase");
        d.UseBooster("pre_double_bomb");
        // The stock is taken away after selection, so at Play the double bomb has none and is left
        // out of the sent boosters.
        User.m3UserData.AddBoosterCount("pre_double_bomb", -1);
        var play = d.transform.Find("Play").GetComponent<Button>();
        play.Press();
        // Both presses come before a step, yet Assert.Single shows that only one ErasePlayLevel is
        // sent.
        play.Press();
        EngineHost.Step();
        var evt = Assert.Single(plays);
        Assert.Equal(2, evt.levelId);
        // Level 2 is played as one board-blocker map.
        Assert.Equal(ZErasePlayMode.BOARD_BLOCKER, evt.mapDatas.Single().mode);
        Assert.Equal(new[] { "pre_line_erase" }, evt.boosters);
        Assert.Null(Find<ZM3PregameDialog>());
        // The next pre-level dialog shows the choice saved.
        Assert.True(Boosters(Open(2))[0].selectedObj.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("m3.booster.pre_line_erase"));
        Find<ZM3PregameDialog>().OnClose();

        // From a daily task the dialog opens for the player's level: a coin level shows the gold panel, no targets.
        User.SetLevel(3);
        // The task is the first daily quest entry of type PlayLevel; it opens the player's level
        // 3, which is a coin level.
        var task = ZTableManager.Instance.GetDailyQuest().entries.First(e => e.TaskType == "PlayLevel");
        Sender.GetEventComp().Send(GameEvents.DailyTaskGo.Create(task));
        EngineHost.Step();
        d = Find<ZM3PregameDialog>();
        Assert.Equal("Level 3", d.goldTitle.text);
        Assert.True(d.gold.activeSelf);
        Assert.False(d.targetParent.activeSelf);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void LevelFailedDialogShowsItsVariantThenClosesAndCallsBack()
    {
        // Only Boot.Fresh is called, without Boot.Game; the dialog is pushed directly by its
        // prefab name.
        Boot.Fresh();
        int called = 0;
        var d = Singleton<ZUIManager>.Instance.PushDialog("Game_Level_Failed_Dialog") as ZM3_Level_Failed_Dialog;
        // Init takes a duration of 1, the unlimited variant, and a callback.
        d.Init(1f, true, () => called++);
        Assert.True(d.unlimited.activeSelf);
        Assert.False(d.normal.activeSelf);
        // After 0.9 the dialog is still open and the callback unused. After a further 0.2, past
        // the duration of 1, the dialog is gone and the callback has run exactly once.
        EngineHost.Run(0.9f);
        Assert.NotNull(Find<ZM3_Level_Failed_Dialog>());
        Assert.Equal(0, called);
        EngineHost.Run(0.2f);
        Assert.Null(Find<ZM3_Level_Failed_Dialog>());
        Assert.Equal(1, called);

        d = Singleton<ZUIManager>.Instance.PushDialog("Game_Level_Failed_Dialog") as ZM3_Level_Failed_Dialog;
        // With false the normal variant shows instead.
        d.Init(1f, false, () => { });
        Assert.True(d.normal.activeSelf);
        Assert.False(d.unlimited.activeSelf);
        Assert.Empty(EngineHost.exceptions);
    }
}
