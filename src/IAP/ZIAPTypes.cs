// Game code missing from the first commit: IAP kinds and verification states.

/// <summary>
/// A product of the shop demo (ZIAPDemo keeps a list of them).
/// </summary>
public class ShopItem
{
    public string productId;
    public float price;
}

/// <summary>
/// Product types as stored in ZIAPRecord.ProductType (ints, so they can be switch labels).
/// </summary>
public static class ZIAPProductType
{
    public const int Consumable = 0;
    public const int NonConsumable = 1;
    public const int Subscription = 2;
}

public enum ZIAPServerVerifyResult
{
    UNKNOWN,
    VALID,
    INVALID,
}

/// <summary>
/// Stored as int in the record file; a record only moves to a greater value.
/// </summary>
public enum ZIAPVerifyStatus
{
    PENDING_VERIFY = 0,
    PENDING_EXECUTE = 1,
    CLIENT_COMPLETED = 2,
    DONE_WITH_SERVER = 3,
    INVALID_BY_SERVER = 4,
}
