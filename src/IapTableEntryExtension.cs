/*
 * Extension helpers for the IAP store table. They find an entry by product identifier, which is
 * always matched against the Android identifier, and they report an entry's booster counts by name
 * through a callback. Lookups scan the entries in order and return the first match.
 */
using UnityEngine;

public static class IapTableEntryExtension
{
    public static string GetPlatformIdentifier(this ZTableIapStore.Entry entry)
    {
        return entry.ProductIdentifierAndroid;
    }

    public static int GetIapIdByIdentifier(this ZTableIapStore table, string productId)
    {
        var lst = table.entries;
        for (int i = 0; i < lst.Count; i++)
        {
            if (lst[i].GetPlatformIdentifier() == productId)
            {
                return lst[i].Id;
            }
        }

        // Returns 0 when no entry matches.
        return 0;
    }

    public static ZTableIapStore.Entry GetIapEntryByIdentifier(this ZTableIapStore table, string productId)
    {
        var lst = table.entries;
        for (int i = 0; i < lst.Count; i++)
        {
            if (lst[i].GetPlatformIdentifier() == productId)
            {
                return lst[i];
            }
        }

        // Returns null when no entry matches.
        return null;
    }

    /// <summary>
    /// The order must match the index-by-index assignments in ForAllBoosters, because each name is
    /// paired with the count at the same index.
    /// </summary>
    static readonly string[] _itemNames =
    {
        "unlimited_energy",
        "pre_double_bomb",
        "pre_line_erase",
        "pre_color_erase",
        "in_one_erase",
        "in_line_erase",
        "in_bomb_set",
        "in_shuffle",
        "fill_energy",
    };

    /// <summary>
    /// This buffer is shared and reused on every call, and it is sized from the names so both
    /// arrays keep the same length.
    /// </summary>
    static int[] _itemCounts = new int[_itemNames.Length];

    /// <summary>
    /// Invokes the callback once per booster name in the fixed order, passing the entry's count,
    /// including zero counts.
    /// </summary>
    public static void ForAllBoosters(this ZTableIapStore.Entry entry, System.Action<string, int> callback)
    {
        _itemCounts[0] = entry.UnlimitedEnergy;
        _itemCounts[1] = entry.PreDoubleBomb;
        _itemCounts[2] = entry.PreLineErase;
        _itemCounts[3] = entry.PreColorErase;
        _itemCounts[4] = entry.InOneErase;
        _itemCounts[5] = entry.InLineErase;
        _itemCounts[6] = entry.InBombSet;
        _itemCounts[7] = entry.InShuffle;
        _itemCounts[8] = entry.FillEnergy;

        for (int i = 0; i < _itemNames.Length; ++i)
        {
            callback(_itemNames[i], _itemCounts[i]);
        }
    }
}
