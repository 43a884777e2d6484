/*
 * Copies a downloaded project into a chosen folder for handover. Installers are first downloaded
 * into that folder through a TaskQueueV3 created with 5, and their progress is scaled onto 0 to 70
 * of the bar. When the queue reports its last task finished, the bar moves to 80, the project
 * folder is copied synchronously and the bar is set to 100. Then the screen closes, and an overlay
 * explains the result and opens the target folder in an external app.
 */
using System;
using UcAfterLife;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;
using UnityEngine;
using UnityEngine.UI;

namespace UcHoloplayer.UI {
    class HandoverUiScreen : UiScreen {
        private SceneController zenterio;
        private RenraVo.SimpleUi.Util.FileX targetFolder;

        public HandoverUiScreen(SceneController zenterio, RenraVo.SimpleUi.Util.FileX targetFolder) {
            this.zenterio = zenterio;
            this.targetFolder = targetFolder;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            var mainVert = f.newDefaultVerticalContainer(target);
            var vertPanel = target.aEx_addChild(f.newVerticalPanel());

            vertPanel.aEx_addChild(f.newPlaceholder());

            vertPanel.aEx_addChild(f.newImage("UcHoloplayer/Icons/ic_newHB", 1f, null, 100f));
            vertPanel.aEx_addChild(f.newTextCaption("Copying your ZenteRio Project: " + zenterio.project.name + " into " + targetFolder));
            vertPanel.aEx_addChild(f.newTextCaption("This can take a few minutes"));

            var horizPanel = f.newHorizontalPanel();
            var progressBarGo = f.newProgressBar(0, f.usedColors.colorAccent, 1f, 5f);
            var progressBarSlider = progressBarGo.aEx_GetOrAddComponent<Slider>();
            progressBarSlider.value = 5;
            horizPanel.aEx_addChild(progressBarGo);
            vertPanel.aEx_addChild(horizPanel);

            var textObj = vertPanel.aEx_addChild(f.newText("Downloading installer " + 0 + " % completed"));
            var textComp = textObj.GetComponent<Text>();

            var downloadQueue = new RenraVo.SimpleUi.Util.TaskQueueV3<bool>(5);
            EventBus.RemoveEventListener(target, "Update project status");
            EventBus.AddEventListener<Project, string>(target, "Update project status", (eventProj, message) => {
                    if (eventProj.Equals(zenterio.project)) {
                        // Only events for this project count, and the queue percentage is scaled
                        // by 70/100, e.g. 50 done becomes 35.
                        var progress = downloadQueue.getPercentageOfTaskDone() * 70 / 100;
                        progressBarSlider.value = (float)progress;
                        textComp.text = "Downloading installer " + progress + " % completed";
                    }
                });
            // Copies into a subfolder of targetFolder named like the project's own folder.
            // copyTo's result decides the messages, and an exception is logged and left as a
            // failed copy.
            downloadQueue.OnFinishedLastTask = () => {
                progressBarSlider.value = 80;

                bool copied=false;

                try {
                    copied = zenterio.project.getProjectFolder().copyTo(targetFolder.getChild(zenterio.project.getProjectFolder().getFileName(), true), true);
                } catch (Exception e) {
                    Log.e(e);
                }
         
                progressBarSlider.value = 100;
                if (copied) {
                    textComp.text = "Done copying Project: " + zenterio.project.name + " into " + targetFolder;
                
                }
                else {
                    textComp.text = "Failed copying pproject!";
                }

                // The result is reported in an overlay after this screen closes. Its text is
                // chosen from the same copied flag, and the target folder is opened either way.
                ui.cancelAndCloseScreen();
                TransparentOverlay.showOverlay((sui, sf, starget) => {
                    // Pads the overlay's vertical layout to 60 with 32 spacing before the caption
                    // is added.
                    var lg = starget.GetComponent<VerticalLayoutGroup>();
                    lg.setPadding(60);
                    lg.spacing = 32;
                    var text = "Your project has successfully been copied to " + targetFolder;
                    text += ".\n\nPlease keep in mind that after handover, the receiver of the project has to install the HoloViewer. ";
                    text += "\nFor convenience we added the installers for the HoloViewer to " + targetFolder;
                    text += ", so that the receiver of the flashdrive only has to install the correct version for his pc and then can view the project";

                    if (!copied) {
                        text = "Failed copying project into " + targetFolder + ". Please try again later...";
                    }
                    starget.aEx_addChild(f.newTextCaption(text, Color.white, 20, TextAnchor.MiddleLeft, 1f, -1f));

                    targetFolder.openInExternalApp();
                });
            };
            // Errors from the installer download tasks are only logged. Queued after the last-task callback is set, so
            // that a quick download cannot finish before it.
            SyncExtensions.createDownloadTaskForInstallers(downloadQueue, zenterio.project, e => { Log.e(e); }, targetFolder);
        }
    }
}
