using System;
using System.Collections.Generic;
using System.Linq;
using ZentaFen;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace UcAfterLife {
    /// <summary>
    /// Offline viewer: finds the archived projects of the logged-in user that are ready to download, downloads a
    /// project with all its assets and opens it in the viewer.
    /// </summary>
    public static class AfterLifeHelper {

        public static void getTheProjectsThatIsReadyToDownload(Action<List<Project>> onProjectsReady, Action onNoProject) {
            HoloRestHelper.getArchivedProjects(projects => {
                var readyProjects = projects == null ? new List<Project>()
                    : projects.Where(p => p.archivingState == Project.STATE_ARCHIVED_READY_TO_DOWNLOAD).ToList();
                if (readyProjects.Count > 0) {
                    onProjectsReady(readyProjects);
                } else {
                    onNoProject();
                }
            }, error => {
                Log.e("Could not get the archived projects: " + error);
                onNoProject();
            });
        }

        /// <summary>
        /// Downloads the project with all assets while the download screen shows the progress, marks it as downloaded
        /// on the server and opens it
        /// </summary>
        public static void downloadProjectAssets(SimpleUiScreen ui, string projectId) {
            Pair<Project, bool> local = ProjectStatusManager.getTours().FirstOrDefault(it => it.first.id == projectId);
            Project proj = local != null ? local.first : new Project { id = projectId };
            proj.setStatus(HoloStatus.PendingDownload);
            ProjectStatusManager.addOrReplaceProject(proj);
            proj.downloadRemoteHoloProject(response => {
                Project remoteProject = response.data;
                var downloadQueue = new TaskQueueV3<bool>(HoloUploadHelper.instance(true).getDownloadTaskScheduler());
                HoloUploadHelper.instance(false).addToDownloadQueuePool(proj, downloadQueue);
                Action closeDownloadScreen = null;
                ui.show(new DownloadUIScreenV2(proj, downloadQueue, close => closeDownloadScreen = close));

                Action<Exception> onError = e => {
                    Log.e(e);
                    downloadQueue.AbortAndCancelAllTasks();
                    proj.setStatusToDownloadError("Failed downloading project");
                    closeDownloadScreen.InvokeIfNotNull();
                    TransparentOverlay.showOverlay(OnDownloadFailed);
                };
                FileX projectFolder = LoadProjectExtension.getProjectFolder(proj);
                remoteProject.downloadNeededSlideJsonV2(projectFolder, downloadQueue, slideContainer => {
                    if (slideContainer == null) {
                        onError(new Exception("slides.json of project " + projectId + " could not be downloaded"));
                        return;
                    }
                    remoteProject.status = proj.status;
                    proj.updateProjectValues(remoteProject);
                    proj.setSlideContainer(slideContainer);
                    proj.updateJson();
                    proj.setStatus(HoloStatus.Downloading);
                    proj.downloadFullAssetsProject(slideContainer, projectFolder, downloadQueue, onError, () => {
                        HoloRestHelper.setProjToDownloadCompleted(proj, null, e => Log.e(e));
                        closeDownloadScreen.InvokeIfNotNull();
                        openZenteRioViewer(ui, proj, true);
                    });
                }, onError);
            }, (e, errorCode) => {
                SyncExtensions.onDownloadErrorResponse(proj, errorCode);
                TransparentOverlay.showOverlay(OnDownloadFailed);
            });
        }

        /// <summary>
        /// Opens the project in the 2D player on the given screen; after a fresh download the player says that the
        /// project is now available offline
        /// </summary>
        public static void openZenteRioViewer(SimpleUiScreen ui, Project project, bool isFreshDownloaded) {
            var zenterio = ZenterioV2.instance(true);
            zenterio.initHoloplayer(ui, project, isFreshDownloaded);
            zenterio.showFirstSlide(ui);
        }

        /// <summary>
        /// Content of the overlay shown when a project could not be downloaded
        /// </summary>
        public static void OnDownloadFailed(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            target.aEx_addChild(f.newTextCaption("Download failed"));
            target.aEx_addChild(f.newText("The project could not be downloaded completely. Please check your internet connection and try again."));
            target.aEx_addChild(f.newButton("OK", 1f, delegate { ui.cancelAndCloseScreen(); }));
        }
    }
}
