/*
 * Keeps a user's list of ZIAPRecord entries and persists it as AES-encrypted JSON in
 * iap_records.json, under a folder named by the user id inside Application.persistentDataPath. The
 * user id must be set through Init or UserId before Load or Save, since the file path is built
 * from it. Load decrypts the file and appends its records. Each SetIAP method finds a record by
 * transaction id, sets its status and saves the whole list at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class ZIAPRecords
{
    private List<ZIAPRecord> m_IAPRecords;
    private string m_userId;

    public ZIAPRecords()
    {
        m_IAPRecords = new List<ZIAPRecord>();
    }

    public string IAP_RECORD_DATAFILE
    {
        get
        {
            return Application.persistentDataPath + "/" + m_userId + "/iap_records.json";
        }
    }

    /// <summary>
    /// This is the live list, so records added or changed through it are what the next Save writes.
    /// </summary>
    public List<ZIAPRecord> IAPRecords
    {
        get
        {
            return m_IAPRecords;
        }
    }

    public string UserId
    {
        get { return m_userId; }
        set { m_userId = value; }
    }

    public string ToShortString()
    {
        JSONObject records = new JSONObject(JSONObject.Type.ARRAY);
        foreach (ZIAPRecord record in m_IAPRecords)
        {
            records.Add(record.ToShortString());
        }
        return records.ToString(true);
    }

    public JSONObject ToJSON()
    {
        JSONObject records = new JSONObject(JSONObject.Type.ARRAY);
        foreach (ZIAPRecord record in m_IAPRecords)
        {
            records.Add(record.ToJSON());
        }
        return records;
    }

    private void FromJSON(JSONObject obj)
    {
        // A non-array root throws ArgumentException, which Load catches and reports as false.
        if (obj.type != JSONObject.Type.ARRAY)
        {
            throw new ArgumentException(string.Empty);
        }

        // Records are appended to whatever is already in memory; the list is not cleared first.
        for (int i = 0; i < obj.Count; ++i)
        {
            m_IAPRecords.Add(ZIAPRecord.CreateFromJSON(obj[i]));
        }

    }

    /// <summary>
    /// Only sets the user and, when no file exists yet, writes one holding the current list; it
    /// does not load, and it returns true even if that Save fails.
    /// </summary>
    public bool Init(string userId)
    {
        m_userId = userId;
        if (!File.Exists(IAP_RECORD_DATAFILE))
        {
            Save(); // 预备一次
        }
        return true;
    }

    /// <summary>
    /// Both ZIAPEncrypt and ZIAPDecrypt take the key and the IV from this one constant, so changing
    /// it leaves existing record files unreadable.
    /// </summary>
    const string _AESKey = "AES_KEY_16_BYTES";
    private static byte[] ZIAPEncrypt(string data)
    {
        byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(data);

        var rDel = new RijndaelManaged();
        rDel.Key = Encoding.UTF8.GetBytes(_AESKey);
        rDel.IV = Encoding.UTF8.GetBytes(_AESKey);
        rDel.Mode = CipherMode.CBC;
        rDel.Padding = PaddingMode.PKCS7;

        ICryptoTransform cTransform = rDel.CreateEncryptor();
        // CBC with PKCS7 padding; Save writes these raw bytes straight to the file.
        return cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
    }

    private static string ZIAPDecrypt(byte[] data)
    {
        //算法的名称:RijndaelManaged
        var rDel = new RijndaelManaged();
        rDel.Key = Encoding.UTF8.GetBytes(_AESKey);
        rDel.IV = Encoding.UTF8.GetBytes(_AESKey);
        rDel.Mode = CipherMode.CBC;
        rDel.Padding = PaddingMode.PKCS7;//填充方式:PKCS7

        ICryptoTransform cTransform = rDel.CreateDecryptor();
        // A padding error during decryption throws CryptographicException, which Load catches and
        // turns into false.
        return Encoding.UTF8.GetString(cTransform.TransformFinalBlock(data, 0, data.Length));
    }

    public bool Load()
    {
        FileStream stream = null;
        try
        {
            Debug.Log("Load File From: " + IAP_RECORD_DATAFILE);
            FileInfo fi = new FileInfo(IAP_RECORD_DATAFILE);
            // The user folder is created first, and OpenOrCreate leaves an empty file behind when
            // none existed.
            fi.Directory.Create();

            stream = File.Open(IAP_RECORD_DATAFILE, FileMode.OpenOrCreate);

            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            string json = ZIAPDecrypt(buffer);
            Debug.LogFormat("IAP record json length = {0}", json.Length);

            FromJSON(new JSONObject(json));
        }
        catch (Exception e)
        {
            // Any failure, whether from file access, decryption or parsing, is logged and reported
            // as false.
            Debug.LogException(e);
            return false;
        }
        finally
        {
            if (stream != null)
            {
                stream.Close();
            }
        }
        return true;
    }

    // 写入记录文件,如果文件不存在,创建之
    public bool Save()
    {
        FileStream stream = null;
        try
        {
            Debug.LogFormat("IAP >> save record");
            FileInfo fi = new FileInfo(IAP_RECORD_DATAFILE);
            fi.Directory.Create();

            var json = ToJSON().ToString();
            byte[] encrypted = ZIAPEncrypt(json);

            // FileMode.Create truncates the old file, so each Save replaces it with the whole
            // current list.
            stream = File.Open(IAP_RECORD_DATAFILE, FileMode.Create);
            stream.Write(encrypted, 0, encrypted.Length);
            stream.Close();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return false;
        }
        return true;
    }

    // 通过transactionId来查找对应的订单
    public ZIAPRecord FindIAPRecordByTransactionId(string transactionId)
    {
        for (int i = 0; i < m_IAPRecords.Count; i++)
        {
            // First match wins; the comparison is string equality, so a null id matches a record
            // whose TransactionId is null.
            if (m_IAPRecords[i].TransactionId == transactionId)
            {
                return m_IAPRecords[i];
            }
        }

        return null; // 找不到订单
    }

    public ZIAPRecord[] FindIAPRecordsByProductId(string productId)
    {
        List<ZIAPRecord> result = new List<ZIAPRecord>();
        foreach (ZIAPRecord record in m_IAPRecords)
        {
            if (record.ProductId == productId)
            {
                result.Add(record);
            }
        }
        // Empty array when nothing matches.
        return result.ToArray();
    }

    // 向服务器验证后，设置此交易验证完成，写入记录文件
    public void SetIAPVerified(string transactionId, string verifyResp, bool success)
    {
        ZIAPRecord reco = FindIAPRecordByTransactionId(transactionId);
        if (reco != null)
        {
            reco.VerifyResp = verifyResp;
            // The response is stored even if the status setter refuses to go back, and the file is
            // saved either way.
            reco.VerifyStatus = success ? ZIAPVerifyStatus.PENDING_EXECUTE : ZIAPVerifyStatus.INVALID_BY_SERVER;
            Save();
            return;
        }
        // An unknown transaction id only logs an error and nothing is saved; the two methods below
        // follow the same pattern.
        Debug.LogError("Can not find iap record by transactionId: " + transactionId);
    }

    public void SetIAPClientCompleted(string transactionId)
    {
        ZIAPRecord reco = FindIAPRecordByTransactionId(transactionId);
        if (reco != null)
        {
            reco.VerifyStatus = ZIAPVerifyStatus.CLIENT_COMPLETED;
            Save();
            return;
        }
        Debug.LogError("Can not find iap record by transactionId: " + transactionId);
    }

    public void SetIAPDoneWithServer(string transactionId)
    {
        ZIAPRecord reco = FindIAPRecordByTransactionId(transactionId);
        if (reco != null)
        {
            reco.VerifyStatus = ZIAPVerifyStatus.DONE_WITH_SERVER;
            Save();
            return;
        }
        Debug.LogError("Can not find iap record by transactionId: " + transactionId);
    }

}
