/*
 * Builds a screen listing projects, each paired with a selection flag, with a search field, a
 * select-all checkbox in the action bar and a footer of open-in-browser, share and download
 * buttons. Each row shows an icon and status line chosen from the project's sync status, and its
 * checkbox writes the new value back into the pair unless the project is locked by pending online
 * or local changes. Every row toggle calls back into the current screen's updateFooter, which
 * keeps a running selection count that decides which footer buttons are interactable. The download
 * button opens a confirmation dialog that sums the selected projects. Confirming it saves and
 * closes the screen, then calls onSelectionDone.
 */
using UnityEngine;
using System.Collections.Generic;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi;
using System.Linq;
using RenraVo.SimpleUi.Util;
using UnityEngine.UI;
using System;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.UI.Animations;
using UcHoloplayer.DataModel;

[Obsolete("Not used anymore, see ProjectCheckListCRUD instead")]
public class ProjectChecklist : UiScreen {

    /// <summary>
    /// Keeps the icon paths and the completion callback, and wraps the incoming list in a
    /// FilterableList so the search filter and list refresh act on it.
    /// </summary>
    public ProjectChecklist(List<Pair<Project, bool>> projectList, Color themeP, Func<bool> onSelectionDone, String iconDownloadButton, String ic_shareButt, String ic_openBrowserButt) {
        if (this.projectList == null) {
            this.projectList = new FilterableList<Pair<Project, bool>>(projectList);
        }
        this.onSelectionDone = onSelectionDone;
        this.iconDownloadButton = iconDownloadButton;
        this.iconOpenBrowserButton = ic_openBrowserButt;
        this.iconShareButton = ic_shareButt;
        // theme is static, so this assignment also changes the tint used by every row image
        // created afterwards.
        theme = themeP;



        // Given to the select-all checkbox when it is created, and returns true for every value.
        onSelectAllSaved = delegate (bool onSelectAll) {
            return true;
        };

        // Select-all handler: sets the flag on every pair except projects that are currently
        // downloading or uploading, then updates the counter, the footer and the list.
        onSelectAllValueChanged =
            delegate (bool allProjectsSelected, SimpleUiFactory f) {

                for (int i = 0; i < projectList.Count; i++) {
                    Pair<Project, bool> pair = this.projectList.get(i);
                    if (!pair.first.isStatusDownloading() && !pair.first.isStatusUploading()) {
                        pair.setSecond(allProjectsSelected);
                    }
                }

                // With 5 projects, checking select-all sets the counter to 5 and enables download,
                // and unchecking sets it to 0. Passing a null project below keeps share and
                // open-in-browser disabled.
                countOfSelectedProjects = allProjectsSelected ? projectList.Count : 0;
                showDownloadButton(f, countOfSelectedProjects, null);
                // Refreshes the list view so rows show the updated flags.
                this.projectList.refreshList(-1);

                return true;
            };
    }

    private FilterableList<Pair<Project, bool>> projectList;

    public static Color theme = ColorUtil.HexToColor("2e90c3");

    private Func<bool> onSelectionDone;

    private Func<bool, bool> onSelectAllSaved;
    private Func<bool, SimpleUiFactory, bool> onSelectAllValueChanged;

    /// <summary>
    /// Row view that the list reuses. The child references are filled on the first setup so that
    /// later setups with the same reusableObj only rebind text, sprite and toggle.
    /// </summary>
    class CheckedListItem : ListUiItem<Pair<Project, bool>> {
        Image image;
        GameObject imageGo;

        Text mainText;
        GameObject mainTextGo;

        Text subText;
        GameObject subTextGo;

        const int textCaptionSize = 20;
        const int textSubtextSize = 14;

        GameObject checkListGO;

        readonly Color greyCaption = ColorUtil.HexToColor("757575");
        bool changeable = true;
        string statusSubText;
        static Sprite cloudImg = IO.loadAsset<Sprite>("UcSimpleUi/SimpleUi/Icons/white/ic_cloud_white");

