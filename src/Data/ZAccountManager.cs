// Game code missing from the first commit: the user's record on the game server and its merge with the local data.
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The server's record (login answer, ZAccountLogic asks): {"User": ZJson.User, "Data": user data
/// (ZUserData.ToJson) or absent/null}. Save call: POST MainServer + "save" {"uid", "VerMap", "Data"}
/// answers {"User": ZJson.User} with the record's new VerMap.
/// The VerMap of the server record that the local data descends from is kept in PlayerPrefs:
/// the same as the server's (or no server data, or the copy this device uploaded last) keeps the
/// local data, another one lets the player choose.
/// </summary>
public class ZAccountManager : Singleton<ZAccountManager>
{
    private const string KEY_VERSION_MAP = "zam.version.map";
    private const string KEY_USER = "User";
    private const string KEY_DATA = "Data";

    private ZUserVersionMap.RecordMergeResult m_lastTimeMergeResult = ZUserVersionMap.RecordMergeResult.None;
    private ZJson.User m_serverUser;
    private ZUserData m_serverData;
    private string m_uploadedData;

    public ZUserVersionMap.RecordMergeResult lastTimeMergeResult { get { return m_lastTimeMergeResult; } }

    private ZUserVersionMap localVersions
    {
        get { return ZUserVersionMap.Parse(PlayerPrefs.GetString(KEY_VERSION_MAP)); }
        set { PlayerPrefs.SetString(KEY_VERSION_MAP, value.ToString()); }
    }

    /// <summary>
    /// Sends the local data to the server and keeps the record's new versions.
    /// </summary>
    private void UploadUserData()
    {
        var userData = Singleton<ZGameRuntime>.Instance.userData;
        m_uploadedData = userData.ToJson().ToString();
        var request = new JSONObject(JSONObject.Type.OBJECT);
        request.SetField("uid", userData.GetUserId());
        request.SetField("VerMap", JSONObject.Create(localVersions.ToString()));
        request.SetField(KEY_DATA, JSONObject.Create(m_uploadedData));
        this.HttpPost(ZGameConfig.MainServer + "save", request.ToString(), (code, text) =>
        {
            var user = code == 200 ? ReadUser(new JSONObject(text)) : null;
            if (user == null)
            {
                Debug.LogWarningFormat("user data upload failed: {0} {1}", code, text);
                return;
            }
            localVersions = new ZUserVersionMap(user.VerMap);
        });
    }

    /// <summary>
    /// Reads the server's record (the user becomes its Uid); false when it is not a record.
    /// </summary>
    public bool ParseServerFile(JSONObject jsonFile, bool switchAccountWhenAlreadyBind)
    {
        m_serverUser = ReadUser(jsonFile);
        m_serverData = null;
        if (m_serverUser == null)
        {
            return false;
        }
        Singleton<ZGameRuntime>.Instance.userData.SetUserId(m_serverUser.Uid);
        if (m_serverUser.ServerTime > 0)
        {
            ZTimeUtils.SyncServerTime(m_serverUser.ServerTime);
        }
        var data = jsonFile.GetField(KEY_DATA);
        if (data != null && data.IsObject && data.Count > 0)
        {
            m_serverData = new ZUserData();
            m_serverData.FromJson(data);
        }
        return true;
    }

    /// <summary>
    /// No server data, the versions the local data descends from, or the copy uploaded last (whose
    /// reply, with the record's new versions, may not have come yet): keep the local data. Otherwise
    /// the player chooses (Main_Data_Change_Dialog), or the server data is taken when switching to
    /// an already bound account.
    /// </summary>
    public void DiffLocalRemoteData(bool switchAccountWhenAlreadyBind)
    {
        if (m_serverData == null || new ZUserVersionMap(m_serverUser.VerMap).SameAs(localVersions)
            || m_serverData.ToJson().ToString() == m_uploadedData)
        {
            ProcessUserChoice(ZUserVersionMap.RecordMergeResult.UseLocal);
        }
        else if (switchAccountWhenAlreadyBind)
        {
            ProcessUserChoice(ZUserVersionMap.RecordMergeResult.UseServer);
        }
        else
        {
            var dialog = Singleton<ZUIManager>.Instance.PushDialog("Main_Data_Change_Dialog") as ZMainDataChangeDialog;
            dialog.Init(Singleton<ZGameRuntime>.Instance.userData, m_serverData);
        }
    }

    /// <summary>
    /// Server data replaces the local data (saved, then UserDataLoaded); local data is uploaded.
    /// Either way the local data now descends from the server record, and UserProfileChosen is sent.
    /// </summary>
    public void ProcessUserChoice(ZUserVersionMap.RecordMergeResult result)
    {
        m_lastTimeMergeResult = result;
        localVersions = new ZUserVersionMap(m_serverUser != null ? m_serverUser.VerMap : null);
        var ec = GetEventComp();
        if (result == ZUserVersionMap.RecordMergeResult.UseServer)
        {
            var userData = Singleton<ZGameRuntime>.Instance.userData;
            userData.FromJson(m_serverData.ToJson());
            userData.SetUserId(m_serverUser.Uid);
            userData.NotifyDataChange();
            ec.Send(GameEvents.UserDataLoaded.Create());
        }
        else
        {
            UploadUserData();
        }
        ec.Send(GameEvents.UserProfileChosen.Create());
    }

    private static ZJson.User ReadUser(JSONObject json)
    {
        var user = json != null && json.IsObject ? json.GetField(KEY_USER) : null;
        return user != null && user.IsObject ? JsonConvert.DeserializeObject<ZJson.User>(user.ToString()) : null;
    }
}
