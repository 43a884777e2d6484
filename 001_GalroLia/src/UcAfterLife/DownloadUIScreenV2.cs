/*
 * Shows download progress for one project. Progress is driven by "Update project status" events,
 * which the handler filters down to the shown project, reading progress from the TaskQueueV3 the
 * caller passes in. The size estimate is recomputed on each event until it yields a non-zero
 * megabyte count, tracked by estimatedSize. The constructor's Action<Action> is invoked once with
 * an action that closes this screen, so the caller decides when it closes. Write access to the
 * project folder is probed by creating and deleting a test subfolder.
 */
using System;
using ZentaFen;
using UcHoloplayer;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.UI;

namespace UcAfterLife {
    public class DownloadUIScreenV2 : UiScreen {

        private Project proj;
        private RenraVo.SimpleUi.Util.TaskQueueV3<bool> downloadQueue;
        private Action<Action> closeDownloadScreenActionFactory;

        public DownloadUIScreenV2(Project p, RenraVo.SimpleUi.Util.TaskQueueV3<bool> downloadQueue, Action<Action> onCancelDownload) {
            this.proj = p;
            this.downloadQueue = downloadQueue;
            this.closeDownloadScreenActionFactory = onCancelDownload;
        }


        /// <summary>
        /// Set by getEstimatedSize. It becomes true once a non-zero estimate is shown, which stops
        /// the event handler from recomputing it.
        /// </summary>
        private bool estimatedSize = false;
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            var mainVert =  f.newDefaultVerticalContainer(target);
            var vertPanel = mainVert.aEx_addChild(f.newVerticalPanel());

            vertPanel.aEx_addChild(f.newPlaceholder());

            vertPanel.aEx_addChild(f.newImage("UcHoloplayer/Icons/ic_newHB", 1f, null, 100f));
            vertPanel.aEx_addChild(f.newTextCaption("Downloading your ZenteRio Project: " +proj.name));

            var estimatedText = "This can take a few minutes ";
            var estimatedTextGO = vertPanel.aEx_addChild(f.newTextCaption(estimatedText+getEstimatedSize()));

            var horizPanel = f.newHorizontalPanel();
            var progressBarGo = f.newProgressBar(0, f.usedColors.colorAccent, 1f, 5f);
            var progressBarSlider = progressBarGo.aEx_GetOrAddComponent<Slider>();
            // Starts at 5 so the bar shows some fill before the first event. Events then set it to
            // the queue's percentage, and to 100 once the project is synced.
            progressBarSlider.value = 5;
            horizPanel.aEx_addChild(progressBarGo);
            vertPanel.aEx_addChild(horizPanel);

            var textObj = vertPanel.aEx_addChild(f.newText("Download " + 0 + " % completed"));
            var textComp = textObj.GetComponent<Text>();

            // Removing before adding keeps a single listener on this target if the screen is built
            // again on the same object.
            EventBus.RemoveEventListener(target, "Update project status");
            EventBus.AddEventListener<Project, string>(target, "Update project status", (eventProj, message) => {
                    // Events for any other project are ignored.
                    if (eventProj.Equals(proj)) {
                        if (!estimatedSize) {
                            estimatedTextGO.GetComponentInChildren<Text>().text = estimatedText+ getEstimatedSize();
                        }
                        // A synced project shows 100 and the event's own message. Otherwise the
                        // queue's percentage is shown rounded to two decimals, e.g. 37.456 appears
                        // as 37.46 %.
                        if (eventProj.isStatusSynced()) {
                            progressBarSlider.value = 100;
                            textComp.text = message;

                        } else {
                            var progress = downloadQueue.getPercentageOfTaskDone();
                            progressBarSlider.value = (float)progress;
                            textComp.text = "Download " + Math.Round(progress, 2) + " % completed";
                        }
                    }
                });

            // The caller receives an action that cancels and closes this screen.
            closeDownloadScreenActionFactory.InvokeIfNotNull(() => {
                ui.cancelAndCloseScreen();
            });
            
            // If creating the test folder fails, the text is replaced by an admin-rights hint,
            // which a later progress event overwrites. If the folder already exists, the fact is
            // only logged and nothing is deleted.
            RenraVo.SimpleUi.Util.FileX projectFolder = proj.getProjectFolder();
            RenraVo.SimpleUi.Util.FileX testFolder = projectFolder.getChild("deleteMeTestFolder", false);
            if (!testFolder.exists) {
                if (!testFolder.createDir()) {
                    textComp.text = "Download not possible to project folder " + projectFolder + "! Restart application with Admin permissions.";
                } else {
                    testFolder.delete(false);
                }
            } else {
                Log.e("Test folder already existed: " + testFolder);
            }
            // Cancel leaves fullscreen if it is active and always returns true, so one cancel
            // closes this screen.
            target.aEx_GetOrAddComponent<RenraVo.SimpleUi.OnCancelListener>().onCancel = () => {
                if (Screen.fullScreen) {
                    Screen.fullScreen = !Screen.fullScreen;
                }

                return true;
            };
        }

        /// <summary>
        /// Bytes are divided by 1000 twice with integer division, e.g. 2,499,999 bytes gives 2 MB.
        /// Anything under 1,000,000 bytes gives 0 and counts as no estimate. An exception also
        /// returns an empty string and leaves the flag false, so the next event tries again.
        /// </summary>
        private string getEstimatedSize() {
            try {
                long projectSizeInMb = HoloHdStorageSizeEstimator.estimateProjectSizeInBytes(TourManager.getSlideContainer(proj)) / 1000 / 1000;
                if (projectSizeInMb == 0) {
                    estimatedSize = false;
                    return string.Empty;
                } else {
                    estimatedSize = true;
                    return "(Estimated size to download: ~" + projectSizeInMb + " MB)";
                }
            }
            catch (Exception) {
                estimatedSize = false;
                return string.Empty;
            }
        }
    }
}
