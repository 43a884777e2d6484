// Stand-in for Battlehub's VirtualizingTreeView UI control: it holds the items, raises ItemExpanding on expand and
// SelectionChanged on selection; no item presenters are built (nothing is drawn), so ItemDataBinding is not raised.
using System;
using System.Collections;
using UnityEngine;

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
        public IEnumerable Items { get; set; }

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

        public void Internal_Expand(object item) { ItemExpanding?.Invoke(this, new VirtualizingItemExpandingArgs(item)); }
    }
}
