// Stand-in for the publisher SDK's GDPR/consent popup: the popup never shows, so no callback is called.
using System;
using UnityEngine;

public class ZSDKManager
{
    static ZSDKManager s_instance;
    public static ZSDKManager Instance
    {
        get { return s_instance ?? (s_instance = new ZSDKManager()); }
    }

    public void SetGdprCallbacks(Action onAgreed, Action onCancel, Action onOpenUrl)
    {
        Debug.Log("ZSDKManager (stand-in): GDPR callbacks set; the popup never shows");
    }
}
