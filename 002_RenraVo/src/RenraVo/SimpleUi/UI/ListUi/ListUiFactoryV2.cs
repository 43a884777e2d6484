/*
 * Fills a PooledScrollRectV2 with one item view (a V, i.e. a ListUiItem<T>) per visible item of a
 * FilterableList, built on the next frame or on the first refresh of the list. Each V stays paired
 * with the GameObject it created; when the list is refreshed the pairs are reused (setupUi gets the
 * old object) and surplus ones are hidden. While the user scrolls, items.onNowScrollingUp/Down are
 * raised when the scroll direction changes.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI.ListUi {
    public static class ListUiFactoryV2 {
        public static void createPooledListUi<T, V>(FilterableList<T> items, SimpleUiScreen ui, SimpleUiFactory f, PooledScrollRectV2 scrollRect) where V : ListUiItem<T> {
            GameObject content = scrollRect.content != null ? scrollRect.content.gameObject : scrollRect.gameObject;
            var pool = new List<Pair<V, GameObject>>();
            bool built = false;

            Action<int> rebuild = indexToScrollTo => {
                built = true;
                int i = 0;
                foreach (T item in items) {
                    if (i >= pool.Count) pool.Add(new Pair<V, GameObject>((V) Activator.CreateInstance(typeof(V), true), null));
                    var view = pool[i];
                    GameObject go = view.first.setupUi(view.second, ui, f, item);
                    if (go != null && go != view.second) {
                        if (view.second != null) view.second.aEx_destroy();
                        content.aEx_addChild(go);
                        view.setSecond(go);
                    }
                    if (go == null) continue;
                    go.aEx_SetActive(true);
                    go.transform.SetSiblingIndex(i++);
                }
                for (; i < pool.Count; i++) pool[i].second.aEx_SetActive(false);
                if (indexToScrollTo >= 0 && items.Count > 1) {
                    scrollRect.verticalNormalizedPosition = 1 - Mathf.Clamp01(indexToScrollTo / (float) (items.Count - 1));
                }
            };
            items.addRefreshRequestListener((list, indexToScrollTo, filterChanged) => {
                // a hidden list (its screen is not the current one) is rebuilt when its screen refreshes it on showing
                if (scrollRect != null && scrollRect.gameObject.activeInHierarchy) rebuild(indexToScrollTo);
            });
            //first build after the caller finished its setup (unless a refresh of the list came first)
            scrollRect.gameObject.execOnNextFrame(() => { if (!built) rebuild(-1); });

            float lastY = scrollRect.verticalNormalizedPosition;
            int lastDirection = 0;
            scrollRect.onValueChanged.AddListener(pos => {
                int direction = Math.Sign(pos.y - lastY);
                lastY = pos.y;
                if (direction == 0 || direction == lastDirection) return;
                lastDirection = direction;
                if (direction > 0) items.onNowScrollingUp.InvokeIfNotNull();
                else items.onNowScrollingDown.InvokeIfNotNull();
            });
        }
    }
}
