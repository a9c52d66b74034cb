// Stand-in for Unity's player loop: EngineHost is the host API (Player/ and tests) and keeps the scene, messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>
        /// Every Step advances game time by exactly this amount, so Time.deltaTime never varies;
        /// Unity measures each frame's real duration and scales it by Time.timeScale.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        /// <summary>Per-frame hooks of add-ons (DOTween, Animation), called with deltaTime after coroutines.</summary>
        public static readonly List<Action<float>> tweenStep = new List<Action<float>>();
        /// <summary>Set by Application.Quit().</summary>
        public static bool quitRequested;
        /// <summary>
        /// Unity reports the device's current connection; here the value is read once from
        /// UNITY_INTERNET_REACHABILITY, or is the local network when that is unset or unparsable,
        /// and changes only when a test assigns it.
        /// </summary>
        public static NetworkReachability internetReachability =
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_INTERNET_REACHABILITY"), true, out NetworkReachability r) ? r : NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>Exceptions logged through Debug.LogException (those thrown by messages, coroutines and hooks included) since Reset.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        static string s_DataPath;
        public static string persistentDataPath
        {
            get
            {
                // Unity gives a per-app folder on the device; here it is
                // UNITY_PERSISTENT_DATA_PATH, or a PersistentData folder under the working
                // directory, and the folder is created on each read.
                s_DataPath ??= Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
                Directory.CreateDirectory(s_DataPath);
                return s_DataPath;
            }
        }

        internal static readonly List<Transform> s_Roots = new List<Transform>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double at)> s_Pending = new List<(Object, double)>();
        static HashSet<KeyCode> s_KeysPending = new HashSet<KeyCode>(), s_KeysNow = new HashSet<KeyCode>();
        internal static int s_Frame;
        internal static double s_Time;
        internal static string s_Scene = "Main", s_LoadScene;
        static bool s_InStep, s_QuitSent;

        /// <summary>Destroys every scene object now, clears kept objects, timers, keys, quit flag; reloads PlayerPrefs from the path.</summary>
        public static void Reset(string persistentDataPath)
        {
            for (int i = 0; i < 10 && s_Roots.Count > 0; i++)
                foreach (var t in s_Roots.ToArray()) DestroyNow(t.gameObject);
            foreach (var g in SceneObjects(true)) { g.m_Dead = true; foreach (var c in g.m_Comps) c.m_Dead = true; }
            s_Roots.Clear(); s_Coroutines.Clear(); s_Pending.Clear(); s_KeysPending.Clear(); s_KeysNow.Clear(); exceptions.Clear();
            s_Frame = 0;
            s_Time = 0;
            s_Scene = "Main";
            s_LoadScene = null;
            quitRequested = s_QuitSent = false;
            s_DataPath = persistentDataPath;
            PlayerPrefs.Reload();
            Resources.ClearCache();
        }

        /// <summary>Input.GetKeyDown(key) is true during the next frame.</summary>
        public static void PressKey(KeyCode key) => s_KeysPending.Add(key);
        internal static bool KeyDown(KeyCode key) => s_KeysNow.Contains(key);

        public static void Run(float seconds)
        {
            for (int i = 0, n = (int)Math.Round(seconds / FrameTime); i < n; i++) Step();
        }

        /// <summary>Steps until cond holds or maxSeconds of game time pass; realTime sleeps 1 ms a frame and waits at least maxSeconds of real time (for real HTTP).</summary>
        public static bool RunUntil(Func<bool> cond, float maxSeconds, bool realTime = false)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0, n = (int)Math.Ceiling(maxSeconds / FrameTime); i < n || (realTime && clock.Elapsed.TotalSeconds < maxSeconds); i++)
            {
                if (cond()) return true;
                Step();
                if (realTime) Thread.Sleep(1);
            }
            return cond();
        }

        /// <summary>One frame: Start, Update, coroutines, tweenStep, LateUpdate, end-of-frame coroutines, destruction.</summary>
        public static void Step()
        {
            if (s_InStep) throw new InvalidOperationException("EngineHost.Step is not re-entrant");
            s_InStep = true;
            try
            {
                s_Frame++;
                s_Time = s_Frame * (double)FrameTime;
                (s_KeysNow, s_KeysPending) = (s_KeysPending, s_KeysNow);
                foreach (var b in Behaviours())
                {
                    if (b.m_Dead || !b.m_OnEnabled || b.m_Started) continue;
                    b.m_Started = true;
                    if (Send(b, "Start") is IEnumerator e && b is MonoBehaviour mb) mb.StartCoroutine(e);
                }
                // Unity's loop also runs FixedUpdate, physics and rendering each frame; none of
                // these happen here.
                Update("Update");
                RunCoroutines(false);
                foreach (var h in tweenStep.ToArray())
                    try { h(FrameTime); } catch (Exception ex) { Debug.LogException(ex); }
                Update("LateUpdate");
                RunCoroutines(true);
                for (int guard = 0; guard < 100 && s_Pending.Exists(p => p.at <= s_Time + 1e-6); guard++)
                {
                    var due = s_Pending.FindAll(p => p.at <= s_Time + 1e-6);
                    s_Pending.RemoveAll(due.Contains);
                    foreach (var p in due) DestroyNow(p.obj);
                }
                if (s_LoadScene != null)
                {
                    foreach (var t in s_Roots.ToArray()) if (!t.gameObject.m_Keep) DestroyNow(t.gameObject);
                    s_Scene = s_LoadScene;
                    s_LoadScene = null;
                }
                // OnApplicationQuit is sent only once, but the host does not stop: later Steps
                // still run, whereas Unity's player exits after the message.
                if (quitRequested && !s_QuitSent)
                {
                    s_QuitSent = true;
                    foreach (var b in Behaviours()) if (!b.m_Dead) Send(b, "OnApplicationQuit");
                }
            }
            finally
            {
                s_KeysNow.Clear();
                s_InStep = false;
            }
        }

        static void Update(string message)
        {
            foreach (var b in Behaviours()) if (!b.m_Dead && b.m_OnEnabled && b.m_Started) Send(b, message);
        }

        /// <summary>Scene objects depth first from the roots (only those active in the hierarchy unless includeInactive).</summary>
        internal static List<GameObject> SceneObjects(bool includeInactive)
        {
            var list = new List<GameObject>();
            void Walk(Transform t)
            {
                var g = t.gameObject;
                if (g.m_Dead || (!includeInactive && !g.m_Active)) return;
                list.Add(g);
                foreach (var c in t.m_Children) Walk(c);
            }
            foreach (var t in s_Roots) Walk(t);
            return list;
        }

        static List<Behaviour> Behaviours() => SceneObjects(false).SelectMany(g => g.m_Comps.OfType<Behaviour>()).ToList();

        static readonly Dictionary<(Type, string), MethodInfo> s_Msgs = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls the behaviour's message method (any access, no parameters, found up to Behaviour); an exception is logged (as Unity does) and the loop goes on.</summary>
        internal static object Send(Behaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!s_Msgs.TryGetValue(key, out var m))
                for (var c = key.Item1; m == null && c != typeof(Behaviour); c = c.BaseType)
                    s_Msgs[key] = m = c.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return Call(m, b);
        }

        internal static object Call(MethodInfo m, object target)
        {
            if (m == null) return null;
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        /// <summary>Awake (once) and OnEnable (if enabled) when the behaviour's object is active in the scene.</summary>
        internal static void Awaken(Behaviour b)
        {
            var g = b.gameObject;
            if (b.m_Dead || g.m_Asset || !g.activeInHierarchy) return;
            if (!b.m_Awoken) { b.m_Awoken = true; Send(b, "Awake"); }
            if (b.enabled && !b.m_OnEnabled && !b.m_Dead && g.activeInHierarchy) { b.m_OnEnabled = true; Send(b, "OnEnable"); }
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.m_OnEnabled) return;
            b.m_OnEnabled = false;
            Send(b, "OnDisable");
        }

        internal static void Activate(GameObject g)
        {
            foreach (var b in g.m_Comps.OfType<Behaviour>().ToArray()) Awaken(b);
            foreach (var t in g.transform.m_Children.ToArray()) if (t.gameObject.m_Active && g.activeInHierarchy) Activate(t.gameObject);
        }

        internal static void Deactivate(GameObject g)
        {
            foreach (var b in g.m_Comps.OfType<Behaviour>().ToArray()) { Disable(b); StopCoroutines(b); }
            foreach (var t in g.transform.m_Children.ToArray()) if (t.gameObject.m_Active) Deactivate(t.gameObject);
        }

        internal static void ScheduleDestroy(Object o, float delay) => s_Pending.Add((o, s_Time + Math.Max(0, delay)));

        /// <summary>OnDisable, then OnDestroy (awoken behaviours), then the objects equal null; a GameObject takes its children along.</summary>
        internal static void DestroyNow(Object o)
        {
            if (o is null || o.m_Dead) return;
            if (o is GameObject g)
            {
                if (!g.m_Asset && g.activeInHierarchy) Deactivate(g);
                // Parents' OnDestroy first; children it moves out of the tree survive, as in Unity.
                var all = new List<GameObject>();
                void Walk(GameObject x)
                {
                    all.Add(x);
                    foreach (var b in x.m_Comps.OfType<Behaviour>().ToArray()) if (b.m_Awoken && !b.m_Dead) Send(b, "OnDestroy");
                    foreach (var t in x.transform.m_Children.ToArray()) if (t.parent == x.transform) Walk(t.gameObject);
                }
                Walk(g);
                if (g.m_Dead) return;
                g.transform.Detach();
                foreach (var x in all)
                {
                    x.m_Dead = true;
                    foreach (var c in x.m_Comps) { c.m_Dead = true; StopCoroutines(c); }
                }
            }
            else if (o is Transform) Debug.LogError("Destroying the Transform component is not allowed: destroy the GameObject instead.");
            else if (o is Component c)
            {
                if (c is Behaviour b)
                {
                    Disable(b);
                    StopCoroutines(b);
                    if (b.m_Awoken) Send(b, "OnDestroy");
                }
                c.gameObject.m_Comps.Remove(c);
                c.m_Dead = true;
            }
            else o.m_Dead = true;
        }

        internal static void StopCoroutines(Component owner)
        {
            foreach (var c in s_Coroutines) if (c.m_Owner == (object)owner) c.m_Done = true;
        }

        /// <summary>Runs the coroutine up to its next yield: nested IEnumerators run inside it; the yielded value is what it waits for.</summary>
        internal static void Advance(Coroutine c)
        {
            c.m_Frame = s_Frame;
            c.m_Wait = null;
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0) { c.m_Done = true; return; }
                var top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.m_Done = true; return; }
                if (c.m_Done) return;
                if (!moved) { c.m_Stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator e2 && !(y is CustomYieldInstruction)) { c.m_Stack.Push(e2); continue; }
                c.m_Wait = y;
                if (y is WaitForSeconds w) c.m_ResumeAt = s_Time + w.m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            switch (c.m_Wait)
            {
                case WaitForSeconds _: return s_Time + 1e-6 >= c.m_ResumeAt;
                case WaitForEndOfFrame _: return false;
                case CustomYieldInstruction y: return !y.keepWaiting;
                case AsyncOperation a: return a.isDone;
                case Coroutine k: return k.m_Done;
                default: return true;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                var o = c.m_Owner;
                if (o.m_Dead || !o.gameObject.activeInHierarchy) { c.m_Done = true; continue; }
                if (endOfFrame ? c.m_Wait is WaitForEndOfFrame : c.m_Frame != s_Frame && Ready(c)) Advance(c);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }
    }
}
