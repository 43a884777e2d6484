/*
 * After getting the logged-in user for this object's screen, schedules a reupload of the first
 * project in the tour list.
 */
using System.Linq;

using UnityEngine;

using UcHoloplayer.UI;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util.ExternalLibs;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi;
using UcHoloplayer;
using ZentaFen;

[RequireComponent(typeof(SimpleUiScreen))]
class TourReuploadTest : MonoBehaviour
{

    void Start()
    {
        SimpleUiScreen screen = gameObject.aEx_GetOrAddComponent<SimpleUiScreen>();
        UserManager.Instance.getLoggedInUser(screen, (loggedInUser) =>
        {
            // The reupload is scheduled through execOnNextUpdate rather than run inside the login
            // callback.
            MonoCommandFactory.execOnNextUpdate(this, reuploadFirstTourFromTourList, 1);
        });
    }

    void reuploadFirstTourFromTourList()
    {
        var projects = ProjectStatusManager.getTours();
        // First throws if the tour list is empty.
        Pair<Project, bool> first = projects.First();
        float start = Time.realtimeSinceStartup;
        UploadHoloV3.startUploadingJWProject(first.first);
    }
}
