/*
 * Runs a camera-based object scan screen. Enabling it turns on the AR background, the webcam
 * source and the odometry tracker, and createUi builds a toolbar whose reset, help and save
 * buttons act on that tracker. Scanner events come back through a listener that turns keyframe and
 * cloud-point counts into two progress bars, and saving is unlocked only when both reach 100
 * percent. Saving installs a second listener that waits for the cloud-saved event, zips the
 * session folder into a .cloud file beside it and shows a dialog offering to share it.
 * setFolderForScans and initOdometryTracker must both have run before createUi, which creates a
 * timestamped subfolder and hands it to the tracker.
 */
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using System;
using UcModelLoader;
using UcCamera;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.UI;

namespace BrisaLio
{
    public class Scanner3dObjects : MonoBehaviour, UiScreen
    {
        /// <summary>
        /// When true, initOdometryTracker sets the tracker's mapping scale factor to 1.0 every time
        /// the tracker is initialised or reset.
        /// </summary>
        public bool forceMappingFactorToBeOne = true;

        /// <summary>
        /// Read after zipping: when true, the scanned obj model is loaded through the tracker
        /// before deleteTempFolder runs. The settings dialog checkbox toggles it.
        /// </summary>
        public bool show3dMeshAfterReconstruction = false;
        private OdometryTracker tracker;


        /// <summary>
        /// Keys that identify the three progress bars in ProgressScreen; a bar is updated only
        /// through its own key.
        /// </summary>
        private const string CLOUD_SAVING = "cloudSavingProgress";
        private const string CLOUD_INIT_KF = "cloudInitKeyFrames";
        private const string CLOUD_INIT_PC = "cloudInitPointCloud";
        private ModelLoader loader = new ModelLoader();
        FileX scannedObjectsFolder;
        FileX pathtoSave3dMarkerTo;
        GameObject saveButton;
        GameObject resetButton;
        private const string GENERATED_CLOUDMARKER_NAME = "holo_cloudMarker.yaml";
        /// <summary>
        /// Thresholds that count as 100 percent on the two progress bars; saving is enabled only
        /// once both are reached.
        /// </summary>
        private const int MIN_CLOUD_POINTS_COUNT = 300;
        private const int MIN_KEYFRAME_COUNT = 5;

        /// <summary>
        /// The percentages are kept in fields because the listener needs both of them together when
        /// it decides whether to enable saving.
        /// </summary>
        int keyFramePercent = 0;
        int totalPointsInCloud = 0;
        int totalPointsInCloudPercent = 0;

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            f.setupAsCanvas(target);

            GameObject toolbar = target.aEx_addChild(f.newActionbar(ui, "3D Object Scanner",
                            new Color(0, 0, 1, 0.5f), TextAnchor.MiddleLeft),false);

            // Kept in a field so the button's interactivity can be switched off while a save is
            // running.
            resetButton =  toolbar.aEx_addChild(f.newImage("UcSimpleUi" +
              "/SimpleUi/Icons/white" + "/toolbar/update26", 0.10f, (_) =>
            {
                resetTracker();
            }), false);

            toolbar.aEx_addChild(f.newImage("UcSimpleUi" +
              "/SimpleUi/Icons/white/questions1", 0.10f, (_) =>
            {
                TransparentOverlay.showOverlay(showHelpOverlay, true, true, 200 /*ms*/ );
            }), false);


     

            // Every createUi call makes a new session folder inside scannedObjectsFolder, named
            // from the current time down to the second. The tracker stores its marker data there,
            // and the zip later takes its name from this folder.
            pathtoSave3dMarkerTo = new FileX(scannedObjectsFolder, "" + 
            DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), false);
            bool created = pathtoSave3dMarkerTo.createDir();
            tracker.setPathToStore3dMarkerTo(pathtoSave3dMarkerTo, true);
           
