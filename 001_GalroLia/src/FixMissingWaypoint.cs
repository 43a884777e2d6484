/*
 * Finds waypoints (floorplan hotspots) that exist in older saved versions of a project but not in
 * its live slide container, and copies them back. The constructor's Future task loads the live
 * container from res/currentLive.json and collects every .json file in the project folder as a
 * history source. The find button scans those sources and fills two shared dictionaries keyed by
 * floorplan slide id; only then is the copy button shown, which reads both dictionaries, so find
 * must run before copy. Copy and the time-travel merge both write the patched live container to
 * fixed2.json beside the live file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public class FixMissingWaypoint : UiScreen {

    private FileX baseVersion;
    /// <summary>
    /// Floorplan slide id to the first history file in which missing waypoints were found for it;
    /// filled by findMissingWaypoint and used by copyMissingWaypoints to reload that file.
    /// </summary>
    private Dictionary<long, FileX> sIdToFileMap;
    /// <summary>
    /// Floorplan slide id to the hotspots missing from the base, filled together with sIdToFileMap
    /// so every key here also has a file.
    /// </summary>
    private Dictionary<long, List<FloorplanItem>> sIdToMissingWpList;
    private SlideContainer baseSlideContainer;
    private List<Slide> fpSlides;
    private FileX targetProjectFolder;
    /// <summary>
    /// Holds file references only; each action parses them again when it runs.
    /// </summary>
    private List<FileX> slideContainersFromHistory;
    internal const string LIVE_VERSION_FILE = "currentLive.json";

    public FixMissingWaypoint(string rootFolder) {
        this.targetProjectFolder = new FileX(rootFolder);
        sIdToFileMap = new Dictionary<long, FileX>();
        sIdToMissingWpList = new Dictionary<long, List<FloorplanItem>>();
        var loader = new Future<bool>();
        loader.setTask(delegate {
            // The live version sits under the res child, so it is not among the top-level .json
            // files collected below.
            baseVersion = targetProjectFolder.getChild("res").getChild(LIVE_VERSION_FILE);

            ProgressScreen.showProgress("findMissingWP", 30, true, "Loading...", 30000);
            baseSlideContainer = baseVersion.loadJsonFile<SlideContainer>();
            ProgressScreen.showProgress("findMissingWP", 50, true, "Loading...", 30000);
            fpSlides = baseSlideContainer.getFloorplanSlides();
            ProgressScreen.showProgress("findMissingWP", 70, true, "Loading...", 30000);
            // An empty list keeps later lookups and loops over floorplan slides from failing when
            // the live version has none.
            if (fpSlides.isNullOrEmpty()) {
                fpSlides = new List<Slide>();
            }
            slideContainersFromHistory = new List<FileX>();

            // load slideContainers from each version history
            var jsonFiles = targetProjectFolder.getChildren().Where(x => x.extension == "json");
            jsonFiles.ForEach(selectedFile => {
                slideContainersFromHistory.Add(selectedFile);
            });

            ProgressScreen.showProgress("findMissingWP", 100, true, "Loading...", 30000);
            return true;

        });

        loader.startTask();
    }

    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
        GameObject container = f.newDefaultVerticalContainer(target);
        container.aEx_addChild(f.newActionbar(ui, "Merge Containers"));

        GameObject otherContainer = container.aEx_addChild(f.newVerticalPanel());
        // Queues one task per slide in sIdToMissingWpList, and once the last task finishes writes
        // the patched base to fixed2.json.
        var copyButton = otherContainer.aEx_addChild(f.newButton("COPY MISSING WP", delegate {
            var waypointListQueue = new TaskQueueV3<bool>();
            foreach (KeyValuePair<long, List<FloorplanItem>> wp in sIdToMissingWpList) {
                waypointListQueue.addTask(delegate {
                    bool copied = false;
                    // copyMissingWaypoints runs synchronously and calls the callback on both of
                    // its return paths, so the wait below ends as soon as that call returns.
                    copyMissingWaypoints(baseSlideContainer, sIdToFileMap, wp, delegate {
                        copied = true;
                    });
                    // wait till it's done!
                    while (!copied) {
                        System.Threading.Thread.Sleep(10);
                    }
                    return true;
                });
            }
            waypointListQueue.OnFinishedLastTask = delegate {
                baseVersion.parentDir.getChild("fixed2.json").saveToJsonFile(baseSlideContainer);
                Log.e("DONE Copying!");
            };

        }));
        // Hidden until findMissingWaypoint reports completion, because copying needs the
        // dictionaries that the find step fills.
        copyButton.aEx_SetActive(false);

        otherContainer.aEx_addChild(f.newButton("Find missing waypoints from version history", delegate {
            // Both actions need the live file and at least one history file; otherwise they only
            // log.
            if (!baseVersion.isNotNullAndExists() || slideContainersFromHistory.isNullOrEmpty()) {
                Log.e("Files are empty!");
                return;
            }
            findMissingWaypoint(baseSlideContainer, slideContainersFromHistory, fpSlides, sIdToFileMap, sIdToMissingWpList, delegate {
                // show copy button
                copyButton.aEx_SetActive(true);
            });
        }));

        otherContainer.aEx_addChild(f.newButton("Copy missing timetravel from version history", delegate {
            if (!baseVersion.isNotNullAndExists() || slideContainersFromHistory.isNullOrEmpty()) {
                Log.e("Files are empty!");
                return;
            }
            copyMissingTimeTravel(baseSlideContainer, slideContainersFromHistory);
        }));

        // Saves the in-memory base as it stands, including any changes that earlier actions made
        // to it.
        otherContainer.aEx_addChild(f.newButton("SAVE Base SlideContainer", delegate {
            baseVersion.parentDir.getChild("resaved-based.json").saveToJsonFile(baseSlideContainer);
        }));

        otherContainer.aEx_addChild(f.newButton("Open folder: " + targetProjectFolder.getFileName(), delegate {
            targetProjectFolder.openInExternalApp();
        }));

    }

    /// <summary>
    /// For every slide in every history version that also exists in the base, merges its
    /// slideNodesV2 tree into the base slide, then saves to fixed2.json.
    /// </summary>
    void copyMissingTimeTravel(SlideContainer baseSlideContainer, List<FileX> slideContainersFromHistory) {
        int counter = 0;

        Future<bool> copyInBackground = new Future<bool>();
        copyInBackground.setTask(delegate {
            for (int i = 0; i < slideContainersFromHistory.Count; i++) {
                SlideContainer foundSlideContainer = slideContainersFromHistory[i].loadJsonFile<SlideContainer>();
                // A null result means the file could not be read as a slide container, so it is
                // opened as a zip and its slides.json is read instead; if that fails too, the
                // version is skipped.
                if (foundSlideContainer == null) {
                    FileX selectedZip = ZipFileX.getAsZipFileIfPossible(slideContainersFromHistory[i]);
                    // load json file from zip
                    foundSlideContainer = selectedZip.getChild("slides.json").loadJsonFile<SlideContainer>();
                    if (foundSlideContainer == null) {
                        Log.e("sc is null!");
                        continue;
                    }
                }

                for (int k = 0; k < foundSlideContainer.slides.Count; k++) {
                    Slide foundSlide = foundSlideContainer.slides[k];
                    if (foundSlide != null) {
                        if (!foundSlide.slideNodesV2.isNullOrEmpty()) {
                            // Slides absent from the base are ignored; only the node trees of
                            // existing slides are extended.
                            Slide baseParentSlide = baseSlideContainer.getSlideForId(foundSlide.sId);
                            if (baseParentSlide != null) {
                                counter = addMissingSlideNode(counter, foundSlide, baseParentSlide);
                            }
                        }
                    }
                }//end for
            }


            baseVersion.parentDir.getChild("fixed2.json").saveToJsonFile(baseSlideContainer);
            return true;

        });

        copyInBackground.startTask();
    }

    /// <summary>
    /// Recursively adds the nodes of parentSlide that baseParentSlide lacks, matched by sId, and
    /// returns counter plus the number added. Example: history nodes A (child A1) and B against
    /// base nodes A: B is appended, A1 is compared against the base's own A and appended if
    /// missing, giving counter+2. If the base list is null, it is created with the first node, and
    /// later iterations take the else branch.
    /// </summary>
    private static int addMissingSlideNode(int counter, Slide parentSlide, Slide baseParentSlide) {
        for (int i = 0; i < parentSlide.slideNodesV2.Count; i++) {
            Slide nodeSlide = parentSlide.slideNodesV2[i];
            Slide baseNodeSlide = null;
            if (baseParentSlide.slideNodesV2 == null) {
                baseParentSlide.slideNodesV2 = new List<Slide>();
                baseParentSlide.slideNodesV2.Add(nodeSlide);
                counter++;
            } else {
                // An existing node is not replaced; the recursion descends into the base's own
                // copy of it.
                int indexOfBase = baseParentSlide.slideNodesV2.FindIndex(x => x.sId == nodeSlide.sId);
                if (indexOfBase < 0) {
                    baseParentSlide.slideNodesV2.Add(nodeSlide);
                    counter++;
                } else {
                    baseNodeSlide = baseParentSlide.slideNodesV2[indexOfBase];
                    counter = addMissingSlideNode(counter, nodeSlide, baseNodeSlide);
                }
            }
        }
        return counter;

    }

    /// <summary>
    /// Adds to the base floorplan slide wp.Key every hotspot of that slide in the recorded history
    /// file whose sId the base lacks, together with the history slide that has the same sId as the
    /// hotspot, appended to the base slide's slideNodesV2.
    /// </summary>
    private static void copyMissingWaypoints(SlideContainer baseSlideContainer, Dictionary<long, FileX> sIdToFileMap, KeyValuePair<long, List<FloorplanItem>> wp, System.Action onCopied) {

        Log.e("will copy: " + wp.Key);
        List<FloorplanItem> missingWaypoints = wp.Value;
        SlideContainer foundSlideContainer = sIdToFileMap[wp.Key].loadJsonFile<SlideContainer>();
        if (foundSlideContainer == null) {
            FileX selectedZip = ZipFileX.getAsZipFileIfPossible(sIdToFileMap[wp.Key]);
            // load json file from zip
            foundSlideContainer = selectedZip.getChild("slides.json").loadJsonFile<SlideContainer>();
            if (foundSlideContainer == null) {
                Log.e("sc is null!");
                // The callback runs even on failure, so the queued task waiting on it can finish.
                onCopied.InvokeIfNotNull();
                return;
            }
        }

        long floorplanSlideId = wp.Key;

        Slide parentSlide = foundSlideContainer.getSlideForId(floorplanSlideId);
        Slide baseversionSlide = baseSlideContainer.getSlideForId(floorplanSlideId);

        List<FloorplanItem> waypointListToBeCopied = new List<FloorplanItem>();
        // The missing list is rebuilt here by comparing sIds against the base, rather than taken
        // from wp.Value.
        parentSlide.floorplanDetails.hotspotsV2.ForEach(hp => {
            if (baseversionSlide.floorplanDetails.hotspotsV2.Where(x => x.sId == hp.sId).ToList().isNullOrEmpty()) {
                waypointListToBeCopied.Add(hp);
            }
        });

        Log.e("copying ... " + waypointListToBeCopied.Count + " slides to base slide:" + baseversionSlide);

        for (int i = 0; i < waypointListToBeCopied.Count; i++) {
            FloorplanItem hBox = waypointListToBeCopied[i];
            Slide baseslide = baseSlideContainer.getSlideForId(floorplanSlideId);

            if (!baseslide.floorplanDetails.hotspotsV2.Contains(hBox)) {
                baseslide.floorplanDetails.hotspotsV2.Add(hBox);
                Slide nodeSlide = foundSlideContainer.getSlideForId(hBox.sId);
                if (baseslide.slideNodesV2 == null) {
                    baseslide.slideNodesV2 = new List<Slide>();
                }
                // A null node list is created first, so the first copied node of a slide that had
                // none starts a new list.
                baseslide.slideNodesV2.Add(nodeSlide);
            }
        }


        onCopied.InvokeIfNotNull();
    }

    /// <summary>
    /// Queues one task per history file that compares its floorplan slides with the base ones in
    /// fpSlides, records missing hotspots in the two dictionaries, and calls onMergedDone after the
    /// last task.
    /// </summary>
    private static void findMissingWaypoint(SlideContainer baseSlideContainer, List<FileX> slideContainersFromHistory, List<Slide> fpSlides, Dictionary<long, FileX> sIdToFileMap, Dictionary<long, List<FloorplanItem>> sIdToMissingWpList, System.Action onMergedDone) {

        // Base hotspot count per floorplan slide id, used only for the count comparison logged
        // further down; Add throws if fpSlides holds two slides with the same sId.
        Dictionary<long, int> pairSlideIdWaypoint = new Dictionary<long, int>();
        foreach (var slide in fpSlides) {
            if (slide.floorplanDetails != null) {
                pairSlideIdWaypoint.Add(slide.sId, slide.floorplanDetails.hotspotsV2.Count());
            }
        }

        var counterQueue = new TaskQueueV3<bool>();
        for (int j = 0; j < slideContainersFromHistory.Count; j++) {
            FileX scFile = slideContainersFromHistory[j];
            // scFile is declared inside the loop, so each queued delegate captures its own file
            // instead of the shared loop index j.
            counterQueue.addTask(delegate {
                SlideContainer slideContainerFromHistory = scFile.loadJsonFile<SlideContainer>();

                if (slideContainerFromHistory == null) {
                    FileX selectedZip = ZipFileX.getAsZipFileIfPossible(scFile);
                    // load json file from zip
                    slideContainerFromHistory = selectedZip.getChild("slides.json").loadJsonFile<SlideContainer>();
                    if (slideContainerFromHistory == null) {
                        Log.e("slideContainerFromHistory is null!");
                        return true;
                    }
                }

                var floorPlanSlideScFromHistory = slideContainerFromHistory.getFloorplanSlides();
                if (floorPlanSlideScFromHistory.isNullOrEmpty()) {
                    floorPlanSlideScFromHistory = new List<Slide>();
                }
                floorPlanSlideScFromHistory.ForEach(floorplanSlide => {
                    // A deferred query; it is evaluated on each First() call below.
                    var floorplanSlideBaseVersion = fpSlides.Where(x => x.sId == floorplanSlide.sId);
                    if (floorplanSlide != null && floorplanSlide.floorplanDetails != null) {
                        // -1 marks a history floorplan slide that has no counterpart in the base,
                        // which skips the count comparison.
                        int wpCountFoundSlideInBase = -1;
                        if (pairSlideIdWaypoint.ContainsKey(floorplanSlide.sId)) {
                            wpCountFoundSlideInBase = pairSlideIdWaypoint[floorplanSlide.sId];
                            if (floorplanSlide.slideName != baseSlideContainer.getSlideForId(floorplanSlide.sId).slideName) {
                                Log.e("Found diff name: " + floorplanSlide.slideName + "<>" + baseSlideContainer.getSlideForId(floorplanSlide.sId).slideName + "\nsrcFile: " + scFile);
                            }
                        } else {
                            wpCountFoundSlideInBase = -1;
                            Log.e("missing id: " + floorplanSlide.sId + " " + floorplanSlide.slideName + ",wp: " + floorplanSlide.floorplanDetails.hotspotsV2.Count + ",from " + scFile);
                        }

                        // check missing waypoint
                        int counter = 0;
                        List<FloorplanItem> missingFP = new List<FloorplanItem>();
                        floorplanSlide.floorplanDetails.hotspotsV2.ForEach(h => {
                            try {
                                // First() throws when the base has no slide with this sId; the
                                // catch logs that and the hotspot is not counted.
                                if (floorplanSlideBaseVersion.First() != null && !floorplanSlideBaseVersion.First().floorplanDetails.hotspotsV2.Contains(h)) {
                                    Log.e("FOUND wp: " + h + ",on floorplan: " + floorplanSlide.slideName + ",in file:" + scFile + "\nNOT in base!");
                                    counter++;
                                    missingFP.Add(h);
                                }
                            } catch (Exception e) {
                                Log.e(e);
                            }
                        });
                        if (counter > 0) {
                            Log.e("FOUND " + counter + " MISSING wp in base! in file:" + scFile);
                            // The first history file that reports missing waypoints for a slide
                            // wins; later files with missing waypoints for the same slide are not
                            // recorded.
                            if (!sIdToFileMap.ContainsKey(floorplanSlide.sId)) {
                                sIdToFileMap.Add(floorplanSlide.sId, scFile);
                            }
                            if (!sIdToMissingWpList.ContainsKey(floorplanSlide.sId)) {
                                sIdToMissingWpList.Add(floorplanSlide.sId, missingFP);
                            }
                        }

                        // Only logs when the history version has more hotspots than the base;
                        // nothing is recorded from this check.
                        if (wpCountFoundSlideInBase != -1 && floorplanSlide.floorplanDetails.hotspotsV2.Count() > wpCountFoundSlideInBase) {
                            Log.e("FOUND sId: " + floorplanSlide.sId + ",name: " + floorplanSlide.slideName + ",in file:" + scFile + "\nwp: " + floorplanSlide.floorplanDetails.hotspotsV2.Count() + "<> wp in base: " + pairSlideIdWaypoint[floorplanSlide.sId]);
                        }
                    }
                });
                return true;
            });
        }
        counterQueue.OnFinishedLastTask = delegate {
            Log.e("DONE finding missing waypoint");
            onMergedDone.InvokeIfNotNull();
        };
    }
}
