// Stand-in for the Adjust attribution SDK: logs what it would register and send.
using UnityEngine;

public class ZTrackingManager
{
    static ZTrackingManager s_instance;
    public static ZTrackingManager Instance
    {
        get { return s_instance ?? (s_instance = new ZTrackingManager()); }
    }

    public void RegisterAdjustProvider()
    {
        Debug.Log("ZTrackingManager (stand-in): would register the Adjust provider");
    }
}
