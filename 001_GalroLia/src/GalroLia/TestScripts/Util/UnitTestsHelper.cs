/*
 * Builds and damages test data for tour projects. It deep-copies objects through JSON and finds
 * test folders or zip archives under the shared test-assets folder. The setup methods add a sheet
 * through TourManager, take the container's last slide as the floor plan, and attach slides from
 * new360Slide, whose photos createImgLocalPath copies into per-photo folders.
 * manipulateSlideContainer then deletes three local files from a populated container, so tests can
 * check how missing data is handled.
 */
using System.Linq;
using System.Xml.Serialization;
using sh.sample;
using ZentaFen;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.XR.WSA;

namespace GalroLia.TestScripts.Util
{
    public static class UnitTestsHelper
    {
        /// <summary>
        /// Copies the object by writing it to JSON and reading it back, so the copy keeps only the
        /// members the default JSON writer emits.
        /// </summary>
        public static T cloneViaJson<T>(T original)
        {
            var jsonReader = IO.newDefaultJsonReader();
            var jsonWriter = IO.newDefaultJsonWriter();
            return jsonReader.Read<T>(jsonWriter.Write(original));
        }

        /// <summary>
        /// Resolves the test folder or zip first, then looks the JSON file up inside it,
        /// slides.json by default.
        /// </summary>
        public static FileX getJsonFileInTestFolder(string folderOrZipName, string jsonFileName = "slides.json")
        {
            var testFolder = getFolderOrZipWithTestFiles(folderOrZipName);
            var jsonFileX = testFolder.getChild(jsonFileName, true);
            return jsonFileX;
        }

        public static FileX getFolderOrZipWithTestFiles(string folderOrZipName)
        {
            // join relative path to existing path
            var allTestAssetsFolder = UploadTestsHelper.getFolderContainingAllTestAssets();
            // A child that is missing or is a plain file goes to ZipFileX.getAsZipFileIfPossible,
            // so an archive name can be opened like a folder; an existing directory is returned
            // unchanged.
            var childFolder_or_zip = allTestAssetsFolder.getChild(folderOrZipName, false);

            // try convert to zip
            if (!childFolder_or_zip.isNotNullAndExists() || !childFolder_or_zip.isDirectory())
                childFolder_or_zip = ZipFileX.getAsZipFileIfPossible(childFolder_or_zip);
            return childFolder_or_zip;
        }

        public static void setupFloorplanSlideWithTTNode(SlideContainer slideContainer, Project project)
        {
            TourManager.addAdditionalSheet(ReplaceHelper.getPlaceholderPhotoBigFile(), project, slideContainer,
                "blub blub");

            // The last slide of the project's container serves as the floor plan. One 360 slide is
            // added to it and a second one to the node that call returns, both with the same
            // copied image and floor-plan position.
            var floorPlanSlide = TourManager.getSlideContainer(project).slides.Last();
            var imgLocalPath = createImgLocalPath(project, ReplaceHelper.getPlaceholderPhotoFile());
            var slideNode = floorPlanSlide.addSlide(new360Slide(project, floorPlanSlide, imgLocalPath));
            slideNode.addSlide(new360Slide(project, floorPlanSlide, imgLocalPath));
        }


        internal static void setupGear360SimpleProject(SlideContainer slideContainer, Project project)
        {
            TourManager.addAdditionalSheet(ReplaceHelper.getPlaceholderPhotoFile(), project, slideContainer,
                "blub blub");

            // Same steps as setupFloorplanSlideWithTTNode, but with the small placeholder as the
            // floor plan and a single slide from the Gear360 placeholder photo.
            var floorPlanSlide = TourManager.getSlideContainer(project).slides.Last();
            var imgLocalPath = createImgLocalPath(project, ReplaceHelper.getPlaceholderPhotoGear360File());
            var slideNode = new360Slide(project, floorPlanSlide, imgLocalPath);
            floorPlanSlide.addSlide(slideNode);
        }

