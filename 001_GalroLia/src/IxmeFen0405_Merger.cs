/*
 * Merges several tour projects into one. It loads the main project's slides.json and gathers every
 * slides.json below ToBeMerged through MergeTestsHelper. It merges each into the main project's
 * first slide and writes result/slides.json. The fields hold the loaded containers between these
 * steps of Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UcHoloplayer.DataModel;
using UnityEngine;
using RenraVo.SimpleUi.Util;
using GalroLia.TestScripts.Util;
using sh.sample;

public class IxmeFen0405_Merger : MonoBehaviour
{
    private const string mainProj = "MainProj";
    private const string toBeMerged = "ToBeMerged";
    SlideContainer mainSlideContainer;
    List<SlideContainer> slideContainersToBeMerged;

    private void OnEnable()
    {
        MainThread.getInstance();

    }
    void Start()
    {
        var mainProjFolder = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(),
            "/IxmeFen_0405/MainProj");
        var toMergeFolder = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(),
            "/IxmeFen_0405/ToBeMerged");
        var resultFolder =
            new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(),
                    "/IxmeFen_0405/result")
                .createDirIfNeeded();

        // Reads slides.json from the first subfolder of MainProj; Find returns null when that
        // subfolder has no such file.
        var mainProjFile = mainProjFolder.getChildren()[0].getChildren()
            .Find(x => x.getFileName().Equals("slides.json"));
        mainSlideContainer = mainProjFile.loadJsonFile<SlideContainer>();
        slideContainersToBeMerged = new List<SlideContainer>();
        MergeTestsHelper.getAllSlidesJsonInChildren(toMergeFolder, slideContainersToBeMerged, "slides.json");
        // The main container's first slide is used as its floor plan for every merge.
        var fpSlide_MainSlide = mainSlideContainer.slides[0];

        // Merges run in list order, so each container meets the main floor plan as changed by the
        // ones before it.
        slideContainersToBeMerged.ForEach(sc =>
        {
            mergeSlideContainerFirstFloorplanOnly(mainSlideContainer, fpSlide_MainSlide, sc, "median");
        });

        var saveMergedFile = new FileX(resultFolder, "slides.json");
        IO.saveToJsonFile(mainSlideContainer, saveMergedFile);
        Debug.LogError("DONE");
    }

    private static void mergeSlideContainerFirstFloorplanOnly(SlideContainer mainSlideContainer, Slide fpSlide_MainSlide,
        SlideContainer slideContainerToMerge, string distMethod)
    {
        // Only the first floor plan of each container being merged is considered.
        var fpSlide_SlidesToMerge = slideContainerToMerge.getFloorplanSlides()[0];
        // mergeEachWPFoundV2 receives the first entry of the main floor plan's distance list,
        // which the code treats as the smallest, just as it takes the last entry as the largest.
        var smallestDistance = fpSlide_MainSlide.getAllDistancesOnFloorplan()[0];
        var maxDistance = fpSlide_MainSlide.getAllDistancesOnFloorplan()[fpSlide_MainSlide.getAllDistancesOnFloorplan().Count - 1];
        var medianDistance = fpSlide_MainSlide.getAllDistancesOnFloorplan().getMedian();
        float distance = medianDistance;
        float averageDistance = fpSlide_MainSlide.getAllDistancesOnFloorplan().Average();
       
        MergingHelperExtensions.mergeEachWPFoundV2(mainSlideContainer,
            slideContainerToMerge, fpSlide_SlidesToMerge, fpSlide_MainSlide, smallestDistance);

 
        // leftovers in slideNodes that were not found on main FP: merge to first wp
        if (fpSlide_SlidesToMerge.slideNodesV2 != null && fpSlide_SlidesToMerge.slideNodesV2.Count > 0)
        {
            Debug.LogError("<<<<<<<<<<<< slideToMerge left: " + fpSlide_SlidesToMerge.slideNodesV2.Count);
            fpSlide_SlidesToMerge.addLeftOverWPsV2(fpSlide_MainSlide);
        }
    }
}
