/*
 * Logs in with test credentials, then downloads one fixed remote project into a local folder and
 * queues work on it. After a successful login the user is stored on the user manager and the
 * existing projects folder is renamed, and only then are the project details fetched by id. The
 * details are saved as JSON, the remote project is requested, its slide JSON is fetched, and
 * assets are queued, all on one shared task queue. Before assets are queued, the local project
 * takes the remote values and the downloaded slide container. The last queued task calls
 * updateProj.
 */
using UnityEngine;

using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;

using Newtonsoft.Json;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcHoloplayer;
using GalroLia.TestScripts.Util;
using ZentaFen;

namespace GalroLia.TestScripts
{
    public class DownloadUploadTest : MonoBehaviour
    {
        private long projectId = 4601322701586432;
        private string projectName = "Download Upload Test - Do NOT Delete!";


        private void OnEnable()
        {
            MainThread.getInstance(); //just to make sure!
        }

        private void Start()
        {
            validateHoloplayerNotInScene();

            // Only a non-null user continues; the loggedIn flag is never read. With a null user
            // nothing further happens.
            HoloRestHelper.loginWithEmailPw(UploadTestsHelper.getTestEmail(), UploadTestsHelper.getTestPass(), (loggedIn, user) =>
            {
                if (user != null)
                {
                    UserManager.Instance.loggedInUser = user;
                    // This runs only after login and before any project folder is created below.
                    UnitTestsHelper.renameExistingProjectsFolder();
                    HoloRestHelper.downloadProjectDetailsForId(projectId,
                    (downloadedProj) =>
                    {
                        saveProjectToZenterioFolder(downloadedProj);
                    });
                }
            });

        }

        [System.Obsolete]
        private void validateHoloplayerNotInScene()
        {
        }

        private void saveProjectToZenterioFolder(Project downloadedProj)
        {
            // The folder name is the project id as text, e.g. 4601322701586432. The returned
            // folder then receives projectDescr.json.
            var tempProdDir = new FileX(UnitTestsHelper.getProjectsFolder(), projectId.ToString()).createDirIfNeeded();
            IO.saveToJsonFile(downloadedProj, new FileX(tempProdDir, "projectDescr.json"));

            TaskQueueV3<bool> downloadQueue = new TaskQueueV3<bool>(1);

            downloadedProj.setStatus(HoloStatus.PendingDownload);
            downloadedProj.downloadRemoteHoloProject(
                (response) =>
                {

                    // Both a null response and a non-empty error take the failure branch, and
                    // response.data is left unread.
                    if (response == null || !response.error.isNullOrEmpty())
                    {
                        downloadedProj.setStatusToDownloadError("Download failed. Can't find online project.");
                        Log.e("err: downloadNeededSlideJson with resp=" + (response != null ? response.error : null));
                    }
                    else
                    {
                        var remoteProject = response.data;
                                remoteProject.downloadNeededSlideJsonV2(downloadedProj.getProjectFolder(), downloadQueue,
                                    (downloadedSC) =>
                                    {
                                        if (downloadedSC != null)
                                        {
                                            // Remote values are copied onto the local project
                                            // before the slide container is attached. Both happen
                                            // before downloadSelectedAssetsProject is called, so
                                            // that call sees the updated project.
                                            downloadedProj.updateProjectValues(remoteProject);

                                            downloadedProj.setSlideContainer(downloadedSC);

                                            //add task to download 360 images from server
                                            downloadedProj.downloadSelectedAssetsProject(downloadQueue, null);

                                            // This is the last task added to the shared queue. It
                                            // logs, calls updateProj and returns true.
                                            downloadQueue.addTask(() =>
                                            {
                                                Log.e("start manipulating proj");
                                                updateProj();

                                                return true;
                                            });
                                        }
                                    },
                                    (e) =>
                                    {
                                        Log.e(e);
                                    });

                    }
                }, null);
        }

        private void updateProj()
        {
        }
    }
}
