/*
 * Merges tour projects stored per level under the VanNess test folder into one slide container,
 * running both passes inside MainThread.InvokeAsync from Start. The first pass covers every level
 * folder except level_1: it loads each project folder's slides.json and writes
 * merged_<level>.json. The second pass loads the merged_level file of every level folder, level_1
 * included. It appends their slides to the first container and saves final_merged.json.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UcHoloplayer.DataModel;
using UnityEngine;
using RenraVo.SimpleUi.Util;
using GalroLia.TestScripts.Util;
using sh.sample;

public class VanNessMerger : MonoBehaviour
{
    void Start()
    {
        MainThread.InvokeAsync(() => {
            var vanNessFolder = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), "VanNess");
            createSlideJsonEachLevel(vanNessFolder);
            mergeAllSlideContainers(vanNessFolder);
        });
    }

    private void mergeAllSlideContainers(FileX vanNessFolder)
    {
        List<SlideContainer> allMergedSlideContainer = new List<SlideContainer>();

        vanNessFolder.getChildren().ForEach(levelFolder => {
            if (levelFolder.isDirectory())
            {
                // First throws if a directory has no file whose name contains merged_level; the
                // first pass skips level_1, so that folder needs such a file already.
                var mergedLevelJson = levelFolder.getChildren()
                    .Where(x => x.name.Contains("merged_level")).First();
                var slideContainer = mergedLevelJson.loadJsonFile<SlideContainer>();
                allMergedSlideContainer.Add(slideContainer);
            }
        });
        // The first loaded container is the base, and its own slides keep their names.
        var finalSlideContainer = allMergedSlideContainer.First();
        allMergedSlideContainer.Remove(finalSlideContainer);
        for (var i = 0; i < allMergedSlideContainer.Count; i++)
        {
            allMergedSlideContainer[i].slides.ForEach(slide =>
            {
                if (slide != null)
                {
                    slide.setParent(finalSlideContainer);
                    // Slides from the i-th remaining container are renamed Level i+2, so the
                    // container at index 0 gives Level 2; the order follows getChildren.
                    slide.slideName = "Level " + (i + 2);
                    finalSlideContainer.slides.Add(slide);
                }
            });
        }

        IO.saveToJsonFile(finalSlideContainer, new FileX(vanNessFolder, "final_merged.json"));
    }

    private void createSlideJsonEachLevel(FileX vanNessFolder)
    {
        vanNessFolder.getChildren().ForEach(child => {
            if (child.isDirectory() && !child.name.Equals("level_1"))
            {
                var slideContainers = new List<SlideContainer>();
                child.getChildren().ForEach(projFolder => {
                    if (projFolder.isDirectory())
                    {
                        var slideContainer =
                            UploadTestsHelper.getSlideContainerNProjectInFolder("slides.json", projFolder);
                        slideContainers.Add(slideContainer);
                    }
                });
                var mergedSlideContainer = new SlideContainer();
                mergedSlideContainer.slides = new List<Slide>();
                mergeAllSlideContainersEachLevel(slideContainers, mergedSlideContainer, child);
            }
        });
    }

    private void mergeAllSlideContainersEachLevel(List<SlideContainer> slideContainers, SlideContainer mergedSlideContainer, FileX parentFolder)
    {
        // The first project's container becomes the merge target and is removed from the caller's
        // list.
        var firstSlideCo = slideContainers.First();
        slideContainers.Remove(firstSlideCo);
        mergedSlideContainer = firstSlideCo;
        slideContainers.ForEach(sc => {
            
            sc.getFloorplanSlides().ForEach(fpSlide => {
                fpSlide.floorplanDetails.hotspotsV2.ForEach(hp => {
                    // Only hotspots whose sId resolves to a slide in their own container are
                    // copied; both the hotspot and that slide go onto the target's first floor
                    // plan.
                    var miniSlide = sc.getSlideForId(hp.sId);
                    if (miniSlide != null)
                    {
                        mergedSlideContainer.getFloorplanSlides()[0].floorplanDetails.hotspotsV2.Add(hp);
                        mergedSlideContainer.getFloorplanSlides()[0].addSlide(miniSlide);
                    }
                });
            });
        });

        // A folder named level_2 gives merged_level_2.json, which the second pass finds by its
        // merged_level substring.
        var levelJsonFile =
            new FileX(parentFolder, "merged_" + parentFolder.name + ".json");
        IO.saveToJsonFile(mergedSlideContainer, levelJsonFile);
    }
}
