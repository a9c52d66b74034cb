/*
 * Loads the room-to-bundle table from a Resources text asset, opens local bundles and remote
 * bundles whose version is already cached, and downloads other remote bundles on request.
 * Downloads run through the task pool. AddDownLoadBundle queues a task, Update starts queued tasks
 * while the pool has a free slot, and the Download coroutine fetches the bundle JSON. It parses
 * the JSON before caching it, registers a loader and then frees the slot. LoadAsset searches the
 * open loaders by asset path. Download finds its bundle's row in the table that Initialize fills,
 * so Initialize must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Room bundles described by Resources/AssetBundles/bundles.json. Local bundles are open from the
/// start; a remote one is downloaded from ZGameConfig's asset URL as "&lt;url&gt;/&lt;bundle&gt;.json",
/// cached as "&lt;persistentDataPath&gt;/AssetBundles/&lt;bundle&gt;_&lt;version&gt;.json" and opened.
/// </summary>
public class ZAssetBundleManager : Singleton<ZAssetBundleManager>
{
    public const string DescFile = "AssetBundles/bundles";

    readonly List<ZAssetBundleDesc> _descs = new List<ZAssetBundleDesc>();
    /// <summary>
    /// Keyed by bundle name. A local bundle gets a loader with no texts, so it marks the bundle as
    /// open but never claims a path in LoadAsset.
    /// </summary>
    readonly Dictionary<string, ZAssetBundleLoader> _loaders = new Dictionary<string, ZAssetBundleLoader>();
    readonly ZAssetBundleTaskPool _pool = new ZAssetBundleTaskPool();

    public ZAssetBundleTaskPool AssetBundleTaskPool
    {
        get { return _pool; }
    }

    static string CacheDir
    {
        get { return Path.Combine(Application.persistentDataPath, "AssetBundles"); }
    }

    static string CachePath(ZAssetBundleDesc desc)
    {
        // The version is part of the file name: bundle "room3" at version 2 is cached as
        // "room3_2.json". Raising the version misses the old file, so the bundle is downloaded
        // again.
        return Path.Combine(CacheDir, desc.bundle + "_" + desc.version + ".json");
    }

    public void Initialize(Action onDone, Action<float> onProgress)
    {
        _descs.Clear();
        _loaders.Clear();
        // Resources paths take no extension, so DescFile names the asset without ".json".
        TextAsset text = Resources.Load<TextAsset>(DescFile);
        if (text != null)
        {
            foreach (JObject o in (JArray)JObject.Parse(text.text)["bundles"])
            {
                _descs.Add(new ZAssetBundleDesc
                {
                    roomId = (int)o["room"],
                    bundle = (string)o["bundle"],
                    isRemote = (bool)o["remote"],
                    version = (int)o["version"],
                });
            }
        }
        else
        {
            Debug.LogError("ZAssetBundleManager: no " + DescFile);
        }
        // A remote bundle that is not cached gets no loader here and stays closed until a download
        // task for it succeeds.
        for (int i = 0; i < _descs.Count; i++)
        {
            var desc = _descs[i];
            if (!desc.isRemote)
            {
                _loaders[desc.bundle] = new ZAssetBundleLoader(null);
            }
            else if (IsVersionCached(desc))
            {
                OpenCached(desc);
            }
            // Progress grows by one step per row: with 4 rows it reports 0.25, 0.5, 0.75 and 1.
            // With no rows it reports nothing, but onDone still runs.
            if (onProgress != null)
                onProgress((i + 1f) / _descs.Count);
        }
        Debug.Log("ZAssetBundleManager: " + _descs.Count + " bundles, " + _loaders.Count + " open");
        if (onDone != null)
            onDone();
    }

    void OpenCached(ZAssetBundleDesc desc)
    {
        try
        {
            // A cache file that fails to read or parse is logged and leaves the bundle without a
            // loader. IsVersionCached still returns true for it because the file exists.
            _loaders[desc.bundle] = new ZAssetBundleLoader(ZAssetBundleLoader.ParseAssets(File.ReadAllText(CachePath(desc))));
        }
        catch (Exception e)
        {
            Debug.LogError("ZAssetBundleManager: bad cached bundle " + desc.bundle + ": " + e.Message);
        }
    }

    public ZAssetBundleDesc GetBundleDescForRoomEntrty(int roomId)
    {
        // Find returns the first row with that room, or null.
        return _descs.Find(d => d.roomId == roomId);
    }

    ZAssetBundleDesc GetDescByBundle(string bundleName)
    {
        return _descs.Find(d => d.bundle == bundleName);
    }

    /// <summary>Local bundles ship with the game; a remote one counts once its version is in the cache.</summary>
    public bool IsVersionCached(ZAssetBundleDesc desc)
    {
        if (desc == null)
            return false;
        return !desc.isRemote || File.Exists(CachePath(desc));
    }

    public IAssetLoader GetBaseBundleByName(string bundleName)
    {
        ZAssetBundleLoader loader;
        return bundleName != null && _loaders.TryGetValue(bundleName, out loader) ? loader : null;
    }

    /// <summary>The prefab asset at path from an open downloaded bundle, or null (then Resources serves it).</summary>
    public GameObject LoadAsset(string path)
    {
        // The first open loader, in dictionary order, whose texts hold the path supplies the
        // prefab.
        foreach (var loader in _loaders.Values)
        {
            if (loader.Contains(path))
                return loader.LoadPrefab(path);
        }
        return null;
    }

    /// <summary>Releases the assets loaded from the room's bundle; the bundle stays open.</summary>
    public void UnloadRoomAssets(int roomId)
    {
        var desc = GetBundleDescForRoomEntrty(roomId);
        ZAssetBundleLoader loader;
        if (desc != null && _loaders.TryGetValue(desc.bundle, out loader))
            loader.UnloadAssets();
    }

    public void AddDownLoadBundle(string bundleName, object userData, Action<ZAssetBundleTask, string> onFinish = null)
    {
        var task = new ZAssetBundleTask(bundleName, userData, onFinish);
        Debug.Log("ZAssetBundleManager: queue task " + task.SerialId + " bundle " + bundleName);
        // The task waits in the pool until an Update finds a free working slot.
        _pool.Add(task);
    }

    void Update()
    {
        ZAssetBundleTask task;
        // Starts as many tasks as the pool's maxWorking allows; the rest wait for later frames.
        while ((task = _pool.StartNext()) != null)
        {
            StartCoroutine(Download(task));
        }
    }

    IEnumerator Download(ZAssetBundleTask task)
    {
        var desc = GetDescByBundle(task.BundleName);
        string error = null;
        if (desc == null)
        {
            error = "unknown bundle " + task.BundleName;
        }
        else
        {
            // The URL carries only the bundle name. The version from the row is used just for the
            // cache file name.
            string url = ZGameConfig.AssetServer + desc.bundle + ".json";
            Debug.Log("ZAssetBundleManager: task " + task.SerialId + " download " + url);
            var request = new UnityWebRequest(url, "GET");
            request.downloadHandler = new DownloadHandlerBuffer();
            yield return request.Send();
            if (request.responseCode != 200)
            {
                error = "download failed: " + request.responseCode;
            }
            else
            {
                try
                {
                    string json = request.downloadHandler.text;
                    // Parsing comes before writing, so JSON that fails to parse is never cached
                    // and no loader replaces the current one.
                    var assets = ZAssetBundleLoader.ParseAssets(json);
                    Directory.CreateDirectory(CacheDir);
                    File.WriteAllText(CachePath(desc), json);
                    _loaders[desc.bundle] = new ZAssetBundleLoader(assets);
                }
                catch (Exception e)
                {
                    error = "bad bundle: " + e.Message;
                }
            }
        }
        // The slot is freed before onFinish runs, so a task queued from the callback can start on
        // the next Update.
        task.Status = error == null ? ZTaskStatus.DONE : ZTaskStatus.FAILED;
        _pool.Finish(task);
        Debug.Log("ZAssetBundleManager: task " + task.SerialId + " " + task.Status + (error != null ? " " + error : ""));
        // error is null on success and holds the reason on failure.
        if (task.onFinish != null)
            task.onFinish(task, error);
    }
}
