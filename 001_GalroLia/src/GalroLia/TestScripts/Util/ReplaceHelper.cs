/*
 * Points the local image references of test slide data at copies of placeholder photos kept in the
 * test asset folder, so that a loaded project can be shown or uploaded without its original
 * images. The extension methods go down from a SlideContainer through slides, floorplans, markers,
 * 360 photos and slice packs, and each level passes the same placeholder down. Where a referenced
 * file is missing, it is replaced by a copy made with newCloneV2. replaceLocalFilePathes picks its
 * walk from projectFormatVersion, while replaceLocalFilePathesV2 uses the visitor walker and
 * cycles three placeholder sizes through one queue.
 */
using System;
using System.Collections.Generic;
using UcHoloplayer;
using UcHoloplayer.Controller;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using FileX = RenraVo.SimpleUi.Util.FileX;

namespace GalroLia.TestScripts.Util
{
    public static class ReplaceHelper
    {
        /// <summary>
        /// The default placeholder is the same file as photoLocalPath_2x1.
        /// </summary>
        public const string photoLocalPath = "/2x1.jpg";
        public const string photoLocalPath_1x1 = "/1x1.jpg";
        public const string photoLocalPath_2x1 = "/2x1.jpg";
        public const string photoLocalPath_4x2 = "/4x2.jpg";

        /// <summary>
        /// Both name the same 4x2 image; gear360PhotoFile has no leading slash.
        /// </summary>
        public const string photoBigLocalPath = "/4x2.jpg";
        public const string gear360PhotoFile = "4x2.jpg";

        /// <summary>
        /// Each getter joins the test asset folder with one of the constants above and does not
        /// check that the file exists.
        /// </summary>
        public static FileX getPlaceholderPhotoFile() {
            return new FileX(
                    UploadTestsHelper.getFolderContainingAllTestAssets(),
                    photoLocalPath);
        }
        
        public static FileX getPlaceholderPhotoFile_1x1() {
            return new FileX(
                    UploadTestsHelper.getFolderContainingAllTestAssets(),
                    photoLocalPath_1x1);
        }
        
        public static FileX getPlaceholderPhotoFile_2x1() {
            return new FileX(
                    UploadTestsHelper.getFolderContainingAllTestAssets(),
                    photoLocalPath_2x1);
        }
        
        public static FileX getPlaceholderPhotoFile_4x2() {
            return new FileX(
                    UploadTestsHelper.getFolderContainingAllTestAssets(),
                    photoLocalPath_4x2);
        }
        
        [Obsolete("Use getPlaceholderPhotoFile_4x2 instead")]
        public static FileX getPlaceholderPhotoGear360File() {
            return new FileX(
                    UploadTestsHelper.getFolderContainingAllTestAssets(),
                    gear360PhotoFile);
        }

        public static FileX getPlaceholderPhotoBigFile() {
            return new FileX(
                    UploadTestsHelper.getFolderContainingAllTestAssets(),
                    photoBigLocalPath);
        }

        /// <summary>
        /// An existing floorplan image is kept. If the reference is set but its file is missing, it
        /// is re-pointed into the floorplan's own folder under the same file name and filled from
        /// localImg. A null reference stays null, so a floorplan without a local image does not get
        /// one.
        /// </summary>
        private static void replaceLocalFilePathes(this Floorplan floorplan, FileX localImg, FileX projectFolder) {
            if(floorplan == null) {
                Debug.LogError("floorplan is null!");
                return;
            }

            var floorplanFolder = floorplan.getFloorplanFolder(projectFolder);

            if(floorplan.localPathToFloorplanImg != null && floorplan.localPathToFloorplanImg.isNotNullAndExists()) {
                return;
            }
            if(floorplan.localPathToFloorplanImg != null) {
                floorplan.localPathToFloorplanImg =
                    new FileX(floorplanFolder, floorplan.localPathToFloorplanImg.getFileName());
                // newClone with no target first writes a copy of localImg, with a random name,
                // beside localImg. That copy is then copied to the floorplan path.
                newClone(localImg.path, null).copyTo(floorplan.localPathToFloorplanImg);
            }
        }





