/*
 * Simulates building a tour and uploading it. A new project is created from a 1x1 placeholder
 * photo. Three 360 slides, each with a 4x2 placeholder photo sphere and a floorplan hotspot, are
 * added to the first floorplan slide. As each slide is added, slicing tasks are queued for it if
 * it has local photos and lacks slices. After the container status update, the project is set to
 * uploading, the logged-in user is fetched for the main screen, and the project is uploaded and
 * its share URL opened.
 */
using System.Collections.Generic;
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using Newtonsoft.Json;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcHoloplayer;
using WebSocket;
using ZentaFen;
using GalroLia.TestScripts.Util;

namespace GalroLia.TestScripts
{
internal class SimulationProcessUploadTest : MonoBehaviour
{
    private void OnEnable()
    {
        MainThread.getInstance(); //just to make sure!
    }

    private void Start()
    {

        Project proj = new Project();
        SlideContainer sc = new SlideContainer();

        // newProject assigns both proj and sc through out parameters, so the objects created just
        // above are replaced.
        TourManager.newProject(
            ReplaceHelper.getPlaceholderPhotoFile_1x1()
            , out proj, out sc, "Master Sheet", null  
        );

        proj.accessLevel = "unlisted";
        proj.name = "Simulation test";

        SlideContainer sc1 = sc;

        // getFloorplanSlides must return at least one slide. The hotspot list is reset, so
        // afterwards it holds only the three hotspots added below.
        var fp1 = sc1.getFloorplanSlides()[0];
        fp1.floorplanDetails.hotspotsV2 = new List<FloorplanItem>();

        Slide s1 = new Slide(sc1);
        s1.setDefault360SlideAttributes();

        s1.addRelatedPhoto(MockDataV1.getPhotoSphere(proj.getProjectFolder(), ReplaceHelper.getPlaceholderPhotoFile_4x2()));
        s1.markerV3.setDefaultMarkerV3Attributes();

        fp1.floorplanDetails.hotspotsV2.Add(MockDataV1.getFloorplanItem(s1));

        fp1.addSlide(s1);

        // Called right after s1 is attached to fp1; s2 and s3 follow the same order.
        startProcessingQueueIfNeeded(proj, sc1, s1);

        Slide s2 = new Slide(sc1);
        s2.setDefault360SlideAttributes();

        s2.addRelatedPhoto(MockDataV1.getPhotoSphere(proj.getProjectFolder(), ReplaceHelper.getPlaceholderPhotoFile_4x2()));

        s2.markerV3.setDefaultMarkerV3Attributes();
        fp1.floorplanDetails.hotspotsV2.Add(MockDataV1.getFloorplanItem(s2));
        fp1.addSlide(s2);

        startProcessingQueueIfNeeded(proj, sc1, s2);

        Slide s3 = new Slide(sc1);
        s3.setDefault360SlideAttributes();

        s3.addRelatedPhoto(MockDataV1.getPhotoSphere(proj.getProjectFolder(), ReplaceHelper.getPlaceholderPhotoFile_4x2()));

        s3.markerV3.setDefaultMarkerV3Attributes();

        fp1.floorplanDetails.hotspotsV2.Add(MockDataV1.getFloorplanItem(s3));
        fp1.addSlide(s3);

        startProcessingQueueIfNeeded(proj, sc1, s3);

        // Everything from here on runs only inside this callback, after the status update.
        sc.updateStatus(proj, (a) =>
        {
            proj.setStatus(HoloStatus.TOUR_STATUS_UPLOADING);

            UserManager.Instance.getLoggedInUser(getMainScreen(), (u)=> {
                UploadHoloV3.startUploadingJWProject(proj, (b) =>
                {
                    Application.OpenURL(proj.getShareUrlForHolo());
                    Debug.LogError("Done Testing");
                });
            });
        });
    }

    private static void startProcessingQueueIfNeeded(Project proj, SlideContainer slideContainer, Slide slide)
    {
        // A slide with all slices created, or with no local photo, gets no queue. Every other
        // slide gets its own new queue, created with 1 as its argument.
        if(!slide.hasAllSlicesCreated() && slide.hasOneOrMoreLocalPhotos()) {
            TaskQueueV3<bool> processingQueue = new TaskQueueV3<bool>(1);
            slide.markerV3.addSlicingTasksIfNeeded(processingQueue);
        }
    }

    /// <summary>
    /// Returns the SimpleUiScreen on the singleton object named MainScreen, adding the component if
    /// it is absent.
    /// </summary>
    public static SimpleUiScreen getMainScreen()
    {
        GameObject go = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
        return go.aEx_GetOrAddComponent<SimpleUiScreen>();
    }
}
}
