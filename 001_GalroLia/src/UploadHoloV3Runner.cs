/*
 * Loads a stored project and its slide container from a folder under the app's user-facing
 * storage, marks it public and uploading, and starts UploadHoloV3 on the main thread. If the
 * project description is missing or cannot be parsed, the error is logged and nothing is uploaded.
 * After a successful upload, the project's share URL is opened.
 */
using System;
using SimpleUi.Util;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public class UploadHoloV3Runner : MonoBehaviour
{
    public string projectFolder = "/Projects/Tour-2017-01-18-10-32-46";

    public string slidesJsonFileName = "slides.json";

    void Start()
    {
        MainThread.InvokeAsync(() =>
        {
            FileX appStorage = IO.getFolderForUserFriendlyInteraction("Zenterio");
            // The project folder path is the storage folder's full path with projectFolder
            // appended.
            FileX holoprojTemp = new FileX(appStorage.getFullPath() + this.projectFolder, true);
            FileX projDescr = holoprojTemp.getChild("projectDescr.json", false);

            // Left null when the file is missing or parsing throws, so both cases reach the abort
            // below.
            Project holoProj = null;
            if (projDescr.exists)
            {
                try
                {
                    holoProj = projDescr.loadJsonFile<Project>();
                }
                catch (Exception e)
                {
                    Log.e(e);
                }
            }
            if (holoProj == null)
            {
                Debug.LogError("Project description could not be loaded from " + projDescr.getFullPath());
                return;
            }

            FileX modelJson = holoprojTemp.getChild(this.slidesJsonFileName);
            // The slides file is loaded without a try block, so a failure here is not caught by
            // the handler above.
            SlideContainer sc = modelJson.loadJsonFile<SlideContainer>();
            holoProj.accessLevel = "public";
            holoProj.setSlideContainer(sc);

            // The status is set only when it differs, so a project already marked uploading keeps
            // its state.
            if (holoProj.status != HoloStatus.TOUR_STATUS_UPLOADING)
            {
                holoProj.setStatus(HoloStatus.TOUR_STATUS_UPLOADING);
            }

            // A failed upload (succ false) does nothing in this callback.
            Action<bool> afterUploaded = succ =>
            {
                if (succ)
                {
                    ShareHelper.openUrl(holoProj.getShareUrlForHolo(), false);
                }
            };
            UploadHoloV3.startUploadingJWProject(holoProj, afterUploaded);
        });
    }
}
