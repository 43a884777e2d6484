/*
 * Downloads every project of the logged-in user into a test-assets subfolder, sorted into level_N
 * folders by the project's tags. For each project, the zipped slide container is downloaded, the
 * project description is saved into a folder named after the downloaded file, and the archive is
 * unzipped there. The archive is deleted only after unzipping finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine.Assertions;

public class DownloadProjectsHelper : MonoBehaviour {

    /// <summary>
    /// This is the name of the subfolder of the test-assets folder that receives the downloads. It
    /// can be set in the inspector.
    /// </summary>
    public string targetProjectsFolder = "IxmeFen_0405";


    void OnEnable() {
        // Unity runs OnEnable before Start, so the MainThread instance exists before any download
        // begins.
        MainThread.getInstance();
    }

    // Use this for initialization
    void Start() {
        FileX projectFolder = UploadTestsHelper.getFolderContainingAllTestAssets()
                .getChild(targetProjectsFolder).createDirIfNeeded();
        getUserProjects(projectFolder);
    }

	[Obsolete("Do not use! Instead use paged recent-projects requests via RestV2ProjectsRoute.RecentProjectsList")]
    private void getUserProjects(FileX projectFolder) {
        UcHoloplayer.UI.UserManager.Instance.getUserProjects((List<UcHoloplayer.DataModel.Project> onlineProjects) => {
            onlineProjects.ForEach((p) => {
                // The level folder is created before the download starts, so it exists even if
                // that project's download fails.
                FileX levelFolder = projectFolder.getChild(getProjectFolder(p)).createDirIfNeeded();
                LoadProjectExtension.downloadZippedSlideContainerFile(p, projectFolder,
                    (FileX downloadedHolo) => {
                        // The target is level_N/<downloaded file name without extension>. The
                        // project JSON goes there first, and the unzip output joins it.
                        FileX targetFolder = levelFolder.getChild(downloadedHolo.GetFileNameWithoutExtension(), false).createDirIfNeeded();
                        LoadProjectExtension.saveProjectToJson(p, targetFolder);
                        ZipHelper.unzipAsync(downloadedHolo, targetFolder, (a) => {
                            // The .holo archive is deleted only inside the unzip callback, so it
                            // is still there if unzipping never reports completion.
                            downloadedHolo.delete(false);
                        });
                    });
            });
        });
    }


    /// <summary>
    /// Tags are checked in the order written and the first match wins. For example, tags holding
    /// both "l3" and "l5" give level_3, "l05" maps like "l5" to level_5, and a project with no
    /// matching tag gets level_1.
    /// </summary>
    private string getProjectFolder(UcHoloplayer.DataModel.Project p) {
        string result = "1";

        if (p.tags.Contains("l2"))
            result = "2";
        else if (p.tags.Contains("l3"))
            result = "3";
        else if (p.tags.Contains("l4"))
            result = "4";
        else if (p.tags.Contains("l5"))
            result = "5";
        else if (p.tags.Contains("l05"))
            result = "5";
        else if (p.tags.Contains("l6"))
            result = "6";
        else if (p.tags.Contains("7"))
            result = "7";
        else if (p.tags.Contains("8"))
            result = "8";

        switch (result) {
            case "1":
                return "level_1";
            case "2":
                return "level_2";
            case "3":
                return "level_3";
            case "4":
                return "level_4";
            case "5":
                return "level_5";
            case "6":
                return "level_6";
            case "7":
                return "level_7";
            case "8":
                return "level_8";
        }

        return "level_1";
    }
}
