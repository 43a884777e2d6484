/*
 * Downloads one fixed remote project and stores it locally. Start fetches the project details by
 * id, and the callback writes them as JSON into a folder named after the id under the unit-test
 * projects folder, then starts the remote download. If the remote response has no error, its slide
 * JSON is fetched into the local project folder. On success the selected assets and a final
 * logging task are added to the one task queue used by every step.
 */
using UnityEngine;

using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;


using Newtonsoft.Json;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcHoloplayer;
using GalroLia.TestScripts.Util;

namespace GalroLia.TestScripts
{
    public class DownloadTest_2191 : MonoBehaviour
    {
        private long projectId = 6292967201439744;
        private string projectName = "Demo Headquarters";


        private void OnEnable()
        {
            MainThread.getInstance(); //just to make sure!
        }

        private void Start()
        {
            HoloRestHelper.downloadProjectDetailsForId(projectId,
                (downloadedProj) =>
                {
                    saveProjectToZenterioFolder(downloadedProj);
                }
            );
        }

        private void saveProjectToZenterioFolder(Project downloadedProj)
        {
            // The folder is named with the numeric id, so 6292967201439744 becomes a folder named
            // 6292967201439744. createDirIfNeeded returns that folder, and projectDescr.json is
            // written into it.
            var tempProdDir = new FileX(UnitTestsHelper.getProjectsFolder(), projectId.ToString()).createDirIfNeeded();
            IO.saveToJsonFile(downloadedProj, new FileX(tempProdDir, "projectDescr.json"));

            TaskQueueV3<bool> downloadQueue = new TaskQueueV3<bool>(1);

            // The status is set to pending before the request. The error branch below replaces it
            // with a download-error status.
            downloadedProj.setStatus(HoloStatus.PendingDownload);
            downloadedProj.downloadRemoteHoloProject(
                (response) =>
                {

                    // A null response and a non-empty error string both count as failure. Only
                    // when neither holds is response.data read.
                    if (response == null || !response.error.isNullOrEmpty())
                    {
                        downloadedProj.setStatusToDownloadError("Download failed. Can't find online project.");
                        Log.e("err: downloadNeededSlideJson with resp=" + (response != null ? response.error : null));
                    }
                    else
                    {
                        var remoteProject = response.data;
                                // The slide JSON is read through the remote project and written
                                // into the local project's folder. The same queue is passed here
                                // and reused for the asset tasks below.
                                remoteProject.downloadNeededSlideJsonV2(downloadedProj.getProjectFolder(), downloadQueue,
                                    (remoteSC) =>
                                    {
                                        // For a null slide container nothing is queued and nothing
                                        // is logged.
                                        if (remoteSC != null)
                                        {
                                            //add task to download 360 images from server
                                            downloadedProj.downloadSelectedAssetsProject(downloadQueue, null);

                                            // This is added after the asset tasks in the same
                                            // queue, and it returns true as its bool result.
                                            downloadQueue.addTask(() =>
                                            {
                                                Log.e("start manipulating proj");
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

    }

}
