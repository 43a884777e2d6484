/*
 * Repairs slide containers by walking each slide tree and, for nodes that qualify, downloading the
 * marker's original image, attaching it as the local photo to upload and clearing the slices so
 * the image gets resliced. fixImageQuality selects nodes whose metadata names an iPhone build in a
 * version range, while fixImageSlicing selects nodes with no slices or with an odd dimX other than
 * 1. Both follow the same path: a queue with a scheduler of 5, a recursive traversal that adds one
 * task per qualifying node, and a completion callback. When the last task finishes, that callback
 * hops to the main thread, saves the container as fixed_slides.json in the temp folder and calls
 * done.
 */
using System;
using Newtonsoft.Json;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.Util;
using UnityEngine;
internal static class FixExtensions
{
    /** those IPHONE_VERSION_CODE  are deprecated, ignore them **/
    private const string IPHONE_PREFIX = "JobWalk_IPhonePlayer_";
    private const string IPHONE_VERSION_CODE = "2.2.3";
    
    /// <summary>
    /// Used as an inclusive lower bound and an exclusive upper bound: a suffix of 2.2.4 becomes 224
    /// and counts as broken, while 2.2.5 becomes 225 and does not.
    /// </summary>
    private static short IPHONE_LOWEST_VERSION = 210;  //2.10.00     
    private static short IPHONE_FIXED_VERSION = 225;   //fixed in 2.2.5 so all versions before 2.2.5 have issues

    public static void fixImageQuality(this SlideContainer sc, FileX tempDownloadFolder, Action done)
    {
        TaskQueueV3<bool> downloadQueue = new TaskQueueV3<bool>(TaskQueueV3<bool>.newDefaultScheduler(5));
        // Only the descendants in slideNodesV2 are tested, because each top-level slide is passed
        // in as a parent and is never checked itself.
        for (int i = 0; i < sc.slides.Count; i++)
        {
            var slide = sc.slides[i];
            fixedLowQualitySlide(slide, tempDownloadFolder, downloadQueue);
        }
        // The callback is assigned only after the traversal has queued all tasks.
        downloadQueue.OnFinishedLastTask = () =>
       {
           Log.e("done downloading original images");
           //  save fixted slides
           MainThread.InvokeAsync(() =>
           {
               var toSave = tempDownloadFolder.getChild("fixed_slides.json", true);
               toSave.saveToJsonFile(sc);
               done.InvokeIfNotNull();
           });
       };
    }

    public static void fixImageSlicing(this SlideContainer sc, FileX tempDownloadFolder, Action done)
    {
        TaskQueueV3<bool> downloadQueue = new TaskQueueV3<bool>(TaskQueueV3<bool>.newDefaultScheduler(5));
        for (int i = 0; i < sc.slides.Count; i++)
        {
            var slide = sc.slides[i];
            fixedImageSlice(slide, tempDownloadFolder, downloadQueue);
        }
        downloadQueue.OnFinishedLastTask = () =>
        {
            Log.e("done fixImageSlicing");
            MainThread.InvokeAsync(() =>
            {
                var toSave = tempDownloadFolder.getChild("fixed_slides.json", true);
                toSave.saveToJsonFile(sc);
                done.InvokeIfNotNull();
            });
        };
    }

    private static void fixedImageSlice(Slide parentSlide, FileX tempDownloadFolder, TaskQueueV3<bool> downloadQueue)
    {
        // A node with a null or empty slideNodesV2 ends the recursion.
        if (parentSlide.slideNodesV2.isNullOrEmpty()) return;

        for (int i = 0; i < parentSlide.slideNodesV2.Count; i++)
        {
            var slide = parentSlide.slideNodesV2[i];
            if (isSlicingNeedTobeFixed(slide))
            {
                downloadAndReplaceSlicing(tempDownloadFolder, downloadQueue, slide);
            }
            // Recursion continues into every child whether or not it was queued, so nested nodes
            // are checked too.
            fixedImageSlice(slide, tempDownloadFolder, downloadQueue);
        }
    }

