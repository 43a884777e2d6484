/*
 * Creates and fills test projects from JSON templates in the test data folder. cloneTestProject
 * loads a template slides.json, registers it as a new project, points its image paths at
 * placeholder copies through replaceLocalFilePathesV2 and saves it. cloneTestProjectAsync runs
 * that inside a Future and passes the project to the callback. Every entry point that touches
 * files returns early when scripts run in edit mode. Other helpers download project assets, count
 * markers and add random dummy slides with photo spheres.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UcHoloplayer.Controller;
using GalroLia.Algorithms;
using RenraVo.SimpleUi.Util;
using GalroLia.TestScripts.Util;
using ZentaFen;
using UnityEngine;

namespace UcHoloplayer.DataModel {
    public static class MockDataV2 {
        public const string TEST_PROJECT_3 = "DefaultSlideJson/p3";
        public const string TEST_PROJECT_4_LARGE = "DefaultSlideJson/p4-large.zip";
        
        public static void cloneTestProjectAsync(
            string targetFolderName,
            Action<Project> onLoaded,
            string projectTemplateFolder = TEST_PROJECT_3,
            bool removeAllOtherProjects = false) {
            // In edit mode, onLoaded is never called.
            if(SystemHelper.isExecutingScriptInEditMode()) return;
            string dataPath = IO.dataPath;
            string persistentDataPath = IO.persistentDataPath;
            new Future<Project>()
                .setTask(() => cloneTestProject(targetFolderName, removeAllOtherProjects, projectTemplateFolder))
                .OnSuccess(onLoaded)
                .startTask();
        }


        public static Project cloneTestProject(string targetFolderName,
                                               bool removeAllOtherProjects,
                                               string projectTemplateFolder) {
            if(SystemHelper.isExecutingScriptInEditMode()) return null;
            if(removeAllOtherProjects) {
                removeAllOtherProjectsIfNeeded(targetFolderName);
            }

            var sc = loadSlideContainer(projectTemplateFolder);
            var proj = TourManager.newTestProject(targetFolderName, sc);
            // Paths are replaced before saving, so the written slides file points to the copied
            // placeholders.
            TourManager.getSlideContainer(proj).replaceLocalFilePathesV2(proj.getProjectFolder());
            TourManager.getSlideContainer(proj).saveSlideJsonFileWithBackups(proj.getSlideContainerFileUnzipped());

            return proj;
        }

        public static SlideContainer loadSlideContainer(string pathToFolder = TEST_PROJECT_3) {
            FileX fileX = UnitTestsHelper.getJsonFileInTestFolder(pathToFolder, "slides.json");
            var sc = fileX.loadJsonFile<SlideContainer>();

            return sc;
        }

        /// <summary>
        /// With more than one project, or with a single project whose name differs from the target,
        /// the projects folder is renamed aside. An empty folder, or one holding only the target
        /// project, stays as it is.
        /// </summary>
        private static void removeAllOtherProjectsIfNeeded(string targetFolderName) {
            var projectsInFolder = UnitTestsHelper.getProjectsFolder().getChildren();
            if(projectsInFolder.Count > 1) {
                UnitTestsHelper.renameExistingProjectsFolder();
            }

            if(projectsInFolder.Count == 1) {
                var projectName = projectsInFolder.First().name;
                if(projectName != targetFolderName) {
                    UnitTestsHelper.renameExistingProjectsFolder();
                }
            }
        }
        
        /// <summary>
        /// Replaces any existing labels with a list of two labels.
        /// </summary>
        private static void addLabelsAllowedToUse(SlideContainer sc) {
            sc.labels                 = new Labels();
            sc.labels.allowedToUse    = new List<Label>();
            var lockLabel = new Label("Blub1");
            sc.labels.allowedToUse.Add(lockLabel);
            var uploadLabel = new Label("Blub2");
            sc.labels.allowedToUse.Add(uploadLabel);
        }

        /// <summary>
        /// Marks the project as Downloading and downloads through a queue that uses the shared
        /// download scheduler. Errors are only logged. OnAssetsDownloaded is called without a null
        /// check, so it must be given.
        /// </summary>
        public static void downloadProjectAssets(Project proj, bool downloadLayoutOnly, Action OnAssetsDownloaded) {
            if(SystemHelper.isExecutingScriptInEditMode()) return; 
            proj.status = HoloStatus.Downloading;

            var queue = new TaskQueueV3<bool>(HoloUploadHelper.instance().getDownloadTaskScheduler());

            void onAssetsDownloaded() {
                OnAssetsDownloaded();
            }

            proj.downloadSelectedAssetsProject(queue, 
                                               e => { Log.e(e); }, 
                                               downloadLayoutOnly, 
                                               onAssetsDownloaded);
        }

        /// <summary>
        /// Counts each MarkerV3 the walker reaches; returning true keeps the walk going. Returns 0
        /// for a null container or one without slides.
        /// </summary>
        public static int countAllMarkerV3(this SlideContainer sc) {
            if(sc == null || sc.slides.isNullOrEmpty()) return 0;
            var sum = 0;
            VisitorSlideContainerWalker.visit(sc, elem => {
                                   if(elem is MarkerV3) {
                                       sum++;
                                   }

                                   return true;
                               });
            return sum;
        }

        /// <summary>
        /// Adds slidesToAdd slides one at a time. Each is attached to a random floorplan slide, or
        /// to none if there are none, at random x and y in [0, 1], with its own 4x2 placeholder
        /// sphere copied into projectFolder. A count of zero or less adds nothing, but the progress
        /// screen still shows 0 and then 100.
        /// </summary>
        public static void addDummySlidesToUpload(this SlideContainer sc, FileX projectFolder, int slidesToAdd = 100) {
            
            if(sc == null) return;
            
            if(sc.slides == null) {
                sc.slides = new List<Slide>();
            }

            ProgressScreen.showProgress("adding dummy slides", 0, true, null, 30000);
            for(; slidesToAdd > 0; slidesToAdd--) {
                Slide parent = null;
                // The integer Range excludes its upper bound, so the index is always within the
                // list.
                if(!sc.getFloorplanSlides().isNullOrEmpty())
                    parent = sc.getFloorplanSlides()[UnityEngine.Random.Range(0, sc.getFloorplanSlides().Count)];
                Float4 pos2 = new Float4(UnityEngine.Random.Range(0.0f, 1.0f), UnityEngine.Random.Range(0.0f, 1.0f), 0f, 0f);
                
                Slide newSlide = AlgoFloorplanManager.createNewSlideObj(parent, sc);
                newSlide.setPositionOnFp(pos2, parent);
                newSlide.addRelatedPhoto(MockDataV1.getPhotoSphere(projectFolder, ReplaceHelper.getPlaceholderPhotoFile_4x2()));

            }
            ProgressScreen.showProgress("adding dummy slides", 100, true, null, 30000);
        }
    }
}
