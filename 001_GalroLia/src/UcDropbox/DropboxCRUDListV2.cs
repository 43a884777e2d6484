/*
 * Shows one folder of the storage browser as a list screen and handles what the user does with its
 * rows. Each Metadata entry becomes a row paired with a flag that starts false. Inside a
 * subfolder, a parent-link row is added at the top. Clicking the parent link closes this screen.
 * Clicking a folder fetches its contents and shows a new instance with the same settings on top.
 * Clicking a file hands that single file to the selection callback. In multi-select, the toggle
 * handler refuses folders and files whose extension is not allowed.
 */
using UnityEngine;
using System.Collections.Generic;
using UC;
using System;
using Boxit2;
using Boxit2.Responses;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;

namespace UcDropbox {
    public class DropboxCRUDListV2 : UiScreen, CrudListEvents<Pair<DropboxListItemV2, bool>> {
        /// <summary>
        /// Allowed extensions, matched with ContainsUsingToLower; a null or empty set lets every
        /// file type through when toggling.
        /// </summary>
        HashSet<string> fileTypeFilter;
        /// <summary>
        /// Both flags stay false and the add and remove handlers below return false, so the list
        /// offers no editing.
        /// </summary>
        bool isCreateAllowed = false;
        bool isDeleteAllowed = false;
        Func<SimpleUiScreen, IEnumerable<Pair<DropboxListItemV2, bool>>, bool> onDropboxItemsSelected;
        bool allowMultiSelect = true;
        List<Metadata> contents;
        /// <summary>
        /// The folder this screen shows, or null at the top level; it also backs the parent-link
        /// row and the title.
        /// </summary>
        Metadata rootFolder;
        string iconFolderPath, iconfolderUpPath, iconFilePath;
        string notSupportedErrMsg;

        public DropboxCRUDListV2(Metadata rootFolder, List<Metadata> contents, bool allowMultiSelect, string iconfolderUpPath, string iconFolderPath, string iconFilePath,
            Func<SimpleUiScreen, IEnumerable<Pair<DropboxListItemV2, bool>>, bool> onItemsSelected, HashSet<string> fileTypeFilter = null, string notSupportedErrorTex = "") {
            this.contents = contents;
            this.onDropboxItemsSelected = onItemsSelected;
            this.fileTypeFilter = fileTypeFilter;
            this.allowMultiSelect = allowMultiSelect;
            this.rootFolder = rootFolder;
            this.iconfolderUpPath = iconfolderUpPath;
            this.iconFolderPath = iconFolderPath;
            this.iconFilePath = iconFilePath;
            notSupportedErrMsg = notSupportedErrorTex;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            var files = contents.ConvertAll(x => new Pair<DropboxListItemV2, bool>(new DropboxListItemV2(x, iconfolderUpPath, iconFolderPath, iconFilePath), false));
            if (rootFolder != null) {
                // The parent link reuses the current folder's metadata with the flag set to true
                // and goes in at index 0 so it is listed first.
                files.Insert(0, new Pair<DropboxListItemV2, bool>(new DropboxListItemV2(rootFolder, iconfolderUpPath, iconFolderPath, iconFilePath, true), false));
            }
            // Only the current folder's name is shown, not its full path; for example, a subfolder
            // named "Photos" is titled "/Photos".
            string title = rootFolder == null ? "/" : "/" + rootFolder.name;
            var crudListConfig = new CrudListFactory.CrudListConfig(allowMultiSelect, isCreateAllowed, isDeleteAllowed);
            crudListConfig.singleSelectFooter = null;
            crudListConfig.multiSelectFooter = null;
            target.aEx_addChild(CrudListFactory.newCrudList(f, ui, this, new FilterableList<Pair<DropboxListItemV2, bool>>(files), title, crudListConfig));
        }

        public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<DropboxListItemV2, bool>> l) {
            return false;
        }

        public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<DropboxListItemV2, bool>> l, IEnumerable<Pair<DropboxListItemV2, bool>> itemsToRemove) {
            return false;
        }

        /// <summary>
        /// Returns false when no selection callback was given.
        /// </summary>
        public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<DropboxListItemV2, bool>> selectedItems) {
            return onDropboxItemsSelected != null ? onDropboxItemsSelected(ui, selectedItems) : false;
        }

        public bool onSingleItemClicked(SimpleUiScreen ui, Pair<DropboxListItemV2, bool> clickedItem) {
            // This check must come before the folder check, because the parent-link row carries
            // the metadata of a folder that showDbFolder opened.
            if (clickedItem.first.isParentFolderLink) {
                return ui.saveAndCloseScreen();
            }
            if (clickedItem.first.isFolder()) {
                return showDbFolder(ui, clickedItem.first.metaData);
            }
            // The type filter is applied only in onItemToggleRequest, not to this single-click
            // path.
            if (!clickedItem.first.isFolder()) {
                List<Pair<DropboxListItemV2, bool>> pickedFiles = new List<Pair<DropboxListItemV2, bool>>();
                pickedFiles.Add(clickedItem);
                return onDropboxItemsSelected(ui, pickedFiles);
            }
            return false;
        }

        /// <summary>
        /// Every element matches, so search text never narrows the list.
        /// </summary>
        public bool onSearchFilterRequest(Pair<DropboxListItemV2, bool> elem, string searchString) {
            //ignored
            return true;
        }

        /// <summary>
        /// Returns true at once; the new screen appears only once the listing arrives and carries
        /// over every setting, so nested screens behave the same.
        /// </summary>
        bool showDbFolder(SimpleUiScreen ui, Metadata parentFolder) {
            DropBoxClientV2.GetFolderList(parentFolder, (contents) => {
                        ui.show(new DropboxCRUDListV2(parentFolder, contents, allowMultiSelect, iconfolderUpPath, iconFolderPath, iconFilePath, onDropboxItemsSelected, fileTypeFilter,notSupportedErrMsg));
            });
            return true;
        }

        /// <summary>
        /// Only switching a row on is checked, and unchecking is always allowed. Returning false
        /// refuses the toggle. For example, with a filter that holds only "png", a file named
        /// "a.jpg" has an extension that is not in the set, so a notice appears and false is
        /// returned.
        /// </summary>
        public bool onItemToggleRequest(SimpleUiScreen ui, Pair<DropboxListItemV2, bool> toggeledItem, bool newToggleState) {
            if (newToggleState) {
                /* Checks if it's the right type of file and folder. Make sure the checking for folder is the first check as there will be not extension */
                if (toggeledItem.first.isFolder()) {
                    RenraVo.SimpleUi.UI.Helper.DialogBoxOverlayV2.showInfo("Can't import a folder", "Please choose a file instead", "OK", () => { newToggleState = false; });
                    return false;
                } else if (!fileTypeFilter.isNullOrEmpty() && !fileTypeFilter.ContainsUsingToLower(new FileX(toggeledItem.first.metaData.path_lower).extension)) {
                    RenraVo.SimpleUi.UI.Helper.DialogBoxOverlayV2.showInfo("Unsupported type", notSupportedErrMsg, "OK", () => { newToggleState = false; });
                    return false;
                }
            }
            return true;
        }
    }
}
