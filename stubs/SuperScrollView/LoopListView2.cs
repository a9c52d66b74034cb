// Stand-in for SuperScrollView's LoopListView2/LoopListViewItem2: every row is shown (no virtualization).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SuperScrollView
{
    public class LoopListView2 : MonoBehaviour
    {
        /// <summary>Item templates, found by object name; else a descendant of this object with that name.</summary>
        [SerializeField] List<GameObject> itemPrefabs = new List<GameObject>();
        /// <summary>Parent of the rows (this object's transform when unset).</summary>
        [SerializeField] Transform content;

        readonly List<LoopListViewItem2> items = new List<LoopListViewItem2>();
        Func<LoopListView2, int, LoopListViewItem2> onGetItemByIndex;
        LoopListViewItem2 reusable;

        public void InitListView(int itemTotalCount, Func<LoopListView2, int, LoopListViewItem2> onGetItemByIndex)
        {
            foreach (var it in items) if (it != null) Destroy(it.gameObject);
            items.Clear();
            this.onGetItemByIndex = onGetItemByIndex;
            for (int i = 0; i < itemTotalCount; i++) items.Add(null);
            RefreshAllShownItem();
        }

        /// <summary>Asks the callback again for every row; a row of the same template is handed back to it.</summary>
        public void RefreshAllShownItem()
        {
            for (int i = 0; i < items.Count; i++)
            {
                var old = reusable = items[i];
                LoopListViewItem2 it;
                try { it = onGetItemByIndex(this, i); }
                finally { reusable = null; }
                // A row the callback did not hand back is destroyed here, whereas SuperScrollView
                // returns it to a pool kept for each template.
                if (old != null && old != it) Destroy(old.gameObject);
                if (it != null)
                {
                    it.ItemIndex = i;
                    it.transform.SetSiblingIndex(it.transform.parent.childCount - 1);
                }
                items[i] = it;
            }
        }

        public LoopListViewItem2 NewListViewItem(string itemPrefabName)
        {
            if (reusable != null && reusable.ItemPrefabName == itemPrefabName)
            {
                var r = reusable;
                reusable = null;
                return r;
            }
            // Templates are also looked up by name among this object's descendants;
            // SuperScrollView only uses its registered prefab list.
            var tpl = itemPrefabs.Find(p => p != null && p.name == itemPrefabName) ?? FindTemplate(transform, itemPrefabName);
            if (tpl == null)
            {
                Debug.LogError("LoopListView2: no item template " + itemPrefabName);
                return null;
            }
            var go = Instantiate(tpl, content != null ? content : transform);
            go.name = itemPrefabName;
            go.SetActive(true);
            var item = go.GetComponent<LoopListViewItem2>() ?? go.AddComponent<LoopListViewItem2>();
            item.ItemPrefabName = itemPrefabName;
            item.ParentListView = this;
            return item;
        }

        GameObject FindTemplate(Transform t, string name)
        {
            foreach (Transform c in t)
            {
                var row = c.GetComponent<LoopListViewItem2>();
                if (row != null && row.ParentListView == this) continue;
                if (c.name == name) return c.gameObject;
                var r = FindTemplate(c, name);
                if (r != null) return r;
            }
            return null;
        }
    }

    public class LoopListViewItem2 : MonoBehaviour
    {
        public int ItemIndex { get; set; } = -1;
        public string ItemPrefabName { get; set; }
        public LoopListView2 ParentListView { get; set; }
    }
}
