/*
 * Exercises the daily quest screen and the level chest on a game started by LevelTests.Start: task
 * rows and their sorting, claiming and Go, the daily and weekly activity bars, chest states and
 * their dialogs, resets at day and week boundaries, and paid card picks. Helpers find single
 * objects by type, send events from throwaway senders, and press buttons through Button.Press,
 * which does nothing on an inactive or non-interactable button. As the assertions bear out, task 2
 * is Play 3 levels, task 3 Decorate 1 furniture and task 4 Spend 200 coins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class DailyTests
{
    static ZUserData User => Singleton<ZGameRuntime>.Instance.userData;
    static ZDailyTaskData Data => User.dailyTaskData;
    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
    /// <summary>
    /// Each read makes another GameObject, so every Send and every listener gets its own sender.
    /// </summary>
    static ZComponentBase Sender => new GameObject("sender").AddComponent<ZComponentBase>();
    static void Send(ZGameEvent e) => Sender.GetEventComp().Send(e);
    static string Tip => Find<ZCommonPromptLayer>().promptTipLabel.text;
    static void Press(Component c) => c.GetComponent<Button>().Press();

    /// <summary>
    /// Steps one frame after the tap so that the pushed dialog exists before it is looked up.
    /// </summary>
    static ZMainDailyQuestDialog OpenQuests()
    {
        Find<ZMainDialog>().btnDailyQuest.Press();
        EngineHost.Step();
        return Find<ZMainDailyQuestDialog>();
    }

    /// <summary>The rows in list order.</summary>
    static ZDailyTaskItem[] Rows(ZMainDailyQuestDialog d) =>
        d.loopListView.GetComponentsInChildren<ZDailyTaskItem>();

    static string[] Names(ZMainDailyQuestDialog d) => Rows(d).Select(r => r.txtName.text).ToArray();

    static string[] Rewards(Component dialog) =>
        dialog.GetComponentsInChildren<ZMainDailyQuestRewardItem>().Select(i => i.txtNum.text).ToArray();

    /// <summary>
    /// The chest items under the template's parent; GetComponentsInChildren skips inactive objects
    /// by default, so only shown chests count.
    /// </summary>
    static ZDailyTaskChestItem[] DailyChests(ZMainDailyQuestDialog d) =>
        d.dailyChestTemplate.transform.parent.GetComponentsInChildren<ZDailyTaskChestItem>();

    /// <summary>The chest's icon shown: Open (openable), Closed (locked) or Claimed.</summary>
    static string State(ZDailyTaskChestItem c) =>
        c.imgChestIconOpen.gameObject.activeSelf ? "Open" : c.imgChestIconClaimed.gameObject.activeSelf ? "Claimed" : "Closed";

    [Fact]
    public void DailyQuestButtonOpensSortedTasksActivityBarAndChests()
    {
        LevelTests.Start();
        var d = OpenQuests();
        Assert.Equal(new[] { "Log in 1 time", "Play 3 levels", "Decorate 1 furniture", "Spend 200 coins" }, Names(d));
        // Row 1 is Play 3 levels, with no progress yet and therefore no claim button.
        Assert.Equal("0/3", Rows(d)[1].txtProgress.text);
        Assert.False(Rows(d)[1].btnClaim.gameObject.activeSelf);
        // The first chest sits at its threshold on the 524 bar (30 of 100), the next ones 160 apart.
        var chests = DailyChests(d);
        Assert.Equal(new[] { "30", "60", "100" }, chests.Select(c => c.txtChestPoint.text));
        Assert.Equal(new[] { 157.2f, 317.2f, 477.2f }, chests.Select(c => (float)Math.Round(c.transform.localPosition.x, 1)));
        Assert.All(chests, c => Assert.Equal("Closed", State(c)));
        Assert.Equal(new[] { "150", "350", "600" }, new[] { d.weeklyChest1, d.weeklyChest2, d.weeklyChest3 }.Select(c => c.txtChestPoint.text));
        Assert.Equal("Resets on Monday", d.txtWeeklyActivityRefreshTime.text);
        Assert.Equal("00:00", d.txtDailyActivityRefreshTime.text);

        // Unclaimed first, accomplished first, then by Order.
        Data.SetTaskAccomplished(3);
        // Task 3 (Decorate) ends claimed and task 4 (Spend) accomplished but unclaimed; the
        // expected order puts 4 first, the two untouched tasks by Order, and the claimed one last.
        Data.ClaimTask(3, 30);
        Data.SetTaskAccomplished(4);
        Send(GameEvents.DailyTaskListRefreshAll.Create());
        Assert.Equal(new[] { "Spend 200 coins", "Log in 1 time", "Play 3 levels", "Decorate 1 furniture" }, Names(d));
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void AccomplishedTaskIsClaimedAndGoOpensItsLevel()
    {
        LevelTests.Start();
        var d = OpenQuests();
        long gems = User.GetGems(), energy = User.GetItemCount(ZUserData.ItemType.ENERGY);
        // Obtaining group 101 accomplishes Decorate, which moves to the top as the only
        // accomplished, unclaimed task.
        Send(GameEvents.ObtainFurnitureGroup.Create(101));
        var decorate = Rows(d)[0];
        Assert.Equal("Decorate 1 furniture", decorate.txtName.text);
        Assert.Equal("1/1", decorate.txtProgress.text);
        decorate.btnClaim.Press();
        Assert.Equal(gems + 3, User.GetGems());
        Assert.Equal(energy + 1, User.GetItemCount(ZUserData.ItemType.ENERGY));
        Assert.Equal(30, Data.WeeklyActivity());
        Assert.True(Rows(d).Last().claimedMark.activeSelf);
        // The activity label counts up a point a frame.
        EngineHost.Step();
        Assert.Equal("1", d.txtDailyActivity.text);
        // The label goes from 1 after the first frame to 30 within a second of frames.
        EngineHost.Run(1);
        Assert.Equal("30", d.txtDailyActivity.text);
        // The fill mask grows to 30 of 100 on the 524 bar, 0.3 × 524 = 157.2, the first chest's
        // position.
        Assert.Equal(157.2f, d.imgDailyActivityFgMask.GetComponent<RectTransform>().sizeDelta.x, 1);
        Assert.Equal("Open", State(DailyChests(d)[0]));
        // A second claim grants nothing: gems stay at +3.
        decorate.btnClaim.Press();
        Assert.Equal(gems + 3, User.GetGems());

        // Go closes the dialog once and opens the player's level; playing it moves the task.
        var goes = new List<GameEvents.DailyTaskGo>();
        Sender.GetEventComp().Listen<GameEvents.DailyTaskGo>(goes.Add);
        var play = Rows(d).First(r => r.txtName.text == "Play 3 levels");
        play.btnGo.Press();
        // Pressed twice in one frame; Single below shows that only one Go event went out.
        play.btnGo.Press();
        EngineHost.Step();
        Assert.Single(goes);
        Assert.Null(Find<ZMainDailyQuestDialog>());
        var level = Find<ZM3PregameDialog>();
        Assert.Equal("Level 1", level.title.text);
        level.Play();
        Assert.Equal(1, Data.GetTaskProgress(2));
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void ChestsShowOpenAndClaimByTheirState()
    {
        LevelTests.Start();
        Data.CheckTaskRefresh();
        // Two claims bring daily activity to 60, so the 30 and 60 chests become openable while the
        // 100 chest stays locked.
        Data.ClaimTask(2, 30);
        Data.ClaimTask(3, 30);
        var chests = DailyChests(OpenQuests());
        Assert.Equal(new[] { "Open", "Open", "Closed" }, chests.Select(State));

        // Not signed in (no server): a tap asks for the network, whose Confirm closes the quests.
        Press(chests[2]);
        var dlg = Find<ZCommonMessageDialog>();
        Assert.Equal("Please check your network connection.", dlg.messageLabel.text);
        Press(dlg.buttonOne.transform);
        EngineHost.Step();
        Assert.Null(Find<ZMainDailyQuestDialog>());
        // The server sets ZGAME_SERVER, StartLogin signs in against it, and it is stopped once
        // logged in; the dialog is then reopened so the chest list is fresh.
        var server = Boot.Server();
        Send(GameEvents.StartLogin.Create());
        Assert.True(EngineHost.RunUntil(() => Singleton<ZGameRuntime>.Instance.hasLoggedIn, 20, true));
        server.Stop();
        chests = DailyChests(OpenQuests());

        // Signed in: a locked chest shows its rewards, with the plus sign of three.
        Press(chests[2]);
        var show = Find<ZMainDailyQuestRewardShowDialog>();
        Assert.Equal(new[] { "150", "2", "1" }, Rewards(show));
        Assert.True(show.goPlus2.activeSelf);
        show.OnClose();
        EngineHost.Step();

        // An openable one plays its animation, then the collect dialog; no second chest opens meanwhile.
        long coins = User.GetCoins();
        Press(chests[0]);
        // Pressed in the same frame as the first chest: the second must not start while the first
        // is opening.
        Press(chests[1]);
        EngineHost.Step();
        // The collect dialog waits for the opening animation, which is over within 0.6 s.
        Assert.Null(Find<ZMainDailyQuestRewardCollectDialog>());
        EngineHost.Run(0.6f);
        var collect = Assert.Single(Object.FindObjectsOfType<ZMainDailyQuestRewardCollectDialog>());
        Assert.Equal(new[] { "50" }, Rewards(collect));
        // The back key claims as Claim does; the next chest opens then.
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        // Escape granted the 50 coins, marked chest 1 opened and switched its icon to Claimed.
        Assert.Equal(coins + 50, User.GetCoins());
        Assert.True(Data.IsDailyChestOpened(1));
        Assert.Equal("Claimed", State(chests[0]));
        // Now the second chest opens normally, and its Claim child button claims it.
        Press(chests[1]);
        EngineHost.Run(0.6f);
        Press(Find<ZMainDailyQuestRewardCollectDialog>().transform.Find("Claim"));
        EngineHost.Step();
        Assert.True(Data.IsDailyChestOpened(2) && Find<ZMainDailyQuestRewardCollectDialog>() == null);

        // A claimed chest shows a prompt instead of opening.
        Press(chests[0]);
        EngineHost.Step();
        Assert.Equal("You have already claimed this chest.", Tip);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void NewDayAndNewWeekResetTasksActivityAndChests()
    {
        var wednesday = new DateTime(2030, 1, 2, 12, 0, 0);
        LevelTests.Start(wednesday);
        Send(GameEvents.ObtainFurnitureGroup.Create(101));
        Send(GameEvents.ClaimDailyTask.Create(3));
        // Decorate is accomplished and claimed, and chest 1 opened, all by events before the
        // dialog opens.
        Send(GameEvents.ClaimDailyTaskChest.Create(1));
        var d = OpenQuests();
        // Moves the synced clock to t, sends the day-refresh event and runs two seconds so that
        // the dialog redraws.
        void At(DateTime t)
        {
            ZTimeUtils.SyncServerTime(ZTimeUtils.LocalTimeToTimeStamp(t));
            Send(GameEvents.NormalDayRefresh.Create());
            EngineHost.Run(2);
        }

        // One second before midnight nothing resets: the claim and the 30 activity stay.
        At(wednesday.Date.AddDays(1).AddSeconds(-1));
        Assert.True(Data.IsDailyTaskClaimed(3));
        Assert.Equal("30", d.txtDailyActivity.text);

        // At midnight the daily side resets (the task, its progress label, daily activity and
        // chest 1), while the weekly total keeps its 30.
        At(wednesday.Date.AddDays(1));
        Assert.False(Data.IsDailyTaskAcommplished(3));
        Assert.Equal("0/1", Rows(d).First(r => r.txtName.text == "Decorate 1 furniture").txtProgress.text);
        Assert.Equal("0", d.txtDailyActivity.text);
        Assert.False(Data.IsDailyChestOpened(1));
        Assert.Equal(30, Data.WeeklyActivity());

        // The last second before the following Monday still keeps the week's 30; Monday midnight
        // clears it, matching the Resets on Monday label.
        At(new DateTime(2030, 1, 6, 23, 59, 59));
        Assert.Equal(30, Data.WeeklyActivity());
        At(new DateTime(2030, 1, 7));
        Assert.Equal(0, Data.WeeklyActivity());
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void LevelChestFreePickThenTheRestForGemsThenAllForGems()
    {
        LevelTests.Start();
        // Spends every gem so that the first paid pick fails.
        User.CostItem(ZUserData.ItemType.GEM, (int)User.GetGems());
        long coins = 0, gems = 0, boosters = 0;
        void Mark() { coins = User.GetCoins(); gems = User.GetGems(); boosters = User.m3UserData.GetBoosterCount("pre_double_bomb"); }
        Mark();
        string Gains() => (User.GetCoins() - coins) + "," + (User.GetGems() - gems) + "," + (User.m3UserData.GetBoosterCount("pre_double_bomb") - boosters);
        var d = Singleton<ZUIManager>.Instance.PushDialog("Main_Chest_Open_Dialog") as ZMainChestOpenDialog;
        d.Init();

        // A free pick: the card shows its reward, the other two are dealt the rest, only the pick is granted.
        d.cards[1].button.Press();
        // The cards hold 100 coins, 5 gems and 1 booster in whatever order they were dealt;
        // sorting the labels makes the check order-free.
        Assert.Equal(new[] { "1", "100", "5" }, d.cards.Select(c => c.numLabel.text).OrderBy(n => n));
        Assert.Equal(new[] { true, false, true }, d.cards.Select(c => c.waitMark.activeSelf));
        var picked = d.cards[1].numLabel.text;
        // Only the picked card is granted: 100 means 100 coins, 5 means 5 gems, 1 means one
        // booster.
        Assert.Equal(picked == "100" ? "100,0,0" : picked == "5" ? "0,5,0" : "0,0,1", Gains());

        // The other two for gems: none, a prompt and nothing picked; then bought.
        Press(d.onePickBtn.transform);
        EngineHost.Step();
        Assert.Equal("Not enough gems!", Tip);
        Assert.Equal(new[] { true, false, true }, d.cards.Select(c => c.waitMark.activeSelf));
        User.AddItem(ZUserData.ItemType.GEM, 10);
        gems = 10;
        Press(d.onePickBtn.transform);
        EngineHost.Run(0.3f);
        Assert.All(d.cards, c => Assert.False(c.waitMark.activeSelf));
        // Worked for a free coin pick: gems are 0, then 10 as the new baseline; the other two
        // cards add 5 gems and a booster, so -5 means the purchase took 10 gems.
        Assert.Equal("100,-5,1", Gains());

        // Closing plays each reward's animation and grants nothing more.
        var anims = new List<GameEvents.UserAddItemWithAnim>();
        Sender.GetEventComp().Listen<GameEvents.UserAddItemWithAnim>(anims.Add);
        Press(d.tapToContinueObj.transform);
        EngineHost.Step();
        // One animation per card, shown after the gains were already granted.
        Assert.Equal(new[] { 1, 2, 11 }, anims.Select(a => a.itemId).OrderBy(i => i));
        Assert.Equal("100,-5,1", Gains());

        // All three at once for gems, two slots giving coins.
        ZTableManager.Instance.GetLevelChestByID(1).ItemId[2] = 1;
        d = Singleton<ZUIManager>.Instance.PushDialog("Main_Chest_Open_Dialog") as ZMainChestOpenDialog;
        d.Init();
        User.AddItem(ZUserData.ItemType.GEM, 10);
        Mark();
        Press(d.transform.Find("NotClaimed/PickAll"));
        EngineHost.Run(0.3f);
        Assert.All(d.cards, c => Assert.True(c.frontRoot.activeSelf && !c.waitMark.activeSelf));
        // 100 + 1 coins from the two coin slots, no booster, and -5 gems again: the 5-gem card
        // against the price.
        Assert.Equal("101,-5,0", Gains());
        Assert.Empty(EngineHost.exceptions);
    }
}
