/*
 * Shows one Google Drive folder as a browsable, searchable list screen and passes the files the
 * user picks to a callback supplied by the caller. The screen is built from a child list that has
 * already been fetched. createContentList sorts that list by title and wraps each file in a
 * GDriveListItem paired with a false flag; below the root it also puts the current folder first as
 * an up link. Clicking a folder or the up link asks GoogleDriveClient for that folder and then its
 * children, and pushes a new instance of this class with the same settings. Toggling an item on is
 * vetoed for folders and for files whose extension is outside the filter, and create and delete
 * requests simply return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GoogleDrive;
using UC;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RenraVo.SimpleUi.UI;
using System.IO;
using UDB = RenraVo.SimpleUi.UI.Helper.DialogBoxOverlayV2;

namespace UcGoogleDrive.UI
{
    public delegate void GoogleDriveListListener(GoogleDrive.File currentFolder, bool returnedFromChild);

    /// <summary>
    /// Acts as its own CrudListEvents handler, so the list built in createContentList calls back
    /// into the methods in the CRUD Events region.
    /// </summary>
    public class GoogleDriveCRUDList : UiScreen, CrudListEvents<Pair<GDriveListItem, bool>>
    {
        /// <summary>
        /// The folder being shown; its Parents decide whether an up link is added and where that
        /// link leads.
        /// </summary>
        private GoogleDrive.File currentFolder;
        private string notSupportedErrMsg;
        private bool isCreateAllowed;
        private bool isDeleteAllowed;
        private bool allowMultiSelect = true;
        private Func<SimpleUiScreen, IEnumerable<Pair<GDriveListItem, bool>>, bool> onGDItemsSelected;
        /// <summary>
        /// Extensions accepted by onItemToggleRequest; a null or empty set accepts any file.
        /// </summary>
        private HashSet<string> validFileTypeFilter;
        private List<GoogleDrive.File> allItems;
        public GoogleDriveCRUDList(List<GoogleDrive.File> allItems, GoogleDrive.File currentFolder, bool allowMultiSelect, Func<SimpleUiScreen, IEnumerable<Pair<GDriveListItem, bool>>, bool> onItemsSelected, HashSet<string> validFileTypeFilter = null, string notSupportedErrMsg = "")
        {
            this.currentFolder = currentFolder;
            this.allItems = allItems;
            this.onGDItemsSelected = onItemsSelected;
            this.validFileTypeFilter = validFileTypeFilter;
            this.allowMultiSelect = allowMultiSelect;
            this.notSupportedErrMsg = notSupportedErrMsg;
        }
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            createContentList(ui, f, target, allItems);
        }
        private void createContentList(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, List<GoogleDrive.File> allItems)
        {
            // A null child list at the root logs out of Google Drive before closing; any other
            // null input just cancels and closes the screen without building a list.
            if(target == null || allItems == null)
            {
                //invalid items
                if(allItems == null && currentFolder.isRoot())
                {
                    GoogleDriveClient.instance(true).logOutFromGoogleDrive();
                }
                ui.cancelAndCloseScreen();
                
                return;
            }
            // Sorting happens before the up link is inserted, so the link stays on top regardless
            // of the titles.
            var dataList = allItems.OrderBy(x => x.Title).ToList();
            var dataListWrapped = dataList.ConvertAll(x => new Pair<GDriveListItem, bool>(new GDriveListItem(x, x.isRoot()), false));
            if (!currentFolder.isRoot())
            {
                // The current folder itself serves as the up link; onSingleItemClicked sends it to
                // that folder's first parent rather than opening it again.
                dataListWrapped.Insert(0, new Pair<GDriveListItem, bool>(new GDriveListItem(currentFolder, true), false));
            }
            FilterableList<Pair<GDriveListItem, bool>> list = new FilterableList<Pair<GDriveListItem, bool>>(dataListWrapped);
            CrudListFactory.CrudListConfig conf = new CrudListFactory.CrudListConfig(allowMultiSelect, isCreateAllowed, isDeleteAllowed);
            conf.singleSelectFooter = null; conf.multiSelectFooter = null;

            // The header reads Folder '/' at the root and uses the folder title elsewhere, e.g.
            // Folder 'Photos'.
            target.aEx_addChild(CrudListFactory.newCrudList(f, ui, this, list, "Folder '" + (currentFolder.isRoot() ? "/" : currentFolder.Title) + "'",
                conf
                ), false, false);
        }
        private static GameObject getEmptyListText(SimpleUiFactory f)
        {
            GameObject go = f.newText("There are no items to show in this folder", 1f);

            Text tG = go.GetComponent<Text>();
            tG.alignment = TextAnchor.MiddleCenter;
            tG.horizontalOverflow = HorizontalWrapMode.Overflow;

            return go;
        }

        private List<Pair<GDriveListItem, bool>> filterList(List<GoogleDrive.File> unfilteredList, HashSet<string> validFileTypes)
        {
            if (unfilteredList.isNullOrEmpty())
            {
                return new List<Pair<GDriveListItem, bool>>();
            }
            if (validFileTypes != null)
            {
                var filtered = unfilteredList.Where(x => x.IsFolder || (!x.FileExtension.isNullOrEmpty() && validFileTypes.Contains(x.FileExtension.ToLower())));
                if (filtered != null && filtered.Count() > 0)
                {
                    return filtered.ToList().ConvertAll(x => new Pair<GDriveListItem, bool>(new GDriveListItem(x, x.isRoot()), false));
                }
            }
            
            return unfilteredList.ConvertAll(x => new Pair<GDriveListItem, bool>(new GDriveListItem(x, x.isRoot()), false));

        }

        #region CRUD Events
        public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<GDriveListItem, bool>> l)
        {
            return false;
        }

        /// <summary>
        /// The callback's own return value is dropped, and false is returned whatever it says.
        /// </summary>
        public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<GDriveListItem, bool>> selectedItems)
        {
            if(onGDItemsSelected != null)
            {
                onGDItemsSelected(ui, selectedItems);
            }
            return false;
        }

        public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<GDriveListItem, bool>> l, IEnumerable<Pair<GDriveListItem, bool>> itemsToRemove)
        {
            return false;
        }

        /// <summary>
        /// Case-insensitive substring match on the shown title, e.g. "rep" keeps "Report.pdf"; the
        /// up link's title is "...", so it survives only an empty search or one of one to three
        /// dots.
        /// </summary>
        public bool onSearchFilterRequest(Pair<GDriveListItem, bool> elem, string searchString)
        {
            if(searchString.isNullOrEmpty())
            {
                return true;
            }
            return elem.first.getTitle().ToLower().Contains(searchString.ToLower());
        }

        public bool onSingleItemClicked(SimpleUiScreen ui, Pair<GDriveListItem, bool> clickedItem)
        {
            // The target is Parents[0] of the current folder, so the up link climbs one level;
            // when a folder has several parents only the first is followed.
            if (clickedItem.first.isParentFolderLink)
            {
                return showSelectedGDFolder(ui, clickedItem.first.model.Parents[0]);
            }
            else if ( clickedItem.first.model.IsFolder)
            {
                return showSelectedGDFolder(ui, clickedItem.first.model.ID);
            }
            // Plain files fall through to false and open nothing.
            return false;
        }

        private bool showSelectedGDFolder(SimpleUiScreen ui, string showFolderId)
        {
            // The two requests are chained, so the child list is fetched only after the folder
            // itself has arrived, and the new screen gets both.
            GoogleDriveClient.instance(true).getFileFromId(showFolderId, delegate (GoogleDrive.File folder)
            {
                GoogleDriveClient.instance(true).getChildrenListFromID(showFolderId, delegate (List<GoogleDrive.File> allItems)
                {
                    // onItemsSelected here is this screen's method, not the constructor argument,
                    // so a pick made three folders deep is forwarded back through every screen
                    // opened before it until it reaches the first screen's callback.
                    ui.show(new GoogleDriveCRUDList(allItems, folder, allowMultiSelect, onItemsSelected, validFileTypeFilter, notSupportedErrMsg), false);
                });
            });
            //current screen was closed, so return false
            return true;
        }

        public bool onItemToggleRequest(SimpleUiScreen ui, Pair<GDriveListItem, bool> toggeledItem, bool newToggleState)
        {
            // Only switching an item on is checked; switching off is always allowed.
            if (newToggleState)
            {
                if (toggeledItem.first.model.IsFolder)
                {
                    UDB.showInfo("Can't choose a folder", "Please choose a file instead", "OK", () => { });

                    return false;
                }
                else if(!validFileTypeFilter.isNullOrEmpty() && !validFileTypeFilter.ContainsUsingToLower(toggeledItem.first.model.FileExtension))
                {
                    UDB.showInfo("Unsupported type", notSupportedErrMsg, "OK", () => { });

                    return false;
                }
            }
            return true;
        }
        #endregion

    }

    static class GDriveExtensions
    {
        public static bool isRoot(this GoogleDrive.File gdriveFile)
        {
            // A file with null or empty Parents counts as root, which also controls the up link
            // and the header text.
            return gdriveFile.Parents.isNullOrEmpty();
        }

    }

    public class GDriveListItem : CrudListItem
    {
        public GoogleDrive.File model;
        public bool isParentFolderLink;

        string folderIcon = "UcSimpleUi/SimpleUi/Icons/white/ic_folder_white2";
        string parentIcon = "UcSimpleUi/SimpleUi/Icons/white/ic_folder_up_white";
        string fileIcon = "UcSimpleUi/SimpleUi/Icons/white/ic_file_white";
        /// <summary>
        /// isParent selects the up-link title, subtext and icon.
        /// </summary>
        public GDriveListItem(GoogleDrive.File gdriveFile, bool isParent)
        {
            model = gdriveFile;
            isParentFolderLink = isParent;
        }
        /// <summary>
        /// Checks run in the order up link, folder, file, so an up link shows the up icon even
        /// though its model is a folder.
        /// </summary>
        public string getIconPath()
        {
            if(isParentFolderLink)
            {
                return parentIcon;
            }
            if(model.IsFolder)
            {
                return folderIcon;
            }
            return fileIcon;
        }

        public string getSubtext()
        {
            if(isParentFolderLink)
            {
                return "Parent Directory";
            }
            // The short date format follows the current culture.
            return model.ModifiedDate.ToShortDateString();
        }

        public string getTitle()
        {
            if(isParentFolderLink)
            {
                return "...";
            }
            // Path.GetFileName keeps only the part after the last directory separator, e.g.
            // "docs/plan.txt" shows as "plan.txt".
            return Path.GetFileName(model.Title);
        }
    }
}
