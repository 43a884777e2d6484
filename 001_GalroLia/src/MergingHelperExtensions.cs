/*
 * Merges waypoint slides from the floorplan slides of other slide containers into a main
 * container. Each merge first picks a distance threshold from a floorplan's distance list: its
 * first entry ("min"), its last entry ("max") or its median. mergeEachWPFoundV2 then queues, for
 * each hotspot on the main floorplan, the imported waypoints found within that threshold of the
 * hotspot. runTask attaches one imported slide per queued hotspot and removes it from the imported
 * side. The multi-floorplan variant matches floorplan slides by name, appends leftover nodes and
 * saves the main container as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UcHoloplayer.DataModel;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public static class MergingHelperExtensions
{
    /// <summary>
    /// List.Sort reorders the caller's list in place by creation date, so the oldest container is
    /// merged first. When the main container has no slides, that oldest container only seeds it
    /// with its floorplan slide. Later containers are then merged against that floorplan.
    /// </summary>
    public static void startMergingProject(this SlideContainer slideContainer, List<SlideContainer> slideContainers,
        string distMethod)
    {
        slideContainers.Sort(compareSlide);

        slideContainers.ForEach(
            sc => { mergeSlideContainerWithSameFloorplan(slideContainer, sc, distMethod); });
    }

    /// <summary>
    /// Every floorplan slide of the container to merge is paired by name with a slide of the main
    /// container. Floorplan slides with no match are skipped by the loop, but the First() lookup
    /// below throws for them.
    /// </summary>
    public static void mergeSlideContainerWithSameMultiFloorplans(this SlideContainer mainSlideContainer,
        SlideContainer slideContainerToMerge, string distMethod)
    {
        var slideContainerToMergeFloorplans = slideContainerToMerge.getFloorplanSlides();
        var parentSlides = new List<Slide>();
        slideContainerToMergeFloorplans.ForEach(slide =>
        {
            var slideName = slide.slideName;
            parentSlides.Add(mainSlideContainer.getFloorplanSlides().Where(s => s.slideName == slideName).First());
        });

        // Every main slide, floorplan or not, is compared by name with every imported floorplan
        // slide, so duplicate names cause repeated merges.
        for (var i = 0; i < mainSlideContainer.slides.Count; i++)
        {
            var mainSlide = mainSlideContainer.slides[i];
            for (var j = 0; j < slideContainerToMergeFloorplans.Count; j++)
            {
                var fpSlideToMerge = slideContainerToMergeFloorplans[j];
                if (mainSlide.slideName == fpSlideToMerge.slideName)
                {
                    // The first entry is taken as the minimum and the last as the maximum; an
                    // empty distance list makes this indexing throw.
                    var minDistOnTheMainPlan = mainSlide.getAllDistancesOnFloorplan()[0];
                    var maxDistOnTheMainPlan =
                        mainSlide.getAllDistancesOnFloorplan()[mainSlide.getAllDistancesOnFloorplan().Count - 1];
                    float medianDistOnTheMainPlan =
                        mainSlide.getAllDistancesOnFloorplan().getMedian();
                    // For example, with distances [2, 5, 9], "min" gives 2, "max" gives 9, and any
                    // other string gives the median 5.
                    float activeDistMethod = getActiveDistMethod(distMethod, minDistOnTheMainPlan,
                        maxDistOnTheMainPlan, medianDistOnTheMainPlan);
                    float avgDistOnTheMainPlan = mainSlide.getAllDistancesOnFloorplan().Average();
                    mergeEachWPFoundV2(mainSlideContainer, slideContainerToMerge, fpSlideToMerge, mainSlide,
                        activeDistMethod);
                    // Nodes still listed on the imported floorplan after merging are added
                    // directly to the main slide.
                    if (fpSlideToMerge.slideNodesV2 != null && fpSlideToMerge.slideNodesV2.Count > 0)
                    {
                        Debug.LogError("<<<<<<<<<<<< slideToMerge left: " + fpSlideToMerge.slideNodesV2.Count);
                        addLeftOverWPsV2(fpSlideToMerge, mainSlide);
                    }
                }
            }
        }

        // The merged main container is written to "manipulated_avg.json" in a subfolder of the
        // test assets folder.
        var fileX = new FileX(
            UploadTestsHelper.getFolderContainingAllTestAssets() + "/TT_tornetix", true);
        IO.saveToJsonFile(mainSlideContainer, new FileX(fileX, "manipulated_avg.json"));
    }

    /// <summary>
    /// Merges only the first floorplan slide of the container to merge, against the main
    /// container's first slide.
    /// </summary>
    private static void
        mergeSlideContainerWithSameFloorplan(this SlideContainer mainSlideContainer,
            SlideContainer slideContainerToMerge, string distMethod)
    {
        var slideContainerToMergeFloorplans = slideContainerToMerge.getFloorplanSlides();
        // A container without floorplan slides contributes nothing.
        if (slideContainerToMergeFloorplans.isNullOrEmpty())
        {
            return;
        }

        if (slideContainerToMergeFloorplans.Count > 1)
        {
            Debug.LogError("more than 1 floorplan slide found, will only merge the first floorplan slide found");
        }

        var fpSlideToMerge = slideContainerToMergeFloorplans[0];

        // floorplanDetails is needed because the waypoint search runs on this slide's floorplan.
        if (!fpSlideToMerge.isFloorplanSlide() || fpSlideToMerge.floorplanDetails == null)
        {
            return;
        }

        // The first container merged into an empty main container supplies its floorplan slide as
        // the baseline, and nothing else is merged.
        if (mainSlideContainer.slides.isNullOrEmpty())
        {
            mainSlideContainer.slides = new List<Slide>();
            mainSlideContainer.slides.Add(slideContainerToMerge.getFloorplanSlides()[0]);
            return;
        }

        // This only logs; merging still goes ahead with an empty first slide.
        if (slideContainerToMerge.slides[0].slideNodesV2.isNullOrEmpty())
        {
            Debug.LogError(">>>>>>>> slideToMerge: " + slideContainerToMerge.slides.Count);
        }


        var mainSlide = mainSlideContainer.slides[0];
        // The minimum and median come from the imported floorplan, while the maximum comes from
        // the main floorplan's list.
        var minDistOnTheMainPlan = fpSlideToMerge.getAllDistancesOnFloorplan()[0];
        var maxDistOnTheMainPlan =
            mainSlide.getAllDistancesOnFloorplan()[mainSlide.getAllDistancesOnFloorplan().Count - 1];
        float medianDistOnTheMainPlan =
            fpSlideToMerge.getAllDistancesOnFloorplan().getMedian();

        float activeDistMethod = medianDistOnTheMainPlan;

        activeDistMethod = getActiveDistMethod(distMethod, minDistOnTheMainPlan, maxDistOnTheMainPlan,
            medianDistOnTheMainPlan);
        mergeEachWPFoundV2(mainSlideContainer, slideContainerToMerge, fpSlideToMerge, mainSlide, activeDistMethod);
    }

    /// <summary>
    /// Each remaining node that passes the asset check and has a floorplan item is added to the
    /// main slide's nodes. Its floorplan item is added to the main hotspots. Other nodes are only
    /// logged. Nothing is removed from the imported slide's list.
    /// </summary>
    public static void addLeftOverWPsV2(this Slide fpSlideToMerge, Slide mainSlide)
    {
        fpSlideToMerge.slideNodesV2.ForEach(notImported =>
        {
            if (HoloUploadLogicV2.allAssetsUploaded(notImported))
            {
                var fpItem = notImported.getFloorplanItem();
                if (fpItem != null)
                {
                    mainSlide.slideNodesV2.Add(notImported);
                    mainSlide.floorplanDetails.hotspotsV2.Add(fpItem);
                }
                else
                {
                    Debug.LogError("something's wrong, supposedly imported slide doesn't have a floorplan item");
                }
            }
            else
            {
                Debug.LogError("Last chance:: seems slide " + notImported.sId + " >> " + notImported.slideName +
                               " is corrupted. allAssetsUploade: " + HoloUploadLogicV2.allAssetsUploaded(notImported));
            }
        });
    }

    /// <summary>
    /// Works like addLeftOverWPsV2 but iterates the first slide of the container to merge. It adds
    /// the slide looked up by id through addSlide instead of the node itself.
    /// </summary>
    private static void addLeftOverWPs(SlideContainer slideContainerToMerge, Slide mainSlide)
    {
        slideContainerToMerge.slides[0].slideNodesV2.ForEach(notImported =>
        {
            if (HoloUploadLogicV2.allAssetsUploaded(notImported))
            {
                var fpItem = notImported.getFloorplanItem();
                if (fpItem != null)
                {
                    mainSlide.addSlide(slideContainerToMerge.getSlideForId(notImported.sId));
                    mainSlide.floorplanDetails.hotspotsV2.Add(fpItem);
                }
                else
                {
                    Debug.LogError("something's wrong, supposedly imported slide doesn't have a floorplan item");
                }
            }
            else
            {
                Debug.LogError("Last chance:: seems slide " + notImported.sId + " >> " + notImported.slideName +
                               " is corrupted. allAssetsUploade: " + HoloUploadLogicV2.allAssetsUploaded(notImported));
            }
        });
    }

    /// <summary>
    /// For each node on the main slide, ensures its child list exists and searches the imported
    /// floorplan near that node's floorplan position. The first hit is attached only if the
    /// container resolves it and its assets pass the check. Its hotspot is then dropped from the
    /// imported floorplan and removeSlideFromHolo is called on it. A name mismatch is logged with
    /// the distance but still merged.
    /// </summary>
    private static void mergeEachWPFoundV1(SlideContainer slideContainerToMerge, Slide floorplanToMergeSingleSlide,
        Slide mainSlide, float activeDistMethod)
    {
        if (slideContainerToMerge.slides[0].slideNodesV2.isNullOrEmpty())
        {
            return;
        }

        int validCounter = 0;
        var totalImportedCnt = slideContainerToMerge.slides[0].slideNodesV2.Count;
        mainSlide.slideNodesV2.ForEach(slideOnMainFloorplan =>
        {
            if (slideOnMainFloorplan.slideNodesV2.isNullOrEmpty())
            {
                slideOnMainFloorplan.slideNodesV2 = new List<Slide>();
            }

            var fpItemOnTheMainPlan = slideOnMainFloorplan.getFloorplanItem();

            var slidesAtcurrentFp =
                floorplanToMergeSingleSlide.getWaypointsAt(fpItemOnTheMainPlan.GetPosition(),
                    activeDistMethod);
            if (!slidesAtcurrentFp.isNullOrEmpty())
            {
                var foundSlideFromContainerToMerge =
                    slideContainerToMerge.getSlideForId(slidesAtcurrentFp[0].first.sId);
                if (foundSlideFromContainerToMerge != null &&
                    HoloUploadLogicV2.allAssetsUploaded(foundSlideFromContainerToMerge))
                {
                    if (foundSlideFromContainerToMerge.slideName != slideOnMainFloorplan.slideName)
                    {
                        Debug.LogError(foundSlideFromContainerToMerge.slideName + " <> " + slideOnMainFloorplan.slideName +
                                       " distance: " + slideOnMainFloorplan.distance(foundSlideFromContainerToMerge) + " threshold set: " + activeDistMethod);
                    }
                    slideOnMainFloorplan.addSlide(slideContainerToMerge.getSlideForId(slidesAtcurrentFp[0].first.sId));
                    var targetedHotspot = slidesAtcurrentFp[0].first.getFloorplanItem();
                    floorplanToMergeSingleSlide.floorplanDetails.hotspotsV2.Remove(targetedHotspot);
                    slidesAtcurrentFp[0].first.removeSlideFromHolo();
                    validCounter += 1;
                }
            }
        });
        var left = totalImportedCnt - slideContainerToMerge.slides[0].slideNodesV2.Count;
    }

    /// <summary>
    /// Straight-line distance between the two slides' floorplan item positions; points offset by 3
    /// and 4 on two axes are 5 apart.
    /// </summary>
    private static float distance(this Slide self, Slide otherSLide)
    {
        var currentWP = self.getFloorplanItem();
        var otherWP = otherSLide.getFloorplanItem();
        return (currentWP.GetPosition() - otherWP.GetPosition()).magnitude;
    }

    /// <summary>
    /// Works in two phases: collect every candidate first, then let runTask assign them in sorted
    /// order rather than in hotspot order. Each hotspot's main slide is resolved by the hotspot's
    /// sId. Only hotspots with at least one imported waypoint in range are queued, and null
    /// hotspots are logged and skipped.
    /// </summary>
    public static void mergeEachWPFoundV2(SlideContainer mainSlideContainer, SlideContainer slideContainerToMerge,  Slide floorplanToMergeSingleSlide, Slide mainSlide,
        float activeDistMethod)
    {
        var listOfTask = new MergeHelperClass();
        mainSlide.floorplanDetails.hotspotsV2.ForEach(fpItemOnTheMainPlan =>
        {
            if (fpItemOnTheMainPlan != null)
            {
                var NNDistImportedFloorplan =
                    floorplanToMergeSingleSlide.getWaypointsAt(fpItemOnTheMainPlan.GetPosition(),
                        activeDistMethod);
                var slideOnTheMainPlan = mainSlideContainer.getSlideForId(fpItemOnTheMainPlan.sId);
            
                if (!NNDistImportedFloorplan.isNullOrEmpty())
                {
                    listOfTask.mainSlideAndNNDistImportedFloorplan.Add(
                        new Pair<Slide, List<Pair<Slide, float>>>(slideOnTheMainPlan,
                            NNDistImportedFloorplan));
                }
            }
            else
            {
                Debug.LogError("fpItemOnTheMainPlan is null!!!");
            }
        });
        runTask(listOfTask, slideContainerToMerge, floorplanToMergeSingleSlide);
    }

    /// <summary>
    /// Queue of (main slide, list of (imported slide, distance)) pairs built by mergeEachWPFoundV2.
    /// </summary>
    internal class MergeHelperClass
    {
        public List<Pair<Slide, List<Pair<Slide, float>>>> mainSlideAndNNDistImportedFloorplan;

        public MergeHelperClass()
        {
            mainSlideAndNNDistImportedFloorplan = new List<Pair<Slide, List<Pair<Slide, float>>>>();
        }

        /// <summary>
        /// Orders pairs by the distance in each list's first entry, which exists because only
        /// non-empty lists are queued. For example, pairs whose first distances are 3.0 and 1.2
        /// become 1.2 then 3.0.
        /// </summary>
        public void sort()
        {
            mainSlideAndNNDistImportedFloorplan = mainSlideAndNNDistImportedFloorplan
                .OrderBy(pair => pair.second[0].second).ToList();
        }
    }

    /// <summary>
    /// The sort decides which main slide is served first when several queue the same imported
    /// slide. For each pair, the first neighbour the container resolves is taken. If its assets
    /// pass the check, it gets the container to merge as its parent and is added to the main
    /// slide's children. removeSlideFromHolo is then called on it.
    /// </summary>
    private static void runTask(MergeHelperClass listOfTask, SlideContainer slideContainerToMerge,
        Slide floorplanToMergeSingleSlide)
    {
        //listOfTask need to be sorted first!
        listOfTask.sort();

        var numOfTask = listOfTask.mainSlideAndNNDistImportedFloorplan.Count;
        var mergedCount = 0;
        for (var i = 0; i < numOfTask; i++)
        {
            var pair = listOfTask.mainSlideAndNNDistImportedFloorplan[i];
            if (!pair.second.isNullOrEmpty())
            {
                var NNDistImportedFloorplan = pair.second;
                var nextAvailable =
                    slideContainerToMerge.getNextAvailableSlideOfNN(NNDistImportedFloorplan);
                var foundSlideFromContainerToMerge = nextAvailable;
                if (foundSlideFromContainerToMerge != null &&
                    HoloUploadLogicV2.allAssetsUploaded(foundSlideFromContainerToMerge, true))
                {
                    var fpItem = foundSlideFromContainerToMerge.getFloorplanItem();
                    foundSlideFromContainerToMerge.setParent(slideContainerToMerge);
                    if (pair.first.slideNodesV2.isNullOrEmpty())
                    {
                        pair.first.slideNodesV2 = new List<Slide>();
                    }

                    pair.first.slideNodesV2.Add(foundSlideFromContainerToMerge);
                    mergedCount++;
                    foundSlideFromContainerToMerge.removeSlideFromHolo();
                }
            }
        }
    }

    /// <summary>
    /// Walks neighbours in list order and returns the first whose id the container resolves. A
    /// lookup that throws is logged and that neighbour is skipped. Returns null when none resolve.
    /// </summary>
    private static Slide getNextAvailableSlideOfNN(this SlideContainer slideContainer,
        List<Pair<Slide, float>> nnSlideDist)
    {
        foreach (var nnSlideDistPair in nnSlideDist)
        {
            Slide foundValidSlide = null;
            try
            {
                foundValidSlide = slideContainer.getSlideForId(nnSlideDistPair.first.sId);
            }
            catch (Exception e)
            {
                Log.e(e);
            }

            if (foundValidSlide != null)
            {
                return foundValidSlide;
            }
        }

        return null;
    }

    /// <summary>
    /// Maps "min", "max" and "median" to the matching value; any other string, including null,
    /// falls to the median.
    /// </summary>
    private static float getActiveDistMethod(string distMethod, float minDistOnTheMainPlan,
        float maxDistOnTheMainPlan,
        float medianDistOnTheMainPlan)
    {
        float activeDistMethod;
        switch (distMethod)
        {
            case "min":
                activeDistMethod = minDistOnTheMainPlan;
                break;
            case "max":
                activeDistMethod = maxDistOnTheMainPlan;
                break;
            case "median":
                activeDistMethod = medianDistOnTheMainPlan;
                break;
            default:
                activeDistMethod = medianDistOnTheMainPlan;
                break;
        }

        return activeDistMethod;
    }

    /// <summary>
    /// Ascending by containerCreationDate; List.Sort is unstable, so containers with equal dates
    /// have no fixed order.
    /// </summary>
    private static int compareSlide(SlideContainer x, SlideContainer y)
    {
        return x.containerCreationDate.CompareTo(y.containerCreationDate);
    }
}
