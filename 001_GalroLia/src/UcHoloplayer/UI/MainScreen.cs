/*
 * Builds and drives the start menu of a holo player: displayMainScreen creates or reuses a
 * singleton root object whose "UI" child carries a SimpleUiScreen and this component, and createUi
 * then fills a grid with buttons for the user's projects, cached projects, QR scanning, settings,
 * a paged public list and quit. Each way of opening a project (list click, sphere icon, QR code,
 * pasted URL, intent broadcast, local file) gets a player instance, shows the project and calls
 * closeAllStartUis, which hides the menu through the show/hide event and tears down QR scanning
 * and the VR scene. When a head-mounted display is detected, the menu moves into world space,
 * sensor input is switched on, and project lists can appear as icons placed on a sphere under the
 * VR_MAIN_SCENE singleton. cachedHolosFolder, set once by initFolders, is the download and
 * thumbnail cache shared by all these paths.
 */
using System;
using System.Collections.Generic;
using UcCamera;
using UcGoogleAnalytics;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcHoloplayer.Photosphere;
using UcHttp;
using UcInput;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UC_aEx;
using UcModelLoader;
using SimpleUi.UI;

namespace UcHoloplayer.UI {
    /// <summary>
    /// The true argument makes any reference to this class from other code a compile error, not
    /// just a warning.
    /// </summary>
    [Obsolete("Not used anymore, see new AfterLife app", true)]
    class MainScreen : MonoBehaviour, UiScreen {
        
        /// <summary>
        /// Event name that the ShowHideEventListener on the root object listens for; broadcasting
        /// it with true shows the menu, and closeAllStartUis broadcasts it with false to hide it.
        /// </summary>
        public const string EVENT_SHOW_HIDE_MAIN_SCREEN = "showHideMainScreen";

        /// <summary>
        /// Singleton name of the root object that holds the 2D menu; showMainScreenInWorldSpace
        /// looks the root up again by this name.
        /// </summary>
        public const string MAIN_SCREEN = "MainScreen";
        /// <summary>
        /// Singleton name of the root for the 3D content: the sphere of project icons and the
        /// background photosphere; destroyVrMainSceneIfNeeded destroys the whole root.
        /// </summary>
        public const string VR_MAIN_SCENE = "VrMainScene";

        /// <summary>
        /// Page size for the public project list, used both as the request count and as the step
        /// between placeholder offsets.
        /// </summary>
        private const int nrOfProjectsPerExplorePage = 12;

        private ModelLoader modelLoader = new ModelLoader();

        /// <summary>
        /// The folder fields are null until initFolders runs; testHolosFolder is assigned last
        /// there and serves as the "already initialised" flag.
        /// </summary>
        FileX testHolosFolder;
        FileX cachedHolosFolder;
        FileX scannedObjectsFolder;
        public bool showDebugUi = false;
        public bool show3dScannerButton = false;
        bool show3dSphereUiBackground = true;
        /// <summary>
        /// Stays false until an HMD is detected; it drives the VR switch in listenForHmdDetected
        /// and decides whether createUi adds the construction-examples button.
        /// </summary>
        bool vrModeIsNowEnabled = false;
        /// <summary>
        /// World size passed to createIconIn3dSpace for every 3D icon, whether project thumbnail or
        /// close button.
        /// </summary>
        float elemSize = 4f;

        /// <summary>
        /// Entry point that creates the menu if needed, makes it visible and hooks the HMD
        /// listener. Calling it again reuses the same singleton root, "UI" child and components,
        /// because each lookup is a get-or-add.
        /// </summary>
        public static void displayMainScreen() {
            GameObject mainScreen = Singleton.aEx_GetOrAddGOSingleton(MAIN_SCREEN);
            mainScreen.aEx_SetActive(true);
            // The listener must have its eventName set before the broadcast below, or that
            // broadcast would not reach it.
            var showHideListener = mainScreen.aEx_GetOrAddComponent<ShowHideEventListener>();
            showHideListener.eventName = EVENT_SHOW_HIDE_MAIN_SCREEN;
            EventBus.Broadcast(EVENT_SHOW_HIDE_MAIN_SCREEN, true);

            // SimpleUiScreen is added before MainScreen on the same child, so it already exists
            // when this component becomes active.
            mainScreen.aEx_GetOrAddChild("UI").aEx_GetOrAddComponent<SimpleUiScreen>();
			var mainUi = mainScreen.aEx_GetOrAddChild("UI").aEx_GetOrAddComponent<MainScreen> ();
            // Each call resets vrModeIsNowEnabled to false and registers the HMD callback again.
            mainUi.listenForHmdDetected();
        }

        /// <summary>
        /// Folders are created on enable so that OnIntentFilter can use cachedHolosFolder even
        /// before createUi has run.
        /// </summary>
        public void OnEnable() {
            initFolders();
            EventBus.AddEventListener<string>(this, "OnIntentFilter", OnIntentFilter);
        }

        /// <summary>
        /// Shows a fixed list of project URLs on the 3D sphere; each URL is resolved to a project
        /// asynchronously by newGoForUrl.
        /// </summary>
        void showExample3dUi(List<String> pList) {
            SimpleUiFactory f = Singleton.instance<SimpleUiFactory>();
            showProjectsIn3d(f, pList);
        }

