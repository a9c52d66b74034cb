using System;
using System.Collections.Generic;

namespace ZMatch3
{
    public struct ZCoordinate
    {
        public int x;
        public int y;

        public ZCoordinate(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public enum ZErasePlayMode
    {
        NORMAL,
        BOARD_BLOCKER,
        COIN,
    }

    /// <summary>Level goals; the names are the goal names in the level files and the M3Goal table's ids.</summary>
    public enum ZLvTarget
    {
        Red,
        Blue,
        Green,
        Yellow,
        Purple,
        Box,
        Ice,
    }

    [Serializable]
    public class ZEraseMapTarget
    {
        public string name;
        public int count;
    }

    /// <summary>
    /// One level map file (Resources/Levels/&lt;name&gt;.json), read with JsonUtility (mode as a number):
    /// {"mode":0,"targets":[{"name":"Red","count":20}]}; the dialog sets limit.
    /// </summary>
    [Serializable]
    public class ZEraseMapData
    {
        public ZErasePlayMode mode;
        public int limit;
        public List<ZEraseMapTarget> targets = new List<ZEraseMapTarget>();

        /// <summary>A map without a target list gets an empty one.</summary>
        public void VersionFix()
        {
            if (targets == null)
                targets = new List<ZEraseMapTarget>();
        }

        public bool IsCoinLevel()
        {
            return mode == ZErasePlayMode.COIN;
        }
    }
}
