// Game code missing from the first commit: versions of a user record (key -> version), as the server keeps them.
using System.Collections.Generic;
using Newtonsoft.Json;

public class ZUserVersionMap
{
    public enum RecordMergeResult
    {
        None,
        UseLocal,
        UseServer,
    }

    private Dictionary<string, long> m_versions;

    public ZUserVersionMap(Dictionary<string, long> versions)
    {
        // The dictionary is copied, so later changes by the caller do not reach this map; null
        // gives an empty map.
        m_versions = versions != null ? new Dictionary<string, long>(versions) : new Dictionary<string, long>();
    }

    public bool SameAs(ZUserVersionMap other)
    {
        // Maps match only with the same keys and the same versions; the count check makes a map
        // with one extra key on either side differ.
        if (other == null || other.m_versions.Count != m_versions.Count)
        {
            return false;
        }
        foreach (var kv in m_versions)
        {
            long v;
            if (!other.m_versions.TryGetValue(kv.Key, out v) || v != kv.Value)
            {
                return false;
            }
        }
        return true;
    }

    public override string ToString()
    {
        return JsonConvert.SerializeObject(m_versions);
    }

    public static ZUserVersionMap Parse(string json)
    {
        // An empty or null string gives an empty map; ToString writes the form this reads back.
        return new ZUserVersionMap(string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<Dictionary<string, long>>(json));
    }
}
