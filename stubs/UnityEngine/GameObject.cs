// Stand-in for GameObject, Component, Behaviour, MonoBehaviour (coroutines) and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [ThreadStatic] internal static GameObject s_Building;
        internal readonly List<Component> m_Comps = new List<Component>();
        internal readonly Transform m_Transform;
        internal bool m_Active = true, m_Asset, m_Keep;

        public GameObject(string name) : this(name, false) { }

        /// <summary>asset: a prefab object (not in the scene, gets no messages).</summary>
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_Asset = asset;
            // Every object gets a RectTransform here, scene object or asset. In Unity a plain new
            // GameObject gets a Transform, and a RectTransform comes only with UI components or
            // when added.
            m_Transform = (Transform)CreateComponent(typeof(RectTransform));
            if (!asset) m_Transform.Attach(null);
        }

        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => m_Active;
        /// <summary>Active along the parent chain (prefab assets included; they get no messages all the same).</summary>
        public bool activeInHierarchy
        {
            get { for (var t = m_Transform; t != null; t = t.m_Parent) if (!t.gameObject.m_Active) return false; return true; }
        }

        public void SetActive(bool value)
        {
            if (m_Dead || m_Active == value) return;
            bool before = activeInHierarchy;
            m_Active = value;
            if (m_Asset || before == activeInHierarchy) return;
            if (value) EngineHost.Activate(this); else EngineHost.Deactivate(this);
        }

        internal Component CreateComponent(Type t)
        {
            var prev = s_Building;
            s_Building = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(t, true); }
            finally { s_Building = prev; }
            c.m_GO = this;
            m_Comps.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds [RequireComponent] types first; Awake/OnEnable run at once when the object is active in the scene.</summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: cannot add " + componentType);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) return m_Transform;
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            var c = CreateComponent(componentType);
            if (c is Behaviour b) EngineHost.Awaken(b);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in m_Comps) if (c is T x) return x; return default; }
        public Component GetComponent(Type type) { foreach (var c in m_Comps) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() => m_Comps.OfType<T>().ToArray();

        /// <summary>This object and its descendants, depth first; inactive ones only when asked.</summary>
        IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            var stack = new Stack<GameObject>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                var g = stack.Pop();
                yield return g;
                var ch = g.m_Transform.m_Children;
                for (int i = ch.Count - 1; i >= 0; i--)
                    if (includeInactive || ch[i].gameObject.m_Active) stack.Push(ch[i].gameObject);
            }
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.m_Comps.OfType<T>()).ToArray();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GO;

        protected Component() { m_GO = GameObject.s_Building; }

        public GameObject gameObject => m_GO;
        public Transform transform => m_GO?.transform;
        public override string name { get => m_GO != null ? m_GO.name : base.name; set { if (m_GO != null) m_GO.name = value; else base.name = value; } }

        public T GetComponent<T>() => m_GO.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GO.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GO.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GO.GetComponentInParent<T>(includeInactive);
    }

    /// <summary>Lifecycle messages go to every Behaviour (found by name, any access).</summary>
    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        [NonSerialized] internal bool m_Awoken, m_OnEnabled, m_Started;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (value) EngineHost.Awaken(this); else EngineHost.Disable(this);
            }
        }

        /// <summary>True between OnEnable and OnDisable.</summary>
        public bool isActiveAndEnabled => m_OnEnabled;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield; refused (error logged) on an inactive object.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (m_Dead || m_GO.m_Asset || !m_GO.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            EngineHost.s_Coroutines.Add(c);
            EngineHost.Advance(c);
            return c;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in EngineHost.s_Coroutines) if (c.m_Owner == this && c.m_Routine == routine) c.m_Done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal double m_ResumeAt;
        internal int m_Frame;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Routine = routine; m_Stack.Push(routine); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Yields until isDone (polled once a frame).</summary>
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// The base operation counts as done at once; in Unity isDone follows the progress of the
        /// real operation.
        /// </summary>
        public virtual bool isDone => true;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
}