        static Sprite cloudDownload = IO.loadAsset<Sprite>("UcHoloplayer/Icons/yellow/ic_cloud_download");

        static Sprite cloudUpdating = IO.loadAsset<Sprite>("UcHoloplayer/Icons/white/ic_cloud_upload_white");

        /// <summary>
        /// changeable and statusSubText are recomputed at the start of every call, before either
        /// the build or the rebind path reads them.
        /// </summary>
        public GameObject setupUi(GameObject reusableObj, SimpleUiScreen ui, SimpleUiFactory f, Pair<Project, bool> pair) {

            Project proj = pair.first;
            bool value = pair.second;

            Sprite imgSprite = cloudImg;
            statusSubText = "Last modified at: " + getProjTimeStamp(proj);
            changeable = true;

            // Online changes take precedence over local ones. Either case locks the row so its
            // checkbox cannot change the flag.
            if (proj.isStatusNeedToDownload()) {
                imgSprite = cloudDownload;
                changeable = false;
                statusSubText = "This project has online changes!";
            } else if (proj.isStatusUploading() || proj.isStatusPendingUpload()) {
                imgSprite = cloudUpdating;
                changeable = false;
                statusSubText = "This project has local changes";
            }

            // First use of this row object: create the panel, icon, spacer, caption with sub text,
            // and checkbox.
            if (reusableObj == null) {
                reusableObj = f.newHorizontalPanel(paddingHorizontal: 8, paddingVertical: 3);
                reusableObj.aEx_GetOrAddComponent<HorizontalLayoutGroup>().padding.left = textCaptionSize;
                reusableObj.aEx_GetOrAddComponent<HorizontalLayoutGroup>().padding.right = textCaptionSize;

                imageGo = reusableObj.aEx_addChild(f.newImage(imgSprite, imageViewHeightInPercent: .2f));
                image = imageGo.GetComponent<Image>();
                image.color = ProjectChecklist.theme;

                reusableObj.aEx_addChild(f.newPlaceholder(0.1f));

                mainTextGo = reusableObj.aEx_addChild(f.newTextCaption(proj.name, fontSize: 20, alignment: TextAnchor.MiddleLeft, heightInPercent: 1));
                // Must run after mainTextGo exists and after statusSubText is set, because the sub
                // text is created from it.
                updateMainTextGO(f, proj);
                checkListGO = reusableObj.aEx_addChild(f.newCheckbox(null, value, null, newOnValueChangedListener(ui, f, pair, changeable)));
            } else {

                mainText.text = proj.name;
                subText.text = statusSubText;
                image = imageGo.GetComponent<Image>();
                image.sprite = imgSprite;

                Toggle toggle = checkListGO.GetComponentInChildren<Toggle>();
                // Listeners are removed before isOn is set, because setting isOn fires
                // onValueChanged and would otherwise run the previous item's listener.
                toggle.onValueChanged.RemoveAllListeners();
                toggle.isOn = value;
                toggle.onValueChanged.AddListener(delegate (bool newValue) {
                    Func<bool, bool> onValueChanged = newOnValueChangedListener(ui, f, pair, changeable);
                    bool succes = onValueChanged(newValue);
                    // A rejected change flips the toggle back, and that fires this listener again
                    // with the old value, which is accepted. For a locked row holding false, a
                    // click first raises the counter by 1 and then lowers it by 1, so the net
                    // change is zero.
                    if (!succes) {
                        toggle.isOn = !newValue;
                    }
                });

            }

            // Clicking anywhere on the row flips the toggle, which runs the toggle's value-changed
            // listener.
            f.setOnClick(reusableObj, delegate (GameObject a) {
                Toggle toggle = checkListGO.GetComponentInChildren<Toggle>();
                toggle.isOn = !toggle.isOn;
            });

            return reusableObj;
        }

