/*
 * Boots the game, optionally again on the same save folder, which acts as a restart, and drives
 * the home screen through button presses and events, checking both what is shown and what reached
 * the save file. Start calls SetSaveBeforeFinish for every intro group before booting and runs a
 * second of frames after it. Record attaches a probe listener that turns each event of one type
 * into a string; several recorders can share a list so their events interleave in arrival order.
 * Buy, Choose and Decorate chain the taps of a purchase and a style pick, with waits for the
 * flying icons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The home screen and decorating rooms ([home]), driven by taps and events of a booted game.</summary>
public class HomeTests
{
    /// <summary>
    /// A null dir starts a new save folder, while a former folder reboots on its saves; before runs
    /// after the engine reset but before the game starts, so listeners it adds see the boot's
    /// events.
    /// </summary>
    static string Start(string dir = null, Action before = null)
    {
        dir = Boot.Fresh(dir);
        before?.Invoke();
        foreach (ZIntroManager.Group g in Enum.GetValues(typeof(ZIntroManager.Group)))
            ZIntroManager.Instance.SetSaveBeforeFinish(g);
        Boot.Game();
        EngineHost.Run(1);
        return dir;
    }
    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
    static ZOwnedHousesData Houses => Singleton<ZGameRuntime>.Instance.userData.ownedHouses;
    static ZMainDialog Main => Find<ZMainDialog>();
    static ZFurnitureGroupView G(string name) => Find<ZRoomView>().GetGroupView(name);
    static void Tap(string group) => G(group).GetComponent<Button>().Press();
    static ZRoomData Room => Houses.currentHouse.currentRoom;
    static ZFurnitureGroupData Fg(int id) => Room.getFurnitureGroup(id);
    static void EnterRoom(int id) => Houses.setCurrentRoom(ZTableManager.Instance.GetRoomByID(id));
    static string L(Component root, string path) => root.transform.Find(path).GetComponent<Text>().text;
    static string Beauty => L(Main, "UI/Beauty/Value");
    static string Preview => On(Main.transform.Find("UI/Beauty/Preview").gameObject) ? L(Main, "UI/Beauty/Preview") : null;
    static bool On(GameObject go) => go != null && go.activeInHierarchy;
    /// <summary>
    /// Looks only at direct children of the UI content root, by name.
    /// </summary>
    static Transform Dialog(string name) => ZUIManager.Instance.contentTrans.Find(name);
    static void Send(ZGameEvent e) => Singleton<ZEventManager>.Instance.Send(e);
    static void NoErrors() => Assert.Empty(EngineHost.exceptions);
    /// <summary>
    /// "" + what(e) turns the value into a string, with a null giving an empty one.
    /// </summary>
    static List<string> Record<T>(Func<T, object> what, List<string> log = null) where T : ZGameEventBase<T>, new()
    {
        log = log ?? new List<string>();
        new GameObject("probe").AddComponent<ZComponentBase>().GetEventComp().Listen<T>(e => log.Add("" + what(e)));
        return log;
    }
    /// <summary>
    /// Parses the save file into a new ZUserData, so checks see only what was persisted.
    /// </summary>
    static ZUserData Saved() { var u = new ZUserData(); u.FromJson(new JSONObject(File.ReadAllText(ZUserDataLogic.SavePath))); return u; }
    static void Buy(string group) { Tap(group); Find<ZDecorationBuyPanel>().btnConfirm.Press(); EngineHost.Run(2); }
    /// <summary>Picks the option in the open style panel, confirms, and waits for the icons to fly.</summary>
    static void Choose(int option)
    {
        var panel = Find<ZDecorationSelectPanel>();
        panel.options[option].Press();
        panel.btnConfirm.Press();
        EngineHost.Run(3);
    }
    static void Decorate(string group, int option) { Buy(group); Choose(option); }

    [Fact]
    public void EnterHomeFallsBackFromAnUncachedRemoteRoom()
    {
        string dir = Start();
        // Rooms 2 and 3 are unlocked and entered on the first boot; the second boot, on the same
        // folder, comes back to room 1 while room 3 stays the newest.
        Houses.currentHouse.tryUnlockRoom();
        EnterRoom(2);
        Houses.currentHouse.tryUnlockRoom();
        EnterRoom(3);
        var log = new List<string>();
        // Recorders are added inside before, so they catch the events sent during boot.
        Start(dir, () =>
        {
            Record<GameEvents.PopCondition>(e => e.condition, log);
            Record<GameEvents.ClearRoomCache>(e => e.filterId, log);
        });
        Assert.True(Room.id == 1 && Houses.newestRoom.id == 3 && G("Sofa") != null);
        Assert.Equal(new[] { "enter_home", "1" }, log);
        NoErrors();
    }

    [Fact]
    public void BuyAGroupOrGetAPrompt()
    {
        Start();
        var obtained = Record<GameEvents.ObtainFurnitureGroup>(e => e.furnitureGroupId);
        Tap("Sofa");
        var panel = Find<ZDecorationBuyPanel>();
        // The plain buy dialog, with the Sofa's price of 100.
        Assert.Equal("Main_Decoration_Buy_Dialog(Clone) 100", panel.name + " " + panel.priceLabel.text);
        panel.btnConfirm.Press();
        // After one frame the coin icon is flying; after two seconds both the coin label and the
        // save show 100 left and group 101 decorated.
        EngineHost.Step();
        Assert.True(On(Find<ZFlyResIcon>().gameObject));
        EngineHost.Run(2);
        Assert.Equal("100", L(Main, "UI/Coin/Value"));
        Assert.True(Saved().GetCoins() == 100 && Saved().ownedHouses.currentHouse.currentRoom.getFurnitureGroup(101).decorated);
        Assert.Equal(new[] { "101" }, obtained);
        Assert.True(On(G("Sofa").chooseStyleUI));
        var styles = Find<ZDecorationSelectPanel>();
        Assert.Equal("Main_Decoration_Select_Dialog_3(Clone)", styles.name);
        // On a first purchase the style pick can't be cancelled, and the main menu stays hidden
        // until a choice is confirmed.
        Assert.False(On(styles.btnCancel.gameObject) || On(Main.menuRoot));
        Choose(0);
        Assert.True(On(Main.menuRoot));

        Buy("Table");
        // Only 100 coins remain, too few for the Table: a prompt appears, nothing is charged and
        // group 102 is still just unlocked.
        Assert.Equal("Not enough coins!", Find<ZCommonPromptLayer>().promptTipLabel.text);
        Assert.True(Saved().GetCoins() == 100 && Fg(102).unlocked);
        Main.btnBeauty.Press();
        Assert.NotNull(Dialog("Main_Beauty_Detail_Dialog"));

        Tap("Lamp");
        Assert.Equal("Main_Decoration_Buy_Special_Dialog(Clone)", Find<ZDecorationBuyPanel>().name);
        Assert.True(On(Find<ZDecorationBuyPanel>().gemIcon));
        NoErrors();
    }

    [Fact]
    public void ChooseAStylePayingForNewOnesAndCancelReverts()
    {
        Start();
        var beauty = Record<UserDataProps.Beauty>(e => e.beauty);
        var changed = Record<GameEvents.ZGH_ChangeFurniture>(e => e.newEntry.Id);
        var sounds = Record<GameEvents.PlaySound>(e => e.soundName);
        // Writes obtain events into the same list, so each style change can be checked against the
        // obtain event before it.
        Record<GameEvents.ObtainFurniture>(e => "obtained", changed);
        Buy("Sofa");
        var panel = Find<ZDecorationSelectPanel>();
        var sofa = G("Sofa").styles;
        panel.options[1].Press();
        // Selecting only previews: +25 beauty is shown and style 1 appears on the furniture before
        // anything is paid.
        Assert.True(Preview == "+25" && On(sofa[1]));
        panel.btnConfirm.Press();
        EngineHost.Run(3);
        Assert.True(Saved().GetCoins() == 50 && Beauty == "25" && Preview == null);
        Assert.Contains("25", beauty);
        Assert.Contains("ui_beauty_fly", sounds);

        Tap("Sofa");
        Assert.True(On(panel.btnCancel.gameObject) && On(panel.ownedMarks[1]));
        panel.options[2].Press();
        Assert.True(Preview == "+5" && On(sofa[2]));
        panel.btnCancel.Press();
        Assert.True(On(sofa[1]) && !On(sofa[2]) && !On(panel.gameObject) && Preview == null);

        Tap("Sofa");
        Choose(2);
        // Style 2 is paid in gems and adds 5, so 25 + 5 = 30 beauty.
        Assert.True(Saved().GetGems() == 3 && Beauty == "30");
        Tap("Sofa");
        panel.options[1].Press();
        panel.btnConfirm.Press();
        // Going back to the owned style 1 charges nothing and applies at once, with no frames run,
        // returning beauty to 25.
        Assert.True(On(sofa[1]) && Room.beautyValue == 25);
        Assert.True(Saved().GetCoins() == 50 && Saved().GetGems() == 3);
        // Each change, including the return to the owned 10102, follows an obtain event.
        Assert.Equal(new[] { "obtained", "10102", "obtained", "10103", "obtained", "10102" }, changed);
        NoErrors();
    }

    [Fact]
    public void DecoratingUnlocksGroupsAndTheNextRoomAcrossARestart()
    {
        string dir = Start();
        var unlocked = Record<GameEvents.ZGH_UnlockANewRoom>(e => e.roomId);
        Send(GameEvents.UserAddItemWithAnim.Create(ZUserData.ItemType.COIN, 100, "test", Vector3.zero));
        Decorate("Sofa", 0);
        // Decorating the Sofa makes the Lamp's buy button appear.
        Assert.True(On(G("Lamp").buyUI));
        Decorate("Table", 0);
        Assert.True(!Room.decorated && Houses.newestRoom.id == 1);
        Decorate("Lamp", 0);
        // The room counts as decorated only after the third group, at 70 beauty, and that also
        // unlocks room 2.
        Assert.True(Room.decorated && Room.beautyValue == 70);
        Assert.Equal(new[] { "2" }, unlocked);

        // After the restart the decoration, the newest room, the shown styles and the beauty all
        // come back from the save.
        Start(dir);
        Assert.True(Room.decorated && Houses.newestRoom.id == 2);
        Assert.True(On(G("Lamp").styles[0]) && On(G("Table").styles[0]) && !On(G("Table").buyUI));
        Assert.Equal("70", Beauty);
        NoErrors();
    }

    [Fact]
    public void ClearCurrentRoomDataResetsSavesAndReentersHome()
    {
        Start();
        Decorate("Sofa", 0);
        var before = Main;
        Send(GameEvents.ClearCurrentRoomData.Create());
        // A step lets the old main dialog be destroyed; comparing it with null then uses Unity's
        // destroyed-object check.
        EngineHost.Step();
        Assert.True(before == null && Main != null);
        Assert.True(On(G("Sofa").buyUI) && !On(G("Sofa").styles[0]));
        var room = Saved().ownedHouses.currentHouse.currentRoom;
        Assert.True(room.getFurnitureGroup(101).unlocked && room.getFurnitureGroup(103).locked);
    }

    [Fact]
    public void NewRoomHintLastsUntilTheRoomListAndThatRoomAreEntered()
    {
        string dir = Start();
        Houses.currentHouse.tryUnlockRoom();
        // The hint survives a restart and goes away once the room list is opened.
        Assert.True(On(Main.newRoomHint));
        Start(dir);
        Assert.True(On(Main.newRoomHint));
        Main.btnRoomList.Press();
        Assert.False(On(Main.newRoomHint));
        var items = Dialog("Main_Room_Chapter_Dialog").GetComponentsInChildren<ZRoomChapterItem>();
        Assert.True(On(items[1].newHint) && !On(items[0].newHint));
        // Only the new room's item carries a hint; entering room 2 clears it, which the last
        // restart confirms.
        items[1].button.Press();
        EngineHost.Run(1);
        Assert.True(Room.id == 2 && G("Bed") != null);
        Start(dir);
        Main.btnRoomList.Press();
        Assert.False(On(Dialog("Main_Room_Chapter_Dialog").GetComponentsInChildren<ZRoomChapterItem>()[1].newHint));
        NoErrors();
    }

    [Fact]
    public void PhotoModeFurniturePanelFriendRoomAndBackHome()
    {
        Start();
        var log = Record<GameEvents.ZGH_EnterPhotoMode>(e => "enter");
        Record<GameEvents.PhotoCloseButtonShowUp>(e => "close", log);
        Record<GameEvents.ZGH_ExitPhotoMode>(e => "exit", log);
        Action<bool> ask = b => log.Add("photo " + b);
        Main.btnPhoto.Press();
        // Asks by callback whether photo mode is on; the answer is logged as photo True or photo
        // False.
        Send(GameEvents.ZGH_IsInPhotoMode.Create(ask));
        Assert.False(On(G("Sofa").buyUI) || On(Main.uiRoot));
        Assert.True(On(Main.btnClosePhoto.gameObject));
        Tap("Sofa");
        Assert.Null(Find<ZDecorationBuyPanel>());
        Main.btnClosePhoto.Press();
        Send(GameEvents.ZGH_IsInPhotoMode.Create(ask));
        Assert.Equal(new[] { "enter", "close", "photo True", "exit", "photo False" }, log);
        Assert.True(On(G("Sofa").buyUI) && On(Main.uiRoot) && !On(Main.btnClosePhoto.gameObject));

        Decorate("Sofa", 0);
        Houses.currentHouse.tryUnlockRoom();
        EnterRoom(2);
        Send(GameEvents.GoBackToMySweetHome.Create());
        EngineHost.Step();
        Assert.NotNull(G("Bed"));
        // Sent inside a frame as the game's senders do: the Delay(0) then follows this frame's destruction.
        new GameObject("s").AddComponent<ZComponentBase>().Delay(0, () => Send(GameEvents.ZGH_EnterHomeAndOpenFurniturePanel.Create(1001)));
        EngineHost.Run(0.1f);
        // Furniture 1001 brings the player back to room 1 with the style panel open, option 1
        // marked selected and the Sofa showing style 1.
        Assert.True(Room.id == 1 && On(Find<ZDecorationSelectPanel>().selectedMarks[1]) && On(G("Sofa").styles[1]));

        Send(GameEvents.EnterFriendRoom.Create(new ZSocial.FriendInfo { name = "Ann" }));
        // Visiting a friend's room shows a waiting dialog; going home removes it and brings back
        // the home room view.
        Assert.NotNull(Dialog("Main_Waiting_Dialog"));
        Send(GameEvents.GoBackToMySweetHome.Create());
        EngineHost.Step();
        Assert.True(Dialog("Main_Waiting_Dialog") == null && G("Sofa") != null);
        NoErrors();
    }

    [Fact]
    public void EnergyButtonOpensTheDialogOfTheEnergyState()
    {
        Start();
        var prepare = Record<GameEvents.ErasePrepare>(e => e.level);
        Main.btnEnergy.Press();
        // Before any energy is spent, the button opens an image message whose Done button sends
        // ErasePrepare for level 1.
        Dialog("Common_Message_Image_Dialog").Find("Done").GetComponent<Button>().Press();
        Assert.Equal(new[] { "1" }, prepare);
        Send(GameEvents.UserCheckAndCostItem.Create(ZUserData.ItemType.ENERGY, 2, null, "test"));
        Main.btnEnergy.Press();
        // Spending 2 energy leaves 3 of the 5, shown in the details dialog.
        Assert.Equal("3 / 5", L(Dialog("Main_Energy_Details_Dailog"), "Energy"));
        Send(GameEvents.UserAddItemWithAnim.Create(ZUserData.ItemType.UNLIMITED_ENERGY, 60, "test", Vector3.zero));
        EngineHost.Run(2);
        // Unlimited energy needs two seconds of frames before its mark shows; after that the
        // button opens the unlimited dialog.
        Assert.True(On(Main.transform.Find("UI/Energy/Unlimited").gameObject));
        Main.btnEnergy.Press();
        Assert.NotNull(Dialog("Main_Energy_Unlimited_Dialog"));
        NoErrors();
    }

    [Fact]
    public void BeautyDetailShowsProgressUntilTheNextRoomThenTheDecoratedMark()
    {
        Start();
        Decorate("Sofa", 0);
        Main.btnBeauty.Press();
        var dialog = Find<ZMainBeautyDetailDialog>();
        Assert.True(On(dialog.locked.root) && !On(dialog.unlocked.root));
        // With only the Sofa done, beauty is 20 of the 60 needed for the next room.
        Assert.Equal("20 / 60", dialog.locked.beautyDesc.text);
        // The bar is 400 wide: 20 / 60 × 400 = 133.33.
        Assert.Equal(400f / 3, dialog.locked.progressBar.sizeDelta.x, 2);
        dialog.OnClose();
        EngineHost.Step();
        // Decorating every group with style 1 reaches 70 and switches the dialog to its decorated
        // view.
        foreach (var g in Room.furnitureGroups) { g.decorate(); g.decorateWith(1); }
        Main.btnBeauty.Press();
        dialog = Find<ZMainBeautyDetailDialog>();
        Assert.True(On(dialog.unlocked.root) && !On(dialog.locked.root) && On(dialog.unlocked.decoratedIcon.gameObject));
        Assert.Equal("70", dialog.unlocked.beautyDesc.text);
    }

    [Fact]
    public void DestroyedMainDialogLeavesItsPanelsHiddenInTheContentRoot()
    {
        Start();
        Tap("Sofa");
        var panel = Find<ZDecorationBuyPanel>();
        // Cancel hides the buy panel; going home then destroys the main dialog, but the panel
        // survives, inactive and moved under the content root.
        panel.btnCancel.Press();
        Send(GameEvents.GoBackToMySweetHome.Create());
        EngineHost.Step();
        Assert.True(panel != null && !panel.gameObject.activeSelf);
        Assert.Equal(ZUIManager.Instance.contentTrans, panel.transform.parent);
        // The next tap reuses that same panel and moves it back under the new main dialog's
        // decoration parent.
        Tap("Sofa");
        Assert.Equal(panel, Find<ZDecorationBuyPanel>());
        Assert.Equal(Main.uiDecorationParent.transform, panel.transform.parent);
        NoErrors();
    }

    [Fact]
    public void UnlockRulesLastRoomGetMoneyOnceAndDuplicateRooms()
    {
        Start();
        // Decorating 102 leaves 103 locked; decorating 101 unlocks it.
        Assert.True(Fg(101).unlocked && Fg(102).unlocked && Fg(103).locked);
        Fg(102).decorate();
        Assert.True(Fg(103).locked);
        Fg(101).decorate();
        Assert.True(Fg(103).unlocked);

        var house = Houses.currentHouse;
        house.tryUnlockRoom();
        EnterRoom(2);
        Assert.True(Fg(201).unlocked && Fg(202).locked);
        house.tryUnlockRoom();
        EnterRoom(3);
        var bath = Fg(301);
        foreach (var g in new[] { bath, Fg(302) }) { g.decorate(); g.decorateWith(1); }
        // With both groups of room 3 at style 1, the room is decorated at 1300 beauty, the newest
        // room is 3 in the same house, and no money dialog shows yet.
        Assert.True(Room.decorated && Room.beautyValue == 1300);
        Assert.True(Houses.newestRoom.id == 3 && Houses.newestHouse == house);
        Assert.Null(Dialog("Main_GetMoney"));

        // Switching the bath to style 2 shows the 1000-coin dialog and hides the beauty button;
        // claiming brings the saved coins to 1200.
        bath.decorateWith(2);
        var money = Dialog("Main_GetMoney").GetComponent<GetMoney>();
        Assert.Equal("1000", money.amountLabel.text);
        Assert.False(On(Main.btnBeauty.gameObject));
        money.btnClaim.Press();
        EngineHost.Run(2);
        Assert.Equal(1200, Saved().GetCoins());
        bath.decorateWith(1);
        bath.decorateWith(2);
        Assert.Null(Dialog("Main_GetMoney"));

        var json = house.ToJson();
        // Appends a copy of rooms[1] (room 2) and points roomIndex at it, index 3; the loaded copy
        // ends with 3 rooms, and its current room is 2.
        json["rooms"].Add(json["rooms"][1]);
        json.SetField("roomIndex", 3);
        var copy = new ZHouseData(Houses);
        copy.FromJson(json);
        Assert.True(copy.ToJson()["rooms"].Count == 3 && copy.currentRoom.id == 2);
    }
}