        /// <summary>
        /// Idempotent: the early return on a non-null testHolosFolder skips all work after the
        /// first call, which matters because both OnEnable and createUi call it.
        /// </summary>
        void initFolders() {
            if (testHolosFolder != null)
                return;
            cachedHolosFolder = new FileX(IO.getFolderForCaching(), "OfflineCache");
            if (!cachedHolosFolder.exists) {
                cachedHolosFolder.createDir();
            }
            // Returns the user-visible app folder; the Scanned_3D_Objects subfolder below it is
            // created if it is missing.
            FileX commonAppFolder = IO.getFolderForUserFriendlyInteraction("Zenterio", false, true);
            scannedObjectsFolder = new FileX(commonAppFolder, "Scanned_3D_Objects");
            if (!scannedObjectsFolder.exists) {
                scannedObjectsFolder.createDir();
            }
            testHolosFolder = IO.getFolderForUserFriendlyInteraction("TestHolos", true, true);
        }

        public void OnDisable() {
        }

        /// <summary>
        /// Callback used by SimpleUiScreen to build the menu into target. The order is:
        /// transparency tweaks for HMDs, vertical panel with action bar, a delayed connectivity
        /// warning, the button grid, and then the debug buttons.
        /// </summary>
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            initFolders();
            // On a head-mounted device the factory's shared colours become semi-transparent or
            // invisible, so every element built afterwards with this factory inherits them.
            if (VRHelper.IsHmd()) {
                Debug.LogWarning("Will make main menu ui transparent because isHeadMountedDevice==true");
                f.usedColors.colorBg.a = 0.5f;
                f.usedColors.colorButtonBg.a = 0f;
                f.usedColors.colorPrimary.a = 0.5f;
            }

            GameObject verticalPanel = f.newDefaultVerticalContainer(target);
            GameObject actionBar = verticalPanel.aEx_addChild(f.newActionbar(ui, "Holo Player"));
            actionBar.aEx_addChild(newMenuForOtherFeatures(ui, f, scannedObjectsFolder));

            // Connectivity is checked asynchronously, with 1.5 passed as the last argument; the
            // result handler defers its UI change to the next Update of this object, because the
            // callback may not run at a point where the hierarchy can be changed.
            InternetConnectionHelper.hasInternet(
                (bool hasInternet) => {
                    MonoCommandFactory.execOnNextUpdate(this.gameObject, () => {
                        if (hasInternet == false) {
                            // The warning is appended to the vertical panel when the check
                            // returns, so it may appear below the grid rather than directly under
                            // the action bar.
                            verticalPanel.aEx_addChild(f.newWarningText("No Iternet Connection!", -1));
                        } else {
                            bool inWifi = InternetConnectionHelper.currentlyInWifiMode();
                            if (inWifi == false) {
                                verticalPanel.aEx_addChild(f.newWarningText("Not connected to WiFi!", -1));
                            }
                        }
                    });
                }, 1.5f
            );
            
            // Square grid for the main buttons; the arguments -1, 4 and 2 are passed straight to
            // the factory.
            GameObject grid = verticalPanel.aEx_addChild(f.newSquareGridContainer(-1, 4, 2));
            grid.aEx_addChild(
                f.newIconButtonWithText("UcSimpleUi/SimpleUi/Icons/white/toolbar/user168", "My Holos", (a)=>showUsersHolos(ui, f)));
            // This entry may be null when the cache folder holds no readable projects.
            grid.aEx_addChild(
                newIconButtonForCachedProjects(ui, f));
            grid.aEx_addChild(
                newIconButtonForQrScanner(ui, f));
            grid.aEx_addChild(
                f.newIconButtonWithText("UcSimpleUi/SimpleUi/Icons/white/toolbar/settings48", "Settings", (a) => {
                    // Opens a settings screen built by the lambda. Each checkbox writes its value
                    // to HoloSettings as soon as it changes and returns true, which accepts the
                    // new value.
                    ui.show("Settings", (sui, sf, starget) => {
                        GameObject dialogBox = sf.newDefaultDialogBox(starget);
                        dialogBox.aEx_addChild(sf.newActionbar(sui, "Settings"));
                        dialogBox.aEx_addChild(sf.newCheckbox("Show Pause Buttons", HoloSettings.getShowPauseButtons(), (newValue) => {
                            HoloSettings.setShowPauseButtons(newValue);
                            return true;
                        }));
                        dialogBox.aEx_addChild(sf.newCheckbox("Show Multi User Button", HoloSettings.getShowNetwork(), (newValue) => {
                            HoloSettings.setShowNetwork(newValue);
                            return true;
                        }));
                        // Accepts the text only if int.Parse succeeds, then clamps it to 10..1000:
                        // "5" becomes 10, "2000" becomes 1000 and "60" stays 60. Text such as
                        // "abc" or "" throws, gets logged, shows a toast and returns false so the
                        // input is rejected.
                        dialogBox.aEx_addChild(sf.newInputField("Framerate", 1f, "" + Application.targetFrameRate, (newValue) => {
                            try {
                                int frameRate = int.Parse(newValue);
                                if (frameRate < 10) {
                                    frameRate = 10;
                                }
                                if (frameRate > 1000) {
                                    frameRate = 1000;
                                }
                                Application.targetFrameRate = frameRate;
                                return true;
                            }
                            catch (Exception e) {
                                Debug.LogWarning(e);
                            }
                            Toast.show("Framerate=" + newValue + " is not a valid number", 16, 1.5f);
                            return false;
                        }));
                        dialogBox.aEx_addChild(sf.newCancelOkButtonsV2(ui, "Save"));
                    });
                }));
            // The public list starts with a single placeholder at offset 0. When the list reaches
            // it, the placeholder's onItemInListReached action loads the first page, which pages
            // the list lazily.
            grid.aEx_addChild(
                f.newIconButtonWithText("UcSimpleUi/SimpleUi/Icons/white/dot13", "Public Holos", (a) => {
                    GameObject actionbar = f.newActionbar(ui, "Latest public holos");
                    var projects = new List<Project>();
                    addNewPlaceholderProject(projects, 0);
                    ui.show(new ProjectListUi(projects, actionbar, openHoloProject, cachedHolosFolder));
                }));

