/*
 * Downloads every project that UserManager.getUserProjects returns into a named folder under the
 * test assets. Each zipped download gets its own folder holding the project's JSON and the
 * unzipped contents.
 */
using System;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public class DownloadProjectsHelper_IxmeFenTT : MonoBehaviour
{
    /// <summary>
    /// Folder name under the test-assets folder; Start creates it if missing.
    /// </summary>
    public string targetProjectsFolder = "IxmeFen_0405";

    private void OnEnable()
    {
        // The MainThread instance is requested here, before Start runs.
        MainThread.getInstance();

    }
    void Start()
    {
        var projectFolder =
            new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), targetProjectsFolder).createDirIfNeeded();
        getUserProjects(projectFolder);
    }

    [Obsolete("Do not use! Instead use paged recent-projects requests via RestV2ProjectsRoute.RecentProjectsList")]
    private static void getUserProjects(FileX projectFolder)
    {
        UcHoloplayer.UI.UserManager.Instance.getUserProjects(onlineProjects =>
        {
            onlineProjects.ForEach(p =>
            {
                p.downloadZippedSlideContainerFile(projectFolder, downloadedHolo =>
                {
                    // create a folder for the downloaded HOLO, unzip into it and delete the zip afterwards
                    var destFolder =
                        new FileX(projectFolder, downloadedHolo.GetFileNameWithoutExtension(), false).createDirIfNeeded();
                    p.saveProjectToJson(destFolder);
                    // The zip is deleted only from the unzip callback, once unzipAsync invokes it.
                    ZipHelper.unzipAsync(downloadedHolo, destFolder, x => { downloadedHolo.delete(false); });
                });
            });
        });
    }
}
