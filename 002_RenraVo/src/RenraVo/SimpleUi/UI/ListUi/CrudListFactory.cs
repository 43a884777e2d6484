/*
 * Builds an editable list screen where each entry is a pair of an item and its checked flag, and
 * connects it to a CrudListEvents controller. The controller decides on additions, removals, check
 * changes, clicks and search filtering. newCrudList fills in any missing header and footers and
 * adds a select-all checkbox, add, delete and confirm buttons, and a search button. It stores the
 * controller, config and its toggle and delete callbacks as user values on the current ui panel,
 * and CrudItemUi rows read them back while they build themselves. Selection state lives only in
 * each pair's second value. Counting the checked pairs decides which of the three footers is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MaterialUI;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace RenraVo.SimpleUi.UI.ListUi {

    /** Used to automatically create a list with default CRUD functionality.
     *  The list may not necessary refer to a database table, any list can be edited in this manner **/
    public static class CrudListFactory {

        //Stored as user values in the topmost panel of the current ui
        private const string KEY_CRUD_LIST_CONFIG = "CrudListConfig";
        /// <summary>
        /// Key for the controller; CrudItemUi.getCrudListEventListener reads it back with the same
        /// generic pair type.
        /// </summary>
        private const string KEY_CRUD_EVENTS_LISTENER = "CrudListEvents";
        /// <summary>
        /// Key for the callback that rows run after the controller accepted a check change and the
        /// pair was updated.
        /// </summary>
        private const string KEY_ON_ITEM_TOGGELED_ACTION = "OnItemClickedAction";
        /// <summary>
        /// Key for the delete callback that a row's trash icon calls with its own pair.
        /// </summary>
        private const string KEY_ON_ITEM_DELETED_ACTION = "OnItemDeletedAction";



        /// <summary>
        /// Settings plus the header and footer objects of one list. newCrudList replaces null
        /// header or footers with defaults and assigns triggerItemsSelected, so the instance is
        /// changed while the list is built.
        /// </summary>
        public class CrudListConfig {
            public bool enableInstantSelection;

            internal string deleteBtnIcon = "RenraVo/SimpleUi/Icons/white/toolbar/can";
            public string deleteBtnText = "Delete";
            public string confBtnIcon = "RenraVo/SimpleUi/Icons/white/toolbar/25643";
            public string confBtnText = "Select";
            public string addButtonIcon = "RenraVo/SimpleUi/Icons/white/toolbar/ic_add_white_48dp";
            public string addButtonText = "Add";
            /// <summary>
            /// Passed as the scale to every icon button that this factory and the config helpers
            /// create.
            /// </summary>
            public float scaleFactor = 0.6f;
            public bool allowMultiSelect = true;
            public bool allowCreate = true;
            public bool allowDelete = true;
            public bool showBackButton = true;

            /// <summary>
            /// A null header or footer makes newCrudList build a default one and store it back
            /// here.
            /// </summary>
            public GameObject header;
            public GameObject nonSelectFooter;
            public GameObject singleSelectFooter;
            public GameObject multiSelectFooter;
            /// <summary>
            /// Run at the end of every row setup with the item, its title Text, its subtext Text
            /// and its icon Image; the last two are null when the row was first built for an item
            /// without a subtext or icon path.
            /// </summary>
            public Action<CrudListItem, Text, Text, Image> onUiForItemUpdated;
            /// <summary>
            /// Set by newCrudList; calling it sends the currently checked pairs to
            /// controller.onItemsSelected.
            /// </summary>
            public Action triggerItemsSelected;



            /// <summary>
            /// Sets only the three flags; every other setting keeps its field default.
            /// </summary>
            public CrudListConfig(bool allowMultiSelect, bool allowCreate, bool allowDelete) {
                this.allowMultiSelect = allowMultiSelect;
                this.allowCreate = allowCreate;
                this.allowDelete = allowDelete;
            }

            //for file lists (FileBrowserUiV2): open folders, create new folders/files
            public bool mayBrowse = true;
            public bool mayCreateNewFolder = true;
            public bool mayCreateNewFile = true;
            public bool shouldShowCreateButton { get { return allowCreate; } set { allowCreate = value; } }
            public bool shouldShowDeleteButton { get { return allowDelete; } set { allowDelete = value; } }
            public bool shouldShowRenameButton;

            //all named/optional variant (older callers); this list UI has no context menu, reordering or swipe, so those flags are ignored
            public CrudListConfig(bool? allowMultiSelect = null, bool isCreateAllowed = true, bool isDeleteAllowed = true, bool mayBrowse = true, bool mayCreateNewFolder = true,
                                  bool mayCreateNewFile = true, bool allowContextMenu = false, bool allowReordering = false, bool allowSwipe = false)
                : this(allowMultiSelect ?? true, isCreateAllowed, isDeleteAllowed) {
                // The chained constructor already turned a null allowMultiSelect into true, so
                // only the file-browsing flags are left to copy.
                this.mayBrowse = mayBrowse;
                this.mayCreateNewFolder = mayCreateNewFolder;
                this.mayCreateNewFile = mayCreateNewFile;
            }

            /// <summary>
            /// A footer that has children gets a transparent Image background, while an empty one
            /// gets none. Every footer starts hidden, and updateFooterVisibility later shows
            /// exactly one of them.
            /// </summary>
            public GameObject setupFooterUi(GameObject footer, SimpleUiFactory f) {
                if (footer != null && footer.aEx_GetChildCount() > 0) {
                    footer.aEx_GetOrAddComponent<Image>().color = f.usedColors.colorTransparent;
                }

                footer.aEx_SetActive(false);
                return footer;
            }

            /// <summary>
            /// Builds a button that looks and acts disabled: clicks are off, the ripple is off, and
            /// the child named "Image" is tinted with the button's disabledColor.
            /// </summary>
            public GameObject newDisableIconButtonWithText(SimpleUiFactory f, string iconPath, string text) {
                GameObject reusableAddCancelButton = f.newIconButtonWithText(iconPath, text, Color.white, Color.clear, null, scaleFactor);
                var button = reusableAddCancelButton.GetComponent<Button>();
                button.interactable = false;
                reusableAddCancelButton.GetComponentInChildren<RippleConfig>().enabled = false;
                var centerContent = reusableAddCancelButton.aEx_GetChild("Image");
                var iconImage = centerContent.GetComponent<Image>();
                iconImage.color = button.colors.disabledColor;
                return reusableAddCancelButton;
            }

            /// <summary>
            /// Action bar in the primary color with 24 px side padding, 8 px top and bottom padding
            /// and 12 px spacing, ending with the search button. The select-all checkbox is
            /// appended later by newCrudList.
            /// </summary>
            public GameObject newDefaultHeader<T>(SimpleUiScreen ui, SimpleUiFactory f,
                CrudListEvents<Pair<T, bool>> controller, FilterableList<Pair<T, bool>> items, string title)
                where T : CrudListItem {

                GameObject reusableActionbar = f.newActionbar(title, f.usedColors.colorPrimary, ui, showBackButton);
                HorizontalLayoutGroup headerPanel = reusableActionbar.GetComponent<HorizontalLayoutGroup>();
                headerPanel.padding.left = 24;
                headerPanel.padding.right = 24;
                headerPanel.padding.bottom = 8;
                headerPanel.padding.top = 8;
                headerPanel.spacing = 12;

                //Add search button
                reusableActionbar.aEx_addChild(newSearchButton<T>(f, controller, items, title, reusableActionbar));

                return reusableActionbar;
            }

            public GameObject newIconButtonWithText(SimpleUiFactory f, string icon, string text, UnityAction<GameObject> onClick) {
                return f.newIconButtonWithText(icon, text, Color.white, Color.clear, onClick, scaleFactor);
            }
        }

        /// <summary>
        /// The overload below adds children to config.header and config.nonSelectFooter, so this
        /// one first makes sure both exist and then delegates.
        /// </summary>
        public static GameObject newCrudList<T>(this SimpleUiFactory f, SimpleUiScreen ui,
            CrudListEvents<Pair<T, bool>> controller, FilterableList<Pair<T, bool>> items, string title,
            CrudListConfig config)
                where T : CrudListItem {

            //Generate a header containing select all button, if no custom header was specified
            if (config.header == null) {
                // The default header already contains the search button, which is bound to this
                // title so the title can be restored when search ends.
                config.header = config.newDefaultHeader(ui, f, controller, items, title);
            }

            if (config.nonSelectFooter == null) {
                // An empty centered panel; the add button is placed in it later when allowCreate
                // is set.
                config.nonSelectFooter = f.newHorizontalPanel(TextAnchor.MiddleCenter);
            }

            return newCrudList(f, ui, controller, items, config);
        }

        /// <summary>
        /// Main builder. The steps are: select-all checkbox, add button, default footers, list
        /// creation, storing callbacks for the rows, initial filter and footer state.
        /// </summary>
        public static GameObject newCrudList<T>(this SimpleUiFactory f, SimpleUiScreen ui,
            CrudListEvents<Pair<T, bool>> controller, FilterableList<Pair<T, bool>> items, CrudListConfig config)
                where T : CrudListItem {

            // Stays null when multi-select is off; updatedShownIcon ignores a null checkbox.
            GameObject selectAllButton = null;

            //Automatically update ui when list changes
            items.addRefreshRequestListener((a, b, c) => {
                // Only an emptied list triggers a footer update here, so the footer for a
                // selection does not stay visible after all items are gone.
                if (items.isNullOrEmpty()) {
                    updateFooterVisibility(items, config);
                }
            });

            // Removes the checked pairs plus an optional extra pair. The footer delete button
            // passes null and a row's trash icon passes its own pair. Removal itself is left to
            // controller.onRemoveRequest.
            Action<Pair<T, bool>> onItemDeleteAction = itemToDelete => {
                var selectedItems = getSelectedPairs(items).ToList();
                if (itemToDelete != null) {
                    selectedItems.Add(itemToDelete);
                }

                controller.onRemoveRequest(ui, items, selectedItems);
                updateFooterVisibility(items, config);
            };


            if (config.allowMultiSelect) {
                // The initial icon shows the filled checkbox only when every pair starts out
                // checked.
                var icon = areAllChecked(items)
                    ? "RenraVo/MaterialUi/Images/Checkbox/checkbox_200%"
                    : "RenraVo/MaterialUi/Images/Checkbox/checkboxframe_thin_200%";
                selectAllButton = f.newIcon(icon, (clickedCheckboxGo) => {
                    //Toggle current state
                    bool newToggleState = !areAllChecked(items);

                    // The controller may refuse single items, so the icon below is computed again
                    // afterwards instead of simply taking newToggleState.
                    setNewCheckStateForAllItems(ui, controller, items, newToggleState);

                    //Note: changing check state of items does not trigger refresh automatically, reason is
                    //      that there colud be different ways to display check state and some parts of them may
                    //      use cached values to determine wether to refresh or not.
                    //      After the following refresh, all changes display shown in each item has already taken effect
                    items.refreshList(-1);
                    updateFooterVisibility(items, config);

                    updatedShownIcon(clickedCheckboxGo, areAllChecked(items));

                    if (config.enableInstantSelection) {
                        // Instant selection here passes the whole list to onItemsSelected, not
                        // only the checked pairs.
                        controller.onItemsSelected(ui, items);
                    }

                }, true);

                config.header.aEx_addChild(selectAllButton);
            }

            //Create add button
            if (config.allowCreate) {
                // The add button lives in the footer shown while nothing is checked.
                config.nonSelectFooter.aEx_addChild(newAddButton<T>(ui, f, controller, items, config));
            }


            //Create default footers, if no custom ones were specified
            if (config.singleSelectFooter == null) {
                // The default single-select and multi-select footers get the same buttons, so with
                // defaults only their visibility differs.
                config.singleSelectFooter = f.newHorizontalPanel(TextAnchor.MiddleCenter);
                addDefaultButtonsToFooter<T>(config.singleSelectFooter, f, ui, controller, items, config, onItemDeleteAction);
            }

            //Create default footers, if no custom ones were specified
            if (config.multiSelectFooter == null) {
                config.multiSelectFooter = f.newHorizontalPanel(TextAnchor.MiddleCenter);
                addDefaultButtonsToFooter<T>(config.multiSelectFooter, f, ui, controller, items, config, onItemDeleteAction);
            }


            //Setup callback that shall be called when items are selected
            config.triggerItemsSelected = () => {
                // Reads the checked pairs when it is called, not when it is created, so it always
                // reports the selection at that moment.
                controller.onItemsSelected(ui, getSelectedPairs(items));
            };


            // Stacks the three footers in one vertical panel. Each starts hidden, and
            // updateFooterVisibility picks the visible one.
            GameObject footer = f.newVerticalPanel();
            footer.aEx_addChild(config.setupFooterUi(config.nonSelectFooter, f));
            footer.aEx_addChild(config.setupFooterUi(config.singleSelectFooter, f));
            footer.aEx_addChild(config.setupFooterUi(config.multiSelectFooter, f));


            //Create list ui, using all settings above
            GameObject listUi = f.createListUi<Pair<T, bool>, CrudItemUi<T>>(ui, items, config.header, footer);


            //List item listener for single selections

            ui.getCurrentUi().aEx_setUserValue(KEY_CRUD_EVENTS_LISTENER, controller);

            // Rows call this only after the controller accepted a check change and the pair's flag
            // was already updated.
            Action<Pair<T, bool>> onItemToggleSuccess = item => {
                if (!config.allowMultiSelect && item != null && item.second) {
                    //Was single item click, make sure all other items get unselected
                    setNewCheckStateForAllItems(ui, controller, getSelectedPairs(items), false);

                    items.refreshList(-1);
                }


                //Refresh action bar
                updateFooterVisibility(items, config);
                // Keeps the select-all icon in sync with individual toggles; it does nothing when
                // multi-select is off and the button is null.
                updatedShownIcon(selectAllButton, areAllChecked(items));

                if (config.enableInstantSelection) {
                    // Instant selection reports only the toggled pair, whether it became checked
                    // or unchecked.
                    List<Pair<T, bool>> singleItemList = new List<Pair<T, bool>>();
                    singleItemList.Add(item);
                    controller.onItemsSelected(ui, singleItemList);
                }
            };
            // Rows fetch these callbacks by key when they are first built, because the rows
            // themselves get no reference to this method's locals.
            ui.getCurrentUi().aEx_setUserValue(KEY_ON_ITEM_TOGGELED_ACTION, onItemToggleSuccess);
            ui.getCurrentUi().aEx_setUserValue(KEY_ON_ITEM_DELETED_ACTION, onItemDeleteAction);


            // Rows read allowMultiSelect, allowDelete and onUiForItemUpdated from this stored
            // config.
            ui.getCurrentUi().aEx_setUserValue(KEY_CRUD_LIST_CONFIG, config);

            // Starts with a null search string, so the controller decides visibility without a
            // query. Null pairs are always hidden. The search button replaces this filter.
            items.setFilter(e => e != null && controller.onSearchFilterRequest(e, null));

            updateFooterVisibility(items, config);

            // The footer is computed again whenever the list is re-enabled, since the selection
            // may have changed while it was hidden.
            var lifeCycleListener = listUi.aEx_GetOrAddComponent<LifecycleListener>();
            lifeCycleListener.taskOnEnable = () => {
                updateFooterVisibility(items, config);
            };

            return listUi;
        }

        /// <summary>
        /// Adds buttons in the order delete, add, confirm, each one depending on its flag.
        /// </summary>
        private static void addDefaultButtonsToFooter<T>(this GameObject footer, SimpleUiFactory f, SimpleUiScreen ui,
            CrudListEvents<Pair<T, bool>> controller, FilterableList<Pair<T, bool>> items, CrudListConfig config,
            Action<Pair<T, bool>> onItemDeleteAction) where T : CrudListItem {

            // A null footer gets no buttons.
            if (footer == null) {
                return;
            }


            //Create delete and add button
            if (config.allowDelete) {
                footer.aEx_addChild(f.newIconButtonWithText(config.deleteBtnIcon, config.deleteBtnText, Color.white, Color.clear,
                    (_) => { 
                        // Null means only the checked pairs are removed.
                        onItemDeleteAction(null);
                    }, config.scaleFactor));
            }

            if (config.allowCreate) {
                footer.aEx_addChild(newAddButton<T>(ui, f, controller, items, config));
            }

            //If instant selecttion is false, we must create an ok button that confirms item selection
            if (!config.enableInstantSelection) {
                // The confirm button sends the checked pairs to the controller.
                footer.aEx_addChild(f.newIconButtonWithText(config.confBtnIcon, config.confBtnText, Color.white, Color.clear,
                    (_) => {
                        controller.onItemsSelected(ui, getSelectedPairs(items));
                    }, config.scaleFactor));
            }
        }

        /// <summary>
        /// Pairs already in the target state are skipped, so the controller is asked only about
        /// real changes. A refused pair keeps its old state. No refresh happens here, and callers
        /// call refreshList themselves.
        /// </summary>
        private static void setNewCheckStateForAllItems<T>(SimpleUiScreen ui, CrudListEvents<Pair<T, bool>> controller, IEnumerable<Pair<T, bool>> items,
            bool newToggleState) where T : CrudListItem {

            //Toggle all items, exclude those which return false: Return code 'false' == don't accept new check state
            items.ForEach(itemToToggle => {
                if (newToggleState != itemToToggle.second && controller.onItemToggleRequest(ui, itemToToggle, newToggleState)) {
                    itemToToggle.setSecond(newToggleState);
                }
            });
        }

        private static GameObject newAddButton<T>(SimpleUiScreen ui, SimpleUiFactory f, CrudListEvents<Pair<T, bool>> c,
            FilterableList<Pair<T, bool>> items, CrudListConfig config) where T : CrudListItem {

            // Only forwards to controller.onAddRequest; adding the new entry to items is up to the
            // controller.
            return f.newIconButtonWithText(config.addButtonIcon, config.addButtonText, Color.white, Color.clear,
                (_) => {
                    c.onAddRequest(ui, items);
                }, config.scaleFactor);
        }

        /// <summary>
        /// Swaps the sprite of the first Image among the checkbox's children to the filled or empty
        /// frame.
        /// </summary>
        private static void updatedShownIcon(GameObject checkboxGo, bool newState) {
            if (checkboxGo == null) {
                return;
            }

            var icon = newState
                ? "RenraVo/MaterialUi/Images/Checkbox/checkbox_200%"
                : "RenraVo/MaterialUi/Images/Checkbox/checkboxframe_thin_200%";

            checkboxGo.GetComponentInChildren<Image>().aEx_setImageSprite(icon);
        }

        private static void updateFooterVisibility<T>(FilterableList<Pair<T, bool>> items, CrudListConfig config) where T : CrudListItem {
            // With 0 checked pairs the non-select footer shows, with 1 the single-select footer
            // shows, and with 2 or more the multi-select footer shows. For example, 2 checked
            // pairs show only the multi-select footer.
            int selectedItems = getSelectedItems(items).Count();

            if (selectedItems == 0) {
                config.nonSelectFooter.aEx_SetActive(true);
                config.singleSelectFooter.aEx_SetActive(false);
                config.multiSelectFooter.aEx_SetActive(false);
            } else if (config.singleSelectFooter != null && selectedItems == 1) {
                config.nonSelectFooter.aEx_SetActive(false);
                config.singleSelectFooter.aEx_SetActive(true);
                config.multiSelectFooter.aEx_SetActive(false);
            } else {
                config.nonSelectFooter.aEx_SetActive(false);
                config.singleSelectFooter.aEx_SetActive(false);
                config.multiSelectFooter.aEx_SetActive(true);
            }

            // Fires the list's onNowScrollingUp callback, if one is set, after every footer
            // change.
            items.onNowScrollingUp.InvokeIfNotNull();
        }

        private static bool areAllChecked<T>(FilterableList<Pair<T, bool>> items) where T : CrudListItem {
            // An empty list gives 0 == 0 and counts as all checked, so it shows the filled icon,
            // and a select-all click then computes false.
            return getSelectedPairs(items).Count() == items.Count;
        }

        private static IEnumerable<T> getSelectedItems<T>(FilterableList<Pair<T, bool>> items) where T : CrudListItem {
            // Maps the checked pairs to their items, so callers can count or use the items without
            // the flags.
            return getSelectedPairs(items).Map(e => e.first);
        }

        private static IEnumerable<Pair<T, bool>> getSelectedPairs<T>(
            FilterableList<Pair<T, bool>> items) where T : CrudListItem {

            // The pair's second value is the only place where the checked state is kept.
            return items.Filter(p => p.second);
        }


        /// <summary>
        /// Row renderer. The first setupUi call for a row builds the views and caches them in these
        /// fields. Later calls with the same object only update the texts, icon, checkbox and click
        /// handlers through the cached fields.
        /// </summary>
        private class CrudItemUi<T> : ListUiItem<Pair<T, bool>> where T : CrudListItem {

            private Text name;
            private Text descr;
            private Image icon;
            private Toggle pickTggle;
            private GameObject deleteIcon;
            private Action<Pair<T, bool>> onToggleSuccess;
            private Action<Pair<T, bool>> onDeleteItemListener;


            private CrudListConfig crudListConfig;

            /// <summary>
            /// reusableObj is null when the row must be built and non-null when an existing row is
            /// updated for pair m.
            /// </summary>
            public GameObject setupUi(GameObject reusableObj, SimpleUiScreen ui, SimpleUiFactory f, Pair<T, bool> m) {
                T item = m.first;
                bool isChecked = m.second;
                var crudListEvents = getCrudListEventListener(ui);

                if (reusableObj == null) {//Need to create ui
                    //Main item panel
                    reusableObj = f.newHorizontalPanel(24, 24, TextAnchor.MiddleCenter);
                    var mainHorizontalLayout = reusableObj.aEx_GetOrAddComponent<HorizontalLayoutGroup>();
                    // A row with only a title gets no vertical padding. With a subtext or icon it
                    // gets 8 px top padding; the bottom padding is 0 in both cases.
                    if (item.getSubtext().isNullOrEmpty() && item.getIconPath().isNullOrEmpty()) {
                        mainHorizontalLayout.padding.top = 0;
                        mainHorizontalLayout.padding.bottom = 0;
                    } else {
                        mainHorizontalLayout.padding.top = 8;
                        mainHorizontalLayout.padding.bottom = 0;
                    }

                    //Icon
                    if (!item.getIconPath().isNullOrEmpty()) {
                        icon = reusableObj.aEx_addChild(f.newIcon(item.getIconPath())).GetComponent<Image>();
                        icon.color = f.usedColors.colorWeakContrastToBackground;
                    }


                    //Texts container
                    GameObject reusableTextContainer =
                        reusableObj.aEx_addChild(f.newTextCaption(item.getTitle(), f.defaultSubcaptionFontSize));
                    name = reusableTextContainer.GetComponentInChildren<Text>();

                    //List item subtext
                    if (!item.getSubtext().isNullOrEmpty()) {
                        descr = reusableTextContainer.aEx_addChild(f.newText(item.getSubtext())).GetComponent<Text>();
                    }


                    // Read once at build time and cached. The update branch reuses the cached
                    // callbacks for new pairs.
                    onToggleSuccess = ui.getCurrentUi().aEx_getUserValue<Action<Pair<T, bool>>>(
                        KEY_ON_ITEM_TOGGELED_ACTION);
                    crudListConfig = ui.getCurrentUi().aEx_getUserValue<CrudListConfig>(KEY_CRUD_LIST_CONFIG);
                    // Multi-select rows get a checkbox. Other rows get a trash icon when deleting
                    // is allowed, or neither, and then a row click only reaches
                    // onSingleItemClicked.
                    if (crudListConfig.allowMultiSelect) {
                        //That's a fail save - usually, the item should be created and updated at the time when editing is enabled
                        //First create and assign Checkbox...
                        GameObject checkbox = f.newCheckboxV2(null, isChecked, null,
                            newOnToggleListener(ui, m, crudListEvents, onToggleSuccess)
                        );
                        pickTggle = reusableObj.aEx_addChild(checkbox).GetComponentInChildren<Toggle>();
                    }  else if (crudListConfig.allowDelete) {
                        onDeleteItemListener = ui.getCurrentUi().aEx_getUserValue<Action<Pair<T, bool>>>(KEY_ON_ITEM_DELETED_ACTION);
                        deleteIcon = reusableObj.aEx_addChild(f.newIcon("RenraVo/SimpleUi/Icons/white/toolbar/can", 
                            (deleteIcon) => {
                                // Binds the pair this row was built for; the update branch rebinds
                                // the click to the new pair.
                                onDeleteItemListener(m);
                            }, true));
                    }
                }
                else { //Update reusable ui: Texts and icon

                    // The update branch refreshes the cached views for the pair now shown in this
                    // row.
                    name.text = item.getTitle();

                    //Update descr
                    if (descr != null)
                        descr.text = item.getSubtext();


                    //Update icon
                    if (icon != null) {
                        var newIconPath = item.getIconPath();
                        var iconSprite = newIconPath.loadAsset<Sprite>();
                        icon.sprite = iconSprite;
                        icon.color = f.usedColors.colorWeakContrastToBackground;
                    }

                    //Update checkbox
                    if (pickTggle != null) {
                        // Old listeners are removed first so the previous pair's handler cannot
                        // fire. isOn is set before the new listener is added, so this assignment
                        // does not send a toggle request.
                        pickTggle.onValueChanged.RemoveAllListeners();
                        pickTggle.isOn = isChecked;

                        Func<bool, bool> onChangeListener = newOnToggleListener(ui, m, crudListEvents, onToggleSuccess);
                        pickTggle.onValueChanged.AddListener((newValue) => {
                            //Reset to old check state, in case the request did not accept the new state
                            if (!onChangeListener(newValue)) {
                                // Setting isOn back fires the listener with the old value. That
                                // value equals the pair's unchanged flag, so the listener returns
                                // true at once without asking the controller again.
                                pickTggle.isOn = !newValue;
                            }
                        });
                    }


                    if (onDeleteItemListener != null) {
                        f.setOnClick(deleteIcon, (a) => {
                            onDeleteItemListener(m);
                        }, true);
                    }
                }


                if (pickTggle != null) {
                    // Clicking the row asks the controller first. If it does not handle the click,
                    // the checkbox is flipped, which goes through the toggle request path.
                    f.setOnClick(reusableObj, (a) => {
                        //Toggle here
                        if (!crudListEvents.onSingleItemClicked(ui, m)) {
                            pickTggle.isOn = !pickTggle.isOn;
                        }
                    }, true);
                } else {
                    f.setOnClick(reusableObj, (a) => {
                        // Without a checkbox the controller's answer has no effect.
                        bool result = crudListEvents.onSingleItemClicked(ui, m);
                    }, true);
                }

                // crudListConfig is set only on the first build and is then reused for every later
                // update of this row.
                if (crudListConfig != null) {
                    crudListConfig.onUiForItemUpdated.InvokeIfNotNull(m.first, name, descr, icon);
                }

                return reusableObj;
            }

            private static CrudListEvents<Pair<T, bool>> getCrudListEventListener(SimpleUiScreen ui) {
                // The generic pair type must match the type stored by newCrudList, or the lookup
                // for this key will not return that controller.
                return ui.getCurrentUi().aEx_getUserValue<CrudListEvents<Pair<T, bool>>>(KEY_CRUD_EVENTS_LISTENER);
            }

            private static Func<bool, bool> newOnToggleListener(SimpleUiScreen ui, Pair<T, bool> modelPair, CrudListEvents<Pair<T, bool>> crudListEvents,
                Action<Pair<T, bool>> onToggleSuccess) {

                // Returns true when no change is needed or the controller accepted the change;
                // returns false when it refused. The caller uses false to reset the checkbox.
                return newCheckedValue => {

                    if (modelPair.second == newCheckedValue) {
                        return true; //Nothing to request -> job done
                    }

                    if (crudListEvents.onItemToggleRequest(ui, modelPair, newCheckedValue)) {
                        // The flag is written before onToggleSuccess runs, so that callback
                        // already sees the new state when it counts selections.
                        modelPair.setSecond(newCheckedValue);

                        if (onToggleSuccess != null) {
                            onToggleSuccess(modelPair);
                        } else {
                            Log.e("CrudList:onClickListener was null");
                        }
                        return true;
                    }

                    return false;
                };
            }
        }


        // --------------------- Functionality for search button begin ---------------------
        private static GameObject newSearchButton<T>(SimpleUiFactory f, CrudListEvents<Pair<T, bool>> controller,
            FilterableList<Pair<T, bool>> items, string title, GameObject target)
            where T : CrudListItem {

            // Toggles search mode on the action bar. The first click turns the bar's first Text
            // into an InputField. A later click, found by the existing InputField, ends the search
            // through the empty-string path.
            string searchIcon = "RenraVo/SimpleUi/Icons/white/toolbar/ic_search_white_48dp";
            return f.newIcon(searchIcon,
                (searchButton) => {
                    Text t = target.GetComponentInChildren<Text>();
                    bool previousInputActive = t.gameObject.GetComponent<InputField>() != null;

                    var inputField = t.gameObject.aEx_GetOrAddComponent<InputField>();

                    // An empty or null string ends search: the input is removed, the search icon
                    // and title come back, and the filter gets null. Any other string is
                    // lower-cased first, so "Foo" reaches onSearchFilterRequest as "foo".
                    UnityAction<string> onInputFieldValueChanged = (searchString) => {
                        if (searchString.isNullOrEmpty()) {
                            inputField.aEx_setEnabled(false);
                            inputField.aEx_RemoveFromParent();
                            searchButton.GetComponent<Image>().aEx_setImageSprite(searchIcon);

                            target.execOnNextUpdate(() => {
                                // The title is written back on the next update instead of
                                // immediately.
                                t.text = title;
                            });

                            searchString = null;
                        } else {
                            searchString = searchString.ToLower();
                        }

                        items.setFilter(e =>
                            e != null && controller.onSearchFilterRequest(e, searchString));
                    };

                    if (previousInputActive) {
                        // A second click while search is active is handled like clearing the text.
                        onInputFieldValueChanged(null);
                    } else {
                        inputField.textComponent = t;
                        // The title text is cleared so typing starts empty. This happens before
                        // the listener below is added, so it does not trigger the end-search path.
                        inputField.text = string.Empty;
                        inputField.Select();
                        inputField.ActivateInputField();


                        searchButton.GetComponent<Image>().aEx_setImageSprite(
                            "RenraVo/SimpleUi/Icons/white/toolbar/ic_clear_white_48dp");

                        inputField.onValueChanged.AddListener(onInputFieldValueChanged);
                    }
                }, true);
        }
        // --------------------- Functionality for search button end ---------------------
    }
}
