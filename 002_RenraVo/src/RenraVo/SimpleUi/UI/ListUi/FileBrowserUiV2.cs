/*
 * A CRUD list over a folder tree (see CrudListFactory): shows the children of root that the allowed
 * extensions let through, opens a folder on click (if config.mayBrowse; back goes up again), adds
 * a folder / deletes the selected entries when the config allows it, and hands the selection to
 * onItemsSelected (its result is returned). With single selection a click on a file selects it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace RenraVo.SimpleUi.UI.ListUi {
    public class FileBrowserUiV2<T> : UiScreen, CrudListEvents<Pair<IFileItem, bool>> where T : IFileItem {
        readonly CrudListFactory.CrudListConfig config;
        readonly HashSet<string> allowedExtensions;
        readonly Func<SimpleUiScreen, IEnumerable<Pair<IFileItem, bool>>, bool> onItemsSelectedCallback;
        readonly Action<CrudListFactory.CrudListConfig, int> onSelectionCountChanged;
        readonly List<IFileItem> folderStack = new List<IFileItem>();
        readonly FilterableList<Pair<IFileItem, bool>> items = new FilterableList<Pair<IFileItem, bool>>(null);
        bool selectionDone;

        public FileBrowserUiV2(T root, CrudListFactory.CrudListConfig config, HashSet<string> allowedExtensions,
                               Func<SimpleUiScreen, IEnumerable<Pair<IFileItem, bool>>, bool> onItemsSelected,
                               Action<CrudListFactory.CrudListConfig, int> onSelectionCountChanged = null) {
            folderStack.Add(root);
            this.config = config ?? new CrudListFactory.CrudListConfig(false, false, false);
            this.allowedExtensions = allowedExtensions;
            this.onItemsSelectedCallback = onItemsSelected;
            this.onSelectionCountChanged = onSelectionCountChanged;
        }

        IFileItem currentFolder { get { return folderStack[folderStack.Count - 1]; } }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            loadFolder(currentFolder);
            var list = target.aEx_addChild(f.newCrudList(ui, this, items, currentFolder.getTitle(), config));
            list.aEx_GetOrAddComponent<OnCancelListener>().onCancel = () => {
                if (selectionDone || folderStack.Count <= 1) return true;
                folderStack.RemoveAt(folderStack.Count - 1);
                loadFolder(currentFolder);
                return false;
            };
        }

        void loadFolder(IFileItem folder) {
            items.Clear();
            foreach (var child in folder.getAllChildren()) items.Add(child);
            items.refreshList(0);
            onSelectionCountChanged.InvokeIfNotNull(config, 0);
        }

        static bool isFolder(IFileItem item) {
            return item is FileX file && file.isDirectory();
        }

        public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<IFileItem, bool>> l) {
            if (!config.mayCreateNewFolder && !config.mayCreateNewFile) return true;
            if (currentFolder.createNewChild(ui)) loadFolder(currentFolder);
            return true;
        }

        public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<IFileItem, bool>> l, IEnumerable<Pair<IFileItem, bool>> itemsToRemove) {
            return currentFolder.removeChildren(ui, l, itemsToRemove);
        }

        public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<IFileItem, bool>> selectedItems) {
            var selection = selectedItems.ToList();
            if (selection.Count == 0) return false;
            selectionDone = true;
            try {
                return onItemsSelectedCallback == null || onItemsSelectedCallback(ui, selection);
            } finally {
                selectionDone = false;
            }
        }

        public bool onItemToggleRequest(SimpleUiScreen ui, Pair<IFileItem, bool> toggeledItem, bool newToggleState) {
            if (isFolder(toggeledItem.first)) return false;
            int selected = items.Filter(p => p.second && p != toggeledItem).Count() + (newToggleState ? 1 : 0);
            onSelectionCountChanged.InvokeIfNotNull(config, selected);
            return true;
        }

        public bool onSingleItemClicked(SimpleUiScreen ui, Pair<IFileItem, bool> clickedItem) {
            if (isFolder(clickedItem.first)) {
                if (config.mayBrowse) {
                    folderStack.Add(clickedItem.first);
                    loadFolder(clickedItem.first);
                }
                return true;
            }
            if (!config.allowMultiSelect) {
                onItemsSelected(ui, new[] { clickedItem });
                return true;
            }
            return false;
        }

        public bool onSearchFilterRequest(Pair<IFileItem, bool> elem, string searchString) {
            if (!elem.first.isAllowedInFileList(allowedExtensions)) return false;
            return searchString == null || elem.first.getTitle().ToLower().Contains(searchString);
        }
    }
}
