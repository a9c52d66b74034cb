// Stand-in for Resources (files under AppContext.BaseDirectory/Resources) and the asset types Sprite, Texture2D, Font, TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Load(path): "&lt;path&gt;.prefab" → GameObject asset (PrefabFormat); .txt/.json/.bytes/.csv → TextAsset; Sprite, Font
    /// (untyped: paths under Fonts/) → a blank placeholder named after the path (null for paths with "://"). Assets are cached per path and type.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();

        internal static void ClearCache() => s_Cache.Clear();

        /// <summary>Forgets the cached assets: the next Load reads the file again; held objects stay valid.</summary>
        public static AsyncOperation UnloadUnusedAssets() { s_Cache.Clear(); return new AsyncOperation(); }
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var key = (path, systemTypeInstance);
            if (s_Cache.TryGetValue(key, out var hit) && hit) return hit;
            var o = LoadFile(path, systemTypeInstance);
            if (o != null) s_Cache[key] = o;
            return o;
        }

        static Object LoadFile(string path, Type type)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path), name = Path.GetFileName(path);
            if (typeof(Component).IsAssignableFrom(type)) return (Load(path, typeof(GameObject)) as GameObject)?.GetComponent(type);
            if (type.IsAssignableFrom(typeof(GameObject)) && File.Exists(file + ".prefab")) return PrefabFormat.Load(File.ReadAllText(file + ".prefab"), name);
            if (type.IsAssignableFrom(typeof(TextAsset)))
                foreach (var ext in new[] { ".txt", ".json", ".bytes", ".csv" })
                    if (File.Exists(file + ext)) return new TextAsset(File.ReadAllBytes(file + ext)) { name = name };
            if (path.Contains("://")) return null;
            if (type == typeof(Sprite)) return new Sprite { name = path };
            return type == typeof(Font) || (type == typeof(Object) && path.StartsWith("Fonts/")) ? new Font(path) : null;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        /// <summary>UTF-8 text without a byte-order mark.</summary>
        public string text => new UTF8Encoding(false).GetString(m_Bytes).TrimStart('\uFEFF');
        public override string ToString() => text;
    }

    /// <summary>Blank: no pixels, only a size.</summary>
    public sealed class Texture2D : Object
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public int width { get; }
        public int height { get; }
    }

    /// <summary>Blank: a name and a rect.</summary>
    public sealed class Sprite : Object
    {
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect, name = texture != null ? texture.name : "" };
    }

    public sealed class Font : Object
    {
        public Font(string name) { this.name = name; }
        /// <summary>No font files on the stand-in: a placeholder named after the OS font.</summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname);
    }
}
