/*
 * The items of a list UI plus the filter that decides which of them are visible. Enumeration,
 * Count and get(i) see only the visible items; Add, Insert, Remove, Replace, Sort and Clear change
 * the full list and filter again (Remove also refreshes). refreshList tells the list UIs (refresh listeners) to rebuild;
 * the list UI raises onNowScrollingUp/Down while the user scrolls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RenraVo.SimpleUi.UI.ListUi
{
    public class FilterableList<T> : IEnumerable<T>
    {
        private readonly List<T> allItems;
        private List<T> visibleItems;
        private Func<T, bool> filter;
        private readonly List<Action<FilterableList<T>, int, bool>> refreshListeners = new List<Action<FilterableList<T>, int, bool>>();

        public Action onNowScrollingUp;
        public Action onNowScrollingDown;

        public FilterableList(List<T> items)
        {
            allItems = items != null ? new List<T>(items) : new List<T>();
            applyFilter();
        }

        private void applyFilter()
        {
            visibleItems = filter == null ? new List<T>(allItems) : allItems.Where(filter).ToList();
        }

        public int Count {
            get { return visibleItems.Count; }
        }

        public T get(int index)
        {
            return visibleItems[index];
        }

        public void Add(T item)
        {
            allItems.Add(item);
            applyFilter();
        }

        public void Insert(int index, T item, bool refresh)
        {
            allItems.Insert(Math.Max(0, Math.Min(index, allItems.Count)), item);
            applyFilter();
            if (refresh) {
                refreshList();
            }
        }

        public bool Remove(T item)
        {
            bool removed = allItems.Remove(item);
            applyFilter();
            if (removed) {
                refreshList(); // the list UIs drop the removed item
            }
            return removed;
        }

        public bool Replace(T oldItem, T newItem)
        {
            int index = allItems.IndexOf(oldItem);
            if (index < 0) {
                return false;
            }
            allItems[index] = newItem;
            applyFilter();
            return true;
        }

        public void Clear()
        {
            allItems.Clear();
            applyFilter();
        }

        public void Sort(Comparison<T> comparison)
        {
            allItems.Sort(comparison);
            applyFilter();
        }

        /// <summary> Returns the result of the refresh that the new filter triggers. </summary>
        public bool setFilter(Func<T, bool> filter)
        {
            this.filter = filter;
            applyFilter();
            return refreshList(-1, true);
        }

        public IEnumerable<T> Filter(Func<T, bool> predicate)
        {
            return visibleItems.Where(predicate);
        }

        public bool AnyIncludingFilterObject(Func<T, bool> predicate)
        {
            return allItems.Any(predicate);
        }

        public void addRefreshRequestListener(Action<FilterableList<T>, int, bool> listener)
        {
            refreshListeners.Add(listener);
        }

        /// <summary>
        /// Listeners get the list, the index to scroll to (-1 = keep position) and whether the
        /// filter changed. Returns true if at least one listener was told.
        /// </summary>
        public bool refreshList(int indexToScrollTo = -1)
        {
            return refreshList(indexToScrollTo, false);
        }

        private bool refreshList(int indexToScrollTo, bool filterChanged)
        {
            applyFilter();
            foreach (var listener in refreshListeners.ToList()) {
                listener(this, indexToScrollTo, filterChanged);
            }
            return refreshListeners.Count > 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return visibleItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
