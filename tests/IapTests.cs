/*
 * Tests the in-app purchase code: per-user purchase records saved to and loaded from a file,
 * buying through the store with server verification and one-time reward granting, the beginner
 * pack dialog, the demo screen and the store table lookups. Each test starts from Boot.Fresh();
 * purchase tests also start a game with Boot.Game() and a verify server with Boot.Server(), then
 * drive them through UI presses, game events and EngineHost frame steps. A purchase only goes
 * through when Store.payNextPurchase is set first. The helpers build records from JSON, reload
 * them from disk for a user and attach event listeners to probe objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AppStore;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class IapTests
{
    /// <summary>
    /// Returns the first live object of type T, or null when there is none, which the dialog tests
    /// use to check whether a dialog has closed.
    /// </summary>
    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
    static void Send(ZGameEvent e) { Singleton<ZEventManager>.Instance.Send(e); }
    /// <summary>
    /// Each call creates a new GameObject, so every listener gets its own probe component.
    /// </summary>
    static ZGameEventComponent Probe() { return new GameObject("probe").AddComponent<ZComponentBase>().GetEventComp(); }
    /// <summary>
    /// Records keep Receipt and VerifyResp as Base64 of UTF-8 text, and a loaded record gives back
    /// the decoded text.
    /// </summary>
    static string B64(string s) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)); }

    /// <summary>
    /// Reads back what was saved for a user through a new instance and asserts Load's result; ok is
    /// false only when the file is expected to be unreadable.
    /// </summary>
    static ZIAPRecords Load(string user, bool ok = true)
    {
        var records = new ZIAPRecords();
        records.Init(user);
        Assert.Equal(ok, records.Load());
        return records;
    }

    /// <summary>
    /// The $$ raw string makes single braces literal JSON and {{...}} the holes, so Record("t1",
    /// "p1", 2) gives TrackNo "n_t1", ProductType 2 and a one-entry coin payout. type and status go
    /// in as plain numbers, not enum names.
    /// </summary>
    static ZIAPRecord Record(string tx, string product, int type = 0, string receipt = "{}", int status = 0)
    {
        return ZIAPRecord.CreateFromJSON(new JSONObject($$"""
            {"TrackNo":"n_{{tx}}","ProductType":{{type}},"ProductId":"{{product}}","Currency":"EUR","LocalizedPrice":"0.99","DisplayPrice":"0,99 €",
            "TransactionId":"{{tx}}","VerifyStatus":{{status}},"VerifyResp":"{{B64("{\"result\":\"ok\"}")}}","Active":true,"ExpireTime":123,"Receipt":"{{B64(receipt)}}",
            "Payouts":[{"productId":"{{product}}","type":"item","subType":"coin","quantity":7,"slot":"","value":1.5,"valueBefore":0}]}
            """));
    }

    [Fact]
    public void RecordsAreSavedEncryptedAndMoveOnlyForward()
    {
        Boot.Fresh();
        var records = new ZIAPRecords();
        Assert.True(records.Init("u1"));
        // Init on its own already writes the data file, and what it writes is not a bare "[]".
        Assert.NotEqual("[]", File.ReadAllText(records.IAP_RECORD_DATAFILE));
        records.IAPRecords.AddRange(new[] { Record("t1", "p1", 2, "{\"Payload\":\"x\"}"), Record("t2", "p1"), Record("t3", "p2", 1, "{}", 2) });
        Assert.True(records.Save());
        // After Save the product id cannot be found in the file text, so records are not stored as
        // plain JSON.
        Assert.DoesNotContain("p1", File.ReadAllText(records.IAP_RECORD_DATAFILE));
        var loaded = Load("u1");
        // The round trip keeps every field: the saved and loaded lists serialise to the same JSON.
        Assert.Equal(records.ToJSON().ToString(), loaded.ToJSON().ToString());
        var t1 = loaded.FindIAPRecordByTransactionId("t1");
        Assert.Equal(new[] { "{\"Payload\":\"x\"}", "{\"result\":\"ok\"}" }, new[] { t1.Receipt, t1.VerifyResp });

        Assert.Null(loaded.FindIAPRecordByTransactionId("zz"));
        // Lookup by product keeps list order, and an unknown transaction gives null rather than
        // throwing.
        Assert.Equal(new[] { "t1", "t2" }, loaded.FindIAPRecordsByProductId("p1").Select(r => r.TransactionId));
        loaded.SetIAPVerified("t1", "yes", true);
        loaded.SetIAPVerified("t2", "no", false);
        loaded.SetIAPClientCompleted("t1");
        // t1 is set back to PENDING_VERIFY in memory before the next setter runs, yet the reload
        // still shows CLIENT_COMPLETED. t2, set not verified, reads back as INVALID_BY_SERVER.
        t1.VerifyStatus = ZIAPVerifyStatus.PENDING_VERIFY;
        loaded.SetIAPDoneWithServer("t3");
        Assert.Equal(new[] { ZIAPVerifyStatus.CLIENT_COMPLETED, ZIAPVerifyStatus.INVALID_BY_SERVER, ZIAPVerifyStatus.DONE_WITH_SERVER }, Load("u1").IAPRecords.Select(r => r.Status));

        // Records with status values 0 to 4: the first three report true and the last two false,
        // and the record that started at 0 moves to PENDING_EXECUTE.
        var sync = Enumerable.Range(0, 5).Select(s => Record("s" + s, "p", 0, "{}", s)).ToArray();
        Assert.Equal(new[] { true, true, true, false, false }, sync.Select(r => r.SyncWithServerUncomplete()));
        Assert.Equal(ZIAPVerifyStatus.PENDING_EXECUTE, sync[0].Status);

        // A three-byte file cannot be read as records, so Load must return false.
        File.WriteAllBytes(records.IAP_RECORD_DATAFILE, new byte[] { 1, 2, 3 });
        Load("u1", false);
    }

    [Fact]
    public void BuyingTheBeginnerPackNeedsAPaidStoreAnswerAndTheServersVerify()
    {
        Boot.Fresh();
        var server = Boot.Server();
        var rt = Boot.Game();
        var logic = rt.GetLogic<ZPurchaseLogic>();
        var seen = new List<string>();
        Probe().Listen<GameEvents.IAP_PurchaseVerifyPending>(e => seen.Add(e.productId + " " + e.transactionId));
        Probe().Listen<GameEvents.IAP_PurchaseVerified>(e => seen.Add("verified"));
        long coins = rt.userData.GetCoins(), gems = rt.userData.GetGems(), bombs = rt.userData.m3UserData.GetBoosterCount("pre_double_bomb");
        Find<ZMainDialog>().btnBeginnerPack.Press();
        EngineHost.Step();
        var dialog = Find<ZMainBeginnerPackDetailDialog>();

        // Without payNextPurchase the store does not pay: no record, no event, and the dialog
        // stays open.
        dialog.items[0].btnBuy.Press();
        EngineHost.Step();
        Assert.Empty(logic.Records.IAPRecords);
        Assert.Empty(seen);
        Assert.NotNull(Find<ZMainBeginnerPackDetailDialog>());

        Store.payNextPurchase = true;
        dialog.items[0].btnBuy.Press();
        // With payment, the record is created synchronously within the Press call, before any
        // frame runs.
        var record = logic.Records.IAPRecords.Single();
        Assert.Equal(new[] { "beginner_pack_1 " + record.TransactionId }, seen);
        // The reloaded copy shows the record was saved at PENDING_VERIFY with a receipt naming the
        // transaction, and the pack's six payouts in table order.
        var s = Load(rt.userData.GetUserId()).IAPRecords.Single();
        Assert.Equal(ZIAPVerifyStatus.PENDING_VERIFY, s.Status);
        Assert.Contains(record.TransactionId, s.Receipt);
        Assert.Equal(new[] { "coin 1000", "gem 10", "unlimited_energy 60", "pre_double_bomb 1", "pre_line_erase 1", "pre_color_erase 1" },
            s.Payouts.Select(p => p.subType + " " + p.quantity));

        // Rewards arrive only after the server's answer brings the record to ClientCompleted; one
        // more second lets the verified event and the dialog close follow.
        Assert.True(EngineHost.RunUntil(() => record.ClientCompleted, 10, true));
        EngineHost.Run(1);
        Assert.Equal(new[] { "beginner_pack_1 " + record.TransactionId, "verified" }, seen);
        // Each balance is compared with its value from before the purchase: the pack adds 1000
        // coins, 10 gems and one double bomb.
        Assert.Equal(coins + 1000, rt.userData.GetCoins());
        Assert.Equal(gems + 10, rt.userData.GetGems());
        Assert.Equal(bombs + 1, rt.userData.m3UserData.GetBoosterCount("pre_double_bomb"));
        Assert.Null(Find<ZMainBeginnerPackDetailDialog>());
        Assert.Equal(ZIAPVerifyStatus.CLIENT_COMPLETED, Load(rt.userData.GetUserId()).IAPRecords.Single().Status);
        server.Stop();
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void FailedOrUnpaidVerificationsGiveNothingAndVerifiedPurchasesGiveOnce()
    {
        Boot.Fresh();
        // Set when the failing server gets a /verify request, so the test knows the first purchase
        // got its reply.
        bool served = false;
        // A server whose verify request fails with a body that says ok.
        using var failing = UtilsTests.Serve(out string url, ctx =>
        {
            ctx.Response.StatusCode = 500;
            ctx.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"result\":\"ok\"}"));
            served |= ctx.Request.Url.AbsolutePath == "/verify";
        });
        // Boot.Game reads the server address from this variable, so the game started next talks to
        // the failing server.
        Environment.SetEnvironmentVariable("ZGAME_SERVER", url);
        var rt = Boot.Game();
        var logic = rt.GetLogic<ZPurchaseLogic>();
        var verified = new List<GameEvents.IAP_PurchaseVerified>();
        int failed = 0;
        Probe().Listen<GameEvents.IAP_PurchaseVerified>(verified.Add);
        Probe().Listen<GameEvents.IAP_PurchaseVerifyFail>(e => failed++);
        long gems = rt.userData.GetGems();
        // Each call pays one gems_1 purchase through the IAP_Purchase event and returns the newest
        // record.
        Func<ZIAPRecord> buy = () =>
        {
            Store.payNextPurchase = true;
            Send(GameEvents.IAP_Purchase.Create("gems_1", "test"));
            return logic.Records.IAPRecords.Last();
        };

        var unanswered = buy();
        Assert.True(EngineHost.RunUntil(() => served, 10, true));
        // A working server is started only after the first purchase got its 500, so that purchase
        // stays unverified.
        var server = Boot.Server();
        var gem = buy();
        Assert.True(EngineHost.RunUntil(() => verified.Count == 1, 10, true));
        // Verification alone grants nothing: gems change only when the listener calls onExecuted.
        Assert.True(gem.IsNeedExecute);
        Assert.Equal(gems, rt.userData.GetGems());
        verified[0].onExecuted(true);
        // The second call must not pay twice: two calls give 20 gems, the amount of one gems_1
        // purchase.
        verified[0].onExecuted(true);
        Assert.Equal(gems + 20, rt.userData.GetGems());

        // The store was not paid for this transaction.
        Probe().Listen<GameEvents.IAP_PurchaseVerifyPending>(e => Store.paidPurchases.Clear());
        var bad = buy();
        // Clearing the store's paid list during the pending event leaves the server with no
        // payment to find, so it answers with a failure.
        Assert.True(EngineHost.RunUntil(() => failed == 1, 10, true));
        Assert.True(bad.InvalidByServer);
        // The 500 reply with an ok body left the first purchase still needing verification, not
        // verified.
        Assert.True(unanswered.IsNeedVerify);
        Assert.Single(verified);
        Assert.Equal(gems + 20, rt.userData.GetGems());
        // Statuses on disk in purchase order: unanswered, verified and executed, rejected.
        Assert.Equal(new[] { ZIAPVerifyStatus.PENDING_VERIFY, ZIAPVerifyStatus.CLIENT_COMPLETED, ZIAPVerifyStatus.INVALID_BY_SERVER }, Load(rt.userData.GetUserId()).IAPRecords.Select(r => r.Status));
        server.Stop();
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void BeginnerPackDialogListsThePacksAndClosesWhenAPurchaseIsVerified()
    {
        Boot.Fresh();
        Boot.Game();
        int closed = 0;
        Probe().Listen<GameEvents.BeginnerPackDialogClosed>(e => closed++);
        Find<ZMainDialog>().btnBeginnerPack.Press();
        EngineHost.Step();
        var items = Find<ZMainBeginnerPackDetailDialog>().items;
        // Titles and prices come from the store table for the first two pack slots.
        Assert.Equal(new[] { "Beginner pack", "0.99", "Big beginner pack", "4.99" }, new[] { items[0].txtTitle.text, items[0].txtPrice.text, items[1].txtTitle.text, items[1].txtPrice.text });
        // Lists each booster label as its object name and shown text, in child order.
        Func<ZBeginnerPackItem, string> shown = item => string.Join(",", item.boosters.GetComponentsInChildren<Text>().Select(t => t.name + "=" + t.text));
        Assert.Equal("unlimited_energy=60,pre_double_bomb=1,pre_line_erase=1,pre_color_erase=1", shown(items[0]));
        // The big pack shows nine boosters, and the third slot has no pack, so it stays hidden.
        Assert.Equal(9, shown(items[1]).Split(',').Length);
        Assert.False(items[2].gameObject.activeSelf);

        // Any verified purchase closes the dialog after one frame, even of another product with no
        // execute callback, and the close event fires once.
        Send(GameEvents.IAP_PurchaseVerified.Create("gems_1", null));
        EngineHost.Step();
        Assert.Null(Find<ZMainBeginnerPackDetailDialog>());
        Assert.Equal(1, closed);
    }

    [Fact]
    public void DemoScreenShowsTheIapEventsAndItsToggleDecidesExecution()
    {
        Boot.Fresh();
        var rt = Boot.Game();
        var demo = Object.Instantiate(Resources.Load<GameObject>("Prefabs/IAPDemo")).transform;
        // Each log view's text sits at the same path under a view named by the given prefix.
        Func<string, Text> text = name => demo.Find(name + "View/Viewport/Content/Text").GetComponent<Text>();
        int executed = 0;
        Send(GameEvents.IAP_PurchaseVerifyPending.Create("gems_1", "t1", "none"));
        Send(GameEvents.IAP_PurchaseVerified.Create("gems_1", ok => executed++));
        // The toggle is on for the first verified event, whose callback runs; switched off, the
        // second callback is not called, so executed ends at 1.
        demo.Find("btnList/Toggle").GetComponent<Toggle>().isOn = false;
        Send(GameEvents.IAP_PurchaseVerified.Create("gems_1", ok => executed++));
        Send(GameEvents.IAP_PurchaseVerifyFail.Create());
        Send(GameEvents.IAP_RestoreTransaction_Success.Create());
        Assert.Equal(1, executed);
        // Each event appends one line to the Receiver view with no separator between entries.
        Assert.Equal("IAP_PurchasePendingVerify: productID[gems_1], transactionId[t1], error[none]IAP_PurchaseVerified: productID[gems_1]"
            + "IAP_PurchaseVerified: productID[gems_1]IAP_PurchaseVerifyFailIAP_RestoreTransaction_Success", text("Receiver").text);
        Assert.Equal("", text("RecordData").text);

        // Init lists the store's products, each row buying its own; Restore shows the records of what the store holds.
        var rows = demo.Find("ShopView/Viewport/Content");
        Func<string, Button> button = name => demo.Find("btnList/" + name).GetComponent<Button>();
        button("btnInit").Press();
        // Pressing Init twice still lists each product once.
        button("btnInit").Press();
        EngineHost.Step();
        Assert.Equal(new[] { "beginner_pack_1 0.99", "beginner_pack_2 4.99", "gems_1 1.99" }, rows.Cast<Transform>().Select(r => r.Find("id").GetComponent<Text>().text + " " + r.Find("price").GetComponent<Text>().text));
        Store.payNextPurchase = true;
        // Row 2 is gems_1; paying for it gives a pending event whose error part is empty.
        rows.GetChild(2).GetComponent<Button>().Press();
        string tx = Store.paidPurchases.Single().transactionId;
        Assert.EndsWith("IAP_PurchasePendingVerify: productID[gems_1], transactionId[" + tx + "], error[]", text("Receiver").text);
        // t9 exists only in the local records, not among the store's paid purchases.
        rt.GetLogic<ZPurchaseLogic>().Records.IAPRecords.Add(Record("t9", "gems_1"));
        button("btnRestore").Press();
        // Restore shows only records whose transaction the store holds, so tx is listed and t9 is
        // not.
        Assert.True(text("RecordData").text.Contains(tx) && !text("RecordData").text.Contains("t9"));
        Assert.EndsWith("IAP_RestoreTransaction_Success", text("Receiver").text);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void StoreTableLooksUpProductsAndListsBoostersInOrder()
    {
        Boot.Fresh();
        ZTableManager.Instance.ReloadTables("Tables/0");
        var table = ZTableManager.Instance.GetIapStore();
        // Unknown identifiers give id 0 rather than an error.
        Assert.Equal(new[] { 2, 10, 0 }, new[] { "beginner_pack_2", "gems_1", "nope" }.Select(table.GetIapIdByIdentifier));
        Assert.Null(table.GetIapEntryByIdentifier("nope"));
        var seen = new List<string>();
        // ForAllBoosters reports each booster with its count in a fixed order, listed below for
        // the big pack.
        table.GetIapEntryByIdentifier("beginner_pack_2").ForAllBoosters((name, count) => seen.Add(name + "=" + count));
        Assert.Equal(new[] { "unlimited_energy=120", "pre_double_bomb=2", "pre_line_erase=2", "pre_color_erase=2", "in_one_erase=1", "in_line_erase=1",
            "in_bomb_set=1", "in_shuffle=1", "fill_energy=1" }, seen);
    }
}
