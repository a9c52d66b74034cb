// Stand-in for Application, Time, Screen, QualitySettings, SleepTimeout, Shader, Debug, Input, PlayerPrefs, engine enums/attributes and SceneManagement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum ScreenOrientation { LandscapeLeft = 3, AutoRotation = 5 }
    public enum KeyCode { Escape = 27 }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    /// <summary>A device build: not the editor, Android; reachability and data path are EngineHost settings.</summary>
    public static class Application
    {
        public static bool isEditor => false;
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static NetworkReachability internetReachability => EngineHost.internetReachability;
        public static string persistentDataPath => EngineHost.persistentDataPath;
        public static bool runInBackground { get; set; }
        /// <summary>-1: the platform's default rate.</summary>
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>The package name: env UNITY_APP_IDENTIFIER, else the running program's assembly name.</summary>
        public static string identifier => Environment.GetEnvironmentVariable("UNITY_APP_IDENTIFIER") ?? Assembly.GetEntryAssembly()?.GetName().Name ?? "";
        /// <summary>Ends the loop: sets EngineHost.quitRequested; OnApplicationQuit is sent at the end of the frame.</summary>
        public static void Quit() => EngineHost.quitRequested = true;
        /// <summary>No browser or store here: logs the address.</summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);
    }

    /// <summary>Game time advances a fixed 1/30 s per EngineHost.Step.</summary>
    public sealed class Time
    {
        public static float deltaTime => EngineHost.FrameTime;
        public static float time => (float)EngineHost.s_Time;
    }

    /// <summary>The stand-in device screen: 1920x1080 landscape (16:9).</summary>
    public sealed class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public sealed class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1, SystemSetting = -2;
    }

    public sealed class Shader : Object
    {
        /// <summary>No renderer in the stand-in, so there is no shader to compile.</summary>
        public static void WarmupAllShaders() { }
    }

    /// <summary>Writes to the console with a level prefix.</summary>
    public static class Debug
    {
        static readonly object s_Lock = new object();
        static void Write(string level, object message) { lock (s_Lock) Console.WriteLine(level + (message ?? "Null")); }
        public static void Log(object message) => Write("[Log] ", message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write("[Warning] ", message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Write("[Error] ", message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception)
        {
            lock (s_Lock) EngineHost.exceptions.Add(exception);
            Write("[Exception] ", exception);
        }
    }

    public static class Input
    {
        /// <summary>No pointer on the stand-in: stays at the origin.</summary>
        public static Vector3 mousePosition => Vector3.zero;
        public static bool multiTouchEnabled { get; set; } = true;
        /// <summary>True during the frame after EngineHost.PressKey(key).</summary>
        public static bool GetKeyDown(KeyCode key) => EngineHost.KeyDown(key);
    }

    /// <summary>Kept in &lt;persistentDataPath&gt;/PlayerPrefs.json, written on every Set.</summary>
    public sealed class PlayerPrefs
    {
        static Dictionary<string, object> s_Data;

        internal static void Reload() => s_Data = null;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Data
        {
            get
            {
                if (s_Data != null) return s_Data;
                s_Data = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                        s_Data[p.Name] = p.Value.Type == JTokenType.Integer ? p.Value.ToObject<int>() : (object)(string)p.Value;
                return s_Data;
            }
        }

        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented));
        static void Set(string key, object value) { Data[key] = value; Save(); }
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>No scene files: loading empties the scene (but for DontDestroyOnLoad objects) at the end of the frame.</summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = EngineHost.s_Scene };
        public static void LoadScene(string sceneName) => EngineHost.s_LoadScene = sceneName;
    }
}