        /// <summary>
        /// The marker is handled first, then the thumbnail, then the slide nodes. An existing
        /// thumbnail is only logged. A missing one is rebuilt under its old name, but in the
        /// placeholder's folder, because newClone copies into the source file's parent directory.
        /// </summary>
        private static void replaceLocalFilePathes(this Slide slide, FileX localImgPath) {
            slide.markerV3?.replaceLocalFilePathes(localImgPath);

            if(slide.localThumbnail != null && slide.localThumbnail.isNotNullAndExists()) {
                Debug.LogError("slide.localThumbnail " + slide.localThumbnail + " already exists");
            }
            else if(slide.localThumbnail != null)
                slide.localThumbnail = newClone(localImgPath.path, slide.localThumbnail);

            if(!slide.slideNodesV2.isNullOrEmpty())
                slide.slideNodesV2.ForEach(sn => { sn.replaceLocalFilePathes(localImgPath); });
        }

        /// <summary>
        /// Uses the default placeholder.
        /// </summary>
        public static void replaceLocalFilePathes(this MarkerV3 markerV3) {
            replaceLocalFilePathes(markerV3, getPlaceholderPhotoFile());
        }

        public static void replaceLocalFilePathes(this MarkerV3 markerV3, FileX localImgPath) {
            // A null placeholder falls back to the default, so the marker name below always comes
            // from an actual placeholder file name.
            if(localImgPath == null) localImgPath = getPlaceholderPhotoFile();

            markerV3.name = localImgPath.getFileName();

            if(!markerV3.local360PhotosToUpload.isNullOrEmpty())
                markerV3.local360PhotosToUpload.ForEach(lp => { lp.replaceLocalFilePathes(localImgPath); });

            if(!markerV3.slices.isNullOrEmpty()) {
                foreach(var s in markerV3.slices) {
                    s.replaceLocalFilePathes(localImgPath);
                }
            }
        }



        /// <summary>
        /// Only entries of localSources whose files are missing are replaced. They are replaced in
        /// place, keep their names and land in the placeholder's folder. Entries whose files exist
        /// stay and are logged.
        /// </summary>
        public static void replaceLocalFilePathes(this SlicePack s, FileX localImgPath) {
            if(!s.localSources.isNullOrEmpty())
                for(int i = 0; i < s.localSources.Count; i++) {
                    if(!s.localSources[i].isNotNullAndExists())
                        s.localSources[i] = newClone(localImgPath.path, s.localSources[i]);
                    else
                        Debug.LogError("local source file in slice pack did exist! >>> " + s.localSources[i].path);
                }
        }

        /// <summary>
        /// A photo whose file exists is kept. Otherwise it gets a placeholder copy named after the
        /// old file, or a random name when localPhotoFile is null.
        /// </summary>
        private static void replaceLocalFilePathes(this LocalMarkerV3Photo p, FileX localImgPath) {
            if(p.localPhotoFile.isNotNullAndExists()) {
                return;
            }

            p.localPhotoFile = newClone(localImgPath.path, p.localPhotoFile);
        }

        /// <summary>
        /// The relative path is resolved against the test asset folder, and the file's JSON is
        /// parsed as a list of markers.
        /// </summary>
        public static List<MarkerV3> getMarkerV3List(string pathToMarkerV3Txt) {
            var fileX = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), pathToMarkerV3Txt);
            var markerV3List = fileX.loadJsonFile<List<MarkerV3>>();

