/*
 * Creates a tour from a photo in a user-facing HolosToUpload folder, adds five slides at random
 * floorplan positions, uploads it and shares the resulting link. Generation is scheduled from the
 * login callback. If the photo is missing, the folder is opened instead.
 */
using System.Collections.Generic;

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
public class TourUploadTest : MonoBehaviour
{
    const int numberOfWayoints = 5;
    // Use this for initialization
    void Start()
    {
        SimpleUiScreen screen = gameObject.aEx_GetOrAddComponent<SimpleUiScreen>();
        UserManager.Instance.getLoggedInUser(screen, (loggedInUser) =>
        {
            MonoCommandFactory.execOnNextUpdate(this, generateHoloTest, 1);
        });


    }

    void generateHoloTest()
    {
        FileX root = IO.getFolderForUserFriendlyInteraction("HolosToUpload");
        FileX mainPhotoFile = new FileX(root, "1x1.jpg");
        FileX waypointPhoto = new FileX(root, "1x1.jpg");

        // Both FileX objects name the same 1x1.jpg, so this check tests one file.
        if (mainPhotoFile.exists && waypointPhoto.exists)
        {
            Project proj = new Project();
            SlideContainer sc = TourManager.newProject(mainPhotoFile);
            proj.setSlideContainer(sc);
            sc.setSlides(createRandomSlides(sc, numberOfWayoints, waypointPhoto));
            // The share link is built only in the upload callback.
            UploadHoloV3.startUploadingJWProject(proj, (a) =>
            {
                ShareHelper.shareUrl(proj.getShareUrlForHolo());
            });
        }
        else
        {
            // no waypoint. Open Holofolder
            ShareHelper.openFile(root);
        }
    }

    /// <summary>
    /// Builds n slides for container t. Each gets a sequential sId starting at 1, a name from that
    /// id, the given photo, the current time and a random floorplan position.
    /// </summary>
    List<Slide> createRandomSlides(SlideContainer t, int n, FileX waypointPhoto) {
        List<Slide> retVal = new List<Slide>();

        for (int i = 0; i < n; i++)
        {
            Slide s = new Slide(t);
            s.setDefault360SlideAttributes();

            Float4 fp = new Float4();
            fp.x = Random.value;
            // x and z come from Random.value, in 0 to 1; y is fixed at 0.005.
            fp.y = 5e-3f;
            fp.z = Random.value;

            // The count is taken before the slide is added, plus one: the first slide gets 1 and
            // the fifth gets 5, named "5. Room".
            s.sId = retVal.Count + 1;

            s.setPositionOnFp(fp);
            s.setTimeStamp(System.DateTime.Now);
            s.slideName = string.Empty + s.sId + ". Room";
            s.setLocalPhotosForMarkerV3(new List<LocalMarkerV3Photo> { new LocalMarkerV3Photo(waypointPhoto) });

            retVal.Add(s);
        }

        return retVal;
    }
}