            // Checked only when the menu is built, so the examples button appears only if an HMD
            // had already been detected by then.
            if (this.vrModeIsNowEnabled)
                grid.aEx_addChild(
                    f.newIconButtonWithText("UcSimpleUi/SimpleUi/Icons/white/menu33", "Construction Examples", (a) =>
                            showExample3dUi(ExampleHoloLists.getContructionExamples()), 1, 1f / 2)
                );

            // Closing this last screen, for example through the Quit button below, ends the app.
            ui.killAppOnLastScreenClosed = true;
            grid.aEx_addChild(
                f.newIconButtonWithText("UcSimpleUi/SimpleUi/Icons/white/technology", "Quit", (a) => ui.cancelAndCloseScreen()));

            // showDebugUi is a public field, so it can be set on the component; its default is
            // false.
            if (this.showDebugUi) {
                addDebugUi(ui, f, verticalPanel);
            }
        }

        /// <summary>
        /// Keeps vrModeIsNowEnabled in step with HMD detection. The first detection switches to
        /// world-space UI, enables sensor input and shows the background sphere. A repeated
        /// detection is only logged. Losing the HMD disables sensor input but leaves the UI in
        /// world space.
        /// </summary>
        private void listenForHmdDetected() {
            this.vrModeIsNowEnabled = false;
            VRHelper.listenForHmdDetected(this.gameObject,
                (bool hmdDetected) => {
                    if (hmdDetected && this.vrModeIsNowEnabled) {
                        Debug.LogWarning("Ignoring subsequent vr mode calls");
                    }
                    // Detection while VR mode is off: the flag is set before the three calls, so a
                    // second callback arriving later falls into the "ignoring" branch.
                    if (hmdDetected && !this.vrModeIsNowEnabled) {
                        this.vrModeIsNowEnabled = hmdDetected;
                        showMainScreenInWorldSpace(this.vrModeIsNowEnabled);
                        switchOnSensorInput(this.vrModeIsNowEnabled);
                        showVrBgImage(this.vrModeIsNowEnabled);
                    }
                    else if (this.vrModeIsNowEnabled && !hmdDetected) {
                        // HMD lost while VR mode is on: only sensor input is turned off.
                        this.vrModeIsNowEnabled = hmdDetected;
                        switchOnSensorInput(this.vrModeIsNowEnabled);
                        Debug.LogError("Not yet implemented to show the UI in 2d mode again");
                    }
                });
        }
        /// <summary>
        /// Enables or disables the whole set of input helpers in one step. The same bool is passed
        /// to each instance(...) call and to aEx_setEnabled, and the work is deferred to the next
        /// Update on the main thread object.
        /// </summary>
        private static void switchOnSensorInput(bool enable) {
            var t = MainThread.getInstance();
            MonoCommandFactory.execOnNextUpdate(t, () => {
                HandsfreeClick.useAutoCursorClicker(enable);
                RotationFuser.instance(enable).aEx_setEnabled(enable);
                GyroControllerV3.instance(enable).aEx_setEnabled(enable);
                
                RotationByTouchV2.instance(enable).aEx_setEnabled(enable);
                ZoomableV2.instance(enable).aEx_setEnabled(enable);
            });
        }

        /// <summary>
        /// Adds a VrUiConverter to the existing "UI" child, with a fixed pixel size of 640x640.
        /// With external controllers, following the camera is turned off and the root is placed at
        /// a fixed pose rotated 270 degrees about Y. The vrModeActive argument is not read.
        /// </summary>
        static void showMainScreenInWorldSpace(bool vrModeActive) {
            // Uses the get-only singleton lookup, so it relies on displayMainScreen having created
            // the root first.
            GameObject mainSceneRoot = Singleton.aEx_GetGOSingleton(MainScreen.MAIN_SCREEN);
            VrUiConverter vrConv = mainSceneRoot.aEx_GetChild("UI").aEx_GetOrAddComponent<VrUiConverter>();
            vrConv.fixedPixelSize = new Vector2(640, 640);
            if (VRHelper.hasExternalControllersEnabled()) {
                vrConv.enableFollowCameraLogic = false;
                mainSceneRoot.transform.position = new Vector3(-1.379f, .9f, .397f);
                mainSceneRoot.transform.rotation =
                    new Quaternion() { eulerAngles = new Vector3(0, 270, 0) };
            }
        }

        /// <summary>
        /// Returns null when show3dScannerButton is false. Otherwise it returns a small icon that
        /// opens a "More.." dialog; the scanner button inside that dialog only logs an error. The
        /// scannedObjectsFolder parameter is not read.
        /// </summary>
        private GameObject newMenuForOtherFeatures(SimpleUiScreen pUi, SimpleUiFactory pF, FileX scannedObjectsFolder) {
            if (!show3dScannerButton) {
                return null;
            }
            return pF.newImage("UcSimpleUi/SimpleUi/Icons/white/toolbar/dot11", 0.1f, (a) => {
                    pUi.show(new UiModifier (
                        (ui, uiFactory, target) => {
                            uiFactory.setupAsCanvas(target);
                            GameObject dialogBox = uiFactory.newDefaultDialogBox(target);
                            GameObject container = dialogBox.aEx_addChild(uiFactory.newActionbar(ui, "More.."));

                            GameObject innerPanel = dialogBox.aEx_addChild(uiFactory.newVerticalPanel(5, 5));
                            innerPanel.aEx_addChild(uiFactory.newText("You can scan 3d markers to be used for AR 'object tracing' in projects.example", 1));
                            innerPanel.aEx_addChild(uiFactory.newButtonWithImage("UcSimpleUi/SimpleUi/Icons/white/toolbar/eye50", "3D Object Scanner", (d) => {
                                Log.e("FIXME 3dScanner is part of BrisaLio!");
                                }));
                        }
                    ));
            }, maxHeight:-1);
        }


