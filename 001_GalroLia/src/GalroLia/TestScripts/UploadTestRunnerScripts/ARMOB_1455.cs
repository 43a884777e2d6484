/*
 * Measures upload times from a SimpleUi screen. Once a logged-in user is returned, it looks for a
 * large and a small test file in the test asset folder. If both exist, it queues a set number of
 * manual uploads of each and shows running duration sums in two text lines. If either is missing,
 * the folder is opened instead. Each queued task starts an upload, sleeps in 100 ms steps until a
 * success or error callback fires, and reports the elapsed time on the main thread. A second
 * component starts an upload test from one JSON URL.
 */
using System;
using System.Collections.Generic;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using static GalroLia.TestScripts.Util.UploadTestsHelper;
using UnityEngine.Events;

namespace GalroLia.TestScripts.UploadTestRunnerScripts
{
    [RequireComponent(typeof(SimpleUiScreen))]
    class ARMOB_1455 : MonoBehaviour, UiScreen
    {
        /// <summary>
        /// Both file names are resolved inside the folder from getFolderContainingAllTestAssets.
        /// </summary>
        public string nameOfLargeFile = "4x2.jpg";
        public string nameOfSmallFile = "2x1.jpg";
        /// <summary>
        /// Each of these tasks adds its duration to the large-file total.
        /// </summary>
        public int largeUploadTasksCount = 2;
        /// <summary>
        /// Each of these tasks adds its duration to the small-file total.
        /// </summary>
        public int smallUploadTasksCount = 100;
        /// <summary>
        /// Passed to the queue's default scheduler.
        /// </summary>
        public int nrOfParallelTasks = 1;


        /// <summary>
        /// The upload tasks later report through MainThread.Invoke.
        /// </summary>
        private void OnEnable()
        {
            MainThread.getInstance();
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            // Tests start only inside this callback, and the user value itself is not used.
            UserManager.Instance.getLoggedInUser(ui, (user) =>
            {
                runUploadTests(ui, f, target);
            });
        }

        private void runUploadTests(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var progressText = f.newDefaultVerticalContainer(target);
            var largeFileText = progressText.aEx_addChild(f.newText("totalDurationForOneLargeFile=..."));
            var smallFileText = progressText.aEx_addChild(f.newText("totalDurForAllSmallFiles=..."));

            FileX folder = getFolderContainingAllTestAssets();
            FileX largeFile = new FileX(folder, nameOfLargeFile);
            FileX smallFile = new FileX(folder, nameOfSmallFile);
            // The file check and queue creation are deferred through execOnNextFrame, after the
            // text lines exist.
            CoreUnityExtensions.execOnNextFrame(this, () => {
                if (largeFile.isNotNullAndExists() && smallFile.isNotNullAndExists())
                {

                 
                    var queue = new TaskQueueV3<bool>(TaskQueueV3<bool>.newDefaultScheduler(nrOfParallelTasks));

                    testManualUploads(largeFileText, smallFileText, largeFile, smallFile, queue);
                }
                else
                {
                    // With either file missing, no uploads are queued.
                    ShareHelper.openFile(folder);

                };
            });

        }

		
		private void testHoloUploadLogicV2(TaskQueueV3<bool> queue, FileX largeFile, FileX smallFile)
        {
            var marker = new MarkerV3();
			marker.setDefaultMarkerV3Attributes();
            
            marker.local360PhotosToUpload = new List<LocalMarkerV3Photo>();
            marker.local360PhotosToUpload.Add(new LocalMarkerV3Photo(largeFile));

            marker.slices = new List<SlicePack>();
            marker.slices.Add(newTestSlicePack(largeFile, smallFile));
            marker.slices.Add(newTestSlicePack(largeFile, smallFile));
            marker.slices.Add(newTestSlicePack(largeFile, smallFile));
			
            var assets = new List<HoloUpload.ServerAsset>();
            throw new Exception("not implemented anymore");
        }

        /// <summary>
        /// Builds a slice with empty remote sources and six local sources that alternate large and
        /// small, starting with large.
        /// </summary>
        private static SlicePack newTestSlicePack(FileX largeFile, FileX smallFile)
        {
            var s = new SlicePack();
            s.sources = new List<string>();
            s.localSources = new List<FileX>();

            s.localSources.Add(largeFile);
            s.localSources.Add(smallFile);
            s.localSources.Add(largeFile);
            s.localSources.Add(smallFile);
            s.localSources.Add(largeFile);
            s.localSources.Add(smallFile);
            return s;
        }

        private void testManualUploads(GameObject largeFileText, GameObject smallFileText, FileX largeFile, FileX smallFile, TaskQueueV3<bool> queue)
        {
            // Each callback captures its own total and adds to it once per finished upload, so the
            // label shows the running sum.
            double totalDurForAllLargeFiles = 0;
            for (int i = 0; i < largeUploadTasksCount; i++)
            {
                queue.addTask(uploadFileManually(largeFile, (duration) =>
                {
                    totalDurForAllLargeFiles += duration;
                    largeFileText.GetComponentInChildren<Text>().text = $"totalDurForAllLargeFiles={totalDurForAllLargeFiles}";
                }));
            }
            double totalDurForAllSmallFiles = 0;
            for (int i = 0; i < smallUploadTasksCount; i++)
            {
                queue.addTask(uploadFileManually(smallFile, (duration) =>
                {
                    totalDurForAllSmallFiles += duration;
                    smallFileText.GetComponentInChildren<Text>().text = $"totalDurForAllSmallFiles={totalDurForAllSmallFiles}";
                }));
            }


        }

        /// <summary>
        /// Returns the task body rather than running it, so the queue decides when each upload
        /// starts.
        /// </summary>
        private Func<bool> uploadFileManually(FileX f, Action<double> finishedUpload)
        {
            return () =>
            {
                long start = DateTime.Now.toUnixTimestamp();
                Debug.Log($"start={start}");
                // Either callback sets this, so an error also ends the wait.
                bool uploadDone = false;
                HoloRestHelper.uploadFileV2(f, "image/jpeg",
                    new UnityAction<string, string>((uploadUrl, md5hash) =>
                    {
                        uploadDone = true;
                    }),
                    new UnityAction<string>((err) =>
                    {
                        Debug.LogError($"HoloRestHelper.uploadFile error: {err}");
                        uploadDone = true;
                    })
                    );
                // Blocks the task's thread while polling every 100 ms until a callback sets
                // uploadDone.
                while (!uploadDone)
                {
                    System.Threading.Thread.Sleep(100);
                }
                    // The callback updates a UI Text, so it is sent to the main thread. The
                    // duration is the end timestamp minus the start, for example 1003 - 1000 = 3.
                    MainThread.Invoke(() => finishedUpload((DateTime.Now.toUnixTimestamp()) - start));
                // Returns true whether the upload succeeded or failed.
                return true;
            };
        }
    }

    /// <summary>
    /// Gets or adds a MainUploadTest on start and runs it with one JSON URL.
    /// </summary>
    class ARMOB_1867 : MonoBehaviour
    {
        void Start()
        {
            var test = gameObject.aEx_GetOrAddComponent<MainUploadTest>();
            test.startTestWithJsonUrl("https://files.example/tour-16.json");
        }
    }
}
