using UnityEngine;

/// <summary>
/// Answers LoadLocalUserData: the data loaded at start is announced (UserDataLoaded), then the
/// user's record is asked from the game server: POST &lt;MainServer&gt;/login with
/// {"uid":..,"device_id":..}. A 200 reply's JSON object goes to ServerUserDataGot(true, json) (its
/// "config" field, if any, to ServerConfigUpdated first); anything else to ServerUserDataGot(false, null).
/// </summary>
public class ZAccountLogic : ZLogicBase
{
    protected override void registerEvents()
    {
        GetEventComp().Listen<GameEvents.LoadLocalUserData>(evt =>
        {
            GetEventComp().Send(GameEvents.UserDataLoaded.Create());
            FetchServerRecord();
        });
    }

    void FetchServerRecord()
    {
        var userData = Singleton<ZGameRuntime>.Instance.userData;
        var body = new JSONObject(JSONObject.Type.OBJECT);
        body.SetField("uid", userData.GetUserId());
        body.SetField("device_id", userData.GetClientId());
        this.HttpPost(ZGameConfig.MainServer + "login", body.ToString(), (code, text) =>
        {
            var json = code == 200 ? new JSONObject(text) : null;
            Debug.Log("ZAccountLogic: user record reply " + code);
            if (json == null || !json.IsObject)
            {
                GetEventComp().Send(GameEvents.ServerUserDataGot.Create(false, null));
                return;
            }
            var config = json.GetField("config");
            if (config != null)
                GetEventComp().Send(GameEvents.ServerConfigUpdated.Create(config));
            GetEventComp().Send(GameEvents.ServerUserDataGot.Create(true, json));
        });
    }
}
