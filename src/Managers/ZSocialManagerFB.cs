// Stand-in for the Facebook SDK side: initialises at once and is never signed in.
using System;
using UnityEngine;

public class ZSocialManagerFB : Singleton<ZSocialManagerFB>
{
    public bool Binding;

    public bool IsLoggedIn
    {
        get { return false; }
    }

    public void Init(Action<bool> onInit)
    {
        Debug.Log("ZSocialManagerFB (stand-in): init, not signed in");
        if (onInit != null)
            onInit(true);
    }
}
