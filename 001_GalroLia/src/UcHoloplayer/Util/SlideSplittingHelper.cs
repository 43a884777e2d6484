/*
 * Downloads each slide's external node data, loads it into the slide and records the result once
 * every download is done. Both overloads queue one task per slide that has a node URL, on a queue
 * that runs at most five at a time. Each task blocks its worker until the asynchronous download
 * callback has parsed the nodes into the slide. When the last task finishes, the folder overload
 * either calls onDone or renames slides.json. The zip overload keeps the original file under
 * another name and writes the updated container back as slides.json.
 */
using System;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UnityEngine;

namespace UcHoloplayer.Util
{
    public class SlideSplittingHelper
    {
        public static void downloadAndLoad25SlideContainer(FileX rootFolder, SlideContainer sc, Action onDone = null)
        {
            var downloadQueue = new TaskQueueV3<bool>(5); // Maximum 5 parallel downloads.
            for (int i = 0; i < sc.slides.Count; i++)
            {
                Slide s = sc.slides[i];
                if (s.slideNodesUrl != null)
                {
                    // The default slide has the holospot, but without an url.
                    addDownloadTaskForSlideNodes(downloadQueue, s);
                }
            }
            // Runs once the queue reports that its last task has finished.
            downloadQueue.OnFinishedLastTask = () =>
            {
                Log.e("onFinishedLastTask!!!");

                if (onDone != null)
                {
                    onDone.InvokeIfNotNull();
                }
                else
                {
                    // The rename happens only when no onDone was given; with a callback, the file
                    // is left as it is.
                    rootFolder.getChild("slides.json", true).renameFile("loaded_slides.json");
                };
            };
        }

        public static void downloadAndLoad25SlideContainer(ZipFileX zip, SlideContainer sc, Action onDone = null)
        {
            var downloadQueue = new TaskQueueV3<bool>(5); // Maximum 5 parallel downloads.
            for (int i = 0; i < sc.slides.Count; i++)
            {
                Slide s = sc.slides[i];
                if (s.slideNodesUrl != null)
                {
                    // The default slide has the holospot, but without an url.
                    addDownloadTaskForSlideNodes(downloadQueue, s);
                }
            }
            downloadQueue.OnFinishedLastTask = () =>
            {
                Log.e("onFinishedLastTask!!!");

                // The original slides.json is kept as ori_slides.json, then sc, which now holds
                // the downloaded nodes, is written under the original name.
                zip.getChild("slides.json", true).renameFile("ori_slides.json");
                zip.getChild("slides.json", true).saveToJsonFile(sc);

                onDone.InvokeIfNotNull();
            };
        }

        public static void addDownloadTaskForSlideNodes(TaskQueueV3<bool> downloadQueue, Slide s)
        {
            // Also skips empty URLs, which the callers' null check lets through.
            if (s == null || s.slideNodesUrl.isNullOrEmpty()) return;

            downloadQueue.addTask(() =>
            {
                bool downloadDone = false;
                // The download target is the slide's extracted-nodes file in the caching folder.
                FileX f = s.getExtractedSlideNodesFile(IO.getFolderForCaching());
                f.downloadFileAsync(s.slideNodesUrl, false, (FileX f2) =>
                {
                    try
                    {
                        // The downloaded JSON wraps the list, so only its slideNodes member is
                        // stored on the slide.
                        s.slideNodesV2 = f2.loadJsonFile<global::UcHoloplayer.DataModel.SlideNodesLoader.ExternalSlidesWrapper>().slideNodes;

                        // The data is loaded now, so reset the variables.
                        // Using the URL and summary from the existing cached file could cause problems.
                        s.slideNodesUrl = null;
                        s.slideNodesSummary = null;

                        // The cached file is deleted once its contents are on the slide.
                        f2.aEx_delete(true);
                    }
                    finally
                    {
                        // Set in finally so that a parse failure still releases the waiting task
                        // instead of leaving the loop below spinning.
                        downloadDone = true;
                    }
                }, 60);
                // Polling every 10 ms keeps the task, and its queue slot, busy until the download
                // callback has run; the task returns true whatever the download's outcome.
                while (!downloadDone)
                {
                    System.Threading.Thread.Sleep(10);
                }
                return true;
            }, null);
        }
    }
}
