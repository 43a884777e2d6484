/*
 * Shows the visible items of a FilterableList as one new V (ListUiItem<T>) view each below container;
 * on every refresh of the list (or new filter) the views are destroyed and built again.
 */
using UnityEngine;

namespace RenraVo.SimpleUi.UI.ListUi {
    public static class NonPooledFilterableListUi {
        public static void createNonPooledListUi<T, V>(FilterableList<T> items, SimpleUiScreen ui, SimpleUiFactory f, GameObject container) where V : ListUiItem<T>, new() {
            System.Action rebuild = () => {
                container.aEx_destroyAllChildren();
                foreach (T item in items) {
                    GameObject go = new V().setupUi(null, ui, f, item);
                    if (go != null) container.aEx_addChild(go);
                }
            };
            items.addRefreshRequestListener((list, indexToScrollTo, filterChanged) => {
                if (container != null) rebuild();
            });
            rebuild();
        }
    }
}
