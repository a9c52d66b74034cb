// Stands in for the game's generated table classes: one reflection loader (ZTable<E>) serves every table.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

// Table file format (Resources/Tables/<group>/<Name>.txt, Name = class name without "ZTable"):
// UTF-8 text, one row a line, cells separated by tabs; the first line names the Entry's public
// fields (unknown names are skipped); blank lines and lines starting with '#' are ignored.
// Cells: int, float (invariant culture), bool (1/0/true/false), string (as written), enum (member
// name or number), List<int>/List<string> written "1,2,3" (empty cell: 0, "", empty list).
// String.txt is the exception: its header holds the ZTableString._ID names and each whole row goes
// into Entry.strCol (column 0 is the TID).
public abstract class ZTableBase
{
    public abstract void Load(string text);
}

public class ZTable<E> : ZTableBase where E : class, new()
{
    public List<E> entries = new List<E>();
    readonly Dictionary<string, E> _byId = new Dictionary<string, E>();

    public E GetByID(object id)
    {
        E e;
        return id != null && _byId.TryGetValue(Convert.ToString(id, CultureInfo.InvariantCulture), out e) ? e : null;
    }

    public override void Load(string text)
    {
        entries.Clear();
        _byId.Clear();
        FieldInfo[] cols = null;
        foreach (string raw in text.Split('\n'))
        {
            string line = raw.TrimEnd('\r');
            if (line.Trim().Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            string[] cells = line.Split('\t');
            if (cols == null)
            {
                cols = Array.ConvertAll(cells, c => typeof(E).GetField(c.Trim()));
                continue;
            }
            E e = new E();
            ParseRow(e, cells, cols);
            entries.Add(e);
            _byId[KeyOf(e)] = e;
        }
    }

    protected virtual void ParseRow(E e, string[] cells, FieldInfo[] cols)
    {
        for (int i = 0; i < cols.Length && i < cells.Length; ++i)
        {
            if (cols[i] != null)
            {
                cols[i].SetValue(e, ParseCell(cells[i].Trim(), cols[i].FieldType));
            }
        }
    }

    protected virtual string KeyOf(E e)
    {
        return Convert.ToString(typeof(E).GetField("Id").GetValue(e), CultureInfo.InvariantCulture);
    }

    static object ParseCell(string s, Type t)
    {
        if (t == typeof(string)) return s;
        if (t == typeof(int)) return s.Length == 0 ? 0 : int.Parse(s, CultureInfo.InvariantCulture);
        if (t == typeof(float)) return s.Length == 0 ? 0f : float.Parse(s, CultureInfo.InvariantCulture);
        if (t == typeof(bool)) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
        if (t.IsEnum) return Enum.Parse(t, s, true);
        if (t == typeof(List<int>) || t == typeof(List<string>))
        {
            string[] parts = s.Length == 0 ? new string[0] : s.Split(',');
            if (t == typeof(List<string>)) return new List<string>(Array.ConvertAll(parts, p => p.Trim()));
            return new List<int>(Array.ConvertAll(parts, p => int.Parse(p.Trim(), CultureInfo.InvariantCulture)));
        }
        throw new NotSupportedException("table cell type " + t.Name);
    }

    protected static T At<T>(List<T> list, int index)
    {
        return list != null && index >= 0 && index < list.Count ? list[index] : default(T);
    }
}

public class ZTableHouse : ZTable<ZTableHouse.Entry>
{
    public class Entry
    {
        public int Id;
        public string Title;
        public List<int> Rooms = new List<int>();
        /// <summary>Room id at that index of the house, 0 past the last room.</summary>
        public int GetRoomByIndex(int index) { return At(Rooms, index); }
    }
}

public class ZTableRoom : ZTable<ZTableRoom.Entry>
{
    public class Entry
    {
        public int Id;
        public string Title;
        public string BgRes;
        public int BeautyNextRoom;
        public int InDesignFurGroup;
    }
}

public class ZTableFurnitureGroup : ZTable<ZTableFurnitureGroup.Entry>
{
    public class Entry
    {
        public int Id;
        public int RoomId;
        public int Order;
        public int PreFurGroup;
        public string PositionParam;
        public string Title;
        /// <summary>0 = coins, otherwise gems.</summary>
        public int PriceType;
        public int PriceNum;
        /// <summary>1 = bought through the special buy panel.</summary>
        public int IsSpecial;
        /// <summary>Furniture id of each style; style (select show id) n is index n - 1.</summary>
        public List<int> Furnitures = new List<int>();
        /// <summary>Per style: 1 = gems, otherwise coins.</summary>
        public List<int> ShowPriceType = new List<int>();
        public List<int> ShowPriceNum = new List<int>();
        public int GetShowPriceTypeByIndex(int index) { return At(ShowPriceType, index); }
        public int GetShowPriceNumByIndex(int index) { return At(ShowPriceNum, index); }
    }
}

public class ZTableFurniture : ZTable<ZTableFurniture.Entry>
{
    public class Entry
    {
        public int Id;
        public int Beauty;
        public string Icon;
    }
}

public class ZTableItem : ZTable<ZTableItem.Entry>
{
    public class Entry
    {
        public int Id;
        public ZUserData.ItemType Type;
        /// <summary>BOOSTER: booster id; FURNITURE: furniture id; FURNITURE_GROUP: group id.</summary>
        public string TypeParam;
        public string Icon;
        public string Title;
    }
}

public class ZTableBooster : ZTable<ZTableBooster.Entry>
{
    public class Entry
    {
        public string Id;
        public int Order;
        public int UnlockLevel;
        /// <summary>Gems for one purchase of Num boosters.</summary>
        public int Price;
        public int Num;
    }
}

public class ZTableM3Level : ZTable<ZTableM3Level.Entry>
{
    public class Entry
    {
        public int Id;
        public string LevelFile;
        public List<string> TutorialLevelFile = new List<string>();
        public int TutorialCompleteIsShow;
        public int _TutorialLevelFileCount { get { return TutorialLevelFile.Count; } }
        public string GetTutorialLevelFileByIndex(int index) { return At(TutorialLevelFile, index); }
    }
}

public class ZTableM3Goal : ZTable<ZTableM3Goal.Entry>
{
    public class Entry
    {
        /// <summary>ZLvTarget member name.</summary>
        public string Id;
        public string Resource;
        public float Scale;
    }
}

public class ZTableLevelChest : ZTable<ZTableLevelChest.Entry>
{
    public class Entry
    {
        public int Id;
        /// <summary>Player level from which this chest is the current level chest.</summary>
        public int Level;
        public List<int> ItemId = new List<int>();
        public List<int> ItemNum = new List<int>();
        public int GetAllNeedGem;
        public int _ItemIdCount { get { return ItemId.Count; } }
        public int GetItemIdByIndex(int index) { return At(ItemId, index); }
        public int GetItemNumByIndex(int index) { return At(ItemNum, index); }
    }
}

public class ZTableDailyQuest : ZTable<ZTableDailyQuest.Entry>
{
    public class Entry
    {
        public int Id;
        /// <summary>TID; "{0}" is TaskPara.</summary>
        public string Name;
        public string TaskType;
        public int TaskPara;
        public int Order;
        public int RewardActivity;
        public int RewardCoin;
        public int RewardDiamond;
        public int RewardEnergy;
    }
}

public class ZTableQuestActivityReward : ZTable<ZTableQuestActivityReward.Entry>
{
    public class Entry
    {
        public int Id;
        /// <summary>0 = daily chest, 1 = weekly chest.</summary>
        public int Type;
        public int RequestActivityNum;
        public string RewardChestOpenRes;
        public string RewardChestCloseRes;
        public string RewardChestClaimedRes;
        public List<int> RewardItem = new List<int>();
        public List<int> RewardItemNum = new List<int>();
        public int GetRewardItemByIndex(int index) { return At(RewardItem, index); }
        public int GetRewardItemNumByIndex(int index) { return At(RewardItemNum, index); }
    }
}

public class ZTableIapStore : ZTable<ZTableIapStore.Entry>
{
    public class Entry
    {
        public int Id;
        public string ProductIdentifierAndroid;
        /// <summary>"beginner_pack" or "gem".</summary>
        public string Type;
        public string Title;
        public float Price;
        public int Coin;
        public int Gem;
        public int UnlimitedEnergy;
        public int PreDoubleBomb;
        public int PreLineErase;
        public int PreColorErase;
        public int InOneErase;
        public int InLineErase;
        public int InBombSet;
        public int InShuffle;
        public int FillEnergy;
    }
}

public class ZTableGameConfig : ZTable<ZTableGameConfig.Entry>
{
    public class Entry
    {
        public int Id;
        public int MaxEnergy;
        /// <summary>A new player's coins and gems.</summary>
        public int InitCoins;
        public int InitGems;
    }
}

public class ZTableString : ZTable<ZTableString.Entry>
{
    /// <summary>Columns of String.txt: values below 2 are not languages; TX_xx is language xx.</summary>
    public enum _ID { ID, COMMENT, TX_EN, TX_DE, TX_FR, MAX_RECORD }

    public class Entry
    {
        public string[] strCol;
    }

    protected override void ParseRow(Entry e, string[] cells, FieldInfo[] cols)
    {
        e.strCol = new string[Math.Max(cols.Length, (int)_ID.MAX_RECORD)];
        for (int i = 0; i < e.strCol.Length; ++i)
        {
            e.strCol[i] = i < cells.Length ? cells[i] : string.Empty;
        }
    }

    protected override string KeyOf(Entry e)
    {
        return e.strCol[0].Trim();
    }
}