        /// <summary>
        /// Appends a placeholder item that shows the range it stands for. With offset 0 and a page
        /// size of 12 the name is "Loading holo 0 - 12..."; when the list reaches it, the next page
        /// is requested.
        /// </summary>
        private void addNewPlaceholderProject(List<Project> projects, int offset) {
            var ph = new Project();
            ph.name = "Loading holo " + offset + " - " + (offset + nrOfProjectsPerExplorePage) + "...";
            ph.onItemInListReached = createLoadMoreProjectsAction(projects, offset, ph);
            projects.Add(ph);
        }

        /// <summary>
        /// Builds the lazy-load action for one placeholder. On success the placeholder is removed,
        /// the returned projects are appended in place, and a new placeholder is added at offset +
        /// 12. For example, offset 12 loads items 12..23 and then adds "Loading holo 24 - 36...".
        /// The force-refresh broadcast makes the list redraw the changed collection.
        /// </summary>
        Action createLoadMoreProjectsAction(List<Project> projects, int offset, Project parentPlaceholderProject) {
            return () => {

                var onSuccess = new Action<HoloProjectListResponse>(
                    r => {
                        // Removal uses reference equality on the placeholder passed in when the
                        // action was created, so each action removes only its own placeholder.
                        if (parentPlaceholderProject != null)
                            projects.Remove(parentPlaceholderProject);
                        projects.AddRange(r.data.data);
                        addNewPlaceholderProject(projects, offset + nrOfProjectsPerExplorePage);
                        EventBus.Broadcast("listUiForceRefresh");
                    }
               );

                // Requests one page from the given offset; there is no failure callback here, so
                // on failure the placeholder simply remains.
                HoloRestHelper.loadPublicHolos(onSuccess, offset, nrOfProjectsPerExplorePage);
            };
        }

        /// <summary>
        /// Fetches the logged-in user's projects, then builds an action bar with "download all" and
        /// logout icons and shows the list, either as a 2D list or in 3D on an HMD.
        /// </summary>
        private void showUsersHolos(SimpleUiScreen ui, SimpleUiFactory f) {
            UserManager.Instance.getUserProjects(ui,
                (projects) => {
                    GameObject actionbar = f.newActionbar(ui, "My Holos");
                    actionbar.aEx_addChild(f.newImage("UcSimpleUi/SimpleUi/Icons/white/toolbar/download11", command: a => {
                        DialogHelper.showQuestion("Confirmation", "Do you really want to download all your projects? This could take up to 2 min for each project, and drain your data plan.", () => {
                            // A task queue with a limit of 5 is shared by all projects, so their
                            // asset downloads pass through one queue rather than each starting its
                            // own. Errors are only logged.
                            var vqLimit = new TaskQueueV3<bool>(5);
                            foreach (var p in projects) {
                                p.downloadFullAssetsProject(new SlideContainer(), null, vqLimit, (Exception e) => {
                                    Log.e(e);
                                });
                            }
                        });

                    }, maxHeight: -1));
                    actionbar.aEx_addChild(f.newImage("UcSimpleUi/SimpleUi/Icons/white/exit22", command: a => {
                            // The screen closes only when the callback reports a successful
                            // logout.
                            UserManager.Instance.logoutV2(onLoggedOut => {
                                if (onLoggedOut) {
                                    ui.cancelAndCloseScreen();
                                }
                            });
                        }, maxHeight: -1));

                    showProjectList(ui, f, projects, actionbar);
                    // Shows a progress entry under the key "userLogin" at 100, with a 30 second
                    // lifetime, after the list has been shown.
                    ProgressScreen.showProgress("userLogin", 100, lifetimeMS: 30000);
                }
            );
        }

        /// <summary>
        /// Sets the alpha values on the factory singleton when the menu is built, so the QR screen
        /// can show the camera image behind it. Because that instance is shared, the change affects
        /// every other use of the same singleton.
        /// </summary>
        GameObject newIconButtonForQrScanner(SimpleUiScreen ui, SimpleUiFactory f) {
            var qrUiF = Singleton.instance<SimpleUiFactory>();
            qrUiF.usedColors.colorBg.a = 0.6f;
            qrUiF.usedColors.colorButtonBg.a = 0.5f;
            qrUiF.usedColors.colorPrimary.a = 0.5f;
            return f.newIconButtonWithText("UcSimpleUi/SimpleUi/Icons/white/qrCode", "Scan QR Code", (a) => {
                AnalyticsHelper.TrackScreen("OfflineProjects");
                var qrScanUiScreen = new DefaultUiScreen();
                GameObject verticalPanel = qrScanUiScreen.getVerticalPanel(qrUiF);
                ARBackground.instance(true).aEx_setEnabled(true);
                // Cancelling the QR screen turns scanning off; returning true lets the cancel go
                // ahead.
                verticalPanel.AddComponent<OnCancelListener>().onCancel = () => { enableQrScanning(false); return true; };

                verticalPanel.aEx_addChild(qrUiF.newActionbar(ui, "QR Scanner"));
                verticalPanel.aEx_addChild(qrUiF.newTextWithImage("UcSimpleUi/SimpleUi/Icons/white/qrCode", "Point the camera on a QR Code of any holo project to open it. The QR code is shown in the share window of a holo.", padding: 8));

                // Scanning starts before the screen is shown, so codes can be detected while the
                // screen is still opening; a detected code opens the project through
                // onQrCodeDetected.
                enableQrScanning(true);
                generateUrlBarForHoloLinks(qrUiF, verticalPanel);
                ui.show(qrScanUiScreen);
            });
        }
        /// <summary>
        /// Adds a paste-a-link card only on non-HMD devices, which have no keyboard-free
        /// alternative to it. The button triggers the same save callback as the input field, so
        /// both lead to loadHoloFromUrl.
        /// </summary>
        private void generateUrlBarForHoloLinks(SimpleUiFactory f, GameObject target) {
            if (VRHelper.IsHmd() == false) {
                // The hex string is turned into the card colour by HexToColor.
                var holoLinkPanel = f.newVerticalCard(target, "E4E4E442".HexToColor());
                holoLinkPanel.aEx_addChild(f.newTextWithImage("UcSimpleUi/SimpleUi/Icons/white/toolbar/social24", "You can Copy & Paste a projects.example link here as well:"));
                var urlPanel = holoLinkPanel.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
                var url = urlPanel.aEx_addChild(f.newInputField("ZenteRio URL", .8f, "", onSaveCallback: (urlText) => {
                    loadHoloFromUrl(urlText);
                    return true;
                }));
                urlPanel.aEx_addChild(f.newButton("Open holo", .2f,
                    (a) => url.GetComponentInChildren<OnSaveListener>().onSave.Invoke()));
            }
        }

