/*
 * Creates, loads, migrates and clones tour projects on local storage, where each Project is paired
 * with a SlideContainer that is saved as a slides.json file. New projects are built from a single
 * server-clock timestamp, so the project file name and the container file name share the same
 * "Project-yyyy-MM-dd-HH-mm-ss" stem. The container is then attached to the project, saved and
 * registered with ProjectStatusManager. Loading scans the projects folder, reads projectDescr.json
 * where it exists and upgrades folders that hold only a slides.json. SlideContainers load lazily
 * into the project's _jwSlideContainer cache and have their floorplan hotspots repaired on the
 * way. Any repair or datamodel upgrade recomputes the project status, but a Synced status is put
 * back and saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace ZentaFen
{
    /// <summary>
    /// Static helpers and Project extension methods. They share no fields of their own; all state
    /// lives in the Project and SlideContainer objects passed in and in the files under the
    /// projects folder.
    /// </summary>
    public static class TourManager
    {
        #region HELPERS v2

        /// <summary>
        /// Public entry for test tours. The caller chooses the project folder name, and the work is
        /// done by internalNewTestProject.
        /// </summary>
        public static Project newTestProject(string folderName, SlideContainer providedSlideJson)
        {
            Project proj = internalNewTestProject(folderName, providedSlideJson);
            return proj;
        }

        [Obsolete("Use the other .newTestProject method instead")]
        public static void newTestProject(out Project proj, SlideContainer providedSlideJson)
        {
            // The folder name is built from the local server time, down to seconds, so two calls
            // within the same second produce the same name.
            string folderName = "TestTour-" + ServerDate.getLocalDateTime().ToString("yyyy-MM-dd-HH-mm-ss");
            proj = internalNewTestProject(folderName, providedSlideJson);
        }

        /// <summary>
        /// Builds a test project around a caller-supplied container. It fills the project fields,
        /// gives the container default settings when it has none, attaches the container, writes
        /// the project JSON and registers the project with ProjectStatusManager.
        /// </summary>
        private static Project internalNewTestProject(string folderName, SlideContainer providedSlideJson)
        {
            Project newProj;
            DateTime dateTimeServerNow = ServerDate.getLocalDateTime();

            //Project creation*
            newProj = new Project();
            newProj.projectFileName = folderName;
            newProj.name = folderName + " from " + dateTimeServerNow.ToString("yy-MM-dd-HH-mm-ss");
            newProj.description = "Tour created via newTestProject";
            // The creator fields are set only when a user is logged in; otherwise creatorId and
            // originalCreatorId keep their defaults.
            HoloUser user = IoC.inject<UserManager>(newProj, true)
                .loggedInUser;
            if (user != null)
            {
                newProj.creatorId = user.userId;
                newProj.originalCreatorId = newProj.creatorId;
            }
            newProj.status = HoloStatus.TOUR_STATUS_INIT;
            newProj.createdAt = dateTimeServerNow.toUnixTimestamp();
            newProj.sqrftUse = 123;
            newProj.address = "Test Address for " + newProj.name;

            // The caller's container is changed in place. Settings are filled only when missing,
            // so any settings the caller supplied are kept.
            if (providedSlideJson.settings == null)
            {
                providedSlideJson.settings = HoloModelExtensions.getDefaultSettings();
            }

            providedSlideJson.containerCreationDate = dateTimeServerNow.toUnixTimestamp();
            // The container name is built from its own timestamp and not from folderName, so the
            // project file name and the container file name can differ here, unlike in the
            // non-test path.
            providedSlideJson.setSlideContainerFileName("TestTour-" + dateTimeServerNow.ToString("yyyy-MM-dd-HH-mm-ss"));
            newProj.setSlideContainer(providedSlideJson);

            // The project JSON is refreshed before the project is handed to addOrReplaceProject,
            // so the registered copy already holds the attached container.
            newProj.updateJson();
            ProjectStatusManager.getTours();
            ProjectStatusManager.addOrReplaceProject(newProj);
            return newProj;
        }

        [Obsolete("Use the other .newProject version directly instead")]
        public static SlideContainer newProject(FileX pathToFloorplanImg) {
            Project proj;
            SlideContainer slideContainer;
            TourManager.newProject(pathToFloorplanImg, out proj, out slideContainer, "Master Sheet", null);
            return slideContainer;
        }

        /// <summary>
        /// The floorplan file must exist, or an exception is thrown before anything is created. The
        /// project and the container are built from the same timestamp, so their names match, and
        /// the container gets one floorplan slide. The out parameters are assigned only when no
        /// exception is thrown.
        /// </summary>
        public static void newProject(FileX pathToFloorplanImg, out Project project, out SlideContainer slideContainer, string floorplanName, Vector2[] gpsCoords = null)
        {
            if(!pathToFloorplanImg.isNotNullAndExists())
            {
                Log.e("Floor plan doesn't exist!: " + pathToFloorplanImg);
                throw new System.Exception("Floorplan doesn't exist!");
            }

            DateTime dateTimeServerNow = ServerDate.getLocalDateTime();
            project = createNewProject(dateTimeServerNow);
            slideContainer = setupNewSlideContainer(pathToFloorplanImg, dateTimeServerNow, floorplanName, gpsCoords);
            setupSlideContainerToProject(project, slideContainer);
        }

        /// <summary>
        /// Finishes a new project. It attaches the container, refreshes the project JSON, writes
        /// slides.json with backups to the project's unzipped container path and adds or replaces
        /// the project in ProjectStatusManager. The order matters because the save path is read
        /// from the project after the container is attached.
        /// </summary>
        private static void setupSlideContainerToProject(Project project, SlideContainer slideContainer) {
            project.setSlideContainer(slideContainer);
            project.updateJson();
            slideContainer.saveSlideJsonFileWithBackups(project.getSlideContainerFileUnzipped());
            
            var result = ProjectStatusManager.addOrReplaceProject(project);
        }

        /// <summary>
        /// Same flow as newProject, but the container holds no slides. cloneProject uses this as
        /// the empty target.
        /// </summary>
        public static void createNewProjectWithoutFloorplan(out Project project, out SlideContainer slideContainer)
        {
            DateTime dateTimeServerNow = ServerDate.getLocalDateTime();
            project = createNewProject(dateTimeServerNow);
            FileX holoXFolder;
            slideContainer = createNewSlidecontainer(dateTimeServerNow, out holoXFolder);
            setupSlideContainerToProject(project, slideContainer);
        }

        /// <summary>
        /// The project file name follows "Project-yyyy-MM-dd-HH-mm-ss". createNewSlidecontainer
        /// uses the same pattern, so passing both the same DateTime gives matching names. The
        /// status starts at TOUR_STATUS_INIT.
        /// </summary>
        private static Project createNewProject(DateTime dateTimeNow)
        {
            //Project creation*
            Project newProject = new Project();
            newProject.projectFileName = "Project-" + dateTimeNow.ToString("yyyy-MM-dd-HH-mm-ss");
            newProject.name = dateTimeNow.getProjectDefaultName();
            newProject.description = "Project created with JobWalk App";
            HoloUser user = UserManager.Instance.loggedInUser;
            if (user != null)
            {
                newProject.creatorId = user.userId;
                newProject.originalCreatorId = newProject.creatorId;
            }
            newProject.status = HoloStatus.TOUR_STATUS_INIT;
            newProject.createdAt = dateTimeNow.toUnixTimestamp();
            return newProject;
        }

        /// <summary>
        /// Creates an empty container, along with its folder, and adds a floorplan slide whose
        /// image is copied into that folder.
        /// </summary>
        private static SlideContainer setupNewSlideContainer(FileX pathToFloorplanImg, DateTime dateTimeNow, string floorplanName, Vector2[] coords=null)
        {
            FileX holoXFolder;
            SlideContainer slideContainer = createNewSlidecontainer(dateTimeNow, out holoXFolder);

            addFloorplanSlide(pathToFloorplanImg, slideContainer, holoXFolder, floorplanName, coords);
            return slideContainer;
        }

        /// <summary>
        /// Creates the container's folder under the projects folder, named after containerFileName,
        /// and hands it back through holoXFolder. Callers copy floorplan images into this folder.
        /// Settings and premium start from the defaults.
        /// </summary>
        private static SlideContainer createNewSlidecontainer(DateTime d, out FileX holoXFolder)
        {
            SlideContainer slideContainer = new SlideContainer();
            slideContainer.containerCreationDate = d.toUnixTimestamp();
            slideContainer.setSlideContainerFileName("Project-" + d.ToString("yyyy-MM-dd-HH-mm-ss"));
            holoXFolder = LoadProjectExtension.getHoloProjectsFolder().getChild(slideContainer.containerFileName, false).createDirIfNeeded();
            slideContainer.settings = HoloModelExtensions.getDefaultSettings();
            slideContainer.premium = HoloModelExtensions.getDefaultPremium();
            return slideContainer;
        }

        /// <summary>
        /// Builds one floorplan slide and appends it to the container. The container is only logged
        /// when null; execution goes on.
        /// </summary>
        private static void addFloorplanSlide(FileX fileToBecomeFloorplan, SlideContainer slideContainer, FileX holoXFolder, string floorplanName, Vector2[] coords = null)
        {
            if (slideContainer == null) Log.e("the passed slideContainer was null");
            Slide floorplanSlide = new Slide(slideContainer);
            floorplanSlide.setDefaultFloorplanSlideAttributes();
            if (UserManager.Instance.loggedInUser != null)
            {
                floorplanSlide.createdBy = UserManager.Instance.loggedInUser.userId;
            }
            // An empty or null floorplanName falls back to the image's file name without its
            // extension. For example, "level2.png" with no name gives the slide name "level2".
            floorplanSlide.slideName = floorplanName.isNullOrEmpty() ? fileToBecomeFloorplan.GetFileNameWithoutExtension() : floorplanName;

            copyImgToFloorplanFolder(floorplanSlide, fileToBecomeFloorplan, holoXFolder);
            // When coords is given, it must hold at least two entries. Index 0 is top-left and
            // index 1 is bottom-right, each with x as longitude and y as latitude.
            if (coords != null)
            {
                copyGPSCoordsToFloorplanFolder(floorplanSlide, coords[0], coords[1]);
            }
            slideContainer.addSlide(floorplanSlide);
        }

        /// <summary>
        /// Copies the source image into the slide's floorplan folder under a freshly generated
        /// unique name. The slide then points at that copy instead of the caller's file.
        /// </summary>
        private static void copyImgToFloorplanFolder(Slide floorplanSlide, FileX srcImg, FileX holoXFolder)
        {
            FileX floorplanFolder = floorplanSlide.floorplanDetails.getFloorplanFolder(holoXFolder);
            FileX destImg = floorplanFolder.getChild(Floorplan.generateNewUniqueName());

            srcImg.copyTo(destImg);
            // The path is reassigned without checking the result of copyTo.
            floorplanSlide.floorplanDetails.localPathToFloorplanImg = destImg;
        }

        /// <summary>
        /// Maps Unity Vector2 components onto the GPS box: x becomes longitude and y becomes
        /// latitude, for both corners.
        /// </summary>
        private static void copyGPSCoordsToFloorplanFolder(Slide floorplanSlide, Vector2 topLeft, Vector2 bottomRight)
        {
            floorplanSlide.floorplanDetails.gpsCoords = new FloorplanGPSCoords();
            floorplanSlide.floorplanDetails.gpsCoords.topLeftLon = topLeft.x;
            floorplanSlide.floorplanDetails.gpsCoords.topLeftLat = topLeft.y;
            floorplanSlide.floorplanDetails.gpsCoords.bottomRightLon = bottomRight.x;
            floorplanSlide.floorplanDetails.gpsCoords.bottomRightLat = bottomRight.y;
        }

        /// <summary>
        /// Creates a new slide in the given tour seeded with the main floorplan image.
        /// NOT done in background.
        /// </summary>
        /// <param name="floorplanPath"></param>
        /// <param name="project"></param>
        /// <param name="coords"></param>
        internal static void addAdditionalSheet(FileX floorplanPath, Project project, SlideContainer slideContainer, string floorplanName, Vector2[] coords = null)
        {
            // Runs before the file check, so the memory warning can appear even when an exception
            // is thrown afterwards.
            MemoryWarningUI.showMemoryWarningIfNeeded();

            if (!floorplanPath.isNotNullAndExists())
            {
                Log.e("Floor plan doesn't exist!: " + floorplanPath);
                throw new System.Exception("Floorplan doesn't exist!");
            }

            // The project's own folder serves as the destination for the copied image, unlike new
            // projects, which use the container folder created in createNewSlidecontainer.
            addFloorplanSlide(floorplanPath, slideContainer, project.getProjectFolder(), floorplanName, coords);
            // Recomputes the project status after the new slide is added. Nothing is saved here
            // beyond what updateStatus does.
            ProjectStatusExtensions.updateStatus(slideContainer, project);
        }           
        
        #endregion
        #region HELPERS

        /// <summary>
        /// Insert proj to output list
        /// </summary>        
        /// <returns></returns>
        private static bool insertProjToList(List<Project> outputList, FileX tourFile) {
            try {

                var project = HoloLoader.loadProjDescFromFile(tourFile);

                if (project != null) {

                    if (!outputList.Contains(project)) {
                        outputList.Insert(0, project);
                        return true;
                    }
                }

            } catch (System.Exception e) {
                // The log includes the full file text, which is read again inside the catch block.
                Log.e("Failed loading tour from json with an exception: '" + e.Message + "', " + tourFile.getFullPath() + " -> json=" + tourFile.readAllText());
            }
            return false;
        }

        /// <summary>
        /// finds proj_xxxx folders and loads the projectDescr.json file. if its a folder that has no projectDescr.json
        /// file inside, one will be created
        /// </summary>
        /// <returns></returns>
        internal static List<Project> loadAllToursV2() {

            // Legacy tours are relocated first, so the folder scan below sees the current layout.
            MoveOldTours.moveProjectsToCorrectFolder();

            List<Project> loadedToursFromFile = new List<Project>();

            // Each subfolder is handled in one of three ways. A folder with projectDescr.json is
            // loaded directly. A folder with only slides.json is migrated into a new project. A
            // folder with neither is skipped. An exception in one folder is logged and the loop
            // moves on to the next folder.
            List<FileX> subFolders = GetSubfoldersInProjectsFolder();

            foreach (var projDir in subFolders) {
                try {
                    FileX projFile = GetAllProjectDescrFilesInDir(projDir);

                    if (!projFile.isNotNullAndExists()) {
                        // isNullOrEmpty also covers the null that GetAllSlideJsonFilesInDir
                        // returns after an error.
                        List<FileX> allSlideJsonFiles = GetAllSlideJsonFilesInDir(projDir);
                        // maybe this is a folder with other stuff in it? skip just in case!
                        if (allSlideJsonFiles.isNullOrEmpty()) continue;

                        FileX fileX = allSlideJsonFiles.First();

                        updateOldToursAndMoveToNewLocation(loadedToursFromFile, projDir, fileX);
                    } else {
                        insertProjToList(loadedToursFromFile, projFile);
                    }
                } catch (Exception e) {
                    Log.e("Error for folder " + projDir, e);
                    continue;
                }
            }
            //sort by date
            loadedToursFromFile.Sort(compareByDateTimeV2);
            loadedToursFromFile.Reverse();

            return loadedToursFromFile;
        }

        /// <summary>
        /// looks for proj_xxxx folders, supports old and new folderstructure
        /// </summary>
        /// <returns></returns>
        private static List<FileX> GetSubfoldersInProjectsFolder()
        {
            try
            {
                // getChildren is used instead of a plain name listing because FileX objects are
                // needed below. A null result is turned into an exception, and the outer catch
                // then returns an empty list.
                var projFolder = LoadProjectExtension.getHoloProjectsFolder();
                //dont use .list() since it only gives the names; need FileX object
                List<FileX> dirs = projFolder.getChildren();
                if (dirs == null) throw new Exception("Cant access children of projFolder=" + projFolder + " (projFolder.exists=" + projFolder.exists + ")");

                //extract files from zip and add them to the folder list
                for (var i = 0; i < dirs.Count; i++)
                {
                    // Entries with the extension "holo" are swapped in place for their zip-file
                    // form, so the Where below can keep them as directories when the zip wrapper
                    // reports itself as one.
                    var dir = dirs[i];
                    if (!(dir.extension == "holo")) continue;
                    var replacedZipFile = ZipFileX.getAsZipFileIfPossible(dir);
                    var replaced = dirs.Replace(dir, replacedZipFile);
                }

                // Only entries for which isDirectory is true are returned. Plain files in the
                // projects folder are dropped here.
                return dirs.Where(child => child.isDirectory())
                    .ToList();
            }
            catch (Exception e)
            {
                Log.e(e);
            }
            return new List<FileX>();
        }

        private static List<FileX> GetAllSlideJsonFilesInDir(FileX dir)
        {
            try
            {
                // The match is an exact, case-sensitive compare with "slides.json". Returns null,
                // not an empty list, when listing the folder throws.
                return dir.getChildren()
                    .Where(c => c.getFileName()
                        .Equals("slides.json"))
                    .ToList();
            }
            catch (Exception e)
            {
                Log.e("Error for folder " + dir, e);
            }
            return null;
        }

        private static FileX GetAllProjectDescrFilesInDir(FileX dir)
        {
            try
            {
                // List.Find returns the first child named exactly "projectDescr.json", or null
                // when there is none. Null is also returned when listing throws.
                return dir.getChildren()
                    .Find(c => c.getFileName()
                        .Equals("projectDescr.json"));
            }
            catch (Exception e)
            {
                Log.e("Error for folder " + dir, e);
            }
            return null;
        }

        /// <summary>
        /// Obsolete with error set to true, so any call site fails to compile. The comparison rule
        /// matches compareByDateTimeV2.
        /// </summary>
        [Obsolete("use V2", true)]
        internal static int compareByDateTime(Project a, Project b) {
            // prefer local time
            if (a.modifiedAt > 0 && b.modifiedAt > 0) {
                return a.modifiedAt.CompareTo(b.modifiedAt);
            }
            return a.createdAt.CompareTo(b.createdAt);
        }

        /// <summary>
        /// Used as the sort comparer in loadAllToursV2. modifiedAt decides only when both values
        /// are above zero. For example, a.modifiedAt=0 and b.modifiedAt=500 falls back to comparing
        /// createdAt.
        /// </summary>
        public static int compareByDateTimeV2(Project a, Project b)
        {
            // prefer local time
            if (a.modifiedAt > 0 && b.modifiedAt > 0)
            {
                // Both timestamps go through the same conversion to DateTime before comparing, so
                // their order matches the order of the converted times.
                var timeA = DateTimeExtention.NewDateTimeFromUnixTimestamp(default(DateTime), a.modifiedAt);
                var timeB = DateTimeExtention.NewDateTimeFromUnixTimestamp(default(DateTime), b.modifiedAt);
                return timeA.CompareTo(timeB);
            }
            return a.createdAt.CompareTo(b.createdAt);
        }

        /// <summary>
        /// update old proj folders and move them to new position if needed
        /// </summary>
        /// <param name="allTours"></param>
        /// <param name="projDir"></param>
        /// <param name="currentSlideContainerFile"></param>
        private static void updateOldToursAndMoveToNewLocation(List<Project> allTours, FileX projDir, FileX currentSlideContainerFile)
        {
            // Turns a folder that holds only a slides.json into a full project and appends it to
            // allTours. Any exception is logged, and the tour is then left out of the list.
            try
            {
                // A placeholder project with a generic name and INIT status. Its file name is
                // overwritten below from the container.
                var dummyProj = getDummyProj(projDir);
                // The legacy loader reads the container and may upgrade its datamodel. It is
                // attached before getSlideContainer runs, so getSlideContainer works on this
                // container.
                dummyProj.setSlideContainer(loadSlideContainerFromJson(dummyProj, currentSlideContainerFile));
                var slideContainer = getSlideContainer(dummyProj);
                // Conversion tasks run before the file name migration below, so they see the
                // project as loaded.
                SlideContainer.execOpenConversionTasks(dummyProj);

                //migrate the proj file name
                if (!slideContainer.containerFileName.isNullOrEmpty())
                {
                    // The project takes over the container's name. getProjectFolder is compared
                    // with projDir right after this step, so its result can change here.
                    dummyProj.projectFileName = slideContainer.containerFileName;
                }

                // The project JSON is written before the slides file is moved.
                dummyProj.updateJson();

                //move the slides.json to the right location
                if (!dummyProj.getProjectFolder()
                        .Equals(projDir))
                {
                    // slides.json is moved into the project's own folder only when that folder is
                    // not the scanned one. The old folder is deleted only after a successful move
                    // and only when it is left empty. Otherwise it is kept and logged.
                    var destinationSlideJson = dummyProj.getProjectFolder()
                        .getChild("slides.json", false);

                    var movedSlideContainer = currentSlideContainerFile.moveTo(destinationSlideJson);
                    if (movedSlideContainer)
                    {
                        if (projDir.getChildren()
                                .Count == 0)
                        {
                            projDir.delete();
                        }
                        else
                        {
                            Log.e("Will not delete old dir, because not emtpy, dir=" + projDir);
                        }
                    }
                }
                // Synced projects move their assets through a background task that is not awaited.
                // Other projects get only the floorplan image copied, without overwriting, into
                // the new project folder under a fresh unique name.
                if (dummyProj.isStatusSynced())
                {
                    moveAllAssetsOnTheBg(dummyProj);
                }
                else
                {
                    var destinationFloorplanFile = slideContainer.floorplan.getFloorplanFolder(dummyProj.getProjectFolder()).getChild(Floorplan.generateNewUniqueName());
                    slideContainer.floorplan.localPathToFloorplanImg.copyTo(destinationFloorplanFile, false);
                    // The floorplan path is switched to the copy only when the copy exists
                    // afterwards, so a failed copy leaves the old path in place.
                    if (destinationFloorplanFile.exists)
                    {
                        slideContainer.floorplan.localPathToFloorplanImg = destinationFloorplanFile;
                    } else
                    {
                        Log.e("updateOldToursAndMoveToNewLocation: could not move floorplan to its new dir");
                    }
                }
                
                // When hotspots were repaired, the status is recomputed. A Synced project gets
                // Synced back and is saved, so the repair alone does not mark it as changed.
                if (fixBrokenTourFloorplan(slideContainer))
                {
                    var oldProjStatus = dummyProj.status;
                    ProjectStatusExtensions.updateStatus(slideContainer, dummyProj);
                    if (oldProjStatus.Equals(HoloStatus.Synced))
                    {
                        dummyProj.status = oldProjStatus;
                        dummyProj.saveToJson();
                    }
                }

                allTours.Add(dummyProj);
            } catch (Exception e)
            {
                Log.e(e);
            }
        }

        /// <summary>
        /// Starts the asset move and the JSON update in a Future and returns at once. No success or
        /// failure handler is attached.
        /// </summary>
        private static void moveAllAssetsOnTheBg(Project proj)
        {
            var future = new Future<bool>();
            future.setTask(() =>
            {
                proj.moveHoloFilesToCorrectFolderV2();
                proj.updateJson();
                return true;
            });
            future.startTask();
        }

        /// <summary>
        /// Returns a new Project named "new project" with TOUR_STATUS_INIT. The folder argument is
        /// not read.
        /// </summary>
        private static Project getDummyProj(FileX dir)
        {
            var dummyProj = new Project()
            {
                name = "new project", status = HoloStatus.TOUR_STATUS_INIT
            };
            return dummyProj;
        }

        /// <summary>
        /// Keeps at most one hotspot per slide, the first one in hotspotsV2 whose sId matches. The
        /// result follows slide order. Example: slides [A, B] and hotspots [B1, A1, A2, X1] give
        /// [A1, B1]. The duplicate A2 and the orphan X1 are dropped.
        /// </summary>
        private static List<FloorplanItem> getValidFloorplanItems(SlideContainer tour) {
            List<FloorplanItem> validFloorplanItems = new List<FloorplanItem>();
            List<Slide> slides = tour.getSlides();
            foreach (var slide in slides) {
                IEnumerable<FloorplanItem> associatedFloorplanHotspots
                    = from h in tour.floorplan.hotspotsV2
                      where h.sId == slide.sId
                      select h;
                // Slides without any matching hotspot add nothing, so the result can be shorter
                // than the slide list.
                if (associatedFloorplanHotspots.Count() > 0) {
                    validFloorplanItems.Add(associatedFloorplanHotspots.First());
                }
            }
            return validFloorplanItems;            
        }

        /// <summary>
        /// Order-sensitive, item-by-item comparison with !=. Lists with the same items in a
        /// different order count as unequal.
        /// </summary>
        private static bool areEqual(List<FloorplanItem> a, List<FloorplanItem> b) {
            if (a.Count != b.Count)
                return false;
            for (int i = 0; i < a.Count; ++i) {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }
        #endregion
        #region GETTERS

        /// <summary>
        /// Loads the SlideContainer of this project in the background and passes it to the callback.
        /// High loading time.
        /// In case of unknown sID for the slide caused by bug during upload before firmware 01.00.08,
        /// removes from the slide from the floorplan, saves the asset file locally and returns corrected data.
        /// </summary>
        /// <returns></returns>
        public static void getSlideContainerAsync(this Project self, Action<SlideContainer> loadedSlideContainer)
        {
            // The cached container goes to the callback at once, on the caller's thread, with no
            // progress screen.
            if (self.isSlideContainerLoaded())
            {
                loadedSlideContainer.InvokeIfNotNull(self._jwSlideContainer);
                return;
            }

            // The progress screen is posted at 0 and then right away at 50, the second time with a
            // longer auto-remove time. It is raised to 100 when the task completes.
            ProgressScreen.showProgress("loadSlideContainerFromFile..." + self.name, 0, showBlockingUi: true, autoRemoteAfterms: 30000);
            ProgressScreen.showProgress("loadSlideContainerFromFile..." + self.name, 50, showBlockingUi: true, autoRemoteAfterms: 60000);

            // Loading runs through getSlideContainer inside a Future, which also fills the
            // project's cache. The callback is wired only through OnSuccess, so it is not invoked
            // when loading fails.
            var future = new Future<SlideContainer>();
            future.setTask(()=> getSlideContainer(self));
            future.OnSuccess(slideContainer => {
                loadedSlideContainer.InvokeIfNotNull(slideContainer);
            });
            // OnComplete updates the progress to 100 separately from the success handler.
            future.OnComplete(a => {
                ProgressScreen.showProgress("loadSlideContainerFromFile..." + self.name, 100, showBlockingUi: true, autoRemoteAfterms: 30000);
            });
            future.startTask();
        }

        /// <summary>
        /// Returns SlideContainer of this project.
        /// High loading time.
        /// In case of unknown sID for the slide caused by bug during upload before firmware 01.00.08,
        /// removes from the slide from the floorplan, saves the asset file locally and returns corrected data.
        /// </summary>
        /// <returns></returns>
        [Obsolete("use V2")]
        public static SlideContainer getSlideContainer(this Project self) {
            // Loads only when nothing is cached and stores the result in _jwSlideContainer. A null
            // result is stored as well.
            if (!self.isSlideContainerLoaded()) {
                self._jwSlideContainer = loadSlideContainerFromJsonV2(self);

                // The floorplan repair runs only right after a fresh load, not on cached
                // containers.
                if (self._jwSlideContainer != null && fixBrokenTourFloorplan(self._jwSlideContainer)) {
                    var oldStatus = self.status;
                    ProjectStatusExtensions.updateStatus(self._jwSlideContainer, self);
                    if (oldStatus.Equals(HoloStatus.Synced))
                    {
                        self.status = oldStatus;
                        // Saving and the two broadcasts are sent to the main thread because this
                        // method can run inside the Future started by getSlideContainerAsync.
                        MainThread.InvokeAsync(() =>
                        {
                            self.saveToJson();
                            EventBus.Broadcast("Project synced", self);
                            EventBus.Broadcast("Update project status", self, self.getSubtext());
                        });
                    }
                }
            }

            return self._jwSlideContainer;
        }

        private static bool fixBrokenTourFloorplan(SlideContainer container) {
            // Needs a container with at least one slide, a floorplan and a hotspot list. Otherwise
            // it returns false and changes nothing.
            if (container != null && !container.getSlides()
                                        .isNullOrEmpty() && container.floorplan != null
                                        && container.floorplan.hotspotsV2 != null) {
                var validFloorplan = getValidFloorplanItems(container);
                // Returns true only when the filtered list differs from the stored one. The stored
                // list is then replaced. Example: hotspots [B1, A1] on slides [A, B] become [A1,
                // B1], which counts as a fix even though nothing was removed.
                if (!areEqual(container.floorplan.hotspotsV2, validFloorplan)) {
                    Log.e("Found&fixed slide duplicates in tour " + container);
                    container.floorplan.hotspotsV2 = validFloorplan;
                    return true;
                }
            }
            return false;
        }

        public static SlideContainer loadSlideContainerFromJsonV2(Project project) {            
            // The normal location is slides.json directly in the project folder.
            var file = project.getProjectFolder().getChild("slides.json", true);

            if (file.isNotNullAndExists()) {

                var container = loadSlideJsonFile(project, file);

                if (container != null) return container;
            }

            // Reached when that file is missing or fails to parse.
            return fallbackForLoadSlideContainerFromJson(project);
        }

        /// <summary>
        /// by providing a clear list of options, the best slide.json candidate
        /// is searched an returned. Also this slide json is fixed and gets
        /// a updated status, floorplan is fixed too.
        /// </summary>
        /// <param name="p">proj models folder path to the slides.json is already specified</param>
        /// <returns>the found slide container</returns>
        [Obsolete("should normally never be used, only if normal slide json can not be found")]
        private static SlideContainer fallbackForLoadSlideContainerFromJson(Project p) {
            // Tries every slides JSON in the project folder until one parses. Candidates that
            // cannot be parsed are renamed, so later loads skip them.
            var jsons = p.getAllSlidesJsonInProjFolder();

            while (!jsons.isNullOrEmpty()) {
                var file = jsons.First();

                // Prefers the project's default container file. When the first candidate has a
                // different name and the default is in the list, the default is tried first.
                // Example: [a.json, slides.json] with default slides.json tries slides.json first.
                if (!file.getFileName().Equals(p.getSlideContainerFileUnzipped().getFileName()) &&
                    jsons.Contains(p.getSlideContainerFileUnzipped())) {
                    file = jsons.Where(sJson => sJson.getFileName().Equals(p.getSlideContainerFileUnzipped().getFileName())).First();
                }
                
                // Each candidate is removed before it is tried, so the loop runs at most once per
                // file found.
                jsons.Remove(file); //important to ensure upcoming while loop will end at some point!

                if (file.isNotNullAndExists()) {
                    SlideContainer container = loadSlideJsonFile(p, file);
                    if (container == null) {
                        // The bad file is renamed to slides_broken_<timestamp>.json, so the next
                        // fallback scan no longer picks it up under its old name.
                        file.renameFile(createBrokenSlideJsonFileName(), false);
                        continue;
                    }

                    return container;
                }
                else
                {
                    Log.e("loadFromJson failed caused by pathToJsonFile " + file + ", is null or doesn't exist");
                }
            }

            Log.e("loadSlideContainerFromJsonV2 failed can't find a valid slides.json in " + p);
            return null;
        }

        /// <summary>
        /// Uses DateTime.Now rather than the server date. Two renames with the same timestamp value
        /// produce the same name.
        /// </summary>
        private static string createBrokenSlideJsonFileName()
        {
            return "slides_broken_" + DateTime.Now.toUnixTimestamp() + ".json";
        }

        /// <summary>
        /// Parses one container file. Returns null only when the outer parse step throws, and the
        /// fallback loop treats null as a broken file.
        /// </summary>
        private static SlideContainer loadSlideJsonFile(Project p, FileX pathToJsonFile)
        {
            try {
                SlideContainer container = pathToJsonFile.loadJsonFile<SlideContainer>();
                // A missing containerFileName is derived from the path. A ".tour" file gives its
                // own name without the extension. A ".json" file or any other extension gives the
                // parent folder's name, so a/b/slides.json gives "b".
                if (container.containerFileName.isNullOrEmpty())
                {
                    if ("tour".Equals(pathToJsonFile.extension))
                    {
                        container.containerFileName = pathToJsonFile.GetFileNameWithoutExtension();
                    }
                    else if ("json".Equals(pathToJsonFile.extension))
                    {
                        container.containerFileName = pathToJsonFile.parentDir.name;
                    }
                    else
                    {
                        Log.e("will set containerFileName from invalid pathToJsonFile.extension=" + pathToJsonFile.extension);
                        container.containerFileName = pathToJsonFile.parentDir.name;
                    }
                }
                // The inner try keeps the parsed container even if the datamodel upgrade or the
                // connect step throws.
                try {
                    // A status change caused only by the datamodel upgrade does not remove a
                    // Synced status. Synced is restored and then saved and broadcast on the main
                    // thread.
                    if (container.updateToLatestDatamodel(p)) {
                        var oldStatus = p.status;
                        ProjectStatusExtensions.updateStatus(container, p);
                        if (oldStatus.Equals(HoloStatus.Synced))
                        {
                            p.status = oldStatus;
                            MainThread.InvokeAsync(() =>
                            {
                                p.saveToJson();
                                EventBus.Broadcast("Project synced", p);
                                EventBus.Broadcast("Update project status", p, p.getSubtext());
                            });
                        }
                    }
                    // Runs whether or not the upgrade changed anything.
                    ProjectStatusManager.connect(p, container);
                } catch (Exception e) {
                    Log.e(e);
                }
                // A file name that differs from the default is only logged. The container is still
                // returned.
                var defaultFile = p.getSlideContainerFileUnzipped();
                if (!pathToJsonFile.getFileName().Equals(defaultFile.getFileName()))
                {
                    Log.e("pathToJsonFile=" + pathToJsonFile + " has not default filename: " + defaultFile);
                }
                return container;
            } catch (Exception e) {
                Log.e("failed to parse=" + pathToJsonFile);
            }
            return null;
        }

        #endregion
        #region UTILITIES

        /// <summary>
        /// Creates a clone of this project.
        /// NOT Done in background.
        /// </summary>
        public static void cloneProject(this Project project)
        {
            // create the clone
            Project clonedProject = new Project();
            // Both initial objects are replaced through the out parameters below.
            SlideContainer cloneSlideContainer = new SlideContainer();
            // The clone is a brand-new project with its own timestamped name, folder and default
            // settings. Only the slides are taken from the source.
            TourManager.createNewProjectWithoutFloorplan(out clonedProject, out cloneSlideContainer);
            // Starts from an empty list, so only slides copied from the source end up in it.
            cloneSlideContainer.slides = new List<Slide>();

            // copy stuff to the clone
            VisitorSlideContainerWalker.visit(new MergeManager().cloneViaJson(getSlideContainer(project)), elem => {
                var slide = elem as Slide;
                if (slide != null) {
                    // this is a separate case, we don't want to revisit it
                    cloneSlideContainer.slides.Add(slide);
                    return false;
                }
                return true; // visit deeper
            });

            // The status is recomputed with the copied slides, before the file paths are repointed
            // and once more after.
            cloneSlideContainer.updateStatus(clonedProject);
            // fix the file paths
            VisitorSlideContainerWalker.visit(cloneSlideContainer, elem => {
                var floorplan = elem as Floorplan;
                if (floorplan != null) {
                    var floorplanFolder = floorplan.getFloorplanFolder(clonedProject.getProjectFolder()).createDirIfNeeded();
                    var destination = floorplanFolder.getChild(floorplan.localPathToFloorplanImg.getFileName());
                    // The floorplan path is switched only when the copy reports success.
                    if(floorplan.localPathToFloorplanImg.copyTo(destination, false)) {
                        floorplan.localPathToFloorplanImg = destination;
                    }
                }
                var marker = elem as MarkerV3;
                if (marker != null) {
                    var downloadFolder = marker.getDownloadFolderForSlices(clonedProject.getProjectFolder()).createDirIfNeeded();
                    // Only the latest local 360 photo of each marker is copied. Its path is
                    // reassigned whatever copyTo returns.
                    var latest360Photo = marker.getLatestLocal360Photo();
                    var destination = downloadFolder.getChild(latest360Photo.localPhotoFile.getFileName());
                    latest360Photo.localPhotoFile.copyTo(destination, false);
                    latest360Photo.localPhotoFile = destination;
                }
                return true; // if true, navigate deeper
            });
            cloneSlideContainer.updateStatus(clonedProject);
        }

        /// <summary>
        /// legacy
        /// </summary>
        /// <param name="p"></param>
        /// <param name="pathToJsonFile"></param>
        /// <returns></returns>
        [Obsolete("useV2")]
        public static SlideContainer loadSlideContainerFromJson(Project p, FileX pathToJsonFile)
        {
            // Legacy loader with the same naming and upgrade rules as loadSlideJsonFile. It saves
            // a restored Synced status directly on the calling thread and broadcasts no events.
            if (pathToJsonFile.isNotNullAndExists())
            {
                try
                {
                    SlideContainer container = pathToJsonFile.loadJsonFile<SlideContainer>();
                    if (container.containerFileName.isNullOrEmpty())
                    {
                        if ("tour".Equals(pathToJsonFile.extension))
                        {
                            container.containerFileName = pathToJsonFile.GetFileNameWithoutExtension();
                        } else if("json".Equals(pathToJsonFile.extension))
                        {
                            container.containerFileName = pathToJsonFile.parentDir.name;
                        }
                        else
                        {
                            Log.e("will set containerFileName from invalid pathToJsonFile.extension=" + pathToJsonFile.extension);
                            container.containerFileName = pathToJsonFile.parentDir.name;
                        }
                    }
                    try {
                        if (container.updateToLatestDatamodel(p)) {
                            var oldStatus = p.status;
                            ProjectStatusExtensions.updateStatus(container, p);
                            if (oldStatus.Equals(HoloStatus.Synced))
                            {
                                p.status = oldStatus;
                                p.saveToJson();
                            }
                        }
                        ProjectStatusManager.connect(p, container);
                    } catch (Exception e) {
                        Log.e(e);
                    }

                    return container;
                }
                catch (Exception e)
                {
                    Log.e(e);
                }
            }

            // Also reached when parsing throws, after the exception itself has been logged.
            Log.e("loadFromJson failed caused by pathToJsonFile " + pathToJsonFile + ", is null or doesn't exist");
            return null;
        }

        /// <summary>
        /// shows a text + icon to the user if the user has an outdated version
        /// </summary>
        public static void OnWrongProjectVersion(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            // Logs the version mismatch and adds a warning icon and a caption under target. Only
            // the caption is stretched to fill the parent.
            Log.e("App version is older than project version");
            target.aEx_addChild(f.newIcon("UcSimpleUi/SimpleUi/Icons/white/ic_warning"), false, false);
            var text = target.aEx_addChild(f.newTextCaption("The project version is not supported by this application!\nPlease update your application first to download it"), false, false);
            f.initTransformStretchMiddle(text);
        }

        #endregion
        // UTILITIES
    }
}
