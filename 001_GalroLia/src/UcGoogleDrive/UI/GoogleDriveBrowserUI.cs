/*
 * Builds a browsing screen for one drive folder: createUi draws a header and a waiting caption,
 * then on the next update asks the drive client for the folder's children and passes them to
 * createContentList. That method keeps folders, filters files by extension, prepends a parent link
 * when not at the root, and shows the entries as GoogleDriveItem models drawn by GoogleDriveItemUi
 * rows. Clicking a folder or the parent link fetches that folder by ID and pushes a new screen of
 * this type with the same callback and filter. Clicking a file hands it and the screen to the
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GoogleDriveIOS;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using Path = System.IO.Path;
using ListUi = RenraVo.SimpleUi.UI.ListUi;
namespace UcGoogleDrive.UI
{
    
    public class GoogleDriveBrowserUI : UiScreen
    {
        private GoogleDrive.File currentFolder;
        private Action<GoogleDrive.File, SimpleUiScreen> onImgSelected;
        private Sprite fileIcon;
        private Sprite folderIcon;
        private Sprite parentIcon;
        private bool isRoot;
        /// <summary>
        /// Allowed file extensions; null shows every file, and folders pass whatever it holds.
        /// </summary>
        private HashSet<string> fileTypeFilter;
        private int textCaptionSize = 20;
        /// <summary>
        /// Set in createUi and hidden in createContentList, so createUi must run before any listing
        /// arrives.
        /// </summary>
        private GameObject pleaseWaitGO;
        
        /// <summary>
        /// Only stores settings and loads the three row icons; nothing is fetched until createUi.
        /// isRoot picks both the fetch call and whether a parent link is shown.
        /// </summary>
        public GoogleDriveBrowserUI(GoogleDrive.File currentFolder, Action<GoogleDrive.File, SimpleUiScreen> onImgSelected, bool isRoot = false, HashSet<string> validFileTypeFilter = null)
        {
            this.currentFolder = currentFolder;
            this.onImgSelected = onImgSelected;
            folderIcon = IO.loadAsset<Sprite>("UcSimpleUi/SimpleUi/Icons/white/ic_folder_white2");
            parentIcon = IO.loadAsset<Sprite>("UcSimpleUi/SimpleUi/Icons/white/ic_folder_up_white");
            fileIcon = IO.loadAsset<Sprite>("UcSimpleUi/SimpleUi/Icons/white/ic_file_white");
            this.isRoot = isRoot;
            this.fileTypeFilter = validFileTypeFilter; 
        }
        
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var header = f.newActionbar(ui, "Folder '/" + currentFolder.Title + "'", TextAnchor.MiddleLeft);
            var mainGo = f.newDefaultVerticalContainer(target);
            mainGo.aEx_addChild(header);
            mainGo.aEx_addChild(f.newPlaceholder());

            pleaseWaitGO = f.newTextCaption("Loading list, please wait...");
            mainGo.aEx_addChild(pleaseWaitGO);
            // Deferring the fetch lets the header and waiting caption appear first. The reply can
            // come after the screen is gone, so createContentList checks target for null before
            // using it.
            MonoCommandFactory.execOnNextUpdate(target, () =>
            {
                if (isRoot)
                {
                    // At the root the listing is fetched by the literal ID root instead of from
                    // currentFolder.
                    GoogleDriveClient.instance().getChildrenListFromID("root", (List<GoogleDrive.File> allItems) =>
                    {
                        createContentList(ui, f, target, allItems, header);
                    });
                }
                else
                {
                    GoogleDriveClient.instance().getItemsList(currentFolder,
                    (List<GoogleDrive.File> allItems) =>
                        {
                            createContentList(ui, f, target, allItems, header);
                        }
                    );
                }
            });
        }
        
        /// <summary>
        /// Returns the input list itself when either argument is null, otherwise a new list of
        /// folders plus files whose extension passes ContainsUsingToLower. For example, with filter
        /// {png}, a folder, a.png and b.txt give the folder and a.png.
        /// </summary>
        private List<GoogleDrive.File> filterList(List<GoogleDrive.File> unfilteredList, HashSet<string> filterTypes)
        {
            if (unfilteredList != null && filterTypes != null)
                return unfilteredList.Where(x =>
                {
                    return x.IsFolder || filterTypes.ContainsUsingToLower(x.FileExtension);
                }).ToList();
            return unfilteredList;
        }
        
        private void createContentList(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, List<GoogleDrive.File> allItems, GameObject header)
        {
            // A null list is how a failed fetch arrives, and a null target means the screen is
            // gone. Both close the screen, and a failed root listing also logs out of the drive.
            if (target == null || allItems == null)
            {
                if (allItems == null && isRoot)
                {
                    GoogleDriveClient.instance().logOutFromGoogleDrive();
                }
                ui.cancelAndCloseScreen();
                return;
            }
            pleaseWaitGO.aEx_SetActive(false);
                
            // Each entry keeps a reference to this screen so its row can reach the icons, the
            // callback and the filter.
            var itemList = filterList(allItems, fileTypeFilter).ConvertAll(x => (new GoogleDriveItem(this, x)));
            if (!isRoot)
            {
                // The parent link wraps currentFolder itself, and a click on it follows that
                // folder's first parent.
                itemList.Insert(0, new GoogleDriveItem(this, currentFolder, true));
            }
            target.aEx_addChild(f.createListUi<GoogleDriveItem, GoogleDriveItemUi>(ui, itemList, header));
        }
        
        /// <summary>
        /// Row model pairing a drive file with the browser screen; icon and text checks go parent
        /// flag first, then folder, then file.
        /// </summary>
        private class GoogleDriveItem
        {
            private GoogleDriveBrowserUI gdBrowserListUi;
            private GoogleDrive.File _data;
            private bool _isParent;
    
            public GoogleDriveItem(GoogleDriveBrowserUI dbListUi, GoogleDrive.File data, bool isParent = false)
            {
                _data = data;
                _isParent = isParent;
                gdBrowserListUi = dbListUi;
            }
            
            public GoogleDrive.File model => _data;
            
            public bool isParentFolderLink
            {
                get { return _isParent; }
                set { _isParent = value; }
            }
            
            internal Sprite getIcon()
            {
                if (_isParent)
                {
                    return gdBrowserListUi.parentIcon;
                }
                else if (model.IsFolder)
                {
                    return gdBrowserListUi.folderIcon;
                }
                return gdBrowserListUi.fileIcon;
            }
            
            internal string getMainText()
            {
                // The parent link shows fixed text instead of the folder's own title and date.
                if (isParentFolderLink) return "...";
                return Path.GetFileName(model.Title);
            }

            internal string getSubText()
            {
                if (isParentFolderLink) return "Parent Directory";
                return model.ModifiedDate.ToShortDateString();
            }
    
            /// <summary>
            /// Returns false only when the parent link has no parent to open. Folder clicks return
            /// true at once, although the folder loads later in a callback.
            /// </summary>
            public bool onClick(SimpleUiScreen ui)
            {
                if (isParentFolderLink)
                {
                    if (model.Parents == null || model.Parents.Count == 0)
                    {
                        SimpleUi.UI.Toast.show("Parent folder doesn't exist!", 16, 1.5f);
                        return false;
                    }
                    else
                    {
                        // Only the first parent is followed when a folder has several.
                        return showSelectedGDFolder(ui, model.Parents[0]);
                    } 
                }
                else if (model.IsFolder)
                {
                    return showSelectedGDFolder(ui, model.ID);
                }
                else
                {
                    gdBrowserListUi.onImgSelected(model, ui);
                    return true;
                }
            }
            
            private bool showSelectedGDFolder(SimpleUiScreen ui, string showFolderId)
            {
                GoogleDriveClient.instance().getFileFromId(showFolderId, (GoogleDrive.File folder) =>
                {
                    if (folder == null)
                    {
                        SimpleUi.UI.Toast.show("Folder could not be loaded!", 16, 1.5f);
                        return;
                    }
                    // The new screen counts as root when the fetched folder has no parents, so it
                    // lists by the root ID and shows no parent link.
                    ui.show(new GoogleDriveBrowserUI(folder, gdBrowserListUi.onImgSelected, folder.Parents.Count == 0 ? true : false, gdBrowserListUi.fileTypeFilter));
                });   
                return true;
            }
        }
        
        /// <summary>
        /// Row view built once and then reused for other items; the image, texts and button are
        /// cached on the first build so later calls only swap values.
        /// </summary>
        private class GoogleDriveItemUi : ListUi.ListUiItem<GoogleDriveItem>
        {
            private GameObject imageGo; private Image image;
            private GoogleDriveBrowserUI list;
            private GameObject mainTextGo; private GameObject subTextGo;
            private Text mainText; private Text subText;
            private Button button;

            public UnityEngine.GameObject setupUi(UnityEngine.GameObject obj, SimpleUiScreen ui, SimpleUiFactory f, GoogleDriveItem item)
            {
                if (list == null)
                {
                    // The owning browser is looked up once, for its caption size.
                    list = ui.getCurrentUiModifier<GoogleDriveBrowserUI>();
                }
                    
                var icon = item.getIcon();
                if (obj == null)
                {
                    obj = f.newHorizontalPanel();
                    imageGo = obj.aEx_addChild(f.newImage(icon));
                    image = imageGo.GetComponent<Image>();
                    mainTextGo = obj.aEx_addChild(f.newTextCaption(item.getMainText(), list.textCaptionSize, TextAnchor.MiddleLeft));
                    subTextGo = mainTextGo.aEx_addChild(f.newText(item.getSubText()));
                    mainText = mainTextGo.GetComponentInChildren<Text>();
                    subText = subTextGo.GetComponent<Text>();
                    // The subtitle takes the caption's color so both lines match.
                    subText.color = mainText.color;
                    obj.aEx_GetOrAddComponent<Image>();
                    obj.aEx_GetOrAddComponent<RectMask2D>();
                    button = f.setOnClick(obj, (GameObject a) => { item.onClick(ui); }, true);
                }
                else
                {
                    image.sprite = icon;
                    mainText.text = item.getMainText();
                    subText.text = item.getSubText();
                    // Clearing listeners first keeps a reused row from also firing clicks for the
                    // item it showed before.
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => item.onClick(ui));
                }
                return obj;
            }
        }
    }
}
