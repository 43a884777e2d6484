/*
 * Extension methods that read and edit the tour data model: floorplan north vectors, slides, nodes
 * and project files. Node creation follows one path. create2dImageNode builds a positioned, scaled
 * 2D node with a fresh id, a caller fills in its name, icon file and command, and addNode appends
 * it to the slide's node list, creating the list when needed. The icon helpers copy a bundled
 * streaming-asset image into the project folder when the target file is missing or empty. The link
 * helpers decide which slides a slide may still link to by comparing goto command targets with
 * slide ids. Many members carry Obsolete with error set to true, so any call to them fails to
 * compile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZentaFen;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia
{
    /// <summary>
    /// extensions for JobWalk to use for the data Model (project, tour, slide, node)
    /// </summary>
    public static class JobWalkExtensionsForDatamodel
    {

        /// <summary>
        /// Marked Obsolete with error true, so calling it is a compile error; it reads the north
        /// directions stored on the container's floorplan.
        /// </summary>
        [System.Obsolete("this is for an old version, use floorplanDetails.getFloorplanNorthVector instead", true)]
        public static Vector2 getFloorplanNorthVector(this SlideContainer tour) {
            // With no floorplan or no directions the result is default(Vector2), the zero vector,
            // which is the same value the add methods reject as input.
            if (tour.floorplan == null || tour.floorplan.northDirections.isNullOrEmpty()) {
                return default(Vector2);
            }
            // All recorded north samples are combined into one vector by getMedian.
            return tour.floorplan.northDirections.getMedian();
        }
        
        /// <summary>
        /// Same lookup taken directly from a Floorplan; a null floorplan or an empty list gives the
        /// zero vector instead of throwing.
        /// </summary>
        public static Vector2 getFloorplanNorthVector(this Floorplan floorplanDetails) {
            if (floorplanDetails == null || floorplanDetails.northDirections.isNullOrEmpty()) {
                return default(Vector2);
            }
            return floorplanDetails.northDirections.getMedian();
        }

        [System.Obsolete("this is for an old version, use floorplanDetails.addFloorplanNorthVector instead", true)]
        public static bool addFloorplanNorthVector(this SlideContainer tour, Vector2 northVec) {
            // A zero vector carries no direction and would look like the "no north" result of the
            // getter, so it is not stored.
            if (northVec.Equals(Vector2.zero)) {
                return false;
            }
            if (tour.floorplan == null) {
                tour.floorplan = new Floorplan();
            }
            if (tour.floorplan.northDirections == null) {
                tour.floorplan.northDirections = new List<Vector2>();
            }
            tour.floorplan.northDirections.Add(northVec);
            return true;
        }

        /// <summary>
        /// Each accepted call appends another sample, and duplicates are kept, so repeated vectors
        /// all take part in the median.
        /// </summary>
        public static bool addFloorplanNorthVector(this Floorplan floorplanDetails, Vector2 northVec) {
            if (northVec.Equals(Vector2.zero)) {
                return false;
            }
            // Unlike the container variant, a missing floorplan is not created here; the call
            // returns false and nothing is stored.
            if (floorplanDetails == null) {
                return false;
            }
            if (floorplanDetails.northDirections == null) {
                floorplanDetails.northDirections = new List<Vector2>();
            }
            floorplanDetails.northDirections.Add(northVec);
            return true;
        }


        /// <summary>
        /// True only when the project has a folder, a valid id and an existing unzipped slide
        /// container file; without a folder it returns false before the container file is looked
        /// up.
        /// </summary>
        public static bool isInTheCorrectFolder(this Project proj) {
            if (proj.getProjectFolder() == null) {
                return false;
            }

            FileX folderAndFiles = proj.getSlideContainerFileUnzipped();
            return proj.hasValidId() && folderAndFiles.exists;
        }
        
        [System.Obsolete("use V2", true)]
        public static void moveHoloFilesToCorrectFolder(this Project proj, FileX correctTargetDir = null) {
            SlideContainer t = TourManager.getSlideContainer(proj);
            if (correctTargetDir == null) {
                correctTargetDir = proj.getProjectFolder();
            }
            List<Slide> slides = t.slides;
            if (slides != null) {
                moveSlidesElements(correctTargetDir, slides);
            }

            // The container's own file name is preferred over the project's, and it is read here,
            // before projectFileName is cleared further down.
            string containerFileName = t.containerFileName.isNullOrEmpty() ? proj.projectFileName : t.containerFileName;
            FileX holoJsonfile = new FileX(LoadProjectExtension.getHoloProjectsFolder(), containerFileName);

            t.updateStatus(proj);
            if (proj != null && proj.hasValidId()) {
                proj.projectFileName = null; //don't set containerFile here - only while uploading
                proj.updateJson();
                // The old JSON file is deleted only for a project with a valid id; otherwise it
                // stays in the holo projects folder.
                if (holoJsonfile.exists) {
                    holoJsonfile.delete();
                }
            }
        }

        [System.Obsolete("use V2", true)]
        private static void moveSlidesElements(FileX correctTargetDir, List<Slide> slides) {
            // Recursion into slideNodesV2 means sub-slides at any depth are handled with the same
            // target directory.
            foreach (Slide slide in slides) {
                moveEachSlideElement(correctTargetDir, slide);
                if (!slide.slideNodesV2.isNullOrEmpty()) {
                    moveSlidesElements(correctTargetDir, slide.slideNodesV2);
                }
            }
        }

        [System.Obsolete("use V2", true)]
        private static void moveEachSlideElement(FileX correctTargetDir, Slide slide) {
            // slideType is compared by exact string. "floorplan" gets its image copied, "ar" gets
            // its 360 marker files and node files moved, and any other type is left untouched.
            if (slide.slideType.Equals("floorplan")) {
                moveFloorplanSlideAssets(correctTargetDir, slide);

            }
            if (slide.slideType.Equals("ar")) {
                moveSlideMarkerV3IfNeeded(correctTargetDir, slide);
                moveSlideObjectsIfNeeded(correctTargetDir, slide);
            }
        }


        [System.Obsolete("use V2", true)]
        private static bool moveSlideMarkerV3IfNeeded(FileX correctTargetDir, Slide slide) {
            // Returns true only when the marker has a name and the slice folder handling ran;
            // local 360 photos are moved before that name check, so they move even when the method
            // returns false.
            if (!slide.is360Slide()) {
                return false;
            }
            if (slide.markerV3 == null) {
                Debug.LogError("a 360 had its marker==null");
                return false;
            }
            moveLocalPhotosIfNeeded(correctTargetDir, slide);

            if (!slide.markerV3.name.isNullOrEmpty()) {
                //old folder approach with the slices
                FileX sphereDir = slide.markerV3.getDownloadFolderForSlices(correctTargetDir).createDirIfNeeded();

                moveLocalThumbnail(slide, sphereDir);

                if (!slide.markerV3.slices.isNullOrEmpty()) {
                    foreach (SlicePack slice in slide.markerV3.slices) {
                        moveLocalSourcesOfSlice(sphereDir, slice);
                    }
                }
                return true;
            }
            return false;
        }

        [System.Obsolete("use V2", true)]
        private static void moveLocalThumbnail(Slide slide, FileX sphereDir) {
            //move thumbnail image if any
            if (slide.localThumbnail.isNotNullAndExists()) {
                // A file already at the destination wins, and the local file is then left where it
                // is.
                FileX localImage = new FileX(sphereDir, slide.localThumbnail.getFileName());
                if (!localImage.exists) {
                    slide.localThumbnail.moveTo(localImage);
                }
            }

            // The thumbnail reference is cleared in every case, including when there was none or
            // when the move was skipped.
            slide.localThumbnail = null;
        }

        [System.Obsolete("use V2", true)]
        private static void moveLocalSourcesOfSlice(FileX sphereDir, SlicePack slice) {
            // Both guards are checked at every index. If localSources is null or the counts
            // differ, for example 6 sources against 5 local files, every index is skipped and
            // nothing moves, yet localSources is still set to null afterwards.
            for (int h = 0; h < slice.sources.Count; h++) {
                if (slice.localSources == null) {
                    continue;
                }
                if (slice.sources.Count != slice.localSources.Count) {
                    continue;
                }

                if (!slice.localSources.isNullOrEmpty() && slice.localSources[h].exists && sphereDir.exists) {
                    // The destination name comes from the slice index and the sphere folder; the
                    // local entry is nulled even when the destination already existed and no move
                    // took place.
                    FileX cubemapSlice = slice.getSliceHashedFileName(h, sphereDir);
                    if (!cubemapSlice.exists) {
                        slice.localSources[h].moveTo(cubemapSlice);
                    }
                    slice.localSources[h] = null;
                }
            }

            slice.localSources = null;
        }


        [System.Obsolete("use V2", true)]
        private static void moveSlideObjectsIfNeeded(FileX correctTargetDir, Slide slide) {
            // Each node with an existing localSrc gets a folder named by its modelGUID and a file
            // named modelGUID plus ".png". For example, GUID "abc" ends up as abc/abc.png under
            // the target directory.
            if (!slide.nodes.isNullOrEmpty()) {
                foreach (Node node in slide.nodes) {
                    if (node.localSrc != null && node.localSrc.exists) {
                        string hashFileName = node.modelGUID + ".png";
                        FileX nodeFolder = new FileX(correctTargetDir, node.modelGUID).createDirIfNeeded();
                        var hashedFilename = new FileX(nodeFolder, hashFileName);
                        // The file that is moved is built from node.fileName, not from localSrc;
                        // localSrc only decides whether the node is handled at all.
                        var unhashedLocalFile = new FileX(node.fileName, true);
                        if (!hashedFilename.exists && unhashedLocalFile.exists) {
                            unhashedLocalFile.moveTo(hashedFilename);
                        }
                        // Afterwards the node holds only the hashed file name, and localSrc is
                        // cleared even when the move was skipped.
                        node.localSrc = null;
                        node.fileName = hashFileName;
                    }
                }
            }
        }
        
        [System.Obsolete("use V2", true)]
        private static void moveLocalPhotosIfNeeded(FileX correctTargetDir, Slide slide) {
            // Each photo whose file exists is moved into the marker's slice folder under the
            // target directory, and its reference is then cleared.
            var local360Photos = slide.markerV3.getLocal360Photos();
            if (!local360Photos.isNullOrEmpty())
            {
                local360Photos.ForEach(localPhoto => {
                    // A photo whose file is missing is logged and left with its localPhotoFile
                    // still set, which later makes allMoved false.
                    if (!localPhoto.localPhotoFile.isNotNullAndExists()) {
                        Log.e("!localPhoto.localPhotoFile.exists");
                        return;
                    }
                    FileX sphereDir = slide.markerV3.getDownloadFolderForSlices(correctTargetDir).createDirIfNeeded();
                    FileX newLocalPhotoFile = new FileX(sphereDir, localPhoto.localPhotoFile.getFileName());
                    if (!newLocalPhotoFile.exists) {
                        localPhoto.localPhotoFile.moveTo(newLocalPhotoFile);
                    }
                    localPhoto.localPhotoFile = null;
                });
                // The &= accumulation turns false on the first entry that still has a file. For
                // example, with 3 photos and one missing on disk, 2 are moved, the list is kept
                // and an error is logged.
                bool allMoved = true;
                local360Photos.ForEach(f => {
                    allMoved &= f.localPhotoFile == null;
                });
                if (allMoved) {
                    local360Photos.Clear();
                } else {
                    Debug.LogError("getLocal360Photos not all were moved correclty");
                }
            }
        }

        /// <summary>
        /// Copies, not moves, the local floorplan image to its uploaded file name in the target
        /// directory, and drops the local path only once a url is known.
        /// </summary>
        [System.Obsolete("use V2", true)]
        private static void moveFloorplanSlideAssets(FileX correctTargetDir, Slide slide) {
            //Check if we need to copy from slide
            if (slide.floorplanDetails.localPathToFloorplanImg != null && slide.floorplanDetails.localPathToFloorplanImg.exists) {
                FileX destination = slide.floorplanDetails.getUploadedFloorplanFilename(correctTargetDir);
                slide.floorplanDetails.localPathToFloorplanImg.copyTo(destination);
            }

            // A floorplan without a url keeps its local path, and an error is logged instead of
            // clearing it.
            if (!slide.floorplanDetails.url.isNullOrEmpty()) {
                slide.floorplanDetails.localPathToFloorplanImg = null;
            } else if (slide.floorplanDetails.localPathToFloorplanImg != null) {
                Log.e("moveFloorplanSlideAssets tried to set localPathToFloorplanImg to null but url was not yet set");
            }
        }

        /// <summary>
        /// simply replaces the oldProject with the new Project (needed for the detailView)
        /// </summary>
        [System.Obsolete("use updateList instead", true)]
        internal static void Replace(this List<Project> listProj, Project oldProject, Project newProject) {
            // The new project is inserted at the old project's index, which pushes the old one up
            // by one; removing the old one afterwards leaves the new project in its place.
            int index = listProj.IndexOf(oldProject);
            listProj.Insert(index, newProject);
            //remove old from list
            listProj.Remove(oldProject);
        }

        /// <summary>
        /// get the work folder
        /// </summary>
        [System.Obsolete("use project.getProjectFolder() instead", true)]
        public static FileX getHoloXFolder(this SlideContainer t, Project p) {
            // The container argument is not used; the result is the project's folder, or null with
            // a logged error when no project is given.
            if (p != null) {
                return p.getProjectFolder();
            } else {
                Debug.LogError("Can't get SlideContainer getHoloXFolder!");
                return null;
            }
        }



        /// <summary>
        /// Writes the JPEG bytes into the marker's slice folder under the given folder and
        /// registers the file as a related photo of the slide. On first use, when the local photo
        /// list is still null, it creates the list and sets default marker attributes.
        /// </summary>
        public static FileX saveToJpg(this Slide slide, byte[] jpgBytes, FileX folder) {
            if (slide.markerV3.getLocal360Photos() == null) {
                slide.setLocalPhotosForMarkerV3(new List<LocalMarkerV3Photo>());
                slide.markerV3.setDefaultMarkerV3Attributes();
            }
            // The name is "img" plus the current time as a unix timestamp plus ".jpg", and it is
            // stored as the marker name before the slice folder is resolved.
            string filenameForSaving = "img" + DateTime.Now.toUnixTimestamp() + ".jpg";
            slide.markerV3.name = filenameForSaving;
            FileX sphereDir = slide.markerV3.getDownloadFolderForSlices(folder).createDirIfNeeded();
            FileX outputFile = new FileX(sphereDir, filenameForSaving);
            IO.saveToFile(outputFile, jpgBytes);

            slide.addRelatedPhoto(outputFile);
            return outputFile;
        }

        /// <summary>
        /// True only when a marker exists with at least one slice and every slice has a non-empty
        /// localSources list whose files all exist. For example, with two slices where the second
        /// lists files a and b and b is absent, the result is false.
        /// </summary>
        public static bool hasAllSlicesCreated(this Slide slide) {
            if (slide.markerV3 == null || slide.markerV3.slices.isNullOrEmpty()) {
                return false;
            }

            for (int i = 0; i < slide.markerV3.slices.Count; i++) {
                if (slide.markerV3.slices[i].localSources.isNullOrEmpty()) {
                    return false;
                }

                for (int j = 0; j < slide.markerV3.slices[i].localSources.Count; j++) {
                    if (!slide.markerV3.slices[i].localSources[j].exists) {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns 0 when there is no command or no command value; the command kind is not checked,
        /// so any command with a value yields its slideNr.
        /// </summary>
        public static long getLinkedSlideIdFromGotoCommand(this Node s) {
            if (s.command == null || s.command.value == null) {
                return 0;
            }
            return s.command.value.slideNr;
        }
        [System.Obsolete("use addLinkV2", true)]
        internal static bool addLink(this Slide self, Slide slideToLinkTo, UnityEngine.GameObject linkGo) {
            if (slideToLinkTo.sId == self.sId) {
                return false;
            }
            Node link = new Node();
            link.command = HoloCommand.newGotoCommand(slideToLinkTo.sId);
            link.linkedGameObjectRef = linkGo;
            link.SetUnityPosition(linkGo.transform.localPosition);
            self.addNode(link);
            return true;
        }
        
        /// <summary>
        /// Builds a 2D "Show Image" node whose icon is made sure to exist in the project folder and
        /// whose command attaches the taken photo. localSrc points at the icon file, and nodeScale
        /// is applied to x, y and z.
        /// </summary>
        public static Node addShowImageActionObject(this Slide self, Vector3 unityPos, FileX photoTaken, FileX projectFolder, float nodeScale = 5) {
            Node link = create2dImageNode(unityPos, nodeScale);
            link.displayName = "Show Image";
            link.fileName = getIconFileName(projectFolder, "ic_showImage.png");
            link.command = HoloCommand.newAttachFileCommand(photoTaken);
            link.localSrc = projectFolder.getChild(link.fileName);
            return self.addNode(link);
        }

        public static Node addMarkupNode(this Slide self, Vector3 unityPos, string markupTitle, string markupInfo,
            HoloUser creator, FileX projectFolder, float nodeScale = 5) {
            // Uses the shared 2D node base, then sets the markup data, a fixed color and texSide,
            // and the markup icon, which is copied into the project folder when missing.
            Node link = create2dImageNode(unityPos, nodeScale);
            link.setMarkupData(markupTitle, markupInfo, creator);
            link.color = "#cb000f";
            link.texSide = 2;
            link.fileName = getIconFileName(projectFolder, "ic_markup.png");
            link.localSrc = projectFolder.getChild(link.fileName);
            return self.addNode(link);
        }

        /// <summary>
        /// Creates markupData on first use, then overwrites the title, description and modification
        /// time, the latter as a UTC unix timestamp. The author fields change only when a creator
        /// is given, so an edit without a creator keeps the previous author. displayName mirrors
        /// the title, and the command is replaced by a show-info command carrying the title.
        /// </summary>
        public static void setMarkupData(this Node markupNode, string markupTitle, string markupInfo,
            HoloUser creator) {
            if (markupNode.markupData == null) {
                markupNode.markupData = new MarkupData();
            }
            markupNode.displayName = markupTitle;
            markupNode.markupData.isMarkup = true;
            markupNode.markupData.title = markupTitle;
            markupNode.markupData.description = markupInfo;
            markupNode.markupData.modifiedAt = DateTime.UtcNow.toUnixTimestamp();
            if (creator != null) {
                markupNode.markupData.authorId = creator.userId;
                markupNode.markupData.authorName = creator.name + " " + creator.lastName;
            }
            markupNode.command = HoloCommand.newShowInfoCommand(markupTitle);
        }

        /// <summary>
        /// adds a node that links to another slide
        /// </summary>
        public static Node addGotoSlideActionObject(this Slide self, Vector3 unityPos, Slide slideToLinkTo, FileX projectFolder, float nodeScale = 5) {
            // No self-link or duplicate-link check such as isAllowedToLinkToSlideX is applied
            // here.
            return self.addNode(newGotoSlideNode(unityPos, slideToLinkTo, projectFolder, nodeScale));
        }

        /// <summary>
        /// Returns the same node it was given, so the public add methods can hand it straight back
        /// to their callers.
        /// </summary>
        private static Node addNode(this Slide self, Node link) {
            if (self.nodes == null) {
                self.nodes = new List<Node>();
            }
            self.nodes.Add(link);
            return link;
        }

        private static Node newGotoSlideNode(Vector3 unityPos, Slide slideToLinkTo, FileX projectFolder,
            float nodeScale = 5) {
            // The icon name is a hash of a fixed url constant, and fileUrl and associatedBlobKey
            // are set to fixed values; the goto command targets the sId of slideToLinkTo.
            Node link = create2dImageNode(unityPos, nodeScale);
            link.displayName = "Go to Scene";
            link.fileName = getGotoSlideIconFileName(projectFolder);
            link.fileUrl = UcHoloplayer.Constants.gotoSceneFileUrlFix;
            link.associatedBlobKey = "onPremiseGotoIconBlobkeyNotAvailableInVELVATRO";
            link.command = HoloCommand.newGotoCommand(slideToLinkTo.sId);
            return link;
        }

        /// <summary>
        /// Each call produces a node already flagged storedOnServer, with a default Float4
        /// rotation, a uniform scale with w set to 1, and a freshly generated modelGUID.
        /// </summary>
        private static Node create2dImageNode(Vector3 unityPos, float nodeScale) {
            Node link = new Node();
            link.storedOnServer = true;
            link.SetUnityPosition(unityPos);
            link.type = "2dModel";
            link.modelSource = "dropped_2d_tool";
            link.rotation = new Float4();
            link.scale = new Float4(nodeScale, nodeScale, nodeScale, 1f);
            link.modelGUID = Node.generateNewNodeId();
            return link;
        }

        private static string getGotoSlideIconFileName(FileX projectFolder) {
            // Naming the file by the SHA1 hash of a constant gives the same file name on every
            // call, so the icon is written at most once per project folder unless it is empty.
            var hashFileName = StringExtensions.aEx_GetSHA1Hash(UcHoloplayer.Constants.gotoSceneFileUrlFix);
            FileX gotoSlideIconFile = new FileX(projectFolder, hashFileName);
            // A missing or zero-byte file is rewritten from streaming assets; an existing
            // non-empty file is kept as it is.
            if (!gotoSlideIconFile.isNotNullAndExists() || gotoSlideIconFile.sizeInBytes == 0) {
                  var array = IO.readFileFromStreamingAssets("GalroLia/LinkIcon/ic_gotoSlide.png");
                  IO.saveToFile(gotoSlideIconFile, array);
            }

            return hashFileName;
        }

        /// <summary>
        /// Unlike the goto icon, this icon keeps its bundled file name, which is returned unchanged
        /// for use as the node's fileName.
        /// </summary>
        private static string getIconFileName(FileX projectFolder, string usedIconFileName) {
            FileX linkFile = projectFolder.getChild(usedIconFileName);
            if (!linkFile.isNotNullAndExists() || linkFile.sizeInBytes == 0) {
                var array = IO.readFileFromStreamingAssets("GalroLia/LinkIcon/" + usedIconFileName);
                IO.saveToFile(linkFile, array);
            }
            return usedIconFileName;
        }

        [Obsolete("Do not use node.linkedGameObjectRef will always null in jw", true)]
        internal static void updateLinkPositions(this Slide wp) {
            if (wp.nodes == null) {
                return;
            }

            foreach (var ns in wp.nodes) {
                if (ns.linkedGameObjectRef != null) {
                    ns.SetUnityPosition(ns.linkedGameObjectRef.transform.localPosition);
                }
            }
        }

        /// <summary>
        /// False for the same slide instance, which is compared by reference. True when the slide
        /// has no nodes. Otherwise false as soon as any node's goto target equals slideX.sId, and
        /// nodes without a command value report 0.
        /// </summary>
        public static bool isAllowedToLinkToSlideX(this Slide self, Slide slideX) {
            if (slideX == self) {
                return false;
            }
            if (self.nodes.isNullOrEmpty()) {
                return true;
            }
            foreach (Node node in self.nodes) {
                if (node.getLinkedSlideIdFromGotoCommand() == slideX.sId) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Filters every slide of the parent container, so parent must be set; the slide itself
        /// drops out through the reference check.
        /// </summary>
        public static List<Slide> listOfLinkableSlides(this Slide s) {
            return s.parent.slides.Where(slideX => {
                return s.isAllowedToLinkToSlideX(slideX);
            }).ToList();
        }
        [System.Obsolete("use V3 instead where it search only within the same floorplan", true)]
        public static List<Slide> listOfLinkableSlidesV2(this Slide s) {
            var slidesY = new List<Slide>();
            foreach (Slide slideX in s.parent.slides) {
                //check if has sub-slides, get the last
                if (slideX.slideNodesV2.isNullOrEmpty()) {
                    if (s.isAllowedToLinkToSlideX(slideX)) {
                        slidesY.Add(slideX);
                    }
                } else {
                    Slide lastSubSlide = slideX.slideNodesV2.Last();
                    if (s.isAllowedToLinkToSlideX(lastSubSlide)) {
                        slidesY.Add(lastSubSlide);
                    }
                }
            }

            return slidesY;
        }

        /// <summary>
        /// A non-floorplan caller only gets an error log, and the method still runs. Candidates
        /// come from s's sub-slides, while existing links are checked against activeSlide, which
        /// also excludes activeSlide itself.
        /// </summary>
        public static List<Slide> listOfLinkableSlidesV3(this Slide s, Slide activeSlide) {
            if (!s.isFloorplanSlide()) {
                Debug.LogError("list of linkable slides must be called by a floorplan slide: " + s.slideType);
            }
            var slidesY = new List<Slide>();
            //check if has sub-slides, get all
            if (!s.hasSlideNodes()) {
                return slidesY;
            }
            
            foreach (Slide slideX in s.slideNodesV2) {
                if (activeSlide.isAllowedToLinkToSlideX(slideX)) {
                    slidesY.Add(slideX);
                }
            }

            return slidesY;
        }
        

        /// <summary>
        /// True as soon as the helper below returns at least one slide.
        /// </summary>
        public static bool hasLocalPhotosToBeUploaded(this SlideContainer t) {
            return t.getSlidesWithMoreThanOneLocalPhoto().Count > 0;
        }

        /// <summary>
        /// Collects the top-level slides for which hasOneOrMoreLocalPhotos is true, then the
        /// matching direct sub-slides of each slide; deeper levels are not searched. All top-level
        /// matches come first, followed by the sub-slides in parent order.
        /// </summary>
        public static List<Slide> getSlidesWithMoreThanOneLocalPhoto(this SlideContainer t) {
            var myList = new List<Slide>();
            List<Slide> slides = t.getSlides();
            if (slides.isNullOrEmpty()) {
                return myList;
            }

            myList.AddRange(slides.Where(s => s.hasOneOrMoreLocalPhotos()).ToList());
            foreach (Slide slide in slides) {
                if (slide.slideNodesV2.isNullOrEmpty()) {
                    continue;
                }
                myList.AddRange(slide.slideNodesV2.Where(s => s.hasOneOrMoreLocalPhotos()).ToList());
            }
            return myList;
        }


        [Obsolete("use func in AlgoCollectAllNotNeededFiles instead", true)]
        public static HashSet<FileX> getUnusedFiles(this SlideContainer slideContainer, Project holoProject) {
            HashSet<FileX> allFilesOnDevice = getAllFilesOnDevice(holoProject);
            HashSet<FileX> neededFiles =
                slideContainer.getAllFilesNeededToWorkOffline(holoProject.getProjectFolder(), holoProject);
            allFilesOnDevice.RemoveAll(neededFiles);
            return allFilesOnDevice;
        }
        [Obsolete("use func in AlgoCollectAllNotNeededFiles instead", true)]
        private static HashSet<FileX> getAllFilesOnDevice(this Project holoProject) {
            HashSet<FileX> allFilesFound = new HashSet<FileX>();
            // Only the folder's direct children with extension "json" are skipped; JSON files
            // inside subfolders are still collected.
            List<FileX> folders =
                holoProject.getProjectFolder().getChildren().Where(child => !child.extension.Equals("json"))
                    .ToList();
            addFilesFromFolders(allFilesFound, folders);
            return allFilesFound;
        }

        [Obsolete("use func in AlgoCollectAllNotNeededFiles instead", true)]
        private static void addFilesFromFolders(HashSet<FileX> allFilesFound, List<FileX> folders) {
            // Walks the folders recursively, adding files and descending into directories that
            // have children; empty directories add nothing.
            folders.ForEach(child => {
                if (child.isFile()) {
                    allFilesFound.Add(child);
                } else if (child.isDirectory() && !child.getChildren().isNullOrEmpty()) {
                    addFilesFromFolders(allFilesFound, child.getChildren());
                }
            });
        }
    }
}