        /// <summary>
        /// Reads the cache once to decide whether to show the button at all; the click reads it
        /// again, so the list reflects downloads made since the menu was built. Any exception is
        /// logged and yields no button.
        /// </summary>
        private GameObject newIconButtonForCachedProjects(SimpleUiScreen ui, SimpleUiFactory f) {
            try {
                List<Project> projects = getCachedProjectsIn(cachedHolosFolder);
                if (projects == null || projects.Count <= 0) {
                    return null;
                }
                return f.newIconButtonWithText("UcSimpleUi/SimpleUi/Icons/white/toolbar/download11", "Recently Opened Holos", (a) => {
                    AnalyticsHelper.TrackScreen("OfflineProjects");
                    GameObject actionbar = f.newActionbar(ui, "Offline Available Holos");
                    ui.show(new ProjectListUi(getCachedProjectsIn(cachedHolosFolder), actionbar, this.openHoloProject, cachedHolosFolder));
                });
            }
            catch (Exception e) {
                Log.e(e);
                return null;
            }
        }

        /// <summary>
        /// Builds Project objects from every subfolder of the cache that holds a projectDescr.json.
        /// Files that are not directories are skipped, and a descriptor that fails to parse is
        /// logged and skipped, so the result can be shorter than the folder count. A missing folder
        /// or an empty child list gives null.
        /// </summary>
        private List<Project> getCachedProjectsIn(FileX cachedHolosFolder) {
            if (cachedHolosFolder == null || !cachedHolosFolder.exists) return null;
            List<FileX> childs = cachedHolosFolder.getChildren();
            if (childs != null && childs.Count == 0) return null;
            var holoList = new List<Project>();
            foreach (var f in childs) {
                if (f.isDirectory()) {
                    FileX projectDesc = f.getChild("projectDescr.json");
                    if (projectDesc.exists) {
                        try {
                            holoList.Add(projectDesc.loadJsonFile<Project>());
                        }
                        catch (Exception e) {
                            Log.e(e);
                        }
                    }
                }
            }
            return holoList;
        }

