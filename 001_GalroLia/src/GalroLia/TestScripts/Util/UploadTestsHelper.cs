/*
 * Helpers for upload integration tests. They locate the test asset folder, load and upgrade stored
 * slide containers, create test projects, compare downloaded files with expected sizes, and hold
 * the test account. The asset folder getter is the root for the relative test paths used here and
 * in ReplaceHelper. downloadAndValidateUrls runs its downloads one at a time through a task queue
 * and calls back only from a last queued task.
 */
using System.Collections.Generic;
using System.Threading;
using UcHoloplayer;
using UcHoloplayer.Controller;
using RenraVo.SimpleUi.Util;
using UnityEngine;

using FileX = RenraVo.SimpleUi.Util.FileX;
using System;
using ZentaFen;
using UcHoloplayer.DataModel;
using UcHttp;
using Project = UcHoloplayer.DataModel.Project;

namespace GalroLia.TestScripts.Util
{
    public static class UploadTestsHelper
    {
        /// <summary>
        /// Resolved under the Unity project's Assets folder, except on mobile devices outside the
        /// editor.
        /// </summary>
        public const string resourceTestDataParentDir = "/Editor/GalroLiaTests/TestData"; // no trailing slash allowed
        
        [Obsolete("Use UnitTestsHelper.getJsonFileInTestFolder instead")]
        public static FileX getFolderContainingAllTestAssets() {
            // On a device outside the editor, the assets come from a user-accessible folder
            // instead of the Unity project.
            if(!SystemHelper.isRunningInUnityEditor() && SystemHelper.isMobile()) {
                return IO.getFolderForUserFriendlyInteraction("JobWalk.TestAssets");
            }

            return new FileX(IO.assetsFolderOfUnityProject).getChild(resourceTestDataParentDir);
        }

        /// <summary>
        /// Loads an old slides JSON, upgrades it with a throwaway project and saves it beside the
        /// source with the app version appended. For example, slides.json with version V gives
        /// slides_V.json. The source file is not changed.
        /// </summary>
        public static void ConvertToLatestDataModel(FileX pathToOldSlidesJson) {
            var sc = pathToOldSlidesJson.loadJsonFile<SlideContainer>();
            var p = new Project {name = "manipulated"};

            sc.updateToLatestDatamodel(p);

            string converterFileName = pathToOldSlidesJson.GetFileNameWithoutExtension() + "_" +
                                       sc.settings.jwAppVersion +
                                       ".json";

            var converterFile = new FileX(pathToOldSlidesJson.parentDir, converterFileName);
            IO.saveToJsonFile(sc, converterFile);
        }

        /// <summary>
        /// Loads the slides file and, if present, projectDescr.json from the same folder. A project
        /// description that fails to parse is logged and treated as absent, which skips the upgrade
        /// step.
        /// </summary>
        public static SlideContainer getSlideContainerNProjectInFolder(string slidesJsonFileName, FileX folderSlidesJson) {
            var slidesJsonFile = folderSlidesJson.getChild(slidesJsonFileName);
            var sc = slidesJsonFile.loadJsonFile<SlideContainer>();

            var projectDescrFile = folderSlidesJson.getChild("projectDescr.json", warnIfNotExists: false);

            Project p = null;
            if(projectDescrFile.exists) {
                try {
                    p = projectDescrFile.loadJsonFile<Project>();
                }
                catch(Exception e) {
                    Log.e(e);
                }
            }

            if(p != null) {
                // Each slide takes the project's creation time as its timestamp before the data
                // model is upgraded.
                sc.slides.ForEach(s => { s.setTimeStamp(DateTimeExtention.NewDateTimeFromUnixTimestamp(default(DateTime), p.createdAt)); });
                sc.updateToLatestDatamodel(p);
                sc.containerCreationDate = p.createdAt;
            }

            // A container with exactly two slides loses its first one; other counts stay
            // unchanged.
            if(sc.slides.Count == 2) {
                sc.slides.RemoveAt(0);
            }

            return sc;
        }

