/*
 * Keeps the player's save as a JSON file and is the event-side gateway for spending and granting
 * items. LoadFromLocal fills a ZUserData from the file or starts a new user, then hooks
 * DataChanged so each change rewrites the whole file. registerEvents takes the runtime's userData,
 * exposes its beauty count as a property and re-notifies that property on BeautyChanged. It also
 * handles cost and add requests, which drive the fly-in animation and daily-task spending
 * progress. OnDestroy unhooks the beauty handler from the same object it was attached to.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// The save: loaded from &lt;persistentDataPath&gt;/user_data.json at start (a new player when there
/// is none) and written again on every NotifyDataChange. Spends and grants items for the other
/// logics and is the source of the UserDataProps.Beauty property.
/// </summary>
public class ZUserDataLogic : ZLogicBase
{
    public const string SaveFileName = "user_data.json";

    /// <summary>
    /// Held so OnDestroy removes the handler from the object it was added to, even if the runtime
    /// later hands out a different userData.
    /// </summary>
    ZUserData _beautySource;

    public static string SavePath
    {
        get { return Path.Combine(Application.persistentDataPath, SaveFileName); }
    }

    public static void LoadFromLocal(ZUserData userData)
    {
        string text = ZFileUtil.ReadString(SavePath);
        // Empty or null text skips parsing, and text that does not parse to a JSON object also
        // falls through to InitNewUser.
        JSONObject json = string.IsNullOrEmpty(text) ? null : new JSONObject(text);
        if (json != null && json.IsObject)
        {
            userData.FromJson(json);
            Debug.Log("ZUserDataLogic: user data loaded from " + SavePath);
        }
        else
        {
            userData.InitNewUser();
            Debug.Log("ZUserDataLogic: new user data");
        }
        // Every later change rewrites the whole file. A handler is added on each call to
        // LoadFromLocal for that object.
        userData.DataChanged += () => SaveToLocal(userData);
    }

    public static void SaveToLocal(ZUserData userData)
    {
        ZFileUtil.WriteString(SavePath, userData.ToJson().ToString());
    }

    static ZUserData UserData
    {
        get { return Singleton<ZGameRuntime>.Instance.userData; }
    }

    protected override void registerEvents()
    {
        var ec = GetEventComp();
        _beautySource = UserData;
        // Computed on each read from the current BEAUTY item count, cast to int.
        ec.DefineProperty<UserDataProps.Beauty>(() => UserDataProps.Beauty.Create((int)UserData.GetItemCount(ZUserData.ItemType.BEAUTY)));
        _beautySource.BeautyChanged += OnBeautyChanged;

        ec.Listen<GameEvents.UserCheckAndCostItem>(evt =>
        {
            // CostItem alone decides the outcome. A failure shows a prompt whose TID is built from
            // the type name, e.g. GEM gives TID_CODE_NOT_ENOUGH_GEM. Only coin and gem spends
            // count toward daily tasks.
            bool ok = UserData.CostItem(evt.itemType, evt.count);
            Debug.Log("ZUserDataLogic: cost " + evt.count + " " + evt.itemType + " for " + evt.reason + (ok ? "" : ": not enough"));
            if (!ok)
                GameUtils.Prompt("TID_CODE_NOT_ENOUGH_" + evt.itemType);
            else if (evt.itemType == ZUserData.ItemType.COIN || evt.itemType == ZUserData.ItemType.GEM)
                ReportSpent(evt.itemType, evt.count);
            // The callback gets the same result as CostItem, after the prompt or progress report.
            if (evt.callback != null)
                evt.callback(ok);
        });

        ec.Listen<GameEvents.UserAddItemWithAnim>(evt =>
        {
            int itemId;
            // A typed grant takes its display id from the first item of that type. An id grant
            // must exist in the item table, or nothing is added or animated.
            if (evt.itemType.HasValue)
            {
                itemId = ZGameTableTools.GetItemIdOfType(evt.itemType.Value);
                // A count of zero or less adds nothing here, yet the fly animation below still
                // plays.
                if (evt.count > 0)
                    UserData.AddItem(evt.itemType.Value, evt.count);
            }
            else
            {
                itemId = evt.itemId;
                var item = ZTableManager.Instance.GetItemByID(itemId);
                if (item == null)
                {
                    Debug.LogError("ZUserDataLogic: unknown item " + itemId);
                    return;
                }
                if (evt.count > 0)
                    UserData.AddItem(item, evt.count);
            }
            Debug.Log("ZUserDataLogic: add " + evt.count + " of item " + itemId + " from " + evt.source);
            FlyItem(itemId, evt.count, evt.fromPos.HasValue ? evt.fromPos.Value : Vector3.zero);
        });
    }

    /// <summary>The item's icon flies to its counter (from the screen centre without a start); the counter then shows the save's value.</summary>
    void FlyItem(int itemId, int count, Vector3 fromPos)
    {
        var item = ZTableManager.Instance.GetItemByID(itemId);
        // Once the flight ends, the counter of the item's sub-type is synced. This is skipped when
        // the id is unknown, e.g. 0 from GetItemIdOfType.
        GetEventComp().Send(GameEvents.FlyUserResourceAnim.Create(itemId, fromPos, count, () =>
        {
            if (item != null)
                GetEventComp().Send(GameEvents.UserResSyncAnim.Create<LableUpdateAnimNone>(ZUserDataUtils.GetSubType(item), true));
        }, false));
    }

    static void ReportSpent(ZUserData.ItemType type, int count)
    {
        // With no daily-task logic registered, the spend is simply not recorded.
        var daily = Singleton<ZGameRuntime>.Instance.GetLogic<ZDailyTaskLogic>();
        if (daily != null)
            daily.AddProgress(type == ZUserData.ItemType.COIN ? Zealot.Common.ZDailyTaskType.SpendCoin : Zealot.Common.ZDailyTaskType.SpendGem, count);
    }

    void OnBeautyChanged()
    {
        GetEventComp().NotifyProperty<UserDataProps.Beauty>();
    }

    void OnDestroy()
    {
        if (_beautySource != null)
            _beautySource.BeautyChanged -= OnBeautyChanged;
    }
}