    private static bool isSlicingNeedTobeFixed(Slide slide)
    {
        // Without a marker or an original image URL there is nothing to download, so no fix is
        // attempted.
        if (slide == null ||
            slide.markerV3 == null ||
            slide.markerV3.originImageUrl.isNullOrEmpty())
             return false;

        // Missing slices mean the image has to be sliced again.
        if (slide.markerV3.slices.isNullOrEmpty()) return true;

        for (int i = 0; i < slide.markerV3.slices.Count; i++)
        {
            var slice = slide.markerV3.slices[i];
            // A dimX of 1 or any even value is accepted; for example, dimX 3 triggers a fix, while
            // 4 or 1 does not.
            if (slice.dimX != 1 && slice.dimX % 2 != 0)
            {
                return true;
            }
        }
        return false;
    }

    private static void fixedLowQualitySlide(Slide parentSlide, FileX tempDownloadFolder, TaskQueueV3<bool> downloadQueue)
    {
        if (parentSlide.slideNodesV2.isNullOrEmpty()) return;

        for (int i = 0; i < parentSlide.slideNodesV2.Count; i++)
        {
            var slide = parentSlide.slideNodesV2[i];
            fixSlideIfNeeded(tempDownloadFolder, downloadQueue, slide);
            fixedLowQualitySlide(slide, tempDownloadFolder, downloadQueue);
        }

    }

    private static void fixSlideIfNeeded(FileX tempDownloadFolder, TaskQueueV3<bool> downloadQueue, Slide slide)
    {
        if (isSlideNeedToBeFixed(slide))
        {
            downloadAndReplaceSlicing(tempDownloadFolder, downloadQueue, slide);
        }
        else
        {
            // nothing to do
        }
    }

    private static void downloadAndReplaceSlicing(FileX tempDownloadFolder, TaskQueueV3<bool> downloadQueue, Slide slide)
    {
        downloadQueue.addTask(() =>
        {
            // The task blocks its worker thread, polling every 10 ms, until the download callback
            // sets isDone, which is the only place it gets set.
            bool isDone = false;
            var originalFileLocation = tempDownloadFolder.getChild(slide.markerV3.name, true);
            originalFileLocation.downloadFileAsync(slide.markerV3.originImageUrl, true, (downloadedFile) =>
            {
                //replace the 360Image with the original one so it will be resliced (the two last lines are important to force reslicing )
                slide.markerV3.local360PhotosToUpload = new System.Collections.Generic.List<LocalMarkerV3Photo>();
                slide.markerV3.local360PhotosToUpload.Add(new LocalMarkerV3Photo(downloadedFile));
                slide.markerV3.slices = null;
                isDone = true;
            });
            while (!isDone)
            {
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }, null);
    }

    private static bool isSlideNeedToBeFixed(Slide slide)
    {
        // Set to true only when the metadata marks a broken iPhone build.
        bool hasMetadata = false;
        if (slide.metadata != null)
        {
            hasMetadata = isSlideMadeWithBrokenVersion(slide.metadata);
        }
        if (!hasMetadata)
        {
            return false;
        }

        // A slide from a broken build still needs a marker with an origin image URL before it can
        // be fixed.
        bool hasImageToDownload = slide.markerV3 != null && 
            !slide.markerV3.originImageUrl.isNullOrEmpty();

        return hasMetadata && hasImageToDownload;

    }

    private static bool isSlideMadeWithBrokenVersion(SlideMetadata metadata)
    {
        if (metadata == null) return false;
        string createdWith = metadata.createdWith;

        // A createdWith value without the iPhone prefix is never treated as broken.
        if (createdWith == null || !createdWith.StartsWith(IPHONE_PREFIX))
           return false;

        string currentCode = createdWith.SubstringAfter(IPHONE_PREFIX);

        try
        {
            string numberOnly = currentCode.Replace(".", string.Empty);
            Log.e("currentCode=" + currentCode + ",numberOnly=" + numberOnly);
            short iosVersionAsNumber;
            // The TryParse result is ignored, so an unparsable code leaves 0, which falls below
            // the lower bound and yields false.
            short.TryParse(numberOnly, out iosVersionAsNumber);
            if (iosVersionAsNumber >= IPHONE_LOWEST_VERSION && iosVersionAsNumber < IPHONE_FIXED_VERSION)
            {
                return true;
            }
        }
        catch
        {
            Log.e("failed trimming slide version number=" + createdWith);
        }

        // clear text, or for latest versions
        return false;
    }
}
