// Stands in for the game's table helpers: look-ups across tables, cached until Reset.
using System.Collections.Generic;

public static class ZGameTableTools
{
    const string BEGINNER_PACK = "beginner_pack";

    /// <summary>
    /// Filled on first request and reused until Reset sets them back to null, after which the next
    /// call reads the tables again.
    /// </summary>
    static List<ZTableQuestActivityReward.Entry> _dailyChests;
    static List<ZTableQuestActivityReward.Entry> _weeklyChests;
    static ZTableIapStore.Entry[] _beginnerPacks;

    public static void Reset()
    {
        _dailyChests = null;
        _weeklyChests = null;
        _beginnerPacks = null;
    }

    static List<ZTableQuestActivityReward.Entry> ActivityChests(int type)
    {
        var list = ZTableManager.Instance.GetQuestActivityReward().entries.FindAll(e => e.Type == type);
        // Ascending by threshold, e.g. rows needing 50, 10 and 30 activity come back as 10, 30,
        // 50.
        list.Sort((a, b) => a.RequestActivityNum - b.RequestActivityNum);
        return list;
    }

    /// <summary>Daily activity chests by rising RequestActivityNum.</summary>
    public static List<ZTableQuestActivityReward.Entry> GetDailyActivityChestItems()
    {
        // Type 0 selects daily chests and 1 weekly. The cached list itself is returned, so a
        // caller that changes it changes later results.
        return _dailyChests ?? (_dailyChests = ActivityChests(0));
    }

    public static List<ZTableQuestActivityReward.Entry> GetWeeklyActivityChestItems()
    {
        return _weeklyChests ?? (_weeklyChests = ActivityChests(1));
    }

    public static ZTableIapStore.Entry[] GetBeginnerPackEntries()
    {
        // Matched against the BEGINNER_PACK string exactly, with case counting.
        return _beginnerPacks ?? (_beginnerPacks = ZTableManager.Instance.GetIapStore().entries.FindAll(e => e.Type == BEGINNER_PACK).ToArray());
    }

    /// <summary>The first item of that type (for coins, gems, energy, beauty: the only one); 0 if none.</summary>
    public static int GetItemIdOfType(ZUserData.ItemType type)
    {
        var item = ZTableManager.Instance.GetItem().entries.Find(e => e.Type == type);
        return item == null ? 0 : item.Id;
    }

    /// <summary>A FURNITURE item names its furniture id in TypeParam.</summary>
    public static ZTableFurniture.Entry GetFurnitureEntryFromItemId(int itemId)
    {
        var item = ZTableManager.Instance.GetItemByID(itemId);
        int furnitureId;
        // Null for an unknown item, a non-furniture item, or a TypeParam that is not an integer;
        // TypeParam "12" looks up furniture 12.
        if (item == null || item.Type != ZUserData.ItemType.FURNITURE || !int.TryParse(item.TypeParam, out furnitureId))
        {
            return null;
        }
        return ZTableManager.Instance.GetFurnitureByID(furnitureId);
    }

    public static ZTableFurnitureGroup.Entry FindGroupForFurniture(int furnitureId)
    {
        // Returns the first group whose list holds the id, or null. A furniture listed in two
        // groups resolves to the earlier row.
        return ZTableManager.Instance.GetFurnitureGroup().entries.Find(e => e.Furnitures.Contains(furnitureId));
    }

    public static bool IsSpecialPriceType(ZTableFurnitureGroup.Entry entry)
    {
        // A null group counts as not special.
        return entry != null && entry.IsSpecial == 1;
    }
}
