// Missing game code: the resource manager (downloaded room bundles, then Resources).
using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Loads assets by path: from the open downloaded room bundles first, then the game's Resources.
/// A GameObject comes back instantiated.
/// </summary>
public class ZResourceManager : Singleton<ZResourceManager>
{
	/// <summary>cache: passed by callers (true for prefabs and text); Resources keeps what it loaded.</summary>
	public T CreateSync<T>(string path, bool cache = false) where T : Object
	{
		if (string.IsNullOrEmpty(path))
		{
			return null;
		}
		T asset = LoadFromBundles<T>(path);
		if (asset == null)
		{
			asset = Resources.Load<T>(path);
		}
		if (asset is GameObject)
		{
			return Instantiate(asset);
		}
		return asset;
	}

	/// <summary>Loads like CreateSync and hands the result to callback on the next frame.</summary>
	public void CreateAsync<T>(string path, bool cache, Action<T> callback) where T : Object
	{
		this.Delay(0f, () =>
		{
			T asset = CreateSync<T>(path, cache);
			if (callback != null)
			{
				callback(asset);
			}
		});
	}

	// Asset-bundle side: prefabs of the open downloaded room bundles.
	T LoadFromBundles<T>(string path) where T : Object
	{
		if (!typeof(T).IsAssignableFrom(typeof(GameObject)))
		{
			return null;
		}
		ZAssetBundleManager bundles = ZAssetBundleManager.Instance;
		return bundles != null ? bundles.LoadAsset(path) as T : null;
	}

	/// <summary>Releases the assets loaded from the room's bundle.</summary>
	public void LoadOrClearRoomBundle(int roomId)
	{
		ZAssetBundleManager.Instance.UnloadRoomAssets(roomId);
	}

	/// <summary>Drops the loaded assets nothing holds; collect: also a garbage collection.</summary>
	public void UnloadUnusedAssets(bool collect)
	{
		Resources.UnloadUnusedAssets();
		if (collect)
		{
			GC.Collect();
		}
	}
}
