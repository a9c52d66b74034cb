/*
 * Stores one purchase locally: product and transaction ids, prices, the store receipt, the
 * server's verification response, payouts and a verification status. The status is kept as an int
 * cast to ZIAPVerifyStatus, and the VerifyStatus setter only lets it move to an equal or higher
 * value. ToJSON and FromJSON persist the record, carrying the receipt and response as base64 of
 * their UTF-8 text, while ToShortString builds a log-sized variant. SyncWithServerUncomplete moves
 * a pending-verify record on to pending-execute in memory.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class ZIAPRecord
{
    private string m_TrackNo;
    private int m_ProductType;
    private string m_ProductId;
    private string m_TransactionId;

    private int m_VerifyStatus;
    private string m_VerifyResp;

    private string m_Receipt;

    private string m_Currency;
    private string m_LocalizedPrice;
    private string m_DisplayPrice;
    /// <summary>
    /// isFirst, isRestoring and IsProcessing are left out of ToJSON, so after a reload they are
    /// false.
    /// </summary>
    private bool isFirst;
    private bool isRestoring;

    private ZIAPGamePayout[] m_Payouts;

    private bool m_Active;
    private long m_ExpireTime;

    public ZIAPRecord() { }

    public string TrackNo { get { return m_TrackNo; } }
    public bool IsProcessing { get; set; }

    public string Receipt { get { return m_Receipt; } }
    public string ProductId { get { return m_ProductId; } }
    public string TransactionId { get { return m_TransactionId; } }
    public int ProductType { get { return m_ProductType; } }

    public string Currency { get { return m_Currency; } }
    public string LocalizedPrice { get { return m_LocalizedPrice; } }
    public string DisplayPrice { get { return m_DisplayPrice; } }

    public ZIAPGamePayout[] Payouts { get { return m_Payouts; } }
    /// <summary>
    /// m_ExpireTime is read as DateTime ticks and compared with UTC now; a record whose ExpireTime
    /// is 0 counts as expired, since that is DateTime.MinValue.
    /// </summary>
    public bool IsExpired { get { return new DateTime(m_ExpireTime) <= DateTime.UtcNow; } }

    public ZIAPVerifyStatus Status { get { return (ZIAPVerifyStatus)m_VerifyStatus; } }
    /// <summary>
    /// Each of these flags is true for exactly one status value.
    /// </summary>
    public bool IsNeedVerify { get { return m_VerifyStatus == (int)ZIAPVerifyStatus.PENDING_VERIFY; } }
    public bool IsNeedExecute { get { return m_VerifyStatus == (int)ZIAPVerifyStatus.PENDING_EXECUTE; } }
    public bool ClientCompleted { get { return m_VerifyStatus == (int)ZIAPVerifyStatus.CLIENT_COMPLETED; } }
    public bool DoneWithServer { get { return m_VerifyStatus == (int)ZIAPVerifyStatus.DONE_WITH_SERVER; } }
    public bool InvalidByServer { get { return m_VerifyStatus == (int)ZIAPVerifyStatus.INVALID_BY_SERVER; } }

    // 验证返回
    public string VerifyResp { get { return m_VerifyResp; } set { m_VerifyResp = value; } }

    public string ProductTypeString
    {
        get { return ProductType.ToString(); }
    }

    public ZIAPVerifyStatus VerifyStatus
    {
        get { return (ZIAPVerifyStatus)m_VerifyStatus; }
        set
        {
            // A status lower in the enum's integer order is refused with an error log and the old
            // value kept; the same or a higher status is stored. SyncWithServerUncomplete writes
            // the field directly and so skips this check.
            if (m_VerifyStatus > (int)value)
            {
                Debug.LogError("new verify status is oldder than saved status");
                return;
            }
            m_VerifyStatus = (int)value;
        }
    }

    public bool IsFirst
    {
        get { return isFirst; }
        set { isFirst = value;  }
    }

    public bool IsRestoring
    {
        get { return isRestoring; }
        set { isRestoring = value; }
    }

    public override string ToString()
    {
        return "ZIAPRecord";
    }

    public string ToShortString()
    {
        JSONObject obj = ToJSON();
        // Starts from ToJSON, then overwrites two fields with readable forms: a response longer
        // than 100 characters becomes a length marker such as [Length250] instead of its base64, a
        // shorter one appears as plain text, and the receipt shows only its length, or the text
        // null.
        if (m_VerifyResp != null && m_VerifyResp.Length > 100)
        {
            obj.SetField("VerifyResp", string.Format("[Length{0}]", m_VerifyResp.Length));
        }
        else
        {
            obj.SetField("VerifyResp", m_VerifyResp);
        }
        if (m_Receipt != null)
        {
            obj.SetField("Receipt", string.Format("[Length{0}]", m_Receipt.Length));
        }
        else
        {
            obj.SetField("Receipt", "null");
        }
        return obj.ToString(true);
    }

    public void generateTrackNo()
    {
        // The id joins the local time and a random integer from 1 up to int.MaxValue - 1, since
        // Random.Range excludes its integer upper bound.
        m_TrackNo = string.Format("{0}_{1}", ZTimeUtils.GetLocalNowTime(), UnityEngine.Random.Range(1, int.MaxValue));
    }

    public JSONObject ToJSON()
    {
        // ToJSON also changes the record: a null response is stored back as an empty string.
        if (m_VerifyResp == null)
        {
            m_VerifyResp = string.Empty;
        }
        JSONObject obj = new JSONObject();
        obj.SetField("TrackNo", m_TrackNo);
        obj.SetField("ProductType", m_ProductType);
        obj.SetField("ProductId", m_ProductId);
        obj.SetField("Currency", m_Currency);
        obj.SetField("LocalizedPrice", m_LocalizedPrice);
        obj.SetField("DisplayPrice", m_DisplayPrice);
        obj.SetField("TransactionId", m_TransactionId);
        obj.SetField("VerifyStatus", m_VerifyStatus);
        // Both texts are written as base64 of their UTF-8 bytes, and a null value is written as an
        // empty string.
        obj.SetField("VerifyResp", convertToBase64(m_VerifyResp));
        obj.SetField("Active", m_Active);
        obj.SetField("ExpireTime", m_ExpireTime);
        obj.SetField("Receipt", convertToBase64(m_Receipt));
        Debug.LogFormat("IAP >> ToJSON trackNo: {0}, tranId: {1}, prodId: {2}, verifyStatus: {3}", m_TrackNo, m_TransactionId, m_ProductId, m_VerifyStatus);

        // iap payouts
        JSONObject payoutsObj = JSONObject.arr;
        // Payouts is always written as an array, empty when there are none, which is the shape
        // FromJSON checks for.
        obj.SetField("Payouts", payoutsObj);
        if (Payouts != null && Payouts.Length > 0)
        {
            for (int i = 0; i < Payouts.Length; ++i)
            {
                payoutsObj.Add(Payouts[i].toJSON());
            }
        }
        return obj;
    }

    public void FromJSON(JSONObject obj)
    {
        obj.GetField(ref m_TrackNo, "TrackNo");
        obj.GetField(ref m_ProductType, "ProductType");
        obj.GetField(ref m_ProductId, "ProductId");
        obj.GetField(ref m_Currency, "Currency");
        obj.GetField(ref m_LocalizedPrice, "LocalizedPrice");
        obj.GetField(ref m_DisplayPrice, "DisplayPrice");
        obj.GetField(ref m_TransactionId, "TransactionId");
        obj.GetField(ref m_VerifyStatus, "VerifyStatus");
        obj.GetField(ref m_Active, "Active");
        obj.GetField(ref m_ExpireTime, "ExpireTime");
        Debug.LogFormat("IAP >> IAPRecord::FromJSON trackNo: {0}, tranId: {1}, prodId: {2}, verifyStatus: {3}, isActive: {4}", m_TrackNo, m_TransactionId, m_ProductId, m_VerifyStatus, m_Active);
        // iap payouts
        JSONObject payoutsObj = obj.GetField("Payouts");
        // A non-array or empty value gives a zero-length array, so m_Payouts is not null after
        // loading.
        if (payoutsObj.IsArray && payoutsObj.Count > 0)
        {
            m_Payouts = new ZIAPGamePayout[payoutsObj.Count];
            for (int i = 0; i < payoutsObj.Count; i++)
            {
                m_Payouts[i] = ZIAPGamePayout.fromJson(payoutsObj[i]);
            }
        }
        else
        {
            m_Payouts = new ZIAPGamePayout[0];
        }

        string data = string.Empty;
        obj.GetField(ref data, "Receipt");
        // Reverses ToJSON's encoding; a stored value that is not valid base64 makes
        // Convert.FromBase64String throw FormatException out of FromJSON.
        m_Receipt = convertFromBase64(data);
        string verifyRespData = string.Empty;
        obj.GetField(ref verifyRespData, "VerifyResp");
        m_VerifyResp = convertFromBase64(verifyRespData);
    }

    public static ZIAPRecord CreateFromJSON(JSONObject obj)
    {
        ZIAPRecord rec = new ZIAPRecord();
        rec.FromJSON(obj);
        return rec;
    }

    private string convertToBase64(string data)
    {
        return data == null ? string.Empty : Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
    }

    private string convertFromBase64(string data)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(data));
    }

    /// <summary>
    /// Returns true for PENDING_VERIFY, PENDING_EXECUTE and CLIENT_COMPLETED, false with an error
    /// log for DONE_WITH_SERVER and INVALID_BY_SERVER, and false for any other value. The change
    /// from PENDING_VERIFY to PENDING_EXECUTE is made in memory only; ZIAPRecords.Save is what
    /// writes it to disk.
    /// </summary>
    public bool SyncWithServerUncomplete()
    {
        Debug.LogFormat("IAP >> sync with server, tranId: {0}, verifyStatus: {1}", m_TransactionId, m_VerifyStatus);
        switch (m_VerifyStatus)
        {
            case (int)ZIAPVerifyStatus.PENDING_VERIFY:  // client: pending verify, server: (verified) done with response
            {
                Debug.LogFormat("IAP >> sync with server set INITED, tranId: {0}", m_TransactionId);
                m_VerifyStatus = (int)ZIAPVerifyStatus.PENDING_EXECUTE;
                return true;
            }
            case (int)ZIAPVerifyStatus.PENDING_EXECUTE: // client: verified (execute), server: verified
            {
                return true;
            }
            case (int)ZIAPVerifyStatus.CLIENT_COMPLETED: // client: execute done, server: verified done
            {
                return true;
            }
            case (int)ZIAPVerifyStatus.DONE_WITH_SERVER: // client: done, server: done
            {
                Debug.LogError("sync with server error, client DONE_WITH_SERVER");
                return false;
            }
            case (int)ZIAPVerifyStatus.INVALID_BY_SERVER:
            {
                Debug.LogError("sync with server error, client INVALID_BY_SERVER");
                return false;
            }
            default:
                break;
        }
        return false;
    }

    public ZIAPGamePayout GetPayout(int index)
    {
        // Returns null when there are no payouts or the index is at or past the end.
        if (Payouts != null && Payouts.Length > index)
        {
            return Payouts[index];
        }
        return null;
    }
}
