/*
 * Verifies store purchase receipts against a game server and reports the outcome through a
 * callback. Create picks the concrete verifier. In the editor it always picks the always-success
 * one; otherwise it picks by product type, and an unknown type throws. The constructor stores the
 * record and callback, rejects an empty receipt, and pulls the receipt's "Payload" field into
 * m_payload, which subclasses read when building their request. Each subclass's Verify ends in
 * OnVerifyResponse. That method turns the transport flag and the reply body into VALID, INVALID or
 * UNKNOWN and hands the result, plus the raw reply, to the callback.
 */
using System;
using UnityEngine;

/// <summary>
/// 参考ZIAPRecord
/// </summary>
abstract class ZIAPVerifier
{
    protected Action<ZIAPServerVerifyResult, string> m_onFinish;
    protected ZIAPRecord m_record;
    /// <summary>
    /// Starts empty and stays empty if the receipt JSON throws while parsing, so subclasses may
    /// build requests with an empty payload.
    /// </summary>
    protected string m_payload = String.Empty;

    public abstract void Verify();

    public ZIAPVerifier(ZIAPRecord record, Action<ZIAPServerVerifyResult, string> onFinish)
    {
        m_record = record;
        m_onFinish = onFinish;

        // The receipt check runs before parsing; a null record fails here with a
        // NullReferenceException instead of the ArgumentException.
        if (string.IsNullOrEmpty(record.Receipt))
        {
            throw new ArgumentException("Invalid product for verify: " + record.ProductId);
        }

        // Get payload from receipt
        ParseReceipt(record.Receipt);
    }

    public static ZIAPVerifier Create(ZIAPRecord record, Action<ZIAPServerVerifyResult, string> onFinish)
    {
        // Checked before the switch, so in the editor every product type, even one the switch
        // would reject, gets the always-success verifier.
        if (UnityEngine.Application.isEditor)
        {
            return new ZIAPVerifierAlwaysSuccess(record, onFinish);
        }

        switch (record.ProductType)
        {
            case ZIAPProductType.Consumable:
                return new ZIAPVerifierConsumable(record, onFinish);
            case ZIAPProductType.NonConsumable:
                return new ZIAPVerifierNonConsumable(record, onFinish);
            case ZIAPProductType.Subscription:
                return new ZIAPVerifierSubscription(record, onFinish);
            default:
                throw new ArgumentException("Unknown ProductType");
        }
    }

    /// <summary>
    /// 解析支付收据并提取载荷数据。
    /// </summary>
    /// <param name="jsonReceipt">支付收据的JSON格式字符串。</param>
    private void ParseReceipt(string jsonReceipt)
    {
        // Parse errors are only logged, so construction still succeeds and m_payload keeps its
        // empty default.
        try
        {
			JSONObject receipt = new JSONObject(jsonReceipt);
			receipt.GetField(ref m_payload, "Payload");
		}
		catch (Exception e)
		{
			Debug.LogError(e.Message);
		}
	}

    /// <summary>
    /// A failed request (the transport flag) reports UNKNOWN and its body is not parsed; a reply's
    /// "result" of ok or failed gives VALID or INVALID.
    /// </summary>
    protected void OnVerifyResponse(bool success, string verifyResp)
    {
        ZIAPServerVerifyResult verifyResult = ZIAPServerVerifyResult.UNKNOWN;

        Debug.LogFormat("IAP >> OnVerifyResponse, tranId: {0}, prodId: {1}, verify: {2}", m_record.TransactionId, m_record.ProductId, verifyResp);

        if (!success)
        {
            Debug.LogErrorFormat("Transaction {0} of Product {1} verify failed with error: {2}", m_record.TransactionId, m_record.ProductId, verifyResp);
            // Here success means http request success
            verifyResult = ZIAPServerVerifyResult.UNKNOWN;
            if (m_onFinish != null)
            {
                m_onFinish(verifyResult, verifyResp);
            }
            return;
        }

        try
        {
            // Parse data
            JSONObject json = new JSONObject(verifyResp);
            string result = string.Empty;
            string message = string.Empty;

            json.GetField(ref result, "result");
            json.GetField(ref message, "message");

            // The comparison is case-insensitive, so "OK" or "Failed" also match. Any other value,
            // including an empty result, falls through to UNKNOWN.
            if ("failed" == result.ToLower())
            {
                Debug.LogError("Server verify failed with error: " + message);
                verifyResult = ZIAPServerVerifyResult.INVALID;
            }
            else if ("ok" == result.ToLower())
            {
                Debug.Log("CheckVerifyResp, succeed through server verify resp:" + message);
                verifyResult = ZIAPServerVerifyResult.VALID;
            }
            else
            {
                Debug.LogError("Server verify panding with: " + message);
                verifyResult = ZIAPServerVerifyResult.UNKNOWN;
            }
        }
        catch (Exception e)
        {
            // Malformed reply JSON is logged as UNKNOWN rather than rethrown, so the callback
            // below still runs.
            Debug.LogError(("Exception in CheckVerifyResp: " + e.Message));
            verifyResult = ZIAPServerVerifyResult.UNKNOWN;
        }

        // The callback may be null. When set, it gets the untouched reply text whatever the
        // result.
        if (m_onFinish != null)
        {
            m_onFinish(verifyResult, verifyResp);
        }
    }
}
