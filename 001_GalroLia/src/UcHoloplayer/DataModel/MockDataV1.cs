/*
 * Builds mock slides, floorplan items and photo files for tests. The slide factories create slides
 * on a given container with default 360 or floorplan attributes. The photo helpers copy an image
 * into a SphereV3_ folder under a project so that it can be attached to a marker or slide.
 */
using System.Collections.Generic;
using UcHoloplayer;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi.Util;

using UnityEngine;
using FileX = RenraVo.SimpleUi.Util.FileX;

namespace UcHoloplayer.DataModel {
    public static class MockDataV1 {
        public static Slide newFloorplanSlide(SlideContainer sc) {
            var slide = new Slide(sc);
            return slide.setDefaultFloorplanSlideAttributes();
        }

        public static Slide new360Slide(SlideContainer sc) {
            var slide = new Slide(sc);
            return slide.setDefault360SlideAttributes();
        }

        public static Slide createFloorplanSlide(SlideContainer sc) {
            var testSlide = new Slide(sc);
            testSlide.slideName = "blub blud";

            testSlide.setDefaultFloorplanSlideAttributes();
            testSlide.floorplanDetails.hotspotsV2 = new List<FloorplanItem>();

            return testSlide;
        }

        /// <summary>
        /// The child is placed on the floorplan slide with x and y at 0.5.
        /// </summary>
        public static Slide getChildFloorplanSlide(SlideContainer sc, Slide floorplanSlide) {
            var testSlide = getSlide(sc);
            testSlide.setPositionOnFp(new Float4(0.5f, 0.5f, 0.5f, 1f), floorplanSlide);

            return testSlide;
        }

        public static Slide getSlide(SlideContainer sc) {
            var testSlide = new Slide(sc);
            testSlide.slideName = "blub blud child";
            testSlide.setDefault360SlideAttributes();
            testSlide.markerV3 = new MarkerV3();

            return testSlide;
        }

        /// <summary>
        /// Renames the marker after the photo, copies the photo into SphereV3_&lt;marker name&gt;
        /// under the project folder and deletes the source. For example, dummyPhoto a.jpg becomes
        /// SphereV3_marker1_a/a.jpg, and the original file is gone.
        /// </summary>
        public static FileX getSlideMarkerPhoto(Project proj, Slide slide, FileX dummyPhoto) {
            slide.markerV3.name = "marker1_" + dummyPhoto.GetFileNameWithoutExtension();

            var sphereFolder = new FileX(proj.getProjectFolder(),
                "SphereV3_" + slide.markerV3.name).createDirIfNeeded();

            FileX newMarkerPhotoFile =
                new FileX(sphereFolder, dummyPhoto.getFileName());

            dummyPhoto.copyTo(newMarkerPhotoFile);
            dummyPhoto.aEx_delete();

            return newMarkerPhotoFile;
        }

        public static FloorplanItem getFloorplanItem(Slide slide) {
            return new FloorplanItem() {sId = slide.sId, x = 0.2f, y = 0.2f};
        }

        /// <summary>
        /// The source photo is kept. Each copy gets its own folder and a name made from a Unix
        /// timestamp and the first 8 hex characters of a GUID, such as img&lt;seconds&gt;_&lt;8
        /// chars&gt;.jpg inside SphereV3_img&lt;seconds&gt;_&lt;8 chars&gt;.jpg.
        /// </summary>
        public static FileX getPhotoSphere(FileX projectFolder, FileX placeholderPhoto) {
            // the seconds alone repeat when several photos are added at once
            string fileName = "img" + ServerDate.getLocalDateTime().toUnixTimestamp() + "_" + System.Guid.NewGuid().ToString("N").Substring(0, 8) + ".jpg";

            var sphereFolder = projectFolder.getChild("SphereV3_" + fileName).createDirIfNeeded();

            var imgDst = sphereFolder.getChild(fileName);
            placeholderPhoto.copyTo(imgDst);

            return imgDst;
        }
    }
}