            return markerV3List;
        }

        public static List<Slide> getSlideList(string pathToSlideTxt) {
            var fileX = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), pathToSlideTxt);
            var slideList = fileX.loadJsonFile<List<Slide>>();

            return slideList;
        }


        /// <summary>
        /// Copies into the source file's own folder.
        /// </summary>
        [Obsolete("use newCloneV2")]
        public static FileX newClone(string path, FileX fileThatWillBeReplaced = null, bool showErrorIfExists = true) {
            var targetFolder = new FileX(path).parentDir;
            return newCloneV2(path, targetFolder, fileThatWillBeReplaced, showErrorIfExists);
        }

        /// <summary>
        /// Copies the file at path into targetFolder and returns the copy. The name is taken from
        /// fileThatWillBeReplaced when one is given. Otherwise it is the source's base name, an
        /// underscore, a random id from NextId(8), a dot and the extension, so 4x2.jpg becomes
        /// 4x2_&lt;id&gt;.jpg. The generator is seeded from the current ticks cast to int.
        /// </summary>
        public static FileX newCloneV2(string path, FileX targetFolder, FileX fileThatWillBeReplaced, bool showErrorIfExists = true) {
            var existingFile = new FileX(path);

            string newFileName = existingFile.GetFileNameWithoutExtension() + "_" +
                                 new System.Random((int) DateTime.Now.Ticks).NextId(8) + "." + existingFile.extension;

            if(fileThatWillBeReplaced != null) {
                // An existing target is only logged; the copy still runs.
                if(showErrorIfExists && fileThatWillBeReplaced.exists) {
                    Debug.LogError("fileThatWillBeReplaced.exists: " + fileThatWillBeReplaced);
                }

                newFileName = fileThatWillBeReplaced.name;
            }

            // warnIfNotExists is off because the target usually does not exist yet.
            var targetImg = new FileX(targetFolder, newFileName, warnIfNotExists: false);

            existingFile.copyTo(targetImg);

            return targetImg;
        }


        /// <summary>
        /// In format 2.4, floorplan data sits on floorplan slides, so each slide updates its own
        /// floorplanDetails. Returns false when there are no slides.
        /// </summary>
        private static bool replaceLocalFilePathes_v2_4(this SlideContainer slideContainer, FileX localImgPath, FileX projectFolder) {
            if(slideContainer.getSlides().isNullOrEmpty()) return false;

            slideContainer.getSlides().ForEach(s => { s.replaceLocalFilePathes_v2_4(localImgPath, projectFolder); });

            return true;
        }

        private static void replaceLocalFilePathes_v2_4(this Slide s, FileX localImgPath, FileX projectFolder) {
            if(s.isFloorplanSlide()) {
                s.floorplanDetails.replaceLocalFilePathes(localImgPath, projectFolder);
            }

            s.replaceLocalFilePathes(localImgPath);
        }


        /// <summary>
        /// In format 2.3, the single container-level floorplan is handled after the slides.
        /// </summary>
        private static bool replaceLocalFilePathes_v2_3(this SlideContainer slideContainer, FileX localImgPath, FileX projectFolder) {
            if(slideContainer.getSlides().isNullOrEmpty()) return false;

            slideContainer.getSlides().ForEach(s => { replaceLocalFilePathes_v2_3(localImgPath, s); });

            if(slideContainer.floorplan != null) {
                slideContainer.floorplan.replaceLocalFilePathes(localImgPath, projectFolder);
            }
            return true;
        }

        /// <summary>
        /// Slide nodes are visited here and again inside the slide's own replaceLocalFilePathes.
        /// </summary>
        private static void replaceLocalFilePathes_v2_3(FileX localImgPath, Slide s) {
            if(!s.slideNodesV2.isNullOrEmpty())
                s.slideNodesV2.ForEach(sn => { sn.replaceLocalFilePathes(localImgPath); });

            s.replaceLocalFilePathes(localImgPath);
        }

        /// <summary>
        /// Throws unless the placeholder file exists. Any version string other than "2.3" takes the
        /// 2.4 path. projectFormatVersion must not be null, since Equals is called on it.
        /// </summary>
        public static bool replaceLocalFilePathes(this SlideContainer slideContainer, FileX localImgPath, FileX projectFolder) {
            if(!localImgPath.isNotNullAndExists()) {
                throw new Exception("missing localImgPath=" + localImgPath);
            }

            return slideContainer.settings.projectFormatVersion.Equals("2.3") ?
                       replaceLocalFilePathes_v2_3(slideContainer, localImgPath, projectFolder) :
                       replaceLocalFilePathes_v2_4(slideContainer, localImgPath, projectFolder);
        }


        /// <summary>
        /// Rewrites paths whether or not the old files exist. The 2.3 container floorplan, and any
        /// floorplan without a url, gets a copy of the 1x1 placeholder in projectFolder under its
        /// old name. Each marker whose assets are not all uploaded has its latest 360 photo and its
        /// slice sources replaced by copies in a SphereV3_ folder. Returns the walker's result.
        /// </summary>
        public static bool replaceLocalFilePathesV2(this SlideContainer slideContainer, FileX projectFolder) {

            var defaultLocalPhotoFile = getPlaceholderPhotoFile();

            // Used round-robin, so successive copies cycle 4x2, 2x1, 1x1 across all markers. For
            // example, a marker photo gets 4x2, its two slice sources get 2x1 and 1x1, and the
            // next marker's photo gets 4x2 again.
            Queue<FileX> localPhotoFileStack = new Queue<FileX>();
            localPhotoFileStack.Enqueue(getPlaceholderPhotoFile_4x2());
            localPhotoFileStack.Enqueue(getPlaceholderPhotoFile_2x1());
            localPhotoFileStack.Enqueue(getPlaceholderPhotoFile_1x1());

            if(slideContainer.settings.projectFormatVersion.Equals("2.3") && slideContainer.floorplan != null) {
                slideContainer.floorplan.localPathToFloorplanImg =
                    newCloneV2(getPlaceholderPhotoFile_1x1().path, projectFolder, slideContainer.floorplan.localPathToFloorplanImg, false);
            }

            return VisitorSlideContainerWalker.visit(slideContainer, (object e) => {
                if(e is Floorplan floorplan) {
                    // Floorplans with a url are left as they are.
                    if(floorplan.url.isNullOrEmpty()) {
                        floorplan.localPathToFloorplanImg =
                            newCloneV2(getPlaceholderPhotoFile_1x1().path, projectFolder, floorplan.localPathToFloorplanImg, false);
                    }
                }

                if(e is MarkerV3 marker && !HoloUploadLogicV2.allAssetsUploaded(marker, false)) {
                    if(marker.getLatestLocal360Photo() != null && marker.getLatestLocal360Photo().localPhotoFile != null) {
                        // The folder is named after the photo's current file name. The replacement
                        // keeps that name, so the copy ends up at SphereV3_<name>/<name>.
                        var sphereFolder = new FileX(projectFolder, "SphereV3_" + marker.getLatestLocal360Photo().localPhotoFile.getFileName()).
                                                                        createDirIfNeeded();

                        marker.getLatestLocal360Photo().localPhotoFile =
                            newCloneV2(getNextLocalPhotoFile(localPhotoFileStack), sphereFolder, marker.getLatestLocal360Photo().localPhotoFile, showErrorIfExists: false);

                        // This nested walk covers only this marker's slice packs. Each source is
                        // replaced by the next queued placeholder and keeps its old name.
                        return VisitorSlideContainerWalker.visit(marker, m => {
                            if(m is SlicePack slicePack) {
                                if(!slicePack.localSources.isNullOrEmpty())
                                    for(int k = 0; k < slicePack.localSources.Count; k++) {
                                        var newFile = newCloneV2(
                                            getNextLocalPhotoFile(localPhotoFileStack),
                                            sphereFolder,
                                            slicePack.localSources[k], showErrorIfExists: false);
                                        slicePack.localSources[k] = newFile;
                                    }
                            }

                            return true;
                        });
                    }
                }

                return true;
            });
        }

        /// <summary>
        /// Moves the head of the queue to its tail and returns its path, so the queue never
        /// empties.
        /// </summary>
        private static string getNextLocalPhotoFile(Queue<FileX> localPhotoFileStack) {
            var exFile = localPhotoFileStack.Dequeue();
            localPhotoFileStack.Enqueue(exFile);

            return exFile.path;
        }

    }
}
