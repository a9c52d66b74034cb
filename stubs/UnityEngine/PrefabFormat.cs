// Stand-in for Unity prefab assets: the stand-in's own prefab JSON, read into a GameObject asset (not in the scene; Instantiate it).
//
// {"name":"Main_Dialog","active":true,"pos":[0,0,0],"size":[100,40],"scale":[1,1,1],
//  "components":[{"type":"ZMainDialog","coinLabel":{"ref":"Top/Coin","component":"Text"},"count":3,"names":["a","b"]}],
//  "children":[{"name":"Top","children":[{"name":"Coin","components":[{"type":"Text"}]}]}]}
//
// Objects: "name", "active" (default true), "pos" (anchoredPosition x,y and z), "size" (sizeDelta), "scale", "components",
// "children"; every object has a RectTransform. Component "type": simple or full type name from any loaded assembly;
// [RequireComponent] honoured. Other keys of a component entry set the field (any access) or settable property of that
// name, once the whole tree exists: numbers, strings, bools; enums by name or number; arrays and lists; Vector2/3, Color...
// as [numbers] (the type's constructor taking that many floats); [Serializable] classes/structs and other plain classes as
// JSON objects; a string for a type convertible from string (AnimationClip); {"ref":"a/b"}: the object at that path below
// the root ("" = the root): the GameObject, or for a Component-typed member its component of that type
// ({"component":"Type"} picks one); arrays of refs likewise.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PrefabFormat
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static Dictionary<string, Type> s_Types;

        /// <summary>Parses a prefab from text into a GameObject asset.</summary>
        public static GameObject Load(string json) => Load(json, null);

        internal static GameObject Load(string json, string name)
        {
            var pending = new List<(Component, JObject)>();
            var root = Build(JObject.Parse(json), null, pending);
            if (name != null) root.name = name;
            foreach (var (c, entry) in pending)
                foreach (var p in entry.Properties())
                    if (p.Name != "type") Set(c, p.Name, p.Value, root);
            return root;
        }

        static GameObject Build(JObject o, Transform parent, List<(Component, JObject)> pending)
        {
            var go = new GameObject((string)o["name"] ?? "GameObject", true) { m_Active = (bool?)o["active"] ?? true };
            if (parent != null) go.transform.Attach(parent);
            var rt = (RectTransform)go.transform;
            if (o["size"] is JArray s) rt.sizeDelta = new Vector2((float)s[0], (float)s[1]);
            if (o["pos"] is JArray p) { rt.localPosition = V3(p, 0); rt.anchoredPosition = new Vector2((float)p[0], (float)p[1]); }
            if (o["scale"] is JArray sc) rt.localScale = V3(sc, 1);
            if (o["components"] is JArray comps)
                foreach (JObject c in comps)
                {
                    var comp = go.AddComponent(FindType((string)c["type"]));
                    if (comp == null) throw new FormatException("prefab: cannot add component " + c["type"]);
                    pending.Add((comp, c));
                }
            if (o["children"] is JArray children)
                foreach (JObject ch in children) Build(ch, go.transform, pending);
            return go;
        }

        static Vector3 V3(JArray a, float d) => new Vector3(a.Count > 0 ? (float)a[0] : d, a.Count > 1 ? (float)a[1] : d, a.Count > 2 ? (float)a[2] : d);

        static void Set(object target, string key, JToken v, GameObject root)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(key, Members);
                if (f != null) { f.SetValue(target, Convert(v, f.FieldType, root)); return; }
                var p = t.GetProperty(key, Members);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(v, p.PropertyType, root)); return; }
            }
            throw new FormatException("prefab: " + target.GetType().Name + " has no field or settable property '" + key + "'");
        }

        static object Convert(JToken v, Type type, GameObject root)
        {
            if (v.Type == JTokenType.Null) return null;
            if (v is JObject r && r["ref"] != null) return Ref(r, type, root);
            if (v.Type == JTokenType.String && type.GetMethod("op_Implicit", new[] { typeof(string) }) is MethodInfo op && op.ReturnType == type)
                return op.Invoke(null, new object[] { (string)v });
            if (type.IsEnum) return v.Type == JTokenType.String ? Enum.Parse(type, (string)v, true) : Enum.ToObject(type, (long)v);
            if (type.IsArray)
            {
                var e = type.GetElementType();
                var a = (JArray)v;
                var arr = Array.CreateInstance(e, a.Count);
                for (int i = 0; i < a.Count; i++) arr.SetValue(Convert(a[i], e, root), i);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var e = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (var x in (JArray)v) list.Add(Convert(x, e, root));
                return list;
            }
            if (v is JArray nums && !type.IsPrimitive)
            {
                var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == nums.Count && c.GetParameters().All(q => q.ParameterType == typeof(float)));
                if (ctor == null) throw new FormatException("prefab: " + type.Name + " cannot be made from " + nums.Count + " numbers");
                return ctor.Invoke(nums.Select(n => (object)(float)n).ToArray());
            }
            if (v is JObject o && type != typeof(object) && !typeof(Object).IsAssignableFrom(type))
            {
                var inst = Serialization.New(type);
                foreach (var p in o.Properties()) Set(inst, p.Name, p.Value, root);
                return inst;
            }
            return v.ToObject(type);
        }

        static object Ref(JObject r, Type type, GameObject root)
        {
            var path = (string)r["ref"];
            var t = path.Length == 0 ? root.transform : root.transform.Find(path);
            if (t == null) throw new FormatException("prefab " + root.name + ": no object at ref '" + path + "'");
            var go = t.gameObject;
            var cname = (string)r["component"];
            var want = cname != null ? FindType(cname) : type.IsAssignableFrom(typeof(GameObject)) ? null : type;
            if (want == null) return go;
            var c = go.GetComponent(want);
            if (c == null) throw new FormatException("prefab " + root.name + ": no " + want.Name + " on '" + path + "'");
            return c;
        }

        /// <summary>A Component type by full or simple name, from the loaded assemblies that use the stand-in.</summary>
        internal static Type FindType(string name)
        {
            if (name == null) throw new FormatException("prefab: component entry without \"type\"");
            for (int pass = 0; pass < 2; pass++)
            {
                if (s_Types == null || pass == 1)
                {
                    var map = new Dictionary<string, Type>();
                    var me = typeof(Component).Assembly;
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (asm != me && !asm.GetReferencedAssemblies().Any(n => n.Name == me.GetName().Name)) continue;
                        Type[] types;
                        try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                        foreach (var t in types)
                            if (typeof(Component).IsAssignableFrom(t))
                            {
                                map.TryAdd(t.FullName, t);
                                map.TryAdd(t.Name, t);
                            }
                    }
                    s_Types = map;
                }
                if (s_Types.TryGetValue(name, out var found)) return found;
            }
            throw new FormatException("prefab: unknown component type '" + name + "'");
        }
    }
}