        [Obsolete("Use TourManager.newTestProject directly")]
        public static Project newTestProject(SlideContainer slideJsonOriginal) {
            var proj = TourManager.newTestProject("TestTour-" + ServerDate.getLocalDateTime().ToString("yyyy-MM-dd-HH-mm-ss"), slideJsonOriginal);
            proj.accessLevel = "public";
            return proj;
        }

        /// <summary>
        /// For a 4x2 slice pack, requires exactly eight sources and starts a download of each into
        /// the cache folder as 0.jpg to 7.jpg. Each downloaded size is logged beside the sizeIn
        /// entry with the same index. The downloads finish later and only log, so the result
        /// depends only on the source count. Other dimensions return true.
        /// </summary>
        public static bool isCorrectlyUploaded(this SlicePack slice) {
            var green = true;
            var sizeIn = new[] {147L, 175L, 170L, 164L, 147L, 159L, 186L, 171L};

            if(slice.dimX == 4 && slice.dimY == 2) {
                green &= slice.sources.Count == 8;
                for(var i = 0; i < 8 && green; i++) {
                    var src = slice.sources[i];
                    var destF = new FileX(IO.getFolderForCaching(), $"{i}.jpg");

                    destF.downloadFileAsync(src, false, downloadedSlice => {
                        // The index is read back from the file name, which is why each file is
                        // named by its loop index.
                        int idx = int.Parse(downloadedSlice.GetFileNameWithoutExtension());
                        Debug.LogError($"idx: {idx} sizeIn: {sizeIn[idx]} downloaded slice in bytes: {downloadedSlice.sizeInBytes}");
                    });
                }
            }

            return green;
        }
        
        /// <summary>
        /// fileSizes must match listUrl index for index and be at least as long; null urls are
        /// skipped. With one parallel task, each download runs alone. Its task polls every 10 ms
        /// until the callback has checked the size and deleted the file, so all downloads can share
        /// the one tempDown file.
        /// </summary>
        internal static void downloadAndValidateUrls(List<long> fileSizes, List<string> listUrl, int executedRun, int maxExecution, Action OnValidationDone) {
            var queue = new TaskQueueV3<bool>(maxParallelTasks: 1);
            var dl = new Downloader();
            var downloadedFileSize = new List<long>();
            var allSizesMatch = true;

               for(int i = 0; i < listUrl.Count; i++) {
                string url = listUrl[i];
                if(url == null) continue;
                long expectedSize = fileSizes[i];
                queue.addTask(
                    () => {
                        var downlFile = new FileX(getFolderContainingAllTestAssets(), "tempDown");
                        bool downDone = false;
                        dl.downloadAndStoreFileAsync(url, downlFile, downloadedFile => {
                            downloadedFileSize.Add(downloadedFile.sizeInBytes);
                            if(downloadedFile.sizeInBytes != expectedSize) {
                                allSizesMatch = false;
                                Debug.LogError($"url: {url} expected size: {expectedSize} downloaded size: {downloadedFile.sizeInBytes}");
                            }
                            downloadedFile.aEx_delete();
                            downDone = true;
                        });

                        while(!downDone) {
                            Thread.Sleep(10);
                        }

                        return true;
                    });
            }

            // Queued last, so it runs after every download. The callback runs on the main thread
            // only when all sizes matched and executedRun is below maxExecution; otherwise nothing
            // is called.
            queue.addTask(() => {
                if(OnValidationDone != null && executedRun < maxExecution && allSizesMatch) {
                    MainThread.InvokeAsync(() => { OnValidationDone.Invoke(); });
                }


                return true;
            });
        }

        /// <summary>
        /// Test account, read through the getters below.
        /// </summary>
        public static string testEmail = "integration-tests@tests.example";
        public static string testPass  = "<TEST_PASSWORD>";

        internal static string getTestEmail() => testEmail;
        internal static string getTestPass() => testPass;
    }
}
