/*
 * Provides a generic singleton base that creates game logics as child GameObjects of the runtime.
 * Only AddLogicInactive records a logic in _logics, keyed by its exact type, and GetLogic reads
 * that map.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using System.Collections.Generic;

using ZGame;
using ZFramework;


public class ZGameRuntimeBase<C> : Singleton<C> where C : ZGameRuntimeBase<C>
{
    protected Dictionary<Type, ZLogicBase>			_logics = new Dictionary<Type, ZLogicBase>();
    
    /// <summary>
    /// Not recorded in _logics, so GetLogic cannot return logics added this way.
    /// </summary>
    protected Logic AddLogic<Logic>() where Logic : ZLogicBase {
        GameObject go = new GameObject(typeof(Logic).Name);
        go.transform.SetParent(transform);
        return go.AddComponent<Logic>();
    }

    protected Component AddLogicInactive(Type type) {
        GameObject go = new GameObject(type.Name);
        go.transform.SetParent(transform);
        go.SetActive(false);
        ZLogicBase ret = go.AddComponent(type) as ZLogicBase;
        // A second add of the same type replaces the map entry, but the earlier GameObject stays a
        // child.
        _logics[type] = ret;
        return ret;
    }

    public T GetLogic<T>() where T : ZLogicBase {
        // Matches the exact registered type only, so a subclass stored under its own type is not
        // found by a base-type query.
        if (_logics.ContainsKey(typeof(T))) {
            return _logics[typeof(T)] as T;
        }
        return null;
    }

}
