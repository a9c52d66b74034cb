/*
 * Purchase looks up the store entry, asks the store to buy, and for a paid answer builds a record
 * and saves it before verification starts. If the app stops during verification, the pending
 * record is already on disk. Payouts are granted only after verification succeeds and a listener
 * of IAP_PurchaseVerified answers true. ZBeginnerPackLogic is one such listener, and it answers
 * true only for beginner pack products.
 */
using System;
using System.Globalization;
using System.Text;
using AppStore;
using UnityEngine;

/// <summary>
/// Keeps the signed-in user's purchase records (opened on IAP_Init) and buys on IAP_Purchase through
/// the store: a paid purchase becomes a saved PENDING_VERIFY record that the device verifier checks.
/// VALID marks it verified and sends IAP_PurchaseVerified, whose onExecuted(true) grants the payouts;
/// INVALID sends IAP_PurchaseVerifyFail; anything else leaves it pending.
/// </summary>
public class ZPurchaseLogic : ZLogicBase
{
    /// <summary>
    /// Null until IAP_Init; each IAP_Init replaces it with a freshly loaded set for that user.
    /// </summary>
    public ZIAPRecords Records { get; private set; }

    protected override void registerEvents()
    {
        GetEventComp().Listen<GameEvents.IAP_Init>(evt =>
        {
            Records = new ZIAPRecords();
            Records.Init(evt.userId);
            Records.Load();
            Debug.Log("ZPurchaseLogic: records of " + evt.userId + ": " + Records.IAPRecords.Count);
        });
        GetEventComp().Listen<GameEvents.IAP_Purchase>(evt => Purchase(evt.productId, evt.source));
    }

    void Purchase(string productId, string source)
    {
        var entry = ZTableManager.Instance.GetIapStore().GetIapEntryByIdentifier(productId);
        // Both are checked before the store is contacted, so no payment starts without somewhere
        // to record it.
        if (Records == null || entry == null)
        {
            Debug.LogError("ZPurchaseLogic: cannot buy " + productId + (Records == null ? ": store not initialised" : ": unknown product"));
            return;
        }
        Store.Purchase(productId, answer =>
        {
            if (!answer.paid)
            {
                Debug.Log("ZPurchaseLogic: " + productId + " from " + source + " not paid");
                return;
            }
            var record = CreateRecord(entry, answer);
            Records.IAPRecords.Add(record);
            // Saved before verification, so the record survives even if no verifier result ever
            // arrives.
            Records.Save();
            GetEventComp().Send(GameEvents.IAP_PurchaseVerifyPending.Create(productId, answer.transactionId, string.Empty));
            // The callback looks the record up again by transaction id, not by this reference.
            ZIAPVerifier.Create(record, (result, resp) => OnVerifyResult(answer.transactionId, result, resp)).Verify();
        });
    }

    /// <summary>The store's products are consumables; the payouts are the entry's coins, gems and boosters.</summary>
    static ZIAPRecord CreateRecord(ZTableIapStore.Entry entry, StorePurchase answer)
    {
        var json = new JSONObject();
        json.SetField("ProductType", ZIAPProductType.Consumable);
        json.SetField("ProductId", answer.productId);
        json.SetField("TransactionId", answer.transactionId);
        json.SetField("LocalizedPrice", entry.Price.ToString(CultureInfo.InvariantCulture));
        // The receipt is stored as Base64 of its UTF-8 bytes.
        json.SetField("Receipt", Convert.ToBase64String(Encoding.UTF8.GetBytes(answer.receipt)));
        var payouts = JSONObject.arr;
        // Skips counts of zero or less; ForAllBoosters calls it once per booster with its name and
        // count.
        Action<string, int> add = (name, count) =>
        {
            if (count > 0)
            {
                payouts.Add(new ZIAPGamePayout(null, "item", name, count, string.Empty, 0, 0) { productId = answer.productId }.toJSON());
            }
        };
        add("coin", entry.Coin);
        add("gem", entry.Gem);
        entry.ForAllBoosters(add);
        json.SetField("Payouts", payouts);
        var record = ZIAPRecord.CreateFromJSON(json);
        record.generateTrackNo();
        return record;
    }

    void OnVerifyResult(string transactionId, ZIAPServerVerifyResult result, string resp)
    {
        if (result == ZIAPServerVerifyResult.UNKNOWN)
        {
            Debug.Log("ZPurchaseLogic: " + transactionId + " stays pending");
            return;
        }
        bool valid = result == ZIAPServerVerifyResult.VALID;
        // The verdict and the server reply are stored before any event goes out.
        Records.SetIAPVerified(transactionId, resp, valid);
        var record = Records.FindIAPRecordByTransactionId(transactionId);
        if (valid)
        {
            // Payouts follow only when a listener calls back with true; false or no answer leaves
            // the record verified but unexecuted.
            GetEventComp().Send(GameEvents.IAP_PurchaseVerified.Create(record.ProductId, ok =>
            {
                if (ok)
                {
                    Execute(transactionId);
                }
            }));
        }
        else
        {
            GetEventComp().Send(GameEvents.IAP_PurchaseVerifyFail.Create());
        }
    }

    /// <summary>Grants a verified record's payouts (items named like the item kind or booster id) once.</summary>
    void Execute(string transactionId)
    {
        var record = Records.FindIAPRecordByTransactionId(transactionId);
        // An unknown transaction, or a record that does not need execution, grants nothing.
        if (record == null || !record.IsNeedExecute)
        {
            return;
        }
        var items = ZTableManager.Instance.GetItem().entries;
        foreach (var payout in record.Payouts)
        {
            // A payout matches by TypeParam or by the lower-cased item type name: a "gem" payout
            // matches an item whose Type prints as GEM.
            var item = items.Find(e => e.TypeParam == payout.subType || e.Type.ToString().ToLowerInvariant() == payout.subType);
            // A payout with no matching item is skipped without an error.
            if (item != null)
            {
                GetEventComp().Send(GameEvents.UserAddItemWithAnim.Create(item.Id, payout.quantity, "iap"));
            }
        }
        // Marked completed even when some payouts found no item.
        Records.SetIAPClientCompleted(transactionId);
    }
}

/// <summary>Executes verified beginner pack purchases: their payouts are granted.</summary>
public class ZBeginnerPackLogic : ZLogicBase
{
    protected override void registerEvents()
    {
        GetEventComp().Listen<GameEvents.IAP_PurchaseVerified>(evt =>
        {
            // Only products whose platform identifier belongs to a beginner pack entry get an
            // answer from this logic.
            if (evt.onExecuted != null && Array.Exists(ZGameTableTools.GetBeginnerPackEntries(), e => e.GetPlatformIdentifier() == evt.productId))
            {
                evt.onExecuted(true);
            }
        });
    }
}
