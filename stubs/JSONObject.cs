// Stand-in for the JSONObject asset (global namespace) with the project's escape helpers: a small JSON reader/writer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// A JSON value. As in the asset, strings are kept as their raw JSON text (escapes not decoded) and written back
/// as-is; GetFieldUnescape/SetFieldEscape decode/encode the escapes.
/// </summary>
public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    readonly List<JSONObject> list = new List<JSONObject>();
    readonly List<string> keys = new List<string>();
    string str;
    double n;
    long i;
    bool useInt, b;

    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public JSONObject() { }
    public JSONObject(Type t) { type = t; }
    public JSONObject(Dictionary<string, string> dic) : this(Type.OBJECT) { foreach (var kv in dic) SetField(kv.Key, kv.Value); }

    /// <summary>Parses str; empty or malformed text gives a NULL object (malformed text logs a warning).</summary>
    public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        // This stub ignores maxDepth, storeExcessLevels and strict, while the asset uses them to
        // limit how deep it parses, to keep levels past that limit and to choose strict parsing.
        if (string.IsNullOrEmpty(str)) return;
        try
        {
            int p = 0;
            Read(str, ref p);
            SkipWs(str, ref p);
            if (p != str.Length) throw new FormatException("text after the value at " + p);
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
        {
            type = Type.NULL;
            list.Clear();
            keys.Clear();
            UnityEngine.Debug.LogWarning("JSONObject: malformed JSON: " + e.Message);
        }
    }

    public static JSONObject arr => new JSONObject(Type.ARRAY);
    public static JSONObject Create(Type t) => new JSONObject(t);
    public static JSONObject Create(string val, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false) => new JSONObject(val, maxDepth, storeExcessLevels, strict);

    public bool IsArray => type == Type.ARRAY;
    public bool IsObject => type == Type.OBJECT;
    public int Count => list.Count;
    public JSONObject this[int index] => list[index];
    public JSONObject this[string index] => GetField(index);

    static JSONObject Str(string s) => s == null ? new JSONObject() : new JSONObject(Type.STRING) { str = s };
    static JSONObject Num(long v) => new JSONObject(Type.NUMBER) { i = v, n = v, useInt = true };

    public void Add(JSONObject obj)
    {
        if (type != Type.ARRAY) { type = Type.ARRAY; keys.Clear(); }
        list.Add(obj ?? new JSONObject());
    }

    public void Add(int val) => Add(Num(val));
    public void Add(string str) => Add(Str(str));

    public void SetField(string name, JSONObject obj)
    {
        if (type != Type.OBJECT) { type = Type.OBJECT; list.Clear(); keys.Clear(); }
        obj ??= new JSONObject();
        int k = keys.IndexOf(name);
        if (k >= 0) list[k] = obj;
        else { keys.Add(name); list.Add(obj); }
    }

    public void SetField(string name, string val) => SetField(name, Str(val));
    public void SetField(string name, bool val) => SetField(name, new JSONObject(Type.BOOL) { b = val });
    public void SetField(string name, int val) => SetField(name, Num(val));
    public void SetField(string name, long val) => SetField(name, Num(val));
    public void SetField(string name, float val) => SetField(name, new JSONObject(Type.NUMBER) { n = double.Parse(val.ToString("R", Inv), Inv), i = (long)val });
    public void SetFieldEscape(string name, string val) => SetField(name, val == null ? null : Escape(val));

    public JSONObject GetField(string name)
    {
        int k = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        return k >= 0 ? list[k] : null;
    }

    JSONObject Get(string name, Type t) { var o = GetField(name); return o != null && o.type == t ? o : null; }

    bool Get<T>(ref T field, string name, Type t, Func<JSONObject, T> value)
    {
        var o = Get(name, t);
        if (o != null) field = value(o);
        return o != null;
    }

    public bool GetField(ref string field, string name) => Get(ref field, name, Type.STRING, o => o.str);
    public bool GetField(ref bool field, string name) => Get(ref field, name, Type.BOOL, o => o.b);
    public bool GetField(ref int field, string name) => Get(ref field, name, Type.NUMBER, o => o.useInt ? (int)o.i : (int)o.n);
    public bool GetField(ref long field, string name) => Get(ref field, name, Type.NUMBER, o => o.useInt ? o.i : (long)o.n);
    public bool GetField(ref float field, string name) => Get(ref field, name, Type.NUMBER, o => (float)o.n);
    public bool GetField(out int field, string name, int fallback) { field = fallback; return GetField(ref field, name); }
    public bool GetField(out string field, string name, string fallback) { field = fallback; return GetField(ref field, name); }

    public bool GetFieldUnescape(ref string field, string name, string fallback)
    {
        var o = Get(name, Type.STRING);
        field = o == null ? fallback : Unescape(o.str);
        return o != null;
    }

    public override string ToString() => ToString(false);

    public string ToString(bool pretty)
    {
        var sb = new StringBuilder();
        Write(sb, pretty, 0);
        return sb.ToString();
    }

    void Write(StringBuilder sb, bool pretty, int depth)
    {
        switch (type)
        {
            case Type.STRING: sb.Append('"').Append(str).Append('"'); return;
            case Type.NUMBER: sb.Append(useInt ? i.ToString(Inv) : n.ToString("R", Inv)); return;
            case Type.BOOL: sb.Append(b ? "true" : "false"); return;
            case Type.NULL: sb.Append("null"); return;
        }
        bool obj = type == Type.OBJECT;
        sb.Append(obj ? '{' : '[');
        for (int k = 0; k < list.Count; k++)
        {
            if (k > 0) sb.Append(',');
            if (pretty) sb.Append('\n').Append('\t', depth + 1);
            if (obj) sb.Append('"').Append(keys[k]).Append(pretty ? "\": " : "\":");
            list[k].Write(sb, pretty, depth + 1);
        }
        if (pretty && list.Count > 0) sb.Append('\n').Append('\t', depth);
        sb.Append(obj ? '}' : ']');
    }

    static void SkipWs(string s, ref int p) { while (p < s.Length && char.IsWhiteSpace(s[p])) p++; }

    static void Expect(string s, ref int p, char c)
    {
        SkipWs(s, ref p);
        if (s[p++] != c) throw new FormatException("'" + c + "' expected at " + (p - 1));
    }

    static string ReadRaw(string s, ref int p)
    {
        Expect(s, ref p, '"');
        int start = p;
        while (s[p] != '"') p += s[p] == '\\' ? 2 : 1;
        return s.Substring(start, p++ - start);
    }

    void Read(string s, ref int p)
    {
        SkipWs(s, ref p);
        char c = s[p];
        if (c == '{' || c == '[')
        {
            type = c == '{' ? Type.OBJECT : Type.ARRAY;
            char end = c == '{' ? '}' : ']';
            p++;
            SkipWs(s, ref p);
            if (s[p] == end) { p++; return; }
            while (true)
            {
                if (type == Type.OBJECT)
                {
                    keys.Add(ReadRaw(s, ref p));
                    Expect(s, ref p, ':');
                }
                var v = new JSONObject();
                v.Read(s, ref p);
                list.Add(v);
                SkipWs(s, ref p);
                if (s[p] == ',') { p++; continue; }
                Expect(s, ref p, end);
                return;
            }
        }
        if (c == '"') { type = Type.STRING; str = ReadRaw(s, ref p); return; }
        foreach (var lit in new[] { "true", "false", "null" })
            if (string.CompareOrdinal(s, p, lit, 0, lit.Length) == 0)
            {
                p += lit.Length;
                type = lit == "null" ? Type.NULL : Type.BOOL;
                b = lit == "true";
                return;
            }
        int st = p;
        while (p < s.Length && "+-0123456789.eE".IndexOf(s[p]) >= 0) p++;
        string num = s.Substring(st, p - st);
        type = Type.NUMBER;
        useInt = num.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(num, NumberStyles.AllowLeadingSign, Inv, out i);
        n = useInt ? i : double.Parse(num, NumberStyles.Float, Inv);
        if (!useInt) i = (long)n;
    }

    const string Raw = "\"\\\n\r\t\b\f", Letters = "\"\\nrtbf";

    static string Escape(string s)
    {
        var sb = new StringBuilder(s.Length + 8);
        foreach (char c in s)
        {
            int k = Raw.IndexOf(c);
            if (k >= 0) sb.Append('\\').Append(Letters[k]);
            else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
            else sb.Append(c);
        }
        return sb.ToString();
    }

    static string Unescape(string s)
    {
        if (s.IndexOf('\\') < 0) return s;
        var sb = new StringBuilder(s.Length);
        for (int k = 0; k < s.Length; k++)
        {
            char c = s[k];
            if (c != '\\' || k + 1 >= s.Length) { sb.Append(c); continue; }
            c = s[++k];
            if (c == 'u') { sb.Append((char)int.Parse(s.Substring(k + 1, 4), NumberStyles.HexNumber, Inv)); k += 4; }
            else sb.Append(Letters.IndexOf(c) is int e && e >= 0 ? Raw[e] : c);
        }
        return sb.ToString();
    }
}
