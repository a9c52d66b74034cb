/*
 * Holds one payout of a purchased product and converts it to and from a JSONObject under fixed key
 * names; fromJson reads back exactly the keys toJSON writes. Every value but productId is set once
 * through the constructor, and productId is assigned afterwards.
 */
using UnityEngine;
// from PrepareProductsPayout data

public class ZIAPGamePayout
{
    /// <summary>
    /// productId is not a constructor argument, so fromJson and other callers set it after
    /// construction.
    /// </summary>
    public ZIAPGamePayout(string jsonData, string type, string subType, int quantity, string slot, float value, float valueBefore)
    {
        // common items
        this.jsonData = jsonData;
        this.type = type;
        this.subType = subType;
        this.quantity = quantity;
        this.slot = slot;
        this.value = value;
        this.valueBefore = valueBefore;
    }

    public string productId { get; set; } // productId need to set, different payout maybe always share the same type and includeProductId

    public string jsonData { get; private set; }
    public string type { get; private set; }
    public string subType { get; private set; }
    public int quantity { get; private set; }
    public string slot { get; private set; }
    public float value { get; private set; }
    public float valueBefore { get; private set; }

    public JSONObject toJSON(bool includeProductId = true)
    {
        JSONObject jsonObj = new JSONObject();

        // Passing false leaves out the productId key, so a payout read back from that JSON has a
        // null productId.
        if (includeProductId)
        {
            jsonObj.SetField("productId", this.productId);
        }
        jsonObj.SetField("jsonData", this.jsonData);
        jsonObj.SetField("type", this.type);
        jsonObj.SetField("subType", this.subType);
        jsonObj.SetField("quantity", this.quantity);
        jsonObj.SetField("slot", this.slot);
        jsonObj.SetField("value", this.value);
        jsonObj.SetField("valueBefore", this.valueBefore);
        return jsonObj;
    }

    public static ZIAPGamePayout fromJson(JSONObject obj)
    {
        // Starting values kept for any key the JSON lacks: null for the strings except slot, which
        // starts empty, and zero for the numbers.
        string productId = null;
        string jsonData = null;
        string type = null;
        string subType = null;
        int quantity = 0;
        string slot = string.Empty;
        float value = 0;
        float valueBefore = 0;
        obj.GetField(ref productId, "productId");
        obj.GetField(ref jsonData, "jsonData");
        obj.GetField(ref type, "type");
        obj.GetField(ref subType, "subType");
        obj.GetField(ref quantity, "quantity");
        obj.GetField(ref slot, "slot");
        obj.GetField(ref value, "value");
        obj.GetField(ref valueBefore, "valueBefore");

        ZIAPGamePayout payout = new ZIAPGamePayout(jsonData, type, subType, quantity, slot, value, valueBefore);
        payout.productId = productId;
        return payout;
    }
}
