/*
 * Lets the user pick where a floorplan image comes from (camera, file browser, Dropbox, Google
 * Maps, the iOS photo library or a bundled gridline image) and turns that image into a sheet of a
 * project. createUi loads the prefab, wires each option button by name and registers an
 * "OnChooseFloorplan" event handler through the two LifecycleListener callbacks. Single files go
 * through onFilePicked, which checks the extension, converts pdf or png to jpg via
 * convertSelectedFile, writes a resized copy and opens SheetPreviewUIV2. The camera and gridline
 * options call floorplanImageToProject and then move to the next screen. The project and
 * slideContainer fields are shared state: they start null on a fresh screen and are filled by
 * TourManager.newProject through out parameters, so later images are appended as extra sheets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using ZentaFen;
using RenraVo.SimpleUi.UI.ListUi;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using GalroLia;
using GalroLia.UI;
using UcGoogleAnalytics;

namespace GalroLia
{
    public class ChooseFloorplanUIV2 : UiScreen
    {
        private const float IMAGE_SPACING = 0.01f;

        /// <summary>
        /// Static, so the gridline file written by the gridline option is shared by every instance
        /// of this screen.
        /// </summary>
        private static FileX fileToShow;
        private static GameObject pleaseWaitTextGO;
        private static UnityEngine.Events.UnityAction<GameObject> onRotateImgPreview;
        private static GameObject onRotateIcon;
        private static Texture2D floorplanToShowTexture;

        private SimpleUiScreen ui;
        private Project project;
        private SlideContainer slideContainer;
        /// <summary>
        /// Passed to TourManager as the sheet name by floorplanImageToProject.
        /// </summary>
        private static string pickedFloorplanName;
        /// <summary>
        /// Decided once at construction and handed to the Dropbox, Google Maps and file browser
        /// screens and to the file browser's multi-select config.
        /// </summary>
        private bool allowMultiSheets;

        /// <summary>
        /// Starts with no project, so the first image chosen here makes TourManager create one.
        /// With no logged-in user, multi-sheet selection is allowed; otherwise the user's
        /// multiFloorplanAllowed answer for the still-null project decides it.
        /// </summary>
        public ChooseFloorplanUIV2()
        {
            project = null;
            slideContainer = null;

            HoloUser loggedInUser = UserManager.Instance.loggedInUser; ;
            if (loggedInUser == null || loggedInUser.multiFloorplanAllowed(project))
            {
                allowMultiSheets = true;
            }
            else
            {
                allowMultiSheets = false;
            }
        }

        /// <summary>
        /// Takes an existing project and container, so chosen images are added to them as
        /// additional sheets rather than starting a new project.
        /// </summary>
        public ChooseFloorplanUIV2(Project holo, SlideContainer slideContainer) //pass barebone project variable with date and time set.
        {
            project = holo;
            this.slideContainer = slideContainer;

            HoloUser loggedInUser = UserManager.Instance.loggedInUser; ;
            if (loggedInUser == null || loggedInUser.multiFloorplanAllowed(project))
            {
                allowMultiSheets = true;
            }
            else
            {
                allowMultiSheets = false;
            }
        }

        private GameObject uiGo;
        private UiInjectionLinkMap uiMap;

        /// <summary>
        /// Must run before any option is used, because every handler reads uiMap, which is set
        /// here.
        /// </summary>
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            uiGo = target.aEx_addChild(IO.loadPrefab("ChooseFloorplanUIV2"));
            uiMap = uiGo.createUiInjectionLinkMap();
            this.ui = ui;

            uiMap.setupButton("button-back", a => { ui.cancelAndCloseScreen(); });

            GameObject vertical = uiMap.getTargetComp<GameObject>("vertical");

            // Each call binds one named button in the loaded prefab, so the prefab must contain
            // those names.
            setupTakeAPhotoOption(ui, f, vertical);
            setupPickAFileOption(ui, f, vertical);
            setupDropBoxOption(ui, f, vertical);
            setupGMapsOption(ui, f, vertical);
            setupPhotoLibraryOption(ui, f, vertical);

            setupGridLineOption(ui, f, vertical);

            //subscribe to events
            target.aEx_GetOrAddComponent<LifecycleListener>().setup(
                () =>
                {
                    // Clears every listener for this event before adding this target's handler, so
                    // only this target's handler stays registered.
                    EventBus.RemoveAllEventListenersForEvent("OnChooseFloorplan");
                    EventBus.AddEventListener<string>(target, "OnChooseFloorplan", OnChooseFloorplan);
                },
                () =>
                {
                    EventBus.RemoveEventListener(target, "OnChooseFloorplan");
                }
            );
        }

        /// <summary>
        /// Asks for camera permission in a coroutine. When it is granted, the photo is captured
        /// into the projects folder and passed on to proceedWithCamConnectAndSheetPreviewUi; when
        /// it is refused, an overlay explains how to enable access.
        /// </summary>
        private void setupTakeAPhotoOption(SimpleUiScreen ui, SimpleUiFactory f, GameObject vertical)
        {
            uiMap.setupButton("takeAPhotoGO", a =>
            {
                AnalyticsHelper.TrackScreenEvent("ChooseFloorplanUI", "choose", "take photo", -1);

                MainThread.startCoroutine(checkCameraAccess(allowed =>
                {
                    if (allowed)
                    {
                        // The file name is the local server time to the second plus .jpg, so two
                        // photos taken in the same second get the same name.
                        FileX takenPhoto = LoadProjectExtension.getHoloProjectsFolder().getChild(ServerDate.getLocalDateTime().ToString("yyyy-MM-dd-HH-mm-ss") + ".jpg", true);
                        UcCamera.TakePhoto.TakePhoto.startCapturePhotoProcess(ui, takenPhoto, proceedWithCamConnectAndSheetPreviewUi, true);
                    }
                    else
                    {
                        TransparentOverlay.showOverlay((tui, tf, ttarget) =>
                        {
                            tf.initTransformStretchMiddle(
                                ttarget.aEx_addChild(
                                    tf.newText("The app doesn't have an access permission to the camera.\n" +
                                    "Please enable the camera access in the phone privacy settings.")));
                        });
                    }
                }));
            });
        }

        /// <summary>
        /// Callback for the photo capture. A missing file stops with a toast. Otherwise the photo
        /// is added to the project unresized, unlike the onFilePicked path.
        /// </summary>
        void proceedWithCamConnectAndSheetPreviewUi(SimpleUiScreen ui, FileX takenPhoto)
        {
            if (!takenPhoto.isNotNullAndExists())
            {
                Toast.show("image does not exist: " + takenPhoto);
                return;
            }

            floorplanImageToProject(takenPhoto);
            SheetPreviewUIV2.showNextScreenAction(ui, project, slideContainer);
        }

        /// <summary>
        /// Yields until the permission request resolves, then reports true or false through the
        /// callback, which may be null.
        /// </summary>
        IEnumerator checkCameraAccess(Action<bool> onAllowed)
        {
            yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
            if (Application.HasUserAuthorization(UserAuthorization.WebCam))
            {
                onAllowed.InvokeIfNotNull(true);
            }
            else
            {
                onAllowed.InvokeIfNotNull(false);
            }
        }

        /// <summary>
        /// Loads the bundled gridline texture, saves it as gridline.jpg in the projects folder and
        /// uses it as the floorplan.
        /// </summary>
        private void setupGridLineOption(SimpleUiScreen ui, SimpleUiFactory f, GameObject vertical)
        {
            GameObject imageGridLine = uiMap.getTargetComp<GameObject>("image-gridline");


            uiMap.setupButton("gridline", a =>
            {

                Texture2D gridlinetexture = IO.loadAsset<Texture2D>("GalroLia/gridline");

                string newImageName = "gridline.jpg";
                fileToShow = new FileX(LoadProjectExtension.getHoloProjectsFolder(), newImageName, true);
                IO.saveTextureAsJpg(gridlinetexture, fileToShow);
                // A failure here is only logged, and the next screen is still shown.
                try
                {
                    floorplanImageToProject(fileToShow);
                }
                catch (System.Exception ex)
                {
                    Debug.LogError("err: " + ex);
                }


                SheetPreviewUIV2.showNextScreenAction(ui, project, slideContainer);
            });
        }

        private void setupGMapsOption(SimpleUiScreen ui, SimpleUiFactory f, GameObject vertical)
        {
            uiMap.setupButton("mapLine", a =>
           {
               // Only a warning: the Google Maps screen opens whether or not location is enabled.
               if (!Input.location.isEnabledByUser)
               {
                   Toast.show("Please turn on GPS on your device.");
               }

               AnalyticsHelper.TrackScreenEvent("ChooseFloorplanUI", "choose", "GoogleMaps", -1);

               ui.show(new GoogleMapsUIV2(project, slideContainer, allowMultiSheets));
           });
        }

        private void setupDropBoxOption(SimpleUiScreen ui, SimpleUiFactory f, GameObject vertical)
        {
            uiMap.setupButton("dropBoxLine", a =>
            {
                AnalyticsHelper.TrackScreenEvent("ChooseFloorplanUI", "choose", "dropbox", -1);

                // The three strings are resource paths for the folder-up, folder and file icons.
                ui.show(
                    new DropboxJWUI(project, slideContainer, allowMultiSheets,
                        "UcSimpleUi/SimpleUi/Icons/white/ic_folder_up_white",
                        "UcSimpleUi/SimpleUi/Icons/white/ic_folder_white2",
                        "UcSimpleUi/SimpleUi/Icons/white/ic_file_white")
                );
            });
        }

        private void setupPhotoLibraryOption(SimpleUiScreen ui, SimpleUiFactory f, GameObject vertical)
        {
            Button b = uiMap.setupButton("photoLibrary", a =>
            {
                AnalyticsHelper.TrackScreenEvent("ChooseFloorplanUI", "choose", "Photo Library", -1);
                FileX imagesRoot = IO.getFolderForUserFriendlyInteraction(null, false, true);
                ui.show(new RenraVo.SimpleUi.UI.ImagePicker(imagesRoot, onFilePicked));
            });
            // The option is visible only on iOS, and its picker hands the chosen image to
            // onFilePicked.
            b.gameObject.aEx_SetActive(SystemHelper.is_iOS());
        }

        private void setupPickAFileOption(SimpleUiScreen ui, SimpleUiFactory f, GameObject vertical)
        {
            uiMap.setupButton("pickAFileGO", a =>
            {
                AnalyticsHelper.TrackScreenEvent("ChooseFloorplanUI", "choose", "file browser", -1);

                FileX root = IO.getFolderForUserFriendlyInteraction(null, false, true);
                // Multi-select is on only when allowMultiSheets is true.
                var config = new CrudListFactory.CrudListConfig(allowMultiSheets, false, false);

                config.onUiForItemUpdated = (i, name, descr, uiIcon) =>
                {
                    uiIcon.color = f.usedColors.colorAccent;
                };

                // Two copies of the same footer prefab are loaded, one labelled for single
                // selection and one for multiple. Both buttons trigger the config's selection
                // callback.
                GameObject singleSelectFooter = IO.loadPrefab("FileBrowserFooterPrefab");
                UiInjectionLinkMap footerSingleSelectUiMap = singleSelectFooter.createUiInjectionLinkMap();
                footerSingleSelectUiMap.setupText("footer-text", "IMPORT 1 FILE AS SHEET");
                footerSingleSelectUiMap.setupButton("FileBrowserFooterPrefab", b => { config.triggerItemsSelected(); });

                GameObject multiSelectFooter = IO.loadPrefab("FileBrowserFooterPrefab");
                UiInjectionLinkMap footerMultiSelectUiMap = multiSelectFooter.createUiInjectionLinkMap();
                footerMultiSelectUiMap.setupText("footer-text", "IMPORT FILES AS SHEETS");
                footerMultiSelectUiMap.setupButton("FileBrowserFooterPrefab", b => { config.triggerItemsSelected(); });

                config.singleSelectFooter = singleSelectFooter;
                config.multiSelectFooter = multiSelectFooter;

                FileXitem rootItem = new FileXitem(root);
                ui.show(new FileBrowserUiV2<FileXitem>(rootItem, config, JWConstants.jobWalkFloorplanValidType, (sui, selectedItems) =>
                {
                    // With exactly one file, a pdf is converted asynchronously and previewed, and
                    // true is returned before conversion ends. Any other type is previewed as-is,
                    // and ui.show's result is returned.
                    if (selectedItems.Count() == 1)
                    {
                        FileX selectedPdf = (FileX)selectedItems.First().first;

                        if (selectedPdf.extension.Equals("pdf", StringComparison.OrdinalIgnoreCase))
                        {
                            //convert to jpg and take all action inside
                            PdfConverter.convertToJpg(selectedPdf, jpgImage =>
                            {
                                ui.show(new SheetPreviewUIV2(project, slideContainer, jpgImage));
                            });
                            return true;
                        }
                        else
                        {
                            return ui.show(new SheetPreviewUIV2(project, slideContainer, (FileX)selectedItems.First().first));
                        }
                    }
                    else
                    {
                        // one sheet per file, in the order picked; a pdf is converted first (on a worker thread)
                        var files = selectedItems.Select(fp => (FileX)fp.first).ToList();
                        // Assigned null first so the lambda below can call itself for the next
                        // index.
                        Action<int> importFrom = null;
                        importFrom = i =>
                        {
                            // Stops after the last file: with three files, indices 0, 1 and 2 each
                            // add a sheet, and the call with 3 shows the next screen.
                            if (i == files.Count)
                            {
                                SheetPreviewUIV2.showNextScreenAction(ui, project, slideContainer);
                                return;
                            }
                            FileX file = files[i];
                            // The next file starts only inside this completion, which keeps the
                            // sheets in the picked order even though the pdf and png conversions
                            // are asynchronous.
                            convertSelectedFile(file, jpgFile =>
                            {
                                // Only the first file can find slideContainer null. newProject
                                // then fills project and slideContainer, so later files take the
                                // append branch. The first file's name is taken by getFileName,
                                // later ones without the extension.
                                if (slideContainer == null)
                                {
                                    TourManager.newProject(jpgFile, out project, out slideContainer, file.getFileName());
                                }
                                else
                                {
                                    TourManager.addAdditionalSheet(jpgFile, project, slideContainer, file.GetFileNameWithoutExtension());
                                }
                                importFrom(i + 1);
                            });
                        };
                        importFrom(0);
                    }

                    return true;
                }, (config2, selected) =>
                {
                    // Only counts above one relabel the multi-select footer, so a count of one
                    // leaves the previous label in place.
                    if (selected > 1)
                    {
                        footerMultiSelectUiMap.setupText("footer-text", "IMPORT " + selected + " FILES AS SHEETS");
                    }
                }));
            });
        }

        /// <summary>
        /// Creates a new project when either field is null, which also replaces the non-null one.
        /// Otherwise it appends a sheet. A mismatched pair is logged but does not stop the call.
        /// </summary>
        void floorplanImageToProject(FileX floorplanImage)
        {
            if (project == null && slideContainer != null || project != null && slideContainer == null)
            {
                Debug.LogError("ChooseFloorplanUI - prepareProject: something is wrong with project and/or slideContainer");
            }

            if (project == null || slideContainer == null)
            {
                TourManager.newProject(floorplanImage, out project, out slideContainer, pickedFloorplanName);
            }
            else
            {
                TourManager.addAdditionalSheet(floorplanImage, project, slideContainer, pickedFloorplanName);
            }
        }

        /// <summary>
        /// Called when a floorplan file path is delivered through the "OnChooseFloorplan" event
        /// </summary>
        /// <param name="intentData"></param>
        private void OnChooseFloorplan(string intentData)
        {
            // The event payload is treated directly as a file path.
            FileX imagePath = new FileX(intentData);

            onFilePicked(imagePath, ui);
        }

        /// <summary>
        /// Public entry point for callers outside the screen, going through the same validation and
        /// conversion path.
        /// </summary>
        public void chooseFloorplan(FileX selectedFile, SimpleUiScreen ui)
        {
            onFilePicked(selectedFile, ui);
        }

        /// <summary>
        /// Results arrive through the completion, asynchronously for pdf and png. Any other
        /// extension, such as jpg, is passed through unchanged and at once.
        /// </summary>
        void convertSelectedFile(FileX selectedFile, Action<FileX> completion)
        {
            string extension = selectedFile.extension.ToLower();
            if (extension.Equals("pdf", StringComparison.OrdinalIgnoreCase))
            {
                PdfConverter.convertToJpg(selectedFile, jpgImage => { completion.InvokeIfNotNull(jpgImage); });
            }
            else if (extension.Equals("png", StringComparison.OrdinalIgnoreCase))
            {
                ImageConverter.convertToJpg(selectedFile, jpgImage => { completion.InvokeIfNotNull(jpgImage); });
            }
            else
            {
                completion.InvokeIfNotNull(selectedFile);
            }
        }

        bool onFilePicked(FileX selectedFile, SimpleUiScreen ui)
        {
            // Rejects any extension not in jobWalkFloorplanValidType, comparing in lower case, and
            // returns false without showing progress.
            if (!JWConstants.jobWalkFloorplanValidType.ContainsUsingToLower(selectedFile.extension))
            {
                Toast.show("Supported image file: .jpeg, .jpg, .pdf");
                return false;
            }

            ProgressScreen.showProgress("converting file", 0, true, "Preparing the file\nPlease wait...");
            //automatically convert pickedFile type, if it is pdf or png
            convertSelectedFile(selectedFile, jpgFile =>
            {
                // Each progress key is first shown at 0 and then at 100 when its step's callback
                // fires, marking the steps as finished.
                ProgressScreen.showProgress("converting file", 100, true, "Preparing the file\nPlease wait...");

                // This local variable hides the static field of the same name. For plan.jpg the
                // resized copy is plan_resized.jpg in the resizedFloorplan folder.
                FileX fileToShow = getResizedSheetFolder().getChild(jpgFile.GetFileNameWithoutExtension() + "_resized.jpg", true);
                ProgressScreen.showProgress("resizing img", 0, true, "Please wait...");
                JpgHelper.getResizedImageTextureGPU(jpgFile, fileToShow, resizedImg =>
                {
                    ProgressScreen.showProgress("resizing img", 100, true, "Please wait...");
                    ui.show(new SheetPreviewUIV2(project, slideContainer, resizedImg));
                });
            });


            // True only means the work was started; the preview opens later from the resize
            // callback.
            return true;
        }

        /// <summary>
        /// Uses the project's folder when a project exists and the temp cache folder before one is
        /// created, and creates the resizedFloorplan subfolder if it is missing.
        /// </summary>
        FileX getResizedSheetFolder()
        {
            FileX baseFolder = project != null ? project.getProjectFolder(true) : LoadProjectExtension.getTempFileCacheFolder();
            FileX sheetsFolder = baseFolder.getChild("resizedFloorplan", true);
            if (!sheetsFolder.isNotNullAndExists())
            {
                sheetsFolder.createDir();
            }
            return sheetsFolder;
        }
    }
}
