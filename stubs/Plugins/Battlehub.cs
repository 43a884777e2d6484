// Stand-in for Battlehub's VirtualizingTreeView UI control: it holds the items, raises ItemExpanding on expand and
// SelectionChanged on selection. Each shown item (the items, and the children of expanded ones) gets a row: an item
// container with a clone of the view's ItemTemplate as its presenter (ItemDataBinding is raised for it) and, when the
// item has children, an "Expander" toggle that expands or collapses it. Rows are kept under Content (else the view).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Battlehub.UIControls
{
    public class VirtualizingTreeViewItemDataBindingArgs : EventArgs
    {
        public object Item { get; set; }
        public GameObject ItemPresenter { get; set; }
        public bool HasChildren { get; set; }
        public bool CanEdit { get; set; }
        public bool CanDrag { get; set; }
        public bool CanDrop { get; set; }
    }

    public class VirtualizingItemExpandingArgs : EventArgs
    {
        public object Item { get; private set; }
        public IEnumerable Children { get; set; }
        public VirtualizingItemExpandingArgs(object item) { Item = item; }
    }

    public class SelectionChangedArgs : EventArgs
    {
        public object[] OldItems { get; private set; }
        public object[] NewItems { get; private set; }
        public SelectionChangedArgs(object[] oldItems, object[] newItems) { OldItems = oldItems; NewItems = newItems; }
    }

    public class VirtualizingTreeView : MonoBehaviour
    {
        object selected;
        public event EventHandler<VirtualizingTreeViewItemDataBindingArgs> ItemDataBinding;
        public event EventHandler<SelectionChangedArgs> SelectionChanged;
        public event EventHandler<VirtualizingItemExpandingArgs> ItemExpanding;

        public bool AutoExpand { get; set; }
        public GameObject ItemTemplate;
        public Transform Content;
        IEnumerable items;
        readonly HashSet<object> expanded = new HashSet<object>();

        public IEnumerable Items { get { return items; } set { items = value; rebuild(); } }

        public object SelectedItem {
            get { return selected; }
            set {
                if (Equals(selected, value)) return;
                var old = selected;
                selected = value;
                SelectionChanged?.Invoke(this, new SelectionChangedArgs(old == null ? new object[0] : new[] { old },
                    value == null ? new object[0] : new[] { value }));
            }
        }

        public void Internal_Expand(object item) {
            ItemExpanding?.Invoke(this, new VirtualizingItemExpandingArgs(item));
            if (item != null && expanded.Add(item)) rebuild();
        }

        public void Collapse(object item) { if (expanded.Remove(item)) rebuild(); }

        void rebuild() {
            var parent = Content != null ? Content : transform;
            for (int i = parent.childCount - 1; i >= 0; i--)
                if (parent.GetChild(i).name == "TreeViewItem") { parent.GetChild(i).gameObject.SetActive(false); Destroy(parent.GetChild(i).gameObject); }
            if (items == null || ItemTemplate == null) return;
            foreach (var item in items) addRow(parent, item, 0);
        }

        void addRow(Transform parent, object item, int indent) {
            var row = new GameObject("TreeViewItem");
            row.AddComponent<RectTransform>();
            row.AddComponent<HorizontalLayoutGroup>().padding.left = 20 * indent;
            row.transform.SetParent(parent, false);
            var presenter = (GameObject)Instantiate(ItemTemplate, row.transform);
            presenter.SetActive(true);
            var args = new VirtualizingTreeViewItemDataBindingArgs { Item = item, ItemPresenter = presenter };
            ItemDataBinding?.Invoke(this, args);
            if (!args.HasChildren) return;
            var expander = new GameObject("Expander");
            expander.AddComponent<RectTransform>();
            expander.transform.SetParent(row.transform, false);
            expander.transform.SetSiblingIndex(0);
            var toggle = expander.AddComponent<Toggle>();
            toggle.isOn = expanded.Contains(item);
            toggle.onValueChanged.AddListener(on => { if (on) Internal_Expand(item); else Collapse(item); });
            if (!expanded.Contains(item)) return;
            var e = new VirtualizingItemExpandingArgs(item);
            ItemExpanding?.Invoke(this, e);
            if (e.Children != null) foreach (var child in e.Children) addRow(parent, child, indent + 1);
        }
    }
}
