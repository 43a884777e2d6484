/*
 * Fills a new test project through the helper's simple project setup and refreshes its status. It
 * then marks the project public and uploading, uploads it, and opens the share URL in the upload
 * callback.
 */
using UnityEngine;

using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.Util.ExternalLibs;

using Newtonsoft.Json;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcHoloplayer;


using GalroLia.TestScripts.Util;
using ZentaFen;

public class UploadGear360SimpleTest : MonoBehaviour
{
    void Start()
    {
        SlideContainer sc = new SlideContainer();
        sc.premium = new Premium();

        Project proj = UploadTestsHelper.newTestProject(sc);
        proj.name = "Simple Gear360 Test";


        UnitTestsHelper.setupGear360SimpleProject(sc, proj);
        TourManager.getSlideContainer(proj).updateStatus(proj);

        proj.accessLevel = "public";
        proj.status = HoloStatus.TOUR_STATUS_UPLOADING;

        UploadHoloV3.startUploadingJWProject(proj, (b) =>
        {
            Application.OpenURL(proj.getShareUrlForHolo());
        });
    }
}
