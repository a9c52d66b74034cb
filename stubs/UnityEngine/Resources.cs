// Stand-in for Resources (files under AppContext.BaseDirectory/Resources) and the asset types Sprite, Texture, Texture2D, Font, TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Load(path): "&lt;path&gt;.prefab" → GameObject asset (PrefabFormat); .txt/.json/.bytes/.csv → TextAsset; Sprite, Texture,
    /// Texture2D, Font (untyped: paths under Fonts/) → a blank placeholder named after the path (null for paths with "://"). Assets are cached per path and type.
    /// </summary>
    public static class Resources
    {
        static readonly string[] s_TextExt = { ".txt", ".json", ".bytes", ".csv" };
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();

        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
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
            string file = Path.Combine(Root, path), name = Path.GetFileName(path);
            if (typeof(Component).IsAssignableFrom(type)) return (Load(path, typeof(GameObject)) as GameObject)?.GetComponent(type);
            if (type.IsAssignableFrom(typeof(GameObject)) && File.Exists(file + ".prefab")) return PrefabFormat.Load(File.ReadAllText(file + ".prefab"), name);
            if (type.IsAssignableFrom(typeof(TextAsset)))
                foreach (var ext in s_TextExt)
                    if (File.Exists(file + ext)) return new TextAsset(File.ReadAllBytes(file + ext)) { name = name };
            bool placeholder = !path.Contains("://");
            if (type == typeof(Sprite) && placeholder) return new Sprite(new Texture2D(0, 0) { name = path }, new Rect(0, 0, 0, 0), new Vector2(0.5f, 0.5f)) { name = path };
            if ((type == typeof(Texture) || type == typeof(Texture2D)) && placeholder) return new Texture2D(0, 0) { name = path };
            if (type == typeof(Font) && placeholder) return new Font(path);
            if (type == typeof(Object))
            {
                if (File.Exists(file + ".ttf") || File.Exists(file + ".otf") || (placeholder && path.StartsWith("Fonts/"))) return new Font(path);
                if (File.Exists(file + ".png") || File.Exists(file + ".jpg")) return new Texture2D(0, 0) { name = path };
            }
            return null;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public byte[] bytes => m_Bytes;
        /// <summary>UTF-8 text without a byte-order mark.</summary>
        public string text => new UTF8Encoding(false).GetString(m_Bytes).TrimStart('\uFEFF');
        public override string ToString() => text;
    }

    /// <summary>Blank: no pixels, only a size.</summary>
    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width => m_Width;
        public virtual int height => m_Height;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
    }

    public sealed class Sprite : Object
    {
        internal Sprite(Texture2D texture, Rect rect, Vector2 pivot) { this.texture = texture; this.rect = rect; this.pivot = pivot; }
        public Texture2D texture { get; }
        public Rect rect { get; }
        public Vector2 pivot { get; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite(texture, rect, pivot) { name = texture != null ? texture.name : "" };
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        /// <summary>No font files on the stand-in: a placeholder named after the OS font.</summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname);
    }
}