        /// <summary>
        /// Adds one button per test link; each button broadcasts the link as an intent, so it goes
        /// through the same OnIntentFilter path as an external intent.
        /// </summary>
        private void addDebugUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject verticalPanel) {
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "slides 1 2 3", "https://www.projects.example/app/index.html#player/5714979843997696"));

            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "sundial", "https://www.projects.example/explore?page=details&id=6264835692036096"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "json changing info box 3", "https://www.projects.example/explore?page=details&id=5264254919770112"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "json changing info boxes 2", "https://www.projects.example/explore?page=details&id=6498813741105152"));

            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "info und warning boxes", "https://www.projects.example/explore?page=details&id=5643486464311296"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "info und warning boxes v2", "https://www.projects.example/app/index.html?x=y#player/5695099354742784"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "json changing info box", "https://www.projects.example/explore?page=details&id=5756927061524480"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "TextBox", " https://www.projects.example/explore?page=details&id=5735842890907648"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "info and warning dialog", "https://www.projects.example/app/index.html#player/4814806280306688"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "floorplan test", "https://www.projects.example/explore?page=details&id=5732855288168448"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "paris", "https://www.projects.example/explore?page=details&id=6281392488972288"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "FIR v3", "https://www.projects.example/explore?page=details&id=5158055754858496"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "FIR v2", "http://projects.example/explore?page=details&id=6638864462512128"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "3d content", "https://www.projects.example/explore?page=details&id=6395598974484480"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "Group Tests", "https://www.projects.example/explore?page=details&id=5196766831968256"));
            // The only button here that loads a local .holo file from testHolosFolder instead of a
            // link.
            verticalPanel.aEx_addChild(newButtonForHoloFileInTestFolder(f, "holoWithLayers.holo"));

            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "graka tests", "https://www.projects.example/explore?page=details&id=5822560763641856"));
            
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "Animated Objects in Groups", "https://www.projects.example/explore?page=details&id=5738190023426048&debug=true"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "save test", "https://www.projects.example/app/index.html#player/4728388451303424"));
            
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "pumba", "https://www.projects.example/explore?page=details&id=6578120807153664"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "FIR", "https://www.projects.example/app/index.html#player/6263070863130624"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "model group tests", "https://www.projects.example/app/index.html#player/6201884624814080"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "miras rohre demo", "https://www.projects.example/explore?page=details&id=5391189146599424"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "2 markers", "https://www.projects.example/explore?page=details&id=5456807791165440"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "FIR model test", "https://www.projects.example/explore?page=details&id=5558649250381824"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "Marker 3d test v4", "https://www.projects.example/explore?page=details&id=5142677540569088"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "Gear", "https://www.projects.example/app/index.html#player/4832437389492224"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "Marker 3d test", "https://www.projects.example/explore?page=details&id=4777540157702144"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "Marker 3d test", "https://www.projects.example/explore?page=details&id=5631159471964160"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "Marker 3d test", "https://www.projects.example/explore?page=details&id=6484543703875584"));
        }

        /// <summary>
        /// On an HMD, an info screen is shown and the projects are placed on the 3D sphere;
        /// otherwise the 2D ProjectListUi is used, with the given action bar.
        /// </summary>
        private void showProjectList(SimpleUiScreen ui, SimpleUiFactory f, List<Project> projects, GameObject actionBar) {
            if (VRHelper.IsHmd()) {
                ui.show("VrProjectsAroundYouInfoUi", (ui2, f2, target2) => createVrProjectsAroundYouInfoUi(ui2, f2, target2, actionBar));
                showProjectsIn3d(f, projects);
            }
            else {
                ui.show(new ProjectListUi(projects, actionBar, openHoloProject, cachedHolosFolder));
            }
        }
        
        /// <summary>
        /// The action bar is moved into this info panel. Cancelling the panel destroys the 3D icon
        /// root, so the sphere disappears together with the panel.
        /// </summary>
        private void createVrProjectsAroundYouInfoUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, GameObject actionBar) {
            GameObject verticalPanel = f.newDefaultVerticalContainer(target);
            verticalPanel.aEx_addChild(actionBar);
            verticalPanel.aEx_addChild(f.newTextWithImage("UcSimpleUi/SimpleUi/Icons/white/info44", "The projects will appear around you."));
            target.AddComponent<OnCancelListener>().onCancel = () => {
                get3dUi().aEx_destroy(false);
                return true;
            };
        }

        /// <summary>
        /// Creates one icon wrapper per project that has a thumbnail URL and queues it for sphere
        /// placement. It stops after 29 icons: for example, from 40 projects with thumbnails only
        /// the first 29 are shown. Sensor input is switched on, and the root keeps the camera at
        /// its centre. Unlike the URL overload, existing children of the root are not cleared
        /// first.
        /// </summary>
        private bool showProjectsIn3d(SimpleUiFactory f, List<Project> projects) {
            var uiRoot = get3dUi();
            Queue<GameObject> toBePlacedOnSphere = new Queue<GameObject>();
            Downloader d = new Downloader();
            int counter = 0;
            foreach (Project p in projects) {
                if (p.thumbnailUrl.isNullOrEmpty()) continue;
                GameObject wrapper3dProject = new3dUiForProject(f, d, p);
                uiRoot.aEx_addChild(wrapper3dProject);
                toBePlacedOnSphere.Enqueue(wrapper3dProject);
                counter++;
                if (counter >= 29) break;
            }
            switchOnSensorInput(true);

            // StayAtCamera and SphereUi are get-or-add, so repeated calls reuse the same
            // components on the shared root.
            uiRoot.aEx_GetOrAddComponent<StayAtCamera>();

            var s = uiRoot.aEx_GetOrAddComponent<SphereUi>();
            s.createSphereUi(toBePlacedOnSphere);
            return true;

        }

        /// <summary>
        /// Gets or creates the "3dUi" child under the VR_MAIN_SCENE singleton;
        /// destroyVrMainSceneIfNeeded removes it along with that root.
        /// </summary>
        private static GameObject get3dUi() {
            return Singleton.aEx_GetOrAddGOSingleton(VR_MAIN_SCENE).aEx_GetOrAddChild("3dUi");
        }

        /// <summary>
        /// Shows the background photosphere under the VR root. An existing child with the same name
        /// is reactivated instead of being built again. A new one is built from the bg_1 texture,
        /// passing 4 and 300 to createPhotosphere, and gets a shader meant to draw it behind
        /// everything else. The vrModeActive argument is not read.
        /// </summary>
        void showVrBgImage(bool vrModeActive) {
            if (show3dSphereUiBackground) {
                string bgGoName = "MainScreenSphereBg";

                var mainScene = Singleton.aEx_GetOrAddGOSingleton(VR_MAIN_SCENE);
                GameObject bgGo = mainScene.aEx_GetChild(bgGoName);
                if (bgGo != null) {
                    bgGo.aEx_SetActive(true);
                }
                else {
                    var bgTex = IO.loadAsset<Texture2D>("UcHoloplayer/backgrounds/bg_1");
                    var wrapper = new Photosphere.Photosphere().createPhotosphere(bgGoName, 4, 300, bgTex);
                    var rend = wrapper.GetComponent<Renderer>();
                    rend.aEx_setShader("Unlit/UnlitTextureAlwaysInBack");
                    mainScene.aEx_addChild(wrapper);
                }
            }
        }

        /// <summary>
        /// URL overload: clears the icon root first, then adds one wrapper per URL without a count
        /// limit. Each wrapper starts empty and gets its icon asynchronously, so sphere placement
        /// works on the wrappers.
        /// </summary>
        private bool showProjectsIn3d(SimpleUiFactory f, List<string> projectsUrls) {
            var uiRoot = get3dUi();
            uiRoot.aEx_destroyAllChildren(false);
            Queue<GameObject> toBePlacedOnSphere = new Queue<GameObject>();
            Downloader d = new Downloader();
            foreach (string p in projectsUrls) {
                GameObject wrapper3dProject = this.newGoForUrl(f, d, p);
                uiRoot.aEx_addChild(wrapper3dProject);
                toBePlacedOnSphere.Enqueue(wrapper3dProject);
            }
            switchOnSensorInput(true);

            uiRoot.aEx_GetOrAddComponent<StayAtCamera>();


            var s = uiRoot.aEx_GetOrAddComponent<SphereUi>();
            s.createSphereUi(toBePlacedOnSphere);
            return true;
        }

        /// <summary>
        /// Returns an empty wrapper at once and fills it when the project loads; projects without a
        /// thumbnail URL leave the wrapper empty.
        /// </summary>
        private GameObject newGoForUrl(SimpleUiFactory f, Downloader d, string projectUrl) {
            GameObject wrapper = new GameObject("3dUiWrapper for project " + projectUrl);
            HoloRestHelper.loadHoloFromUrl(projectUrl, project => {
                if (!project.thumbnailUrl.isNullOrEmpty()) {
                    wrapper.aEx_addChild(new3dUiForProject(f, d, project));
                }
            });
            return wrapper;
        }

        /// <summary>
        /// Builds a 3D close icon that destroys the VR scene, turns sensors off and shows the 2D
        /// menu again; it uses the same animation wrapping and offset as the project icons.
        /// </summary>
        GameObject new3dCloseButton(SimpleUiFactory f, Queue<GameObject> toBePlacedOnSphere) {
            var close3dUi = new UnityAction<GameObject>(a => {
                destroyVrMainSceneIfNeeded();
                switchOnSensorInput(false);
                displayMainScreen();
            });
            GameObject wrapper = new GameObject("CloseButton");
            var bttn = f.createIconIn3dSpace(
                "UcSimpleUi/SimpleUi/Icons/white/25364", close3dUi, worldSize: elemSize);
            wrapper.aEx_addChild(SpherePlacingLogic.wrapWithAnimation(bttn, free: true, pPositionOffset: 4));
            return wrapper;
        }

        /// <summary>
        /// Returns an empty wrapper at once; the clickable icon is added once the thumbnail has
        /// been downloaded into the cache folder. Clicking an icon destroys the VR scene before
        /// opening the project.
        /// </summary>
        private GameObject new3dUiForProject(SimpleUiFactory f, Downloader d, Project p) {
            var onProjectClicked = new UnityAction<GameObject>(a => {
                destroyVrMainSceneIfNeeded();
                openHoloProject(p);
            });

            GameObject wrapper = new GameObject(p.name);
            HoloRestHelper.downloadThumnailForProject(d, p, cachedHolosFolder, (thumbFile) => {
                // Unity's overloaded == makes a destroyed GameObject compare equal to null, which
                // is what this check relies on.
                if (wrapper == null) return; //can happen if openHoloProject(p) was called in previous lambda
                var bttn = f.createIconIn3dSpace(thumbFile.path, onProjectClicked, worldSize: elemSize);
                GameObject wrapped = SpherePlacingLogic.wrapWithAnimation(bttn, free:true, pPositionOffset: 4);
                wrapper.aEx_addChild(wrapped);
            });
            return wrapper;
        }


        /// <summary>
        /// Same as new3dUiForProject, but reports the wrapper through OnWrapped only after the icon
        /// has been added; nothing is reported when the thumbnail callback never runs or the
        /// wrapper was already destroyed.
        /// </summary>
        void new3dUiForProjectV2(SimpleUiFactory f, Downloader d, Project p, Action<GameObject> OnWrapped){

            var onProjectClicked = new UnityAction<GameObject>(a => {
                destroyVrMainSceneIfNeeded();
                openHoloProject(p);
            });

            GameObject wrapper = new GameObject(p.name);
            HoloRestHelper.downloadThumnailForProject(d, p, cachedHolosFolder, (thumbFile) =>
            {
                if (wrapper == null) return; //can happen if openHoloProject(p) was called in previous lambda
                var bttn = f.createIconIn3dSpace(thumbFile.path, onProjectClicked, worldSize: elemSize);
                GameObject wrapped = SpherePlacingLogic.wrapWithAnimation(bttn, free: true, pPositionOffset: 4);
                wrapper.aEx_addChild(wrapped);
                if (OnWrapped != null)
                    OnWrapped(wrapper);
            });
        }

        /// <summary>
        /// Projects without a valid id are only logged. Otherwise the project is shown from the web
        /// with the shared cache folder, and the start UIs are closed afterwards.
        /// </summary>
        private void openHoloProject(Project p) {
            if (!p.hasValidId()) {
                Debug.LogWarning("openHoloProject: invalid Project ID. project.id=0");
            }
            else {
                // The player instance is looked up by "holo " plus the project name, so two
                // projects with the same name share one instance.
                Zenterio h = newZenterioInstance(p.name);
                h.showHoloFromWeb(p, this.cachedHolosFolder);
                closeAllStartUis();
            }
        }

        private void OnIntentFilter(string intentData) {
            if (intentData.StartsWith("file://")) {
                if (showHoloFromFile(intentData, this.cachedHolosFolder)) {
                    closeAllStartUis();
                } else {
                    Debug.LogError("Could not load holo from FILEPATH=" + intentData);
                }
            } else {
                loadHoloFromUrl(intentData);
            }
        }



        /// <summary>
        /// Turns a file URI into a file, names the project after the file name without its
        /// extension, and returns whether the player accepted it. The player instance is keyed by
        /// the full path, while the project name is the short name.
        /// </summary>
        public static bool showHoloFromFile(String fileUri, FileX targetCacheFolder) {
            FileX holoFile = IO.uriToFilePath(fileUri);
            String holoName = holoFile.GetFileNameWithoutExtension();

            Zenterio h = newZenterioInstance(holoFile.ToString());
            Project p = new Project();
            p.name = holoName;
            return h.showHoloProject(holoFile, targetCacheFolder, p);
        }
        /// <summary>
        /// Returns false and shows an "Invalid URL" toast when HoloRestHelper rejects the URL at
        /// once. Otherwise it returns true before loading finishes, and the callback later shows
        /// either an error toast or the project. On success the start UIs are closed before the
        /// project is shown.
        /// </summary>
        bool loadHoloFromUrl(string url) {
            bool search = HoloRestHelper.loadHoloFromUrl(url, loadedProject => {
                if (loadedProject == null) {
                    Toast.show("Could not load Holo-Project from URL " + url, 16, 1.5f);
                } else {
                    closeAllStartUis();
                    Zenterio h = newZenterioInstance(loadedProject.name);
                    h.showHoloFromWeb(loadedProject, this.cachedHolosFolder);
                }
            });
            if (!search) {
                Toast.show("Invalid URL " + url, 16, 1.5f);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shared teardown after a project opens: it unhooks the QR listener, turns off the camera
        /// and scanner, hides the menu through the show/hide event, and destroys the VR root. Any
        /// exception is logged instead of passed on, so a failing step does not stop the project
        /// from showing.
        /// </summary>
        void closeAllStartUis() {
            try {
                EventBus.RemoveEventListener(this, "qrMarkerFound");
                enableQrScanning(false);
                
                EventBus.Broadcast(EVENT_SHOW_HIDE_MAIN_SCREEN, false);
                destroyVrMainSceneIfNeeded();
            }
            catch (Exception e) {
                Log.e(e);
            }
        }

        /// <summary>
        /// Destroys the VR root with all its icons and the background; the next get-or-add call
        /// creates it again empty.
        /// </summary>
        private static void destroyVrMainSceneIfNeeded() {
            Singleton.aEx_GetGOSingleton(VR_MAIN_SCENE).aEx_destroy(true);
        }

        /// <summary>
        /// Removes every EventBus listener registered with this instance as owner, including the
        /// intent and QR listeners.
        /// </summary>
        public void OnDestroy() {
            EventBus.RemoveAllEventListeners(this);
        }



        /// <summary>
        /// Scanning stops only when the code text was accepted as a URL; otherwise the camera keeps
        /// scanning for another code.
        /// </summary>
        private void onQrCodeDetected(ZXing.Result scanResult, QrCodeScanner scanner) {
            bool loaded = loadHoloFromUrl(scanResult.Text);
            if (loaded)
                enableQrScanning(false);
        }

        /// <summary>
        /// Switches the webcam source, AR background and QR scanner together, and adds or removes
        /// the "qrMarkerFound" listener, so detection events reach onQrCodeDetected only while
        /// scanning is on.
        /// </summary>
        private void enableQrScanning(bool qrScanningLogicActive) {
            WebCamSource.instance(qrScanningLogicActive).aEx_setEnabled(qrScanningLogicActive);
            if (qrScanningLogicActive){
                EventBus.AddEventListener<ZXing.Result, QrCodeScanner>(this, "qrMarkerFound", this.onQrCodeDetected);
            }else{
                EventBus.RemoveEventListener(this, "qrMarkerFound");
            }

            ARBackground.instance(qrScanningLogicActive).aEx_setEnabled(qrScanningLogicActive);
            QrCodeScanner.instance(qrScanningLogicActive).aEx_setEnabled(qrScanningLogicActive);
        }

        /// <summary>
        /// The ui parameter is not read; the button label contains both the name and the intent
        /// data.
        /// </summary>
        private static GameObject addButtonToTestIntentFilters(SimpleUiScreen ui, SimpleUiFactory f, string holoname, string intentData) {
            return f.newButton("holo " + holoname + " via intent " + intentData, (a) => {
                EventBus.Broadcast("OnIntentFilter", intentData);
            });
        }

        /// <summary>
        /// All player instances are keyed by "holo " plus the given name, so calls with the same
        /// name get the same instance back.
        /// </summary>
        private static Zenterio newZenterioInstance(String holoName) {
            return Zenterio.getOrAddInstance("holo " + holoName);
        }

        /// <summary>
        /// Wraps a file in testHolosFolder; initFolders must have run first, otherwise the folder
        /// is null.
        /// </summary>
        [Obsolete("add test holos via addButtonToTestIntentFilters(..) instead")]
        private GameObject newButtonForHoloFileInTestFolder(SimpleUiFactory f, string holoFileName) {
            var holoFile = new FileX(testHolosFolder, holoFileName);
            return newButtonForHoloFile(f, holoFileName, holoFile);
        }
        /// <summary>
        /// When the file exists at the time the menu is built, the button loads it into a named
        /// player and closes the start UIs on success. Otherwise a text naming the missing file is
        /// returned in its place.
        /// </summary>
        private GameObject newButtonForHoloFile(SimpleUiFactory f, string holoName, FileX holoFile) {
            if (holoFile.exists) {
                return f.newButton("Start " + holoName, (a) => {
                    Zenterio h = newZenterioInstance(holoName);
                    Project p = new Project();
                    p.name = holoName;
                    if (h.showHoloProject(holoFile, this.cachedHolosFolder, p)) {
                        closeAllStartUis();
                    } else {
                        Debug.LogError("loadHoloFile failed");
                    }
                });
            } else {
                return f.newText("Cant find holo " + holoFile);
            }
        }
    }
}
