/*
 * Builds the 2D player HUD on a SimpleUi screen: a top bar with a back button, a footer with lock
 * and unlock view buttons (plus fullscreen, zoom and help on desktop builds), a slide tree toggled
 * from a menu icon, an optional floorplan minimap, branding icons and time-travel dropdowns for
 * the main and split-screen views. createUi builds the hierarchy and stores the link maps for the
 * time-travel bars and the lock buttons in fields. The EventBus listeners registered by
 * addEventActiveSlideChangedListener read those fields later to rebuild dropdowns and toggle
 * buttons when slides or the split-screen state change. The back button unregisters the same three
 * events before tearing the player down, so the listeners expect createUi to have finished first.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;
using System;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.EventSystems;
using RenraVo.SimpleUi.Controls;
using UcInput;

namespace UcHoloplayer.UI
{
    using Util = RenraVo.SimpleUi.Util;
    using Helper = RenraVo.SimpleUi.UI.Helper;
    public class PlayerMode2dHUD : UiScreen
    {
        /// <summary>
        /// Prefab names passed to Util.IO.loadPrefab; the time-travel prefab is loaded twice, once
        /// for the main view bar and once for the right-screen bar.
        /// </summary>
        private string PREFAB_TIMETRAVEL_DROPDOWN = "TimeTravelDropDown";
        private string PREFAB_LOCK_VIEWS_BUTTON = "LockViewButton";
        private string PREFAB_FP_ICONS = "SheetButton";
        private string PREFAB_SIDEBAR_MENU_ICON = "SidebarMenuIcon";

        private SceneController mainSceneController;
        private ZenterioV2 zenterio;
        /// <summary>
        /// Time-travel bar of the main view; uiMapTT is its link map and is reused by every rebuild
        /// of its dropdown.
        /// </summary>
        private GameObject TThorizontalBar;
        private UiInjectionLinkMap uiMapTT;
        private GameObject nextButton;
        private GameObject prevButton;
        /// <summary>
        /// Set at the start of createUi, because setupTopbarChildren adds its buttons to this
        /// panel.
        /// </summary>
        private GameObject topBar;
        private Dictionary<Slide, GameObject> slidePanelEntryMap;
        private GameObject floorplanHorizontalDropDown;
        private GameObject floorplanParentLayout;
        private MiniMapUI minimapUI;
        private SidebarUI sidebarUI;
        private GameObject floorplanIcon;
        /// <summary>
        /// Time-travel bar for the split-screen view; it is visible only while a split view exists
        /// and is rebuilt from uiMapTTRightScreen.
        /// </summary>
        private GameObject TTRightScreenPrefabGO;
        private UiInjectionLinkMap uiMapTTRightScreen;
        /// <summary>
        /// Link map of the footer lock and unlock buttons, filled in setupFooter and read by the
        /// split-screen listener.
        /// </summary>
        private UiInjectionLinkMap lockViewsMap;

        /// <summary>
        /// Both scene-level references come from the same manager: mainSceneController is its
        /// mainZenterio, while the split view is looked up on demand through
        /// zenterio.splitScreenZenterio.
        /// </summary>
        public PlayerMode2dHUD(ZenterioV2 splitScreenManager)
        {
            mainSceneController = splitScreenManager.mainZenterio;
            zenterio = splitScreenManager;
            minimapUI = new MiniMapUI(splitScreenManager);
            sidebarUI = new SidebarUI(mainSceneController, slidePanelEntryMap);
        }

        /// <summary>
        /// Builds the HUD under target. The order matters in places: topBar must exist before
        /// setupTopbarChildren, and the lock-view map is created in setupFooter before the
        /// listeners that use it are registered.
        /// </summary>
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            topBar = target.addChild(f.newHorizontalPanel(8, 0, TextAnchor.MiddleCenter));

            setupTopbarChildren(ui, f);

            // The footer built by setupFooter is stretched along the bottom edge of target.
            f.initTransformStretchBottom(target.addChild(setupFooter(ui, f)));

            // Full-stretch panel that holds the slide tree and the icon column. Its
            // ContentSizeFitter is disabled so that the stretch anchors, not the preferred size,
            // set its size, and its children are aligned to the top left.
            GameObject panel = f.newHorizontalPanel(0, 0, TextAnchor.MiddleCenter);
            panel.aEx_GetOrAddComponent<ContentSizeFitter>().enabled = false;
            HorizontalLayoutGroup rightLayout = panel.GetComponent<HorizontalLayoutGroup>();
            rightLayout.childAlignment = TextAnchor.UpperLeft;
            f.initTransformStretchStretch(panel);
            target.addChild(panel);

            // Right-screen time-travel bar: both split-screen buttons and the caption are cleared
            // here, because only the dropdown is used on this copy.
            TTRightScreenPrefabGO = target.addChild(Util.IO.loadPrefab(PREFAB_TIMETRAVEL_DROPDOWN, false));
            uiMapTTRightScreen = TTRightScreenPrefabGO.createUiInjectionLinkMap();
            uiMapTTRightScreen.getTargetComp<Button>("button").gameObject.SetActive(false);
            uiMapTTRightScreen.getTargetComp<Button>("button-colored").gameObject.SetActive(false);
            uiMapTTRightScreen.getTargetComp<GameObject>("DropDownParent");
            uiMapTTRightScreen.setupText("TT-Caption", string.Empty);
            // It is shown at start only when a split view already exists; later the "UI event for
            // split screen" listener toggles it.
            TTRightScreenPrefabGO.SetActive(zenterio.splitScreenZenterio != null);

            addPremiumIcon(f, target);

            // Left icon column with 16 spacing and 16 top padding; its width follows the preferred
            // size of its children instead of expanding.
            GameObject iconsVerticalPanel = f.newVerticalPanel(16, 0);
            VerticalLayoutGroup verticalLayoutGroup = iconsVerticalPanel.aEx_GetOrAddComponent<VerticalLayoutGroup>();
            verticalLayoutGroup.childForceExpandWidth = false;
            verticalLayoutGroup.padding.top = 16;

            RectTransform rectTransform = iconsVerticalPanel.GetComponent<RectTransform>();
            rectTransform.init(0, 1, 0, 0, 1, 1);

            ContentSizeFitter contentSizeFitter = iconsVerticalPanel.GetComponent<ContentSizeFitter>();
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

            iconsVerticalPanel.addChild(f.newPlaceholder());

            SlideTreeUi.SlideTreeUiController slideController = new SlideTreeUi.SlideTreeUiController();
            // Picking a slide in the tree does not switch slides here; it only broadcasts
            // "SlideClicked" with that slide on the EventBus.
            slideController.onSlideSelected = (Slide enteredSlide) =>
            {
                EventBus.Broadcast("SlideClicked", enteredSlide);
            };
            
            // The tree is built from the manager's slide container and starts with the active
            // slide of the main view selected.
            GameObject treeUiPrefab = slideController.loadAndSetupTreeUiPrefab(zenterio.getSlideContainer());
            panel.addChild(treeUiPrefab);
            slideController.setSelectedItem(mainSceneController.activeSlide);

            // Background panel for the menu icon; like the icon column, its width follows its
            // preferred size.
            GameObject menuButton = getHorizontalPanelWithDefaultBg(f);
            RectTransform rect = menuButton.GetComponent<RectTransform>();
            rect.init(0, 1, 0, 0, 1, 1);

            ContentSizeFitter contentSizeFitter2 = menuButton.GetComponent<ContentSizeFitter>();
            contentSizeFitter2.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            HorizontalLayoutGroup hlayout = menuButton.GetComponent<HorizontalLayoutGroup>();
            if (hlayout != null)
            {
                hlayout.childAlignment = TextAnchor.UpperLeft;
            }
            // The tree starts hidden and only the menu button below shows or hides it.
            treeUiPrefab.SetActive(false);

            GameObject sidebarMenuIcon = Util.IO.loadPrefab(PREFAB_SIDEBAR_MENU_ICON);
            UiInjectionLinkMap mapMenuIcon = sidebarMenuIcon.createUiInjectionLinkMap();
            mapMenuIcon.setupButton("button-menu",
                (GameObject a) =>
            {
                // Opening the tree selects the active slide again, because the slide may have
                // changed while the tree was hidden.
                if (!treeUiPrefab.activeInHierarchy)
                {
                    slideController.setSelectedItem(mainSceneController.activeSlide);
                    treeUiPrefab.SetActive(true);
                }
                else
                {
                    treeUiPrefab.SetActive(false);
                }
            });
            menuButton.addChild(sidebarMenuIcon);
            iconsVerticalPanel.addChild(menuButton);
            // Registers the three EventBus listeners. They use uiMapTT, which is assigned further
            // down, so they rely on no event arriving before createUi returns.
            addEventActiveSlideChangedListener(f);

            // sheetButtonContainer holds the collapsible parentVerticalPanel (minimap content and
            // the time-travel bar) and, when floorplans exist, the expand and collapse buttons.
            GameObject sheetButtonContainer = iconsVerticalPanel.addChild(f.newHorizontalPanel(0, 0, TextAnchor.UpperLeft));

            GameObject parentVerticalPanel = sheetButtonContainer.addChild(f.newVerticalPanel(-1, 0));

            GameObject minimapContent = parentVerticalPanel.addChild(f.newVerticalPanel(0, 0));

            parentVerticalPanel.aEx_GetOrAddComponent<ScrollStartEndBroadcaster>();

            //do not add SubsheetbuttonwIcon if this project has no Floorplans
            if (!zenterio.getSlideContainer().getFloorplanSlides().isNullOrEmpty())
            {
                // The minimap callback hides the whole icon column while the minimap is expanded
                // and shows it again when it collapses.
                minimapUI.setMiniMap(f, target, parentVerticalPanel, minimapContent, (bool expanded) =>
                {
                    iconsVerticalPanel.SetActive(!expanded);
                });

                GameObject fpIconPrefab = Util.IO.loadPrefab(PREFAB_FP_ICONS);
                UiInjectionLinkMap mapsFPIcons = fpIconPrefab.createUiInjectionLinkMap();
                // Expand and collapse form a pair: each one shows or hides parentVerticalPanel,
                // hides itself and shows the other, so only one of them is visible after a click.
                mapsFPIcons.setupButton("ExpandButton", (GameObject a) =>
                {
                    parentVerticalPanel.SetActive(true);
                    mapsFPIcons.getTargetComp<Button>("ExpandButton").gameObject.SetActive(false);
                    mapsFPIcons.getTargetComp<Button>("CollapseButton").gameObject.SetActive(true);
                });

                mapsFPIcons.setupButton("CollapseButton", (GameObject a) =>
                {
                    parentVerticalPanel.SetActive(false);
                    mapsFPIcons.getTargetComp<Button>("ExpandButton").gameObject.SetActive(true);
                    mapsFPIcons.getTargetComp<Button>("CollapseButton").gameObject.SetActive(false);
                });

                sheetButtonContainer.addChild(fpIconPrefab);
            }

            // The main time-travel bar sits inside parentVerticalPanel, so collapsing that panel
            // hides the bar too.
            TThorizontalBar = parentVerticalPanel.addChild(Util.IO.loadPrefab(PREFAB_TIMETRAVEL_DROPDOWN));
            uiMapTT = TThorizontalBar.createUiInjectionLinkMap();
            uiMapTT.getTargetComp<GameObject>("DropDownParent").
                    addChild(setupTimeTravelDropdown(f, uiMapTT, zenterio, false));

            // Both split-screen buttons call the same toggle and then read the result: when
            // splitScreenZenterio is set afterwards, the colored button is shown and the plain one
            // is hidden, and the reverse when it is null.
            uiMapTT.setupButton("button", (GameObject a) => {
                zenterio.splitScreenIconClicked();
                uiMapTT.getTargetComp<Button>("button-colored").gameObject.SetActive(zenterio.splitScreenZenterio != null);
                uiMapTT.getTargetComp<Button>("button").gameObject.SetActive(zenterio.splitScreenZenterio == null);
            });

            uiMapTT.setupButton("button-colored", (GameObject a) => {
                zenterio.splitScreenIconClicked();
                uiMapTT.getTargetComp<Button>("button-colored").gameObject.SetActive(zenterio.splitScreenZenterio != null);
                uiMapTT.getTargetComp<Button>("button").gameObject.SetActive(zenterio.splitScreenZenterio == null);
            });
            // Added last, so the icon column comes after the tree in the panel's horizontal order.
            panel.addChild(iconsVerticalPanel);

            // Runs through the LifecycleListener: screen-size changes rescale the canvas of
            // target's parent, and the handover overlay appears once for a freshly downloaded
            // project, because the flag is cleared right after it is shown.
            target.aEx_GetOrAddComponent<LifecycleListener>().setup(delegate
            {
                WindowsResizeScreenListener windowsResizeScreenListener = target.aEx_GetOrAddComponent<WindowsResizeScreenListener>();
                windowsResizeScreenListener.enabled = true;
                windowsResizeScreenListener.OnScreenChanged = () => { SimpleUiFactory.setCanvasScale(target.aEx_GetParent()); };

                if (mainSceneController.isFreshDownloaded)
                {
                    showHandoverInfoOverlay(f);
                    mainSceneController.isFreshDownloaded = false;
                }
            });

            // A cancel while in fullscreen only leaves fullscreen and returns false. Otherwise it
            // returns true, so the two cases are reported differently to OnCancelListener.
            target.aEx_GetOrAddComponent<OnCancelListener>().onCancel = () =>
            {
                if (Screen.fullScreen)
                {
                    Screen.fullScreen = false;
                    return false;
                }
                else
                {
                    return true;
                }
            };
        }

        /// <summary>
        /// Returns the footer: a vertical panel with a lock-view row and a toolbar row. The
        /// lock/unlock pair lives in lockViewsMap and starts hidden until the split-screen event
        /// shows it.
        /// </summary>
        private GameObject setupFooter(SimpleUiScreen ui, SimpleUiFactory f)
        {
            // Size value shared by every toolbar button, so the fullscreen, zoom and help buttons
            // match.
            float buttonSizeContent = 0.1f;
            GameObject footer = f.newVerticalPanel(-1);

            GameObject parentLockUnlockViews = footer.addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
            GameObject lockUnlockViews = parentLockUnlockViews.addChild(Util.IO.loadPrefab(PREFAB_LOCK_VIEWS_BUTTON));

            lockViewsMap = lockUnlockViews.createUiInjectionLinkMap();

            // Lock and unlock swap the same way as the split-screen pair: each notifies zenterio
            // and then shows only the opposite button.
            lockViewsMap.setupButton("lock-button", (GameObject a) =>
            {
                zenterio.lockViewClicked();
                lockViewsMap.getTargetComp<Button>("lock-button").gameObject.SetActive(false);
                lockViewsMap.getTargetComp<Button>("unlock-button").gameObject.SetActive(true);
            });

            lockViewsMap.setupButton("unlock-button", (GameObject a) =>
            {
                zenterio.unlockViewClicked();
                lockViewsMap.getTargetComp<Button>("lock-button").gameObject.SetActive(true);
                lockViewsMap.getTargetComp<Button>("unlock-button").gameObject.SetActive(false);
            });
            lockViewsMap.getTargetComp<GameObject>("LockViewButton").SetActive(false);

            GameObject footerLayout = f.newHorizontalPanel(0, 0, TextAnchor.MiddleCenter);
            footer.addChild(footerLayout);
            // Padding of 256 on each side keeps the toolbar buttons toward the middle of the
            // footer.
            footerLayout.GetComponent<HorizontalLayoutGroup>().padding.left = 256;
            footerLayout.GetComponent<HorizontalLayoutGroup>().padding.right = 256;
            footerLayout.AddComponent<Image>().color = f.usedColors.colorTransparent;
            
            //show fullscreen, zoom in and zoom out buttons only in PC Builds
            if (SystemHelper.isDesktop() || SystemHelper.isRunningInUnityEditor())
            {
                footerLayout.addChild(ZenterioV2Helper.newFullscreenButton(f, buttonSizeContent));

                GameObject zoomin = f.newImage("UcSimpleUi/SimpleUi/Icons/white/toolbar/ic_zoom_in_white_48dp", buttonSizeContent, (GameObject a) => {
                    // Each click fetches the ZoomableV2 instance again through instance(true)
                    // instead of holding one.
                    ZoomableV2 instance = ZoomableV2.instance(true);
                    instance.zoomIn();
                });
                footerLayout.addChild(zoomin);

                GameObject zoomout = f.newImage("UcSimpleUi/SimpleUi/Icons/white/toolbar/ic_zoom_out_white_48dp", buttonSizeContent, (GameObject a) => {
                    ZoomableV2 instance = ZoomableV2.instance(true);
                    instance.zoomOut();
                });
                footerLayout.addChild(zoomout);

                footerLayout.addChild(ZenterioV2Helper.newHelpTutorialPanelButton(ui, f, mainSceneController, buttonSizeContent));
            }
            return footer;
        }

        private static void setupCam(Camera cam, Vector3 pos, int cullingLayerId, ZoomableV3 zoom)
        {
            cam.clearAllCullingLayers(); //remove all layers
            cam.setCullingLayerIsRendered(cullingLayerId, true);
            zoom.aEx_setEnabled(true);
            Vector3 screenPos = cam.WorldToScreenPoint(pos);
            cam.transform.position = screenPos;
        }

        /// <summary>
        /// Shows a transparent overlay with two captions and a download icon, laid out with 60
        /// padding and 32 spacing; createUi calls it once after a fresh download.
        /// </summary>
        private static void showHandoverInfoOverlay(SimpleUiFactory f)
        {
            Helper.TransparentOverlay.showOverlay(delegate (SimpleUiScreen sui, SimpleUiFactory sf, GameObject starget)
            {
                VerticalLayoutGroup g = starget.GetComponent<VerticalLayoutGroup>();
                g.setPadding(60);
                g.spacing = 32;

                starget.addChild(f.newTextCaption("Your project is now available offline.", Color.white, 28, TextAnchor.MiddleLeft, 1, -1));
                GameObject panelSub = starget.addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
                panelSub.addChild(f.newImage("UcHoloplayer/Icons/white/ic_usb_download", 0.12f, null, 90));
                string text = "To handover your project to a stakeholder simply open the project and choose handover option.";
                
                panelSub.addChild(f.newTextCaption(text, Color.white, 28, TextAnchor.MiddleLeft, 1, -1));
            }, true, true, 200
            );
        }

        /// <summary>
        /// Adds the back button and a placeholder to topBar.
        /// </summary>
        private void setupTopbarChildren(SimpleUiScreen ui, SimpleUiFactory f)
        {
            GameObject backButton = f.newDefaultBackButton((GameObject b) =>
            {
                // Before anything is destroyed, the back button removes the three listeners that
                // addEventActiveSlideChangedListener registered, so that later events no longer
                // rebuild dropdowns on this torn-down HUD.
                EventBus.RemoveEventListener(this, ZenterioV2.EVENT_UI_CHANGED);
                EventBus.RemoveEventListener(this, "Split screen slide changed");
                EventBus.RemoveEventListener(this, "UI event for split screen");

                // Teardown order: the show-file helper singleton, then the zenterio GameObject and
                // its state, and only then is the screen saved and closed.
                HoloCommandShowFileHelper.getSingleton().aEx_destroy();
                zenterio.aEx_destroyGameObject();
                zenterio.destroyZenterio();

                ui.saveAndCloseScreen();
            });
            // The factory's LayoutElement is replaced with a fresh one, so the back button is
            // sized by the 32 by 32 preferred values alone.
            backButton.aEx_RemoveComponent<LayoutElement>();
            LayoutElement le = backButton.aEx_GetOrAddComponent<LayoutElement>();
            le.preferredWidth = 32;
            le.preferredHeight = 32;

            topBar.addChild(backButton);
            topBar.addChild(f.newPlaceholder());
        }

        private void closeHolo(SimpleUiScreen ui)
        {
            mainSceneController.getOrAddInstance().aEx_destroy();
            mainSceneController = null;
            ui.cancelAndCloseScreen();
        }

        /// <summary>
        /// Adds a second full-stretch panel that holds a vertical column of branding icons with a
        /// minimum width of 120. Nothing is added when the slide container has no premium data or
        /// no branding.
        /// </summary>
        private void addPremiumIcon(SimpleUiFactory f, GameObject target)
        {
            //outer panel for icons on the right side
            GameObject panel = f.newHorizontalPanel(0, 0, TextAnchor.MiddleCenter);
            panel.aEx_GetOrAddComponent<ContentSizeFitter>().enabled = false;
            HorizontalLayoutGroup panelHLayout = panel.GetComponent<HorizontalLayoutGroup>();
            panelHLayout.childAlignment = TextAnchor.UpperCenter;
            f.initTransformStretchStretch(panel);
            // The layout is rebuilt right away, before the panel is parented to target.
            LayoutRebuilder.ForceRebuildLayoutImmediate(panel.aEx_GetOrAddComponent<RectTransform>());
            target.addChild(panel);

            //element inside outer panel which gets stretched to left by layoutelement and contentsizefitter
            GameObject panelPremiumIcons = panel.addChild(f.newVerticalPanel(32, 16));
            RectTransform rectPanel = panelPremiumIcons.aEx_GetOrAddComponent<RectTransform>();
            rectPanel.init(1, 1, 0, 0, 0, 1);

            LayoutElement le = panelPremiumIcons.aEx_GetOrAddComponent<LayoutElement>();
            le.minWidth = 120;
            ContentSizeFitter csf = panelPremiumIcons.aEx_GetOrAddComponent<ContentSizeFitter>();
            csf.horizontalFit = ContentSizeFitter.FitMode.MinSize;

            Premium premium = mainSceneController.slideContainer.premium;
            if (premium != null)
            {
                if (premium.branding != null)
                {
                    // The vendor logo is shown only when the branding allows it; a click on it
                    // opens a fixed website.
                    if (premium.branding.isZenterioAllowedToBeShown())
                    {
                        panelPremiumIcons.addChild(f.newImage("UcHoloplayer/Icons/ic_logo-horizontal-transparent-white", 0.24f,
                  (GameObject a) => {
                      Application.OpenURL("www.product-vendor.example");
                  }, 32f));
                    }

                    // The branding file is looked up from the sId of the first slide in the
                    // container and the project folder; the custom logo is added only if that file
                    // exists and loads as a Sprite.
                    FileX file = premium.branding.getBrandingFile((int)mainSceneController.slideContainer.slides[0].sId, mainSceneController.project.getProjectFolder(true));
                    if (file.isNotNullAndExists())
                    {
                        Sprite brandingLogo = Util.IO.loadAsset<Sprite>(file);
                        if (brandingLogo != null)
                        {
                            panelPremiumIcons.addChild(f.newImage(brandingLogo, 0.1f,
                                    (GameObject a) => {
                                        // A click on the custom logo opens the branding website
                                        // only when its URL is not empty; otherwise the click does
                                        // nothing.
                                        if (!premium.branding.brandingWebsiteUrl.isNullOrEmpty())
                                            Application.OpenURL(premium.branding.brandingWebsiteUrl);
                                    }, 32f));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers the EventBus handlers that keep the time-travel dropdowns in step with slide
        /// changes in the main and split views, and with the split view being turned on or off.
        /// </summary>
        private void addEventActiveSlideChangedListener(SimpleUiFactory f)
        {
            EventBus.AddEventListener<Slide, Slide>(this, ZenterioV2.EVENT_UI_CHANGED, (Slide oldActiveSlide, Slide newActiveSlide) =>
            {
                // The main dropdown is rebuilt only when needToCreateTTDropdown says so and the
                // new slide is not a direct child of the old one, for example a time-travel child
                // reached from its parent. Rebuilding clears DropDownParent and adds a new
                // dropdown for the main view.
                bool needToCreateNewTTDropdown = needToCreateTTDropdown(oldActiveSlide, newActiveSlide);
                if (needToCreateNewTTDropdown)
                {
                    if (newActiveSlide.getParentSlide() != oldActiveSlide && uiMapTT.getTargetComp<GameObject>("DropDownParent") != null)
                    {
                        uiMapTT.getTargetComp<GameObject>("DropDownParent").aEx_destroyAllChildren();
                        uiMapTT.getTargetComp<GameObject>("DropDownParent").addChild(setupTimeTravelDropdown(f, uiMapTT, zenterio, false));
                    }
                }
            });

            // Same rule for the split view, but it rebuilds the right-screen bar with
            // isSplitScreen true, so the dropdown is built from splitScreenZenterio.
            EventBus.AddEventListener<Slide, Slide>(this, "Split screen slide changed", (Slide oldActiveSlide, Slide newActiveSlide) =>
            {
                bool needToCreateNewTTDropdown = needToCreateTTDropdown(oldActiveSlide, newActiveSlide);
                if (needToCreateNewTTDropdown)
                {
                    if (newActiveSlide.getParentSlide() != oldActiveSlide)
                    {
                        uiMapTTRightScreen.getTargetComp<GameObject>("DropDownParent").aEx_destroyAllChildren();
                        uiMapTTRightScreen.getTargetComp<GameObject>("DropDownParent").addChild(setupTimeTravelDropdown(f, uiMapTTRightScreen, zenterio, true));
                    }
                }
            });

            // When the split view is turned on and exists, its dropdown is rebuilt, the unlock
            // button is hidden and the colored split button is shown. Whatever isActive is, the
            // lock-view container, the lock button and the right-screen bar follow it.
            EventBus.AddEventListener(this, "UI event for split screen", (bool isActive) =>
            {
                if (zenterio.splitScreenZenterio != null && isActive)
                {
                    uiMapTTRightScreen.getTargetComp<GameObject>("DropDownParent").aEx_destroyAllChildren();
                    uiMapTTRightScreen.getTargetComp<GameObject>("DropDownParent").addChild(setupTimeTravelDropdown(f, uiMapTTRightScreen, zenterio, true));
                    lockViewsMap.getTargetComp<Button>("unlock-button").gameObject.SetActive(false); // disable unlock button by default
                    uiMapTT.getTargetComp<Button>("button-colored").gameObject.SetActive(isActive);
                    uiMapTT.getTargetComp<Button>("button").gameObject.SetActive(!isActive);
                }
                lockViewsMap.getTargetComp<GameObject>("LockViewButton").SetActive(isActive);
                lockViewsMap.getTargetComp<Button>("lock-button").gameObject.SetActive(isActive);
                TTRightScreenPrefabGO.SetActive(isActive);

            });
        }

        /// <summary>
        /// Decides whether a slide change needs a new time-travel dropdown: yes when the floorplan
        /// differs, yes when the parent slide differs, and yes when the parent is shared but is a
        /// floorplan slide. Example: A1 to A2, both children of the same non-floorplan slide A on
        /// the same floorplan, returns false, so the current dropdown is kept.
        /// </summary>
        private bool needToCreateTTDropdown(Slide oldActiveSlide, Slide newActiveSlide)
        {
            bool requestTheNewScene = false;

            if (newActiveSlide.getParentFloorplan() != oldActiveSlide.getParentFloorplan())
            {
                return true;
            }

            Slide newActParentSlide = newActiveSlide.getParentSlide();
            bool bHasTheSameParentSlide = hasTheSameParentSlide(oldActiveSlide, newActiveSlide);

            //is dropdown A equal to dropdown B
            if (bHasTheSameParentSlide)
            {
                //last Item was FloorplanSlide
                if (newActParentSlide.isFloorplanSlide())
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return requestTheNewScene;
        }

        private bool hasTheSameParentSlide(Slide oldActiveSlide, Slide newActiveSlide)
        {
            return oldActiveSlide.getParentSlide() == newActiveSlide.getParentSlide();
        }

        /// <summary>
        /// Chooses the split or main scene controller. When its active slide is a time-travel
        /// child, the parent is used as the root, so the dropdown lists every sibling and not only
        /// the active slide's own children.
        /// </summary>
        public static GameObject setupTimeTravelDropdown(SimpleUiFactory f, UiInjectionLinkMap uiMapTT, ZenterioV2 manager, bool isSplitScreen)
        {
            Slide parentSlide = null;
            SceneController sceneController = isSplitScreen ? manager.splitScreenZenterio : manager.mainZenterio;
            if (sceneController.activeSlide.isTimetravelChild())
            {
                parentSlide = sceneController.activeSlide.getParentSlide();
            }
            else
            {
                parentSlide = sceneController.activeSlide;
            }
            return generateTimeTravelDropdown(f, parentSlide, uiMapTT, manager, isSplitScreen);
        }

        private static string getTimeAgoFromSlide(Slide TTSlide)
        {
            return TTSlide.getTimeStampUtc().timeAgoDualString();
        }

        /// <summary>
        /// Builds a dropdown with one option for each time-travel child of parentSlide plus
        /// parentSlide itself, sorted by timestamp. The option matching the active slide is
        /// preselected, and the TT-Caption text of uiMap shows the active slide's relative time.
        /// </summary>
        private static GameObject generateTimeTravelDropdown(SimpleUiFactory f, Slide parentSlide, UiInjectionLinkMap uiMap, ZenterioV2 manager, bool isSplitScreen)
        {
            // A null child list is replaced with an empty one, so a slide with no time-travel
            // children still gives a dropdown with one option, the slide itself.
            if (parentSlide.slideNodesV2 == null)
            {
                parentSlide.slideNodesV2 = new List<Slide>();
            }
            // The parent is added to the list returned by Copy, not to slideNodesV2 directly.
            List<Slide> timeTravelSlides = parentSlide.slideNodesV2.Copy();
            timeTravelSlides.Add(parentSlide);

            timeTravelSlides.sortByTimestamp();

            List<Pair<Dropdown.OptionData, Action>> ddList = new List<Pair<Dropdown.OptionData, Action>>();

            DropdownExt.RemoteContr rdropDownBehaviour = new DropdownExt.RemoteContr();

            // Stays -1 when the active slide is not among the listed slides; that value is passed
            // to newDropdown unchanged.
            int selected = -1;

            SceneController sceneController = isSplitScreen ? manager.splitScreenZenterio : manager.mainZenterio;
            for (int i = 0; i < timeTravelSlides.Count; i++)
            {
                // Declared inside the loop so each option's lambda captures its own slide;
                // capturing i would leave every option reading the value i has after the loop.
                var TTSlide = timeTravelSlides[i];
                // Each option is labeled with its absolute local timestamp; choosing it switches
                // slides and sets the caption to that slide's relative time.
                ddList.Add(newDropdownItem(TTSlide, getTimestampFromSlide(TTSlide), manager, isSplitScreen, () =>
                {
                    uiMap.setupText("TT-Caption", getTimeAgoFromSlide(TTSlide));
                }));

                if (TTSlide == sceneController.activeSlide)
                {
                    selected = i;
                    uiMap.setupText("TT-Caption", getTimeAgoFromSlide(TTSlide));
                }
            }
            // The caption is set once more from the active slide, so it is right even when no
            // option matched.
            uiMap.setupText("TT-Caption", getTimeAgoFromSlide(sceneController.activeSlide));
            GameObject spLoadPDF = f.newDropdown(ddList, selected, Color.white, f.usedColors.colorContrastToBackground, rdropDownBehaviour, 0.4f);

            // The Selected row of the dropdown gets 3 padding and spacing, a label that fills the
            // height, and a clock icon sized 32 by 32.
            GameObject cont = spLoadPDF.aEx_GetOrAddChild("Selected");
            HorizontalLayoutGroup hg = cont.GetComponent<HorizontalLayoutGroup>();
            hg.padding.right = 3;
            hg.padding.left = 3;
            hg.padding.top = 3;
            hg.padding.bottom = 3;
            hg.spacing = 3;
            cont.aEx_GetChild("Label").GetComponent<LayoutElement>().flexibleHeight = 1;

            GameObject clockIcon = f.newIcon("UcHoloplayer/Icons/white/ic_timetravel_white");
            clockIcon.GetComponent<LayoutElement>().aEx_RemoveFromParent();
            LayoutElement le = clockIcon.AddComponent<LayoutElement>();
            le.preferredHeight = 32;
            le.preferredWidth = 32;
            cont.aEx_addChild(clockIcon, false, true);
            return spLoadPDF;
        }

        /// <summary>
        /// The UTC timestamp is converted to local time and formatted as year/month/day
        /// hours:minutes in 24-hour form.
        /// </summary>
        private static string getTimestampFromSlide(Slide TTSlide)
        {
            return TTSlide.getTimeStampUtc().ToLocalTime().ToString("yyyy/MM/dd HH:mm");
        }

        private static ALFloorplanViewer getOrAddFloorplanViewer()
        {
            return getFloorplanWrapper().aEx_GetOrAddComponent<ALFloorplanViewer>();
        }

        private static GameObject getFloorplanWrapper()
        {
            return Zenterio.instance.gameObject.aEx_GetOrAddChild("Floorplan");
        }

        private static void activateFloorplanView(Slide floorplanSlide, GameObject footerIcon)
        {
            getOrAddFloorplanViewer().aEx_destroyGameObject();
            ALFloorplanViewer instance = getOrAddFloorplanViewer();
            instance.showFloorplan(floorplanSlide);
            footerIcon.GetComponent<Button>().interactable = true;
        }

        /// <summary>
        /// Horizontal panel with default spacing and the factory's default button background in
        /// transparent color, with its center filled so the whole area is drawn; createUi uses it
        /// behind the menu icon.
        /// </summary>
        public static GameObject getHorizontalPanelWithDefaultBg(SimpleUiFactory f)
        {
            GameObject panel = f.newHorizontalPanel(0, f.defaultSpacing);
            f.setBackgroundToNonFilledDefaultButtonBg(panel, f.usedColors.colorTransparent);
            Image image = panel.GetComponent<Image>();
            image.fillCenter = true;
            return panel;
        }

        private List<Slide> getSLideListForSlideDropdown(Slide mainSlide)
        {
            Slide parentSlide = mainSlide.getParentSlide();
            List<Slide> listToShow;//extra list contains only timeroot nodes
            if (parentSlide != null)
            {
                listToShow = parentSlide.slideNodesV2;
            }
            else
            {
                listToShow = mainSlide.parent.slides.Where(x => x.isFloorplanSlide() == false).ToList();
            }

            return listToShow;
        }

        /// <summary>
        /// Pairs the option text with its click action. Floorplan slides never trigger a slide
        /// switch, but the extra action still runs for them, for example the caption update from
        /// generateTimeTravelDropdown.
        /// </summary>
        private static Pair<Dropdown.OptionData, Action> newDropdownItem(Slide slideToSwitchTo, string itemText, ZenterioV2 manager, bool splitScreenTT, Action additionalAction = null)
        {
            return new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData(itemText),
                        () => {
                            if (!slideToSwitchTo.isFloorplanSlide())
                            {
                                // The switch goes to the slide closest in timestamp to the current
                                // one, in the split view when splitScreenTT is true.
                                manager.switchToSlideWithSimilarTimestampToCurrentSlide(slideToSwitchTo, splitScreenTT);
                            }
                            additionalAction?.InvokeIfNotNull();
                        }
                    );
        }
    }
}