        private static FileX createImgLocalPath(Project project, FileX photo)
        {
            // The clone is copied to projectFolder/SphereV3_<clone name without extension>/<clone
            // file name> and then deleted; a clone named x.jpg ends up at SphereV3_x/x.jpg.
            var srcPhotoCloned = ReplaceHelper.newClone(photo.path);
            var photoDir = new FileX(project.getProjectFolder(), "SphereV3_" + srcPhotoCloned.GetFileNameWithoutExtension(), true).createDirIfNeeded();
            var imgLocalPath = new FileX(photoDir, srcPhotoCloned.getFileName(), false);
            srcPhotoCloned.copyTo(imgLocalPath);
            srcPhotoCloned.aEx_delete();
            return imgLocalPath;
        }

        

        internal static void manipulateSlideContainer(SlideContainer slideContainer)
        {
            // Each step deletes one file at a fixed position: the first floor plan's image, the
            // first marker photo of the second slide and the first source of the first slice pack.
            // The lookups use First, which throws on an empty sequence.
            removeRandomFloorplanLocalFile(slideContainer);
            removeRandomSlideLocalMarkerFile(slideContainer);
            removeRandomSliceLocalFile(slideContainer);
        }

        private static void removeRandomSliceLocalFile(SlideContainer slideContainer)
        {
            var floorPlanSlide = slideContainer.getFloorplanSlides().First();
            var slideNode = floorPlanSlide.slideNodesV2.First();
            var localSlicePacks = slideNode.markerV3.slices;
            // Only index 0 is acted on and the loop then stops, so when there are no slice packs
            // nothing is deleted.
            for (var index = 0; index < localSlicePacks.Count; index++)
            {
                if (index == 0)
                {
                    var slicePack = localSlicePacks[index];
                    var slice = slicePack.localSources[0];
                    slice.aEx_delete();
                    break;
                }
            }
        }

        public static void renameExistingProjectsFolder()
        {
            var holoProjectsFolder = getProjectsFolder();
            if (holoProjectsFolder.isNotNullAndExists())
            {
                holoProjectsFolder.renameFile(holoProjectsFolder.name + "-" + System.DateTime.Now.Ticks);
            }
        }

        /// <summary>
        /// Returns the folder even when it is null or missing; only an existing folder is passed to
        /// ShareHelper.openFile.
        /// </summary>
        public static FileX getProjectsFolder()
        {
            var holoProjectsFolder = LoadProjectExtension.getHoloProjectsFolder();
            if (holoProjectsFolder.isNotNullAndExists())
                ShareHelper.openFile(
                    holoProjectsFolder); // for easy access easier (if android it will open the file manager ...)
            return holoProjectsFolder;
        }

        private static void removeRandomSlideLocalMarkerFile(SlideContainer slideContainer)
        {
            // Acts only on the second slide, so a container with fewer than two slides is left
            // untouched.
            for (var index = 0; index < slideContainer.slides.Count; index++)
            {
                var slide = slideContainer.slides[index];
                if (index == 1)
                {
                    var slideNode = slide.slideNodesV2.First();
                    var localMarker360PhotosToUpload = slideNode.markerV3.local360PhotosToUpload.First();
                    localMarker360PhotosToUpload.localPhotoFile.aEx_delete();
                    break;
                }
            }
        }

        private static void removeRandomFloorplanLocalFile(SlideContainer slideContainer)
        {
            var floorPlanSlide = slideContainer.getFloorplanSlides().First();
            floorPlanSlide.floorplanDetails.localPathToFloorplanImg.aEx_delete();
        }

        private static Slide new360Slide(Project project, Slide floorplanSlide, FileX imgLocalPath)
        {
            // create
            var slide360 = new Slide(TourManager.getSlideContainer(project));
            slide360.setDefault360SlideAttributes();
            // v3 way
            slide360.markerV3 = new MarkerV3();
            slide360.markerV3.setDefaultMarkerV3Attributes();
            slide360.addRelatedPhoto(imgLocalPath);
            slide360.slideName = imgLocalPath.getFileName();

            // The slide is placed at (0.5, 0.5, 0.5, 0) on the given floor plan and is only
            // returned; callers add it to a floor plan or a node themselves.
            slide360.setPositionOnFp(new Float4(0.5f, 0.5f, 0.5f, 0f), floorplanSlide);
            return slide360;
        }
    }
}