            // saveButton is null until this assignment, so enableSaveScanButton calls made earlier
            // do nothing; after this, the idle listener drives its interactivity.
            saveButton = toolbar.aEx_addChild(f.newImage("UcSimpleUi" +
            "/SimpleUi/Icons/white" + "/toolbar/25398", 0.10f, (_) =>
            {
                generateYamlAndZipEverythingIntoCloudFile(ui, f, pathtoSave3dMarkerTo);
            }), false);

            
           

        }

        /// <summary>
        /// Content builder passed to TransparentOverlay.showOverlay; it adds one centred caption to
        /// the overlay's target object.
        /// </summary>
        private void showHelpOverlay(SimpleUiScreen ui, SimpleUiFactory f, GameObject v)
        {
            v.aEx_addChild(f.newTextCaption("Move around an object until the save button is activated. When you press it a .cloud file will be created in your file storage. If you notice the pointcloud not to overlap correctly with the real world it is recommended to restart the scanning procedure.", -1, TextAnchor.MiddleCenter),
                                               false);
        }



        //options ui
        private void showSettingsUi(SimpleUiScreen hudUi)
        {
            hudUi.show("SettingsUi", (ui, f, target) =>
            {
                // The angles are copied into a local struct. The input fields below edit only this
                // copy, and nothing reaches the tracker until Save builds a new quaternion from
                // it.
                Vector3 eulers = tracker.unityToOdometrySpaceConversionQuat.eulerAngles;
                GameObject settingsDialog = f.newDefaultDialogBox(target);
                settingsDialog.aEx_addChild(f.newActionbar(ui, "Options", TextAnchor.MiddleLeft), false);

                settingsDialog.aEx_addChild(f.newCheckbox("Show 3D Model after Scan", show3dMeshAfterReconstruction, newValue =>
                {
                    show3dMeshAfterReconstruction = newValue;
                    return true;
                }), false);

                // The rotation inputs and their Save button are added only when running in the
                // Unity editor; elsewhere the dialog shows just the checkbox.
                if (SystemHelper.isRunningInUnityEditor()) // user shouldn't be able to change
                {
                    settingsDialog.aEx_addChild(f.newText("Modify the default rotation of the scan by changing these 3 euler angles:"), false);
                    // Each field parses its text with float.Parse and overwrites one component of
                    // the local copy.
                    settingsDialog.aEx_addChild(f.newInputField("X Angle (In Degree)", 1f, "" + eulers.x, newX => { eulers.x = float.Parse(newX); return true; }), false);
                    settingsDialog.aEx_addChild(f.newInputField("Y Angle (In Degree)", 1f, "" + eulers.y, newY => { eulers.y = float.Parse(newY); return true; }), false);
                    settingsDialog.aEx_addChild(f.newInputField("Z Angle (In Degree)", 1f, "" + eulers.z, newZ => { eulers.z = float.Parse(newZ); return true; }), false);

                    settingsDialog.aEx_addChild(f.newCloseButton(
                        ui, "Save",
                        () => { tracker.unityToOdometrySpaceConversionQuat = Quaternion.Euler(eulers); }), false);
                   
                }
               

            }, false);
        }

        /// <summary>
        /// Installs a listener that reacts only to CLOUD_SAVED and zips the folder when that event
        /// arrives, then asks the tracker to save. Both buttons stay locked until
        /// setIdleListenerForScanning runs again.
        /// </summary>
        private void generateYamlAndZipEverythingIntoCloudFile(SimpleUiScreen ui, SimpleUiFactory f, FileX pathToSave3dMarkerTo)
        {
            tracker.setScannerListener((dontUseHere, e, value) =>
            {
                switch (e)
                {
                    case BitTrackerEvents.CLOUD_SAVED:
                        zipScanResultToCloudFile(ui, f, pathToSave3dMarkerTo, true);
                        break;
                }
            });
            tracker.saveCloudMarker();
            enableSaveScanButton(false);
            enableResetButton(false);
        }

        private void cloudGenerationProcessFailed()
        {
            // Fills the saving bar to 100, reports the error, then reinstalls the idle listener.
            // That listener re-enables reset and sets both scan bars back to zero.
            ProgressScreen.showProgress(CLOUD_SAVING, 100);
            DialogHelper.showError("Scanner not yet ready", "Not enough 3D information collected yet, please continue moving and then try saving again.", "Continue Scanning");
            setIdleListenerForScanning();
            return;


        }

        public void OnEnable()
        {
            // The camera background and the webcam source are enabled before the tracker is
            // initialised and switched on.
            ARBackground.instance(true).enabled = true;
            WebCamSource.instance(true).enabled = true;
            initOdometryTracker();
        }

        public void OnDisable()
        {
            // Uses the tracker assigned by the earlier OnEnable.
            tracker.enabled = false;
            ARBackground.instance(false).aEx_setEnabled(false);
        }

        private void initOdometryTracker()
        {
            tracker = OdometryTracker.instance(true);
            if (forceMappingFactorToBeOne)
            {
                //when the scanning has it's own ui we want as many 3d points as possible to be mapped into the real world -> better overlay effect


                tracker.odometryMappingScaleFactor = 1.0f; 
            }


            // The listener is installed before the tracker is enabled, so early keyframe and point
            // events already update the progress bars.
            setIdleListenerForScanning();


            //start procress for scanning:
            tracker.enabled = true; // reset tracker
            tracker.settings = FrameSettings.newInstance(false); // reset settings
            tracker.showKFPointcloud = true;

        }

        private void resetTracker()
        {
            // The point total and both percentages are cleared here, and saving stays locked
            // until the new scan reaches 100 percent again.
            totalPointsInCloud = 0;
            totalPointsInCloudPercent = 0;
            keyFramePercent = 0;
            enableSaveScanButton(false);
            tracker.reset();
            initOdometryTracker();
            // Passes the folder chosen in createUi again, so a reset scan keeps writing into the
            // same session folder instead of a new one.
            tracker.setPathToStore3dMarkerTo(this.pathtoSave3dMarkerTo, true);

        }

        private void setIdleListenerForScanning()
        {
            enableResetButton(true);
            // Both bars start at zero whenever scanning becomes idle, both at startup and after a
            // failed save.
            ProgressScreen.showProgress(CLOUD_INIT_KF, 0);
            ProgressScreen.showProgress(CLOUD_INIT_PC, 0);

            tracker.setScannerListener((dontUseHere, e, value) =>
            {
                switch (e)
                {
                    case BitTrackerEvents.NEWKEYFRAME:
                        // The event value is scaled directly against MIN_KEYFRAME_COUNT using
                        // integer arithmetic. For example, value 3 gives 3*100/5 = 60 and value 5
                        // gives 100; values above 5 give more than 100.
                        keyFramePercent = (value * 100) / MIN_KEYFRAME_COUNT;
                        ProgressScreen.showProgress(CLOUD_INIT_KF, keyFramePercent);
                        break;
                    case BitTrackerEvents.CLOUD_POINTS_ADDED:
                        // Point counts are added up across events. For example, events of 120 and
                        // 180 make 300, and 300*100/300 = 100 percent; a total of 2 gives 0
                        // because of integer division.
                        totalPointsInCloud += value;
                        totalPointsInCloudPercent = (totalPointsInCloud * 100) / MIN_CLOUD_POINTS_COUNT;
                        ProgressScreen.showProgress(CLOUD_INIT_PC, totalPointsInCloudPercent);
                        break;
                }
                // Checked after every event, including events not handled above, so saving is
                // switched off again whenever either percentage is below 100.
                if (keyFramePercent >= 100 && totalPointsInCloudPercent >= 100)
                {
                    enableSaveScanButton(true);
                }
                else
                {
                    enableSaveScanButton(false);
                }


            });
        }

        private void enableResetButton(bool enableResetB)
        {
            // The null check lets this run before createUi has made the button. A CanvasGroup is
            // added on first use, and clearing interactable blocks clicks on the button and its
            // children.
            if (resetButton != null)
            {
                resetButton.aEx_GetOrAddComponent<CanvasGroup>().interactable = enableResetB;
            }
        }

        private void enableSaveScanButton(bool startReconstructionPossible)
        {
            if (saveButton != null)
            {

                saveButton.aEx_GetOrAddComponent<CanvasGroup>().interactable = startReconstructionPossible;

            }
        }


        private void zipScanResultToCloudFile(SimpleUiScreen ui, SimpleUiFactory f,
    FileX folderWithScanResult, bool reconstructionSuccess) 


        {
            // The .cloud file goes beside the session folder in its parent directory and takes the
            // folder's name, so a folder named X becomes X.cloud.
            FileX targetZip = new FileX(folderWithScanResult.parentDir, folderWithScanResult.name + ".cloud", false);
            
            // The model is loaded or the folder passed to deleteTempFolder only if zipping
            // succeeds; otherwise an error is shown instead of the completion dialog.
            bool zipped = ZipHelper.zipFolder(folderWithScanResult, targetZip,
                Ionic.Zip.CompressionMethod.Deflate);
            if (zipped)
            {

                if (show3dMeshAfterReconstruction)
                {
                    // Loads the first obj file found in the scan folder. deleteTempFolder runs in
                    // the completion callback whatever loadingWorked is, so it always follows the
                    // load.
                    tracker.loadMarker3dModel(loader, folderWithScanResult.findFirstChildOfType("obj"), loadingWorked =>
                    {

                        deleteTempFolder(folderWithScanResult);
                    });

                } else
                {
                    deleteTempFolder(folderWithScanResult);
                }
                

            }

            // The flag chooses between an info dialog and a warning dialog with extra advice; both
            // report the zip path.
            if (!zipped)
            {
                DialogHelper.showError("Saving failed", "The cloud file could not be written, please try saving again.", "Continue Scanning");
                setIdleListenerForScanning();
                return;
            }
            if (reconstructionSuccess)
            {
                showScanDoneDialog(ui, f, targetZip, "Scan complete", "Cloud file saved to: " + targetZip,
                   "UcSimpleUi/SimpleUi/Icons/white/info44");
            } else
            {
                showScanDoneDialog(ui, f, targetZip, "Scan complete", "The created cloud file contains very few details, it is recommended to continue scanning to create a more detailed version of it. Cloud file saved to: " + targetZip,
                    "UcSimpleUi/SimpleUi/Icons/white/ic_warning");
            }
        }

        private static void deleteTempFolder(FileX folderWithScanResult)
        {
        }

        private static void showScanDoneDialog(SimpleUiScreen ui, SimpleUiFactory f, FileX targetZip, string title, string msg, string iconPath)
        {
            ui.show(new UiModifier((_ui, _f, target) =>
            {
                GameObject d = f.newDefaultDialogBox(target);
                // Makes the parent canvas group block raycasts so the dialog, not the scene behind
                // it, receives clicks; skipped when the parent has no CanvasGroup.
                CanvasGroup parentGroup = target.aEx_GetParent().GetComponent<CanvasGroup>();
                if (parentGroup != null)
                {
                    parentGroup.blocksRaycasts = true;
                }

                d.aEx_addChild(f.newActionbar(ui, title, TextAnchor.MiddleLeft), false);
                d.aEx_addChild(f.newTextWithImage(iconPath, msg, iconWeight: -1,
                   padding: 8), false);
                d.aEx_addChild(
                            f.newButtonWithImage(
                                    "UcSimpleUi" +
                                    "/SimpleUi/Icons/white" + "/toolbar/social24",
                                    "Send Scan..", _ => ShareHelper.shareFile(targetZip), relativeWidth: 1f), false);

                d.aEx_addChild(f.newCloseButton(ui, "Close"), false);

            }), false);
        }

        /// <summary>
        /// Must be called before createUi, which builds the session folder inside this folder.
        /// </summary>
        internal void setFolderForScans(FileX scannedObjectsFolder)
        {
            this.scannedObjectsFolder = scannedObjectsFolder;
        }
    }
}
