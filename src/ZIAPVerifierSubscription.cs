/*
 * Verifies a subscription with a smaller request: product id, transaction id and the app
 * identifier. It posts this to the same "verify" path and passes the reply to OnVerifyResponse.
 */
using System;
using UnityEngine;

class ZIAPVerifierSubscription : ZIAPVerifier
{
    public ZIAPVerifierSubscription(ZIAPRecord record, Action<ZIAPServerVerifyResult, string> onFinish) : base(record, onFinish)
    {
    }

    private JSONObject GeneratePaymentObj()
    {
        JSONObject req = new JSONObject();

        req.SetField("productId", m_record.ProductId);
        req.SetField("transactionId", m_record.TransactionId);
        req.SetField("packageName", Application.identifier);  // Bundle ID IOS

        // Only iOS adds a receipt. The Android branch adds nothing, so Android requests carry just
        // the three common fields.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            req.SetField("receipt", m_payload);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
        }

        return req;
    }

    /// <summary>
    /// Posts the request to the game server's verify call; its reply goes to OnVerifyResponse.
    /// </summary>
    public override void Verify()
    {
        Debug.LogFormat("IAP >> VerifySubscription");
        Singleton<ZGameRuntime>.Instance.HttpPost(ZGameConfig.MainServer + "verify", GeneratePaymentObj().ToString(), (code, text) => OnVerifyResponse(code == 200, text));
    }
}
