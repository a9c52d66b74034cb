// Stands in for the device's app store (Google Play billing): every purchase is answered unpaid; only a test's own call pays one.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AppStore
{
    /// <summary>The store's answer: paid purchases carry a transaction id and a receipt (Unity IAP's receipt JSON).</summary>
    public class StorePurchase
    {
        public string productId;
        public bool paid;
        public string transactionId;
        public string receipt;
    }

    public static class Store
    {
        /// <summary>Set only by tests: the next purchase is paid (then the switch is off again).</summary>
        public static bool payNextPurchase;

        /// <summary>The purchases that were paid, as the store holds them (the device's purchase history).</summary>
        public static readonly List<StorePurchase> paidPurchases = new List<StorePurchase>();

        public static void Purchase(string productId, Action<StorePurchase> onResult)
        {
            var answer = new StorePurchase { productId = productId, paid = payNextPurchase };
            payNextPurchase = false;
            if (answer.paid)
            {
                answer.transactionId = "GPA." + Guid.NewGuid().ToString("N");
                string data = JsonConvert.SerializeObject(new { orderId = answer.transactionId, packageName = UnityEngine.Application.identifier, productId,
                    purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), purchaseState = 0 });
                string payload = JsonConvert.SerializeObject(new { json = data, signature = "" });
                answer.receipt = JsonConvert.SerializeObject(new { Store = "GooglePlay", TransactionID = answer.transactionId, Payload = payload });
                paidPurchases.Add(answer);
            }
            UnityEngine.Debug.Log("AppStore: purchase of " + productId + (answer.paid ? " paid, " + answer.transactionId : " not paid"));
            onResult(answer);
        }

        /// <summary>Answers the purchases it holds (the paid ones), as a restore of the device's purchases does.</summary>
        public static void Restore(Action<List<StorePurchase>> onResult)
        {
            UnityEngine.Debug.Log("AppStore: restore of " + paidPurchases.Count + " purchases");
            onResult(new List<StorePurchase>(paidPurchases));
        }
    }
}
