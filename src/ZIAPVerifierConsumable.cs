/*
 * Verifies a consumable purchase. It builds a JSON request with transaction, productDefinition and
 * productMetadata sections plus a tracking flag, and posts it to the main server's "verify" path.
 * The receipt part depends on the platform. Android sends the store's receipt JSON and signature
 * taken from the payload. iOS sends the payload as is. Other platforms send no receipt.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

class ZIAPVerifierConsumable : ZIAPVerifier
{
    public ZIAPVerifierConsumable(ZIAPRecord record, Action<ZIAPServerVerifyResult, string> onFinish) : base(record, onFinish)
    {
    }

	private JSONObject GeneratePaymentObj()
	{
		JSONObject root = new JSONObject();

		// transaction
		JSONObject transactionObj = new JSONObject();
		transactionObj.SetField("project", 111L);
		transactionObj.SetField("deployPlatform", 111L);
		transactionObj.SetField("userId", 1111L);
		transactionObj.SetField("deviceId", ZUserData.UUID);
		transactionObj.SetField("transactionId", m_record.TransactionId);
		transactionObj.SetField("zenTrackNo", m_record.TrackNo);
		transactionObj.SetField("productId", m_record.ProductId);
		transactionObj.SetField("type", m_record.ProductTypeString);
		if (Application.platform == RuntimePlatform.Android)
		{
			// On Android the payload holds escaped JSON; Regex.Unescape turns sequences such as \"
			// back into quotes before parsing.
			string json = Regex.Unescape(m_payload);

			JSONObject receipt = new JSONObject(json);
			// Seeded with the whole unescaped text before its "json" field is read.
			string jsonReceipt = json;
			string signature = string.Empty;
			receipt.GetField(ref jsonReceipt, "json");
			receipt.GetField(ref signature, "signature");

			transactionObj.SetField("receipt", jsonReceipt);
			transactionObj.SetField("signature", signature);
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			transactionObj.SetField("receipt", m_payload);
		}

		root.SetField("transaction", transactionObj);

		// product
		JSONObject productDefObj = new JSONObject();
		root.SetField("productDefinition", productDefObj);
		productDefObj.SetField("type", m_record.ProductTypeString);

		// The payouts array is always sent, even when empty, because the record's payouts are only
		// appended when non-null and non-empty.
		JSONObject payoutsObj = JSONObject.arr;
		productDefObj.SetField("payouts", payoutsObj);

		if (m_record.Payouts != null && m_record.Payouts.Length > 0)
		{
			for (int i = 0; i < m_record.Payouts.Length; i++)
			{
				payoutsObj.Add(m_record.Payouts[i].toJSON(false));
			}
		}

		// Product metadata
		JSONObject productMetadataObj = new JSONObject();
		root.SetField("productMetadata", productMetadataObj);

		productMetadataObj.SetField("localizedPrice", m_record.LocalizedPrice);
		productMetadataObj.SetField("displayPrice", m_record.DisplayPrice);
		productMetadataObj.SetField("currency", m_record.Currency);

		// tracking
		root.SetField("tracking_adjust_by_server", true);

		return root;
	}

    /// <summary>
    /// Posts the request to the game server's verify call; its reply goes to OnVerifyResponse.
    /// </summary>
    public override void Verify()
    {
        Debug.LogFormat("IAP >> VerifyConsumable");
        // Only HTTP status 200 counts as transport success. Any other code goes down the UNKNOWN
        // path, with the response text logged as the error.
        Singleton<ZGameRuntime>.Instance.HttpPost(ZGameConfig.MainServer + "verify", GeneratePaymentObj().ToString(), (code, text) => OnVerifyResponse(code == 200, text));
    }
}
