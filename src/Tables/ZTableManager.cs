// Stands in for the game's table manager: loads every ZTable* from Resources (format: see ZTable.cs) and answers look-ups.
using System;
using System.Collections.Generic;
using UnityEngine;
using ZMatch3;

/// <summary>
/// One lazily created instance. Tables are kept in _tables by type, so each type has a single
/// loaded table, which a reload replaces.
/// </summary>
public class ZTableManager
{
    static ZTableManager _instance;
    public static ZTableManager Instance { get { return _instance ?? (_instance = new ZTableManager()); } }

    /// <summary>
    /// Sets the load order and the progress steps: with these 14 types, each table adds 1/14.
    /// </summary>
    static readonly Type[] TableTypes =
    {
        typeof(ZTableString), typeof(ZTableGameConfig), typeof(ZTableHouse), typeof(ZTableRoom),
        typeof(ZTableFurnitureGroup), typeof(ZTableFurniture), typeof(ZTableItem), typeof(ZTableBooster),
        typeof(ZTableM3Level), typeof(ZTableM3Goal), typeof(ZTableLevelChest), typeof(ZTableDailyQuest),
        typeof(ZTableQuestActivityReward), typeof(ZTableIapStore),
    };

    readonly Dictionary<Type, ZTableBase> _tables = new Dictionary<Type, ZTableBase>();

    /// <summary>Loads every table at once, reporting progress per table, then finishes the task.</summary>
    public void AddLoadTableTasks(string tablePath, InitTask initTask)
    {
        // Loading is synchronous, so Done is called only after every table has been read.
        ReloadTables(tablePath, initTask);
        initTask.Done();
    }

    public void ReloadTables(string tablePath, InitTask initTask = null)
    {
        for (int i = 0; i < TableTypes.Length; ++i)
        {
            LoadTable(tablePath, TableTypes[i]);
            if (initTask != null)
            {
                // After table i the progress is (i + 1) / count, e.g. the 7th of 14 reports 0.5
                // and the last reports 1.
                initTask.SetProgress((i + 1f) / TableTypes.Length);
            }
        }
        Debug.Log("ZTableManager: " + TableTypes.Length + " tables loaded from " + tablePath);
    }

    void LoadTable(string tablePath, Type type)
    {
        // A new table object per load, so a reload replaces rows rather than merging them. A
        // missing file still stores an empty table, and its look-ups return null.
        var table = (ZTableBase)Activator.CreateInstance(type);
        // The "ZTable" prefix is cut from the class name, so ZTableItem loads from tablePath +
        // "/Item".
        string path = tablePath + "/" + type.Name.Substring("ZTable".Length);
        TextAsset asset = Resources.Load<TextAsset>(path);
        if (asset == null)
        {
            Debug.LogError("table file missing: " + path);
        }
        else
        {
            table.Load(asset.text);
        }
        _tables[type] = table;
    }

    /// <summary>
    /// A type not loaded yet, including one outside TableTypes, gets an empty table that is kept.
    /// Look-ups on it return null rather than failing.
    /// </summary>
    T Table<T>() where T : ZTableBase, new()
    {
        ZTableBase t;
        if (!_tables.TryGetValue(typeof(T), out t))
        {
            _tables[typeof(T)] = t = new T();
        }
        return (T)t;
    }

    public ZTableString GetString() { return Table<ZTableString>(); }
    /// <summary>
    /// Id look-ups go through GetByID, which matches the id's invariant-culture string form and
    /// returns null when nothing matches.
    /// </summary>
    public ZTableString.Entry GetStringByID(string id) { return GetString().GetByID(id); }
    public ZTableGameConfig.Entry GetGameConfigByID(int id) { return Table<ZTableGameConfig>().GetByID(id); }
    public ZTableHouse GetHouse() { return Table<ZTableHouse>(); }
    public ZTableHouse.Entry GetHouseByID(int id) { return GetHouse().GetByID(id); }
    public ZTableRoom GetRoom() { return Table<ZTableRoom>(); }
    public ZTableRoom.Entry GetRoomByID(int id) { return GetRoom().GetByID(id); }
    public ZTableFurnitureGroup GetFurnitureGroup() { return Table<ZTableFurnitureGroup>(); }
    public ZTableFurnitureGroup.Entry GetFurnitureGroupByID(int id) { return GetFurnitureGroup().GetByID(id); }
    public ZTableFurniture.Entry GetFurnitureByID(int id) { return Table<ZTableFurniture>().GetByID(id); }
    public ZTableItem GetItem() { return Table<ZTableItem>(); }
    public ZTableItem.Entry GetItemByID(int id) { return GetItem().GetByID(id); }
    public ZTableBooster GetBooster() { return Table<ZTableBooster>(); }
    public ZTableBooster.Entry GetBoosterByID(string id) { return GetBooster().GetByID(id); }
    public ZTableM3Level.Entry GetM3LevelByID(int id) { return Table<ZTableM3Level>().GetByID(id); }
    /// <summary>
    /// Goals are found by enum member name, e.g. ZLvTarget.Ice looks up "Ice".
    /// </summary>
    public ZTableM3Goal.Entry GetM3GoalByID(ZLvTarget id) { return Table<ZTableM3Goal>().GetByID(id.ToString()); }
    public ZTableLevelChest GetLevelChest() { return Table<ZTableLevelChest>(); }
    public ZTableLevelChest.Entry GetLevelChestByID(int id) { return GetLevelChest().GetByID(id); }
    public ZTableDailyQuest GetDailyQuest() { return Table<ZTableDailyQuest>(); }
    public ZTableDailyQuest.Entry GetDailyQuestByID(int id) { return GetDailyQuest().GetByID(id); }
    public ZTableQuestActivityReward GetQuestActivityReward() { return Table<ZTableQuestActivityReward>(); }
    public ZTableQuestActivityReward.Entry GetQuestActivityRewardByID(int id) { return GetQuestActivityReward().GetByID(id); }
    public ZTableIapStore GetIapStore() { return Table<ZTableIapStore>(); }
}
