// Game code missing from the first commit: helpers of the user data (item kinds, JSON lists and maps).
using Newtonsoft.Json;

public static class ZUserDataUtils
{
    /// <summary>
    /// The kind of an item (its table row's Type column).
    /// </summary>
    public static ZUserData.ItemType GetSubType(ZTableItem.Entry item)
    {
        return item.Type;
    }

    /// <summary>
    /// A list or map as JSON (written through Newtonsoft.Json, so it reads back with ReadField).
    /// </summary>
    public static JSONObject ToJson(object value)
    {
        return JSONObject.Create(JsonConvert.SerializeObject(value));
    }

    /// <summary>
    /// Reads a list or map field written by ToJson; a missing or null field gives a new empty one.
    /// </summary>
    public static T ReadField<T>(JSONObject json, string name) where T : new()
    {
        var field = json != null ? json.GetField(name) : null;
        if (field == null || !(field.IsArray || field.IsObject))
        {
            return new T();
        }
        var value = JsonConvert.DeserializeObject<T>(field.ToString());
        return value != null ? value : new T();
    }
}
