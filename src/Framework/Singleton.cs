// Missing game code: the singleton base of the managers and the runtime.
using UnityEngine;

/// <summary>
/// One behaviour per type: Instance finds the scene's object of T or creates one (kept with
/// DontDestroyOnLoad). A destroyed instance is replaced on the next call, except while the
/// application quits, when Instance is null.
/// </summary>
public class Singleton<T> : ZComponentBase where T : MonoBehaviour
{
	static T _instance;

	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				if (SingletonState.applicationIsQuitting)
				{
					return null;
				}
				_instance = FindObjectOfType<T>();
				if (_instance == null)
				{
					GameObject go = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<T>();
				}
			}
			return _instance;
		}
	}

	void OnApplicationQuit()
	{
		SingletonState.applicationIsQuitting = true;
	}
}

/// <summary>Shared by every Singleton&lt;T&gt;: set when the application quits.</summary>
public static class SingletonState
{
	public static bool applicationIsQuitting;
}
