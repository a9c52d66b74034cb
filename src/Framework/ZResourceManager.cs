// Missing game code: the resource manager (Resources now, room bundles to come).
using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Loads assets by path: the game's Resources, and the room asset bundles for what Resources does
/// not hold. A GameObject comes back instantiated.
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
		T asset = Resources.Load<T>(path);
		if (asset == null && !path.Contains("://"))
		{
			asset = LoadFromBundles<T>(path);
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

	// Asset-bundle side: the room bundles' assets, their loading and release (rooms work).
	T LoadFromBundles<T>(string path) where T : Object
	{
		throw new NotImplementedException("[rooms]");
	}

	public void LoadOrClearRoomBundle(int roomId)
	{
		throw new NotImplementedException("[rooms]");
	}

	public void UnloadUnusedAssets(bool flag)
	{
		throw new NotImplementedException("[rooms]");
	}
}
