/*
 * These tests feed the game either a mail cache file or real mails sent through the local
 * GameServer. They check the inbox dialog, the unread dot and count badge, the reward grants, and
 * what is written to the save file and the cache. Login boots a fresh game, writes the cache at a
 * path keyed by the user's UUID, and sends LoginFinished so the cache is loaded. Saved reads the
 * save back from disk, so each assertion on it proves a change was persisted and not only held in
 * memory. A final test round-trips a Mail through WriteJson and ReadJson.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using ZGameServer;
using ZJson;

public class MailTests
{
    /// <summary>
    /// The cache holds three mails. m1 is a system mail with a title parameter of 3 and rewards of
    /// item 1 ×100 and item 2 ×5. m2 and m3 are friend mails with item 1 ×10, and item 1 ×20 plus
    /// item 12 ×2. Claiming m2 and m3 together sums item 1 to 30.
    /// </summary>
    const string Mails = @"{""mails"":[
{""id"":""m1"",""createdTime"":100,""content"":{""type"":""system"",""title_id"":""TID_MAIL_LEVEL_GIFT"",""title_params"":{""p"":[3]},""message"":""Well done"",
 ""from"":{""id"":""sys"",""name"":""Team""},""data"":{""rewards"":[{""id"":1,""count"":100},{""id"":2,""count"":5}]}}},
{""id"":""m2"",""createdTime"":200,""content"":{""type"":""friend"",""title_id"":""hello"",""from"":{""id"":""u7""},""data"":{""rewards"":[{""id"":1,""count"":10}]}}},
{""id"":""m3"",""createdTime"":300,""content"":{""type"":""friend"",""title_id"":""hi"",""from"":{""id"":""u8""},""data"":{""rewards"":[{""id"":1,""count"":20},{""id"":12,""count"":2}]}}}]}";

    static string CachePath { get { return Application.persistentDataPath + "/mail" + ZUserData.UUID; } }
    static ZUserData User { get { return Singleton<ZGameRuntime>.Instance.userData; } }
    static void Send(ZGameEvent e) { Singleton<ZEventManager>.Instance.Send(e); }

    /// <summary>
    /// This parses the save file into a new ZUserData, separate from the one in the running game.
    /// </summary>
    static ZUserData Saved()
    {
        var data = new ZUserData();
        data.FromJson(new JSONObject(File.ReadAllText(ZUserDataLogic.SavePath)));
        return data;
    }

    /// <summary>Boots the game, writes the cache and sends LoginFinished; returns the main dialog.</summary>
    static ZMainDialog Login(string cache)
    {
        Boot.Fresh();
        Boot.Game();
        // The cache is written after boot but before LoginFinished is sent, so the login handling
        // finds it.
        File.WriteAllText(CachePath, cache);
        Send(GameEvents.LoginFinished.Create());
        EngineHost.Step();
        return Object.FindObjectOfType<ZMainDialog>();
    }

    static ZMailCountLabel Count(ZMainDialog main) { return main.btnInbox.GetComponent<ZMailCountLabel>(); }

    static ZMailItem[] OpenInbox(ZMainDialog main)
    {
        main.btnInbox.Press();
        EngineHost.Step();
        // Rows are returned in child order, which follows the cache's mail order m1, m2, m3.
        return Object.FindObjectOfType<ZMainInboxDialog>().GetComponentsInChildren<ZMailItem>();
    }

    [Fact]
    public void InboxListsMailsAndReadingMarksThemInTheSave()
    {
        var main = Login(Mails);
        var rows = OpenInbox(main);
        Assert.Equal(3, rows.Length);
        // The title is built from TID_MAIL_LEVEL_GIFT with its parameter 3.
        Assert.Equal("A gift for level 3", rows[0].txtTitle.text);
        Assert.Equal("Team", rows[0].txtFrom.text);
        Assert.Equal("u7", rows[1].txtFrom.text);
        Assert.Equal(new[] { "100", "5" }, rows[0].GetComponentsInChildren<ZMainDailyQuestRewardItem>().Select(r => r.txtNum.text));
        Assert.True(rows[0].unreadDot.activeSelf);
        Assert.False(rows[0].txtMessage.gameObject.activeSelf);

        // Opening a row shows its message, clears its unread dot and writes its id as read into
        // the save.
        rows[0].btnOpen.Press();
        Assert.Equal("Well done", rows[0].txtMessage.text);
        Assert.True(rows[0].txtMessage.gameObject.activeSelf);
        Assert.False(rows[0].unreadDot.activeSelf);
        Assert.True(Saved().userMailData.IsReadId("m1"));
        // The main dialog's dot stays on while m2 and m3 are unread, and goes off only once all
        // three are read.
        Assert.True(main.mailDot.activeSelf);

        rows[1].btnOpen.Press();
        rows[2].btnOpen.Press();
        Assert.True(Saved().userMailData.IsReadId("m3"));
        Assert.False(main.mailDot.activeSelf);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void ClaimingGrantsSummedRewardsAndDropsTheMails()
    {
        var main = Login(Mails);
        var grants = new List<string>();
        var probe = new GameObject("probe").AddComponent<ZComponentBase>();
        // Each grant is recorded as item, count and source, so "1x100:mail" is 100 of item 1 from
        // mail.
        probe.GetEventComp().Listen<GameEvents.UserAddItemWithAnim>(e => grants.Add(e.itemId + "x" + e.count + ":" + e.source));
        var flights = new List<int>();
        probe.GetEventComp().Listen<GameEvents.FlyUserResourceAnim>(e => flights.Add(e.itemId));
        long coins = User.GetCoins();

        OpenInbox(main)[0].btnClaim.Press();
        EngineHost.Step();
        Assert.Equal(new[] { "1x100:mail", "2x5:mail" }, grants);
        Assert.Equal(new[] { 1, 2 }, flights);
        // Item 1 is coins, so the save's coins rise by m1's 100.
        Assert.Equal(coins + 100, Saved().GetCoins());
        Assert.True(Saved().userMailData.IsConsumedId("m1"));
        // A claimed mail is marked consumed in the save and removed from the cache file, and the
        // count badge drops to 2.
        Assert.DoesNotContain("m1", File.ReadAllText(CachePath));
        Assert.Equal("2", Count(main).numLabel.text);
        var dialog = Object.FindObjectOfType<ZMainInboxDialog>();
        Assert.Equal(2, dialog.GetComponentsInChildren<ZMailItem>().Length);

        grants.Clear();
        dialog.btnClaimAll.Press();
        EngineHost.Step();
        // Claim All sums rewards per item across the mails: item 1 gets 10 + 20 = 30, and item 12
        // gets 2.
        Assert.Equal(new[] { "1x30:mail", "12x2:mail" }, grants);
        Assert.Equal(coins + 130, Saved().GetCoins());
        Assert.True(Saved().userMailData.IsConsumedId("m2") && Saved().userMailData.IsConsumedId("m3"));
        Assert.Equal(@"{""mails"":[]}", File.ReadAllText(CachePath));
        Assert.False(Count(main).numRoot.activeSelf);
        Assert.Empty(dialog.GetComponentsInChildren<ZMailItem>());
        Assert.True(dialog.emptyHint.activeSelf);

        grants.Clear();
        string save = File.ReadAllText(ZUserDataLogic.SavePath);
        Send(GameEvents.MailConsumeOne.Create("nope"));
        // Consuming an unknown id or an already consumed one grants nothing and leaves the save
        // byte-for-byte the same.
        Send(GameEvents.MailConsume.Create(new List<string> { "m1", "x" }));
        Assert.Empty(grants);
        Assert.Equal(save, File.ReadAllText(ZUserDataLogic.SavePath));
        Assert.Empty(EngineHost.exceptions);
    }

    /// <summary>Boots the game and waits until it is signed in and its save is on the server; returns the user id.</summary>
    static string SignIn(GameServer server)
    {
        Boot.Game();
        // The wait ends once the server holds this user's record with data, and the local version
        // map equals the record's serialised VerMap.
        Assert.True(EngineHost.RunUntil(() => { lock (server.records) return server.records.TryGetValue(User.GetUserId(), out var r) && r.Data != null
            && PlayerPrefs.GetString("zam.version.map") == JsonConvert.SerializeObject(r.VerMap); }, 20, true));
        return User.GetUserId();
    }

    [Fact]
    public void SentMailsReachTheFriendsInboxThroughTheServerAndAreClaimedOnce()
    {
        var server = Boot.Server();
        // The friend's save directory is kept so the friend can be booted again later; the second
        // Fresh call starts a new user.
        string friendDir = Boot.Fresh();
        string friend = SignIn(server);
        Boot.Fresh();
        string self = SignIn(server);
        // The energy mail goes to the friend and to "f2", and the coin mail only to the friend, so
        // the server holds 2 mails for the friend and 1 for "f2".
        Send(GameEvents.MailSendEnergy.Create(new List<string> { friend, "f2" }));
        var coins = new MailData { rewards = new List<MailDataReward> { new MailDataReward { itemId = 1, itemCount = 10 } } };
        Send(GameEvents.MailSend.Create(new MailContent { type = "friend", title_id = "hello", data = coins }, friend));
        int Held(string uid) { lock (server.records) return server.mails.TryGetValue(uid, out var m) ? m.Count : 0; }
        Assert.True(EngineHost.RunUntil(() => Held(friend) == 2 && Held("f2") == 1, 10, true));

        // Rebooting onto the friend's save signs the friend in, and the badge count from the
        // server reaches 2.
        Boot.Fresh(friendDir);
        Boot.Game();
        var main = Object.FindObjectOfType<ZMainDialog>();
        Assert.True(EngineHost.RunUntil(() => Count(main).numLabel.text == "2", 20, true));
        Assert.True(main.mailDot.activeSelf && main.btnInbox.gameObject.activeSelf);
        Assert.Contains(self, File.ReadAllText(CachePath));
        var probe = new GameObject("probe").AddComponent<ZComponentBase>().GetEventComp();
        var grants = new List<string>();
        probe.Listen<GameEvents.UserAddItemWithAnim>(e => grants.Add(e.itemId + "x" + e.count));
        int counts = 0;
        probe.Listen<GameEvents.MailCount>(e => counts++);
        // Fetch counts MailCount events and waits for one that arrives after its own fetch
        // request.
        void Fetch() { int before = counts; Send(GameEvents.MailFetchFromServer.Create()); Assert.True(EngineHost.RunUntil(() => counts > before, 10, true)); }
        Fetch();
        Assert.Equal(new[] { self, self }, OpenInbox(main).Select(r => r.txtFrom.text));
        Object.FindObjectOfType<ZMainInboxDialog>().btnClaimAll.Press();
        // Grants are sorted because their order is not asserted: 10 coins from the coin mail and
        // item 3 ×1 from the energy mail.
        Assert.Equal(new[] { "1x10", "3x1" }, grants.OrderBy(g => g));

        // A second fetch after claiming brings back no mails, so nothing is granted twice.
        Fetch();
        Assert.False(Count(main).numRoot.activeSelf);
        Assert.Empty(Object.FindObjectOfType<ZMainInboxDialog>().GetComponentsInChildren<ZMailItem>());
        Assert.Equal(2, grants.Count);
        server.Stop();
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void DayRefreshUpdatesTheMailDate()
    {
        Login(@"{""mails"":[]}");
        // The mail date is set to an old value so the day refresh has to rewrite it.
        User.userMailData.FromJson(new JSONObject(@"{""date"":20000101}"));
        Send(GameEvents.NormalDayRefresh.Create());
        // The refresh stores today's date as a number taken from the normal refresh time, both in
        // memory and in the saved file.
        int today = ZTimeUtils.TimeToDateInt(ZTimeUtils.GetNormalRefreshTime());
        foreach (var data in new[] { User, Saved() })
            Assert.Contains("\"date\":" + today, data.userMailData.ToJson().ToString());
    }

    [Fact]
    public void MailJsonRoundTripsThroughTheDataClasses()
    {
        var p = new JSONObject(JSONObject.Type.OBJECT);
        // title_params holds an array that mixes a number and a string, to check that nested JSON
        // survives.
        p.SetField("p", new JSONObject(@"[3,""x""]"));
        var mail = new Mail
        {
            id = "m9", createdTime = 1700000000,
            content = new MailContent
            {
                type = "system", title_id = "TID_MAIL_LEVEL_GIFT", title_params = p, message = "Hi",
                from = new MailFromData { id = "u1", name = "Zoë \"Z\"\\", img = "http://x/y.png" },
                data = new MailData { rewards = new List<MailDataReward> { new MailDataReward { itemId = 1, itemCount = 100 }, new MailDataReward { itemId = 3, itemCount = 1 } } },
            },
        };
        string text = mail.WriteJson().ToString();
        var back = new Mail();
        back.ReadJson(JSONObject.Create(text));
        Assert.Equal("m9", back.id);
        Assert.Equal(1700000000, back.createdTime);
        var c = back.content;
        Assert.Equal(new[] { "system", "TID_MAIL_LEVEL_GIFT", "Hi", "u1", "Zoë \"Z\"\\", "http://x/y.png" }, new[] { c.type, c.title_id, c.message, c.from.id, c.from.name, c.from.img });
        Assert.Equal(@"{""p"":[3,""x""]}", c.title_params.ToString());
        Assert.Equal(new[] { 1, 100, 3, 1 }, c.data.rewards.SelectMany(r => new[] { r.itemId, r.itemCount }));
        // Writing the read-back mail gives the same text, so a second round trip changes nothing.
        Assert.Equal(text, back.WriteJson().ToString());
    }
}