        /// <summary>
        /// Converts the project's unix modifiedAt to local time and formats it as
        /// year-month-day-hour-minute separated by dashes.
        /// </summary>
        private string getProjTimeStamp(Project p) {
            DateTime modifiedAt = DateTimeExtention.NewDateTimeFromUnixTimestamp(new DateTime(), p.modifiedAt).ToLocalTime();
            return modifiedAt.ToString("yyyy-MM-dd-HH-mm");
        }

        /// <summary>
        /// The footer counter is updated before the changeable check, so it runs for rejected
        /// changes as well.
        /// </summary>
        private Func<bool, bool> newOnValueChangedListener(SimpleUiScreen ui, SimpleUiFactory f, Pair<Project, bool> pair, bool changeable) {

            return delegate (bool newValue) {
                ProjectChecklist view = ui.getCurrentUiModifier<ProjectChecklist>();
                if (view != null) {
                    view.updateFooter(f, newValue, pair.first);
                } else {
                    Debug.LogError("ui.getCurrentUiModifier<ProjectChecklist>() was null");
                }
                if (changeable) {
                    // Deselecting a synced project shows a warning overlay that its local copy
                    // will be removed, but the change is still accepted.
                    if (pair.first.isStatusSynced() && !newValue) {
                        TransparentOverlay.showOverlay(
                               delegate (SimpleUiScreen dui, SimpleUiFactory df, GameObject verticalPanel) {
                                   verticalPanel.aEx_addChild(df.newTextCaption("The local copy of project: " + pair.first.name + " will be removed from this device.", -1, TextAnchor.MiddleCenter, 1));
                               }
                               , true, true, 200);
                    }
                    pair.setSecond(newValue);
                    return true;
                }
                //don't let the user make the toggle switch otherwise
                return pair.second == newValue;
            };


        }

        private void updateMainTextGO(SimpleUiFactory f, Project p) {

            mainText = mainTextGo.GetComponentInChildren<Text>();
            mainText.text = p.name;

            addSubTextGO(f, p);
        }

        /// <summary>
        /// The sub text is created as a child of the caption object, once per row object, on the
        /// build path only.
        /// </summary>
        private void addSubTextGO(SimpleUiFactory f, Project p) {

            subTextGo = mainTextGo.aEx_addChild(f.newText(statusSubText, 1));
            subText = subTextGo.GetComponent<Text>();
            subText.color = mainText.color;
            setGreyText(subText);

        }

        private void setGreyText(Text text) {

            text.color = greyCaption;
            text.fontSize = textSubtextSize;
        }
    }

    /// <summary>
    /// Each edit replaces the list filter with a case-insensitive substring match on the project
    /// name. An empty string matches every project.
    /// </summary>
    void addSearchPanel(FilterableList<Pair<Project, bool>> tourListItems, SimpleUiFactory f, GameObject verticalPanelHeader) {
        GameObject panel = verticalPanelHeader.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
        GameObject input = panel.aEx_addChild(f.newInputField("Search", 1, string.Empty, null, delegate (string newValue) {
            tourListItems.setFilter(
               delegate (Pair<Project, bool> m) {
                   return m.first.name.ToLower().Contains(newValue.ToLower());
               }
           );
        }));

        // The search icon moves keyboard focus into the input field.
        panel.aEx_addChild(f.newIcon("UcSimpleUi/SimpleUi/Icons/white/toolbar/ic_search_white_48dp", a => {
            InputField searchInput = input.GetComponentInChildren<InputField>();
            searchInput.Select();
            searchInput.ActivateInputField();
        }));
    }

    /// <summary>
    /// Counts the flagged pairs and sums their totalSize, then passes the count and the converted
    /// size to the callback.
    /// </summary>
    private void getSelectedProj(Action<Pair<int, int>> totalSize) {
        int countSelectedProjects = 0;
        double sizeOfSelectedProjInMB = 0;
        for (int i = 0; i < projectList.Count; i++) {
            if (projectList.get(i).second) {
                countSelectedProjects++;
                sizeOfSelectedProjInMB += projectList.get(i).first.totalSize;
            }
        }

        if (totalSize != null) {
            // The cast applies before the division, which is integer division: 2500.7 becomes
            // 2500, and 2500 / 1000 gives 2.
            int sizeOfSelectedProjInKb = (int)sizeOfSelectedProjInMB / 1000;

            totalSize.Invoke(new Pair<int, int>(countSelectedProjects, sizeOfSelectedProjInKb));
        }
    }

