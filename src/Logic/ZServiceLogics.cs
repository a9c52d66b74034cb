// Stand-ins at the analytics (BI), funnel-tracking and local-notification service boundary: each logs what it would send.
using UnityEngine;

public class ZBiLogic : ZLogicBase
{
    /// <summary>
    /// Static, so callers need no ZBiLogic instance; the action string is only appended to the log
    /// line.
    /// </summary>
    public static void sendGdprProvisionBi(string action)
    {
        Debug.Log("ZBiLogic (stand-in): would send gdpr_provision " + action);
    }

    /// <summary>
    /// Subscribes to chest-open events. Each event's chest type, id, open type and gem cost are
    /// written into one log line and go nowhere else.
    /// </summary>
    protected override void registerEvents()
    {
        GetEventComp().Listen<GameEvents.ZGB_SendChestOpenBi>(evt =>
        {
            Debug.Log("ZBiLogic (stand-in): would send chest_open " + evt.chestType + " " + evt.chestId + " " + evt.openType + " gems " + evt.gemCost);
        });
    }
}

public class ZFunnelLogic : ZLogicBase
{
    /// <summary>
    /// The three funnel steps are static and take no arguments. Each only writes one log line, so
    /// the order in which they are called changes nothing but the log.
    /// </summary>
    public static void appLaunch()
    {
        Debug.Log("ZFunnelLogic (stand-in): would send app_launch");
    }

    public static void startLoad()
    {
        Debug.Log("ZFunnelLogic (stand-in): would send start_load");
    }

    public static void completeLoading()
    {
        Debug.Log("ZFunnelLogic (stand-in): would send complete_loading");
    }
}

public class ZNotificationLogic : ZLogicBase
{
    /// <summary>
    /// A pause flag of true picks the scheduling message and false picks the cancelling one;
    /// nothing else differs.
    /// </summary>
    public void OnApplicationPause(bool pause)
    {
        Debug.Log(pause ? "ZNotificationLogic (stand-in): would schedule local notifications" : "ZNotificationLogic (stand-in): would cancel local notifications");
    }
}
