using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The object on which work from other threads is run in the player loop; nothing in this build
/// hands it any, so Init only creates it.
/// </summary>
public class ZMainThreadRunner : Singleton<ZMainThreadRunner>
{
    public void Init()
    {
        Debug.Log("ZMainThreadRunner: ready");
    }
}

/// <summary>
/// Visibility and notification dot of the home menu buttons; the buttons' views read them through
/// IsVisible/HasNotify and the Changed event.
/// </summary>
public class ZMenuButtonManager
{
    public enum MenuButtonId
    {
        MAIL,
    }

    static ZMenuButtonManager s_instance;
    public static ZMenuButtonManager Instance
    {
        get { return s_instance ?? (s_instance = new ZMenuButtonManager()); }
    }

    readonly Dictionary<MenuButtonId, bool> _visible = new Dictionary<MenuButtonId, bool>();
    readonly Dictionary<MenuButtonId, bool> _notify = new Dictionary<MenuButtonId, bool>();

    public event Action<MenuButtonId> Changed;

    public void SetVisible(MenuButtonId id, bool visible)
    {
        _visible[id] = visible;
        if (Changed != null)
            Changed(id);
    }

    public void SetNotify(MenuButtonId id, bool notify)
    {
        _notify[id] = notify;
        if (Changed != null)
            Changed(id);
    }

    public bool IsVisible(MenuButtonId id)
    {
        bool v;
        return _visible.TryGetValue(id, out v) && v;
    }

    public bool HasNotify(MenuButtonId id)
    {
        bool v;
        return _notify.TryGetValue(id, out v) && v;
    }
}
