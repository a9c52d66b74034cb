using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public interface IAssetLoader
{
    bool IsReady();
}

/// <summary>
/// One row of AssetBundles/bundles.json: the bundle that holds a room, whether it is downloaded and
/// its version.
/// </summary>
public class ZAssetBundleDesc
{
    public int roomId;
    public string bundle;
    public bool isRemote;
    public int version;
}

public enum ZTaskStatus
{
    WAIT,
    WORKING,
    DONE,
    FAILED,
}

public static class ZOTAConfig
{
    public static bool useOTA = true;
}

/// <summary>
/// An open bundle. A local bundle ships with the game and its assets load from Resources; a
/// downloaded one maps asset paths to prefab JSON, parsed on first load.
/// </summary>
public class ZAssetBundleLoader : IAssetLoader
{
    readonly Dictionary<string, string> _texts;
    readonly Dictionary<string, GameObject> _loaded = new Dictionary<string, GameObject>();

    public ZAssetBundleLoader(Dictionary<string, string> texts)
    {
        _texts = texts;
    }

    public bool IsReady()
    {
        return true;
    }

    /// <summary>Bundle file: {"name":..,"version":..,"assets":{"path":prefab object or prefab JSON text}}.</summary>
    public static Dictionary<string, string> ParseAssets(string json)
    {
        var assets = new Dictionary<string, string>();
        foreach (var p in ((JObject)JObject.Parse(json)["assets"]).Properties())
        {
            assets[p.Name] = p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString();
        }
        return assets;
    }

    public bool Contains(string path)
    {
        return _texts != null && _texts.ContainsKey(path);
    }

    public GameObject LoadPrefab(string path)
    {
        GameObject go;
        if (!Contains(path))
            return null;
        if (!_loaded.TryGetValue(path, out go) || go == null)
        {
            go = PrefabFormat.Load(_texts[path]);
            _loaded[path] = go;
        }
        return go;
    }

    /// <summary>Drops the assets parsed so far; the bundle stays open and parses them again on demand.</summary>
    public void UnloadAssets()
    {
        _loaded.Clear();
    }
}

public class ZAssetBundleTask
{
    static int s_nextSerialId = 1;

    public readonly int SerialId;
    public readonly string BundleName;
    public readonly object UserData;
    public ZTaskStatus Status = ZTaskStatus.WAIT;
    public Action<ZAssetBundleTask, string> onFinish;

    public ZAssetBundleTask(string bundleName, object userData, Action<ZAssetBundleTask, string> onFinish)
    {
        SerialId = s_nextSerialId++;
        BundleName = bundleName;
        UserData = userData;
        this.onFinish = onFinish;
    }
}

/// <summary>
/// Download tasks: queued as waiting, moved to working when a slot is free, removed when finished.
/// </summary>
public class ZAssetBundleTaskPool
{
    public int maxWorking = 1;
    readonly List<ZAssetBundleTask> _wait = new List<ZAssetBundleTask>();
    readonly List<ZAssetBundleTask> _working = new List<ZAssetBundleTask>();

    public List<ZAssetBundleTask> GetWaitTaskList()
    {
        return new List<ZAssetBundleTask>(_wait);
    }

    public List<ZAssetBundleTask> GetWorkIngTaskList()
    {
        return new List<ZAssetBundleTask>(_working);
    }

    public void Add(ZAssetBundleTask task)
    {
        _wait.Add(task);
    }

    /// <summary>Moves the first waiting task to working if a slot is free; null if none.</summary>
    public ZAssetBundleTask StartNext()
    {
        if (_working.Count >= maxWorking || _wait.Count == 0)
            return null;
        var task = _wait[0];
        _wait.RemoveAt(0);
        task.Status = ZTaskStatus.WORKING;
        _working.Add(task);
        return task;
    }

    public void Finish(ZAssetBundleTask task)
    {
        _working.Remove(task);
    }
}