    /// <summary>
    /// The action bar is created first so it can go into either layout. An empty list gets a
    /// message panel instead of the list.
    /// </summary>
    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
        GameObject actionbar = f.newActionbar(ui, "Zenterio Projects", TextAnchor.MiddleLeft);
        if (projectList.Count > 0) {
            target.aEx_addChild(newListUiForOnlineProjects(ui, f, actionbar));
        } else {
            GameObject generalDefaultContainer = f.newDefaultVerticalContainer(target);

            generalDefaultContainer.aEx_addChild(actionbar);
            GameObject horizontalContainer = generalDefaultContainer.aEx_addChild(f.newHorizontalPanel(15, 15, TextAnchor.MiddleCenter));
            horizontalContainer.aEx_addChild(f.newTextCaption("Currently there are no online projects that haven't been downloaded to your device", 20, TextAnchor.MiddleCenter));

        }
    }
    /// <summary>
    /// The footer and buttons stay null until newListUiForOnlineProjects runs, which is why the
    /// button helpers check for null. The counter starts at 0 and is not derived from the initial
    /// flags.
    /// </summary>
    private GameObject footer;
    private int countOfSelectedProjects;
    private GameObject downloadButton;
    private string iconDownloadButton;

    private GameObject shareButton;
    private GameObject openInBrowserButton;
    private String iconShareButton;
    private String iconOpenBrowserButton;
    private GameObject newListUiForOnlineProjects(SimpleUiScreen ui, SimpleUiFactory f, GameObject actionBar) {

        GameObject searchAndListContainer = f.newVerticalPanel();
        searchAndListContainer.aEx_addChild(actionBar);

        // The select-all checkbox starts checked only when every pair is already flagged.
        actionBar.aEx_addChild(f.newCheckbox(null, isAllProjectsSelected(), onSelectAllSaved, delegate (bool isChecked) {
            return onSelectAllValueChanged(isChecked, f);
        }));

        actionBar.aEx_GetOrAddComponent<HorizontalLayoutGroup>().padding.top = 0;
        actionBar.aEx_GetOrAddComponent<HorizontalLayoutGroup>().padding.bottom = 0;

        addSearchPanel(projectList, f, searchAndListContainer);

        footer = f.newHorizontalPanel(TextAnchor.MiddleCenter);

        footer.aEx_GetOrAddComponent<Image>().color = ColorUtil.HexToColor("#000000CF");

        setupShareButton(ui, f);
        setupOpenInBrowserButton(ui, f);

        setupDownloadButton(ui, f);

        // Must follow the two setup calls, because it adds Button components to the icons they
        // create. The footer children are then added in order: browser, share, download.
        initButtonsOpenWebShare();
        activateDownloadButton(false);
        footer.aEx_addChild(openInBrowserButton);
        footer.aEx_addChild(shareButton);
        footer.aEx_addChild(downloadButton);

        // Binds projectList to CheckedListItem rows, with the search container above and the
        // animated footer below.
        return f.createListUi<Pair<Project, bool>, CheckedListItem>(ui, projectList,
            mainContainer: searchAndListContainer,
            footerContainer: footer,
            useAnimatedFooter: true,
            useElementAsButton: true);
    }
    private void setupOpenInBrowserButton(SimpleUiScreen ui, SimpleUiFactory f) {
        openInBrowserButton = f.newIcon(iconOpenBrowserButton);
    }

    private void setupShareButton(SimpleUiScreen ui, SimpleUiFactory f) {
        shareButton = f.newIcon(iconShareButton);
    }
    /// <summary>
    /// Both buttons start non-interactable. Later GetComponent&lt;Button&gt; calls rely on these
    /// components.
    /// </summary>
    void initButtonsOpenWebShare() {
        Button buttonOpen = openInBrowserButton.AddComponent<Button>();
        buttonOpen.interactable = false;
        Button shareButt = shareButton.AddComponent<Button>();
        shareButt.interactable = false;
    }
    private void setupDownloadButton(SimpleUiScreen ui, SimpleUiFactory f) {

        downloadButton = f.newIcon(iconDownloadButton, delegate (GameObject a) {

            DialogBoxOverlay.showOverlay(
                delegate (SimpleUiScreen db_ui, SimpleUiFactory db_f, GameObject db_target) {

                    // The dialog text is built from the current flags each time the dialog opens,
                    // and zero selected projects gives a plain message.
                    getSelectedProj(delegate (Pair<int, int> totalSize) {
                        string text = "Start download of " + totalSize.first + " project(s), which required " + totalSize.second + " MB of storage on this device?";
                        if (totalSize.first == 0) {
                            text = "Nothing to download";
                        }
                        db_target.aEx_addChild(db_f.newText(text));
                    });

                }

                ,
                "Download",
                delegate () {
                    // onSelectionDone is called only if the screen was saved and closed
                    // successfully.
                    if (ui.saveAndCloseScreen()) {
                        if (onSelectionDone != null) {
                            onSelectionDone();
                        }
                    }
                },
                "Cancel"
                );

        },
        true
        );
    }
    /// <summary>
    /// Returns true for an empty list, because the loop never runs.
    /// </summary>
    public bool isAllProjectsSelected() {
        for (int i = 0; i < projectList.Count; i++) {
            if (!projectList.get(i).second) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Example: selecting A moves the counter from 0 to 1 and enables share and browser for A.
    /// Selecting B moves it to 2 and disables them again.
    /// </summary>
    private void updateFooter(SimpleUiFactory f, bool newValue, Project proj) {
        if (newValue) {
            countOfSelectedProjects++;
        } else {
            countOfSelectedProjects--;
        }
        showDownloadButton(f, countOfSelectedProjects, proj);

    }
    /// <summary>
    /// Download is enabled for any positive count. Share and open-in-browser are enabled only when
    /// the count is exactly 1 and a project was given.
    /// </summary>
    private void showDownloadButton(SimpleUiFactory f, int countOfSelectedProjects, Project proj) {
        if (downloadButton != null) {
            activateDownloadButton(countOfSelectedProjects > 0);
        }

        if (countOfSelectedProjects == 1 && proj != null) {
            showShareAndOpeninBrowserButt(f, proj);
        } else {
            enableShareAndOpenInBrowserButt(false);
        }


        // Fades the footer in only when the animation component is present.
        UiTranslateAnimation animation = footer.GetComponent<UiTranslateAnimation>();
        if (animation != null) {
            animation.fadeIn();
        }
    }

    private void activateDownloadButton(bool activate) {
        if (downloadButton != null) {
            Button button = downloadButton.GetComponent<Button>();
            button.interactable = activate;
        }

    }

    private void enableShareAndOpenInBrowserButt(bool activate) {
        if (shareButton != null) {
            Button button = shareButton.GetComponent<Button>();
            button.interactable = activate;
        }

        if (openInBrowserButton != null) {
            Button button = openInBrowserButton.GetComponent<Button>();
            button.interactable = activate;
        }

    }

    /// <summary>
    /// Binds both buttons to the share URL of the given project before enabling them.
    /// </summary>
    private void showShareAndOpeninBrowserButt(SimpleUiFactory f, Project proj) {
        if (shareButton != null) {
            f.setOnClick(shareButton, delegate (GameObject a) {
                ShareHelper.shareUrl(proj.getShareUrlForHolo(), null, "Share..");
            });
        }
        if (openInBrowserButton != null) {
            f.setOnClick(openInBrowserButton, delegate (GameObject a) {
                ShareHelper.openUrl(proj.getShareUrlForHolo(), false);
            });
        }
        enableShareAndOpenInBrowserButt(true);
    }
}
