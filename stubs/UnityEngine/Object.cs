// Stand-in for UnityEngine.Object: fake-null after Destroy, Instantiate (tree clone with re-pointed references), Find, DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        readonly int m_Id = Interlocked.Increment(ref s_NextId);
        [NonSerialized] string m_Name = "";
        [NonSerialized] internal bool m_Dead;

        public virtual string name { get => m_Name; set => m_Name = value; }
        public override int GetHashCode() => m_Id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override string ToString() => m_Dead ? "null" : name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => o is null || o.m_Dead;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object exists) => !IsNull(exists);

        /// <summary>Takes effect at the end of the frame (after t seconds of game time if given).</summary>
        public static void Destroy(Object obj, float t = 0)
        {
            if (!IsNull(obj)) EngineHost.ScheduleDestroy(obj, t);
        }

        /// <summary>Only root objects (or components on them) can be kept, as in Unity.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.m_Keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        /// <summary>Scene objects active in the hierarchy (no assets, no inactive objects), in hierarchy order.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object => EngineHost.SceneObjects(false).SelectMany(g => g.m_Comps.Prepend<Object>(g)).OfType<T>().ToArray();

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Clone(original, parent, instantiateInWorldSpace);

        /// <summary>worldStays: the clone keeps the original's world pose (else its local values under parent).</summary>
        static Object Clone(Object original, Transform parent, bool worldStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // The copy is shallow: reference-typed fields stay shared with the original, and
                // m_Id is copied, so the clone has the original's hash code. Unity instead copies
                // the serialized fields and gives each new instance its own instance ID.
                var copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var made = new List<GameObject>();
            var pairs = new List<(Component, Component)>();
            var root = CloneObject(srcGo, null, map, made, pairs);
            root.name = srcGo.name + "(Clone)";
            foreach (var (s, d) in pairs) Serialization.CopyFields(s, d, s.GetType(), map, 0);
            Transform st = srcGo.transform, rt = root.transform;
            foreach (var g in made) g.m_Asset = false;
            rt.Attach(parent);
            if (worldStays) { rt.rotation = st.rotation; rt.position = st.position; if (parent != null) rt.SetLossyScale(st.lossyScale); }
            if (root.activeInHierarchy) EngineHost.Activate(root);
            return original is Component ? (Object)map[original] : root;
        }

        static GameObject CloneObject(GameObject src, Transform parent, Dictionary<object, object> map, List<GameObject> made, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name, true) { m_Active = src.m_Active, layer = src.layer };
            made.Add(g);
            map[src] = g;
            if (parent != null) g.transform.Attach(parent);
            foreach (var c in src.m_Comps)
            {
                var d = c is Transform ? g.transform : g.CreateComponent(c.GetType());
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var child in src.transform.m_Children) CloneObject(child.gameObject, g.transform, map, made, pairs);
            return g;
        }
    }

    /// <summary>Unity's serialization rules, used by Instantiate: which fields are copied and how.</summary>
    internal static class Serialization
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var fs)) return fs;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(All))
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && CanSerialize(f.FieldType))
                            list.Add(f);
                return s_Fields[type] = list.ToArray();
            }
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool CanSerialize(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t) || t.IsPointer) return false;
            if (t.IsArray || IsList(t))
            {
                var e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                return (!t.IsArray || t.GetArrayRank() == 1) && !e.IsArray && !IsList(e) && CanSerialize(e);
            }
            // Any non-generic struct counts as serializable here, even without [Serializable].
            // Unity serializes a custom struct only when it carries that attribute.
            if (t.IsValueType) return !t.IsGenericType;
            return t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && t.IsDefined(typeof(SerializableAttribute), false)
                && !(t.Namespace ?? "").StartsWith("System");
        }

        internal static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Fields(type))
            {
                var t = f.FieldType;
                if (!dst.GetType().IsValueType || !(t.IsPrimitive || t.IsEnum || t == typeof(string))) f.SetValue(dst, Copy(f.GetValue(src), map, depth));
            }
        }

        static object Copy(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var vt = v.GetType();
            if (vt.IsPrimitive || vt.IsEnum || v is string) return v;
            if (depth > 10) return vt.IsValueType ? v : null;
            if (v is Array a)
            {
                var e = vt.GetElementType();
                var n = Array.CreateInstance(e, a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (IsList(vt))
            {
                var n = (IList)Activator.CreateInstance(vt);
                foreach (var x in (IList)v) n.Add(Copy(x, map, depth + 1));
                return n;
            }
            if (vt.IsValueType)
            {
                CopyFields(v, v, vt, map, depth + 1);
                return v;
            }
            var c = New(vt);
            CopyFields(v, c, vt, map, depth + 1);
            return c;
        }

        internal static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
        }
    }
}
