/*
 * A small repair tool for sliced cube-map markers, shown as a four-button screen on the shared
 * "MainScreen". The buttons are meant to run in order: (1) loads a slide container, (2) walks it
 * and collects slides whose two slice packs are missing sources or hold null URLs, (3) rebuilds
 * the broken pack as six local files downloaded from the other pack's URLs and saves the
 * container, (4) uploads the chosen packs and writes the results. State passes between the steps
 * through the slideContainer field and the brokenMarker list captured by the button closures.
 * Pressing a later button before an earlier one leaves slideContainer null or the list empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using GalroLia;
using GalroLia.TestScripts.Util;
using SimpleUi.Ui;
using SimpleUi.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Model;
using RenraVo.SimpleUi.UI.Core;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.UI.ListUi.Config;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using Newtonsoft.Json;
using Task = System.Threading.Tasks.Task;

/// <summary>
/// Entry component: on enable it wraps rootFolder in FixCubMapSlicesUtil and shows it on the shared
/// main screen.
/// </summary>
public class FixCubeMapSlices : MonoBehaviour
{
    public string rootFolder = "D:/holos/ARMOB-3623";
  
    private void OnEnable()
    {
        
        var f = new FixCubMapSlicesUtil(rootFolder);
        getMainScreen().show(f);
    }


    /// <summary>
    /// Gets or creates the singleton GameObject "MainScreen" and its SimpleUiScreen component, so
    /// every caller shows screens on the same instance.
    /// </summary>
    public static SimpleUiScreen getMainScreen()
    {
        var go = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
        return go.aEx_GetOrAddComponent<SimpleUiScreen>();
    }
}

public class FixCubMapSlicesUtil : UiScreen
{
    /// <summary>
    /// Root folder for browsing in step 1, and the folder where steps 3 and 4 write their JSON
    /// files and temporary downloads.
    /// </summary>
    private FileX targetProjectFolder;
    private FileX slideContainerJson;
    /// <summary>
    /// Stays null until step 1 loads a file; steps 2, 3 and 4 all read it.
    /// </summary>
    private SlideContainer slideContainer;

    public FixCubMapSlicesUtil(string rootFolder)
    {
        MainThread mainThread = MainThread.getInstance();

        targetProjectFolder = new FileX(rootFolder, true);
    }

    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
    {
        var container = f.newDefaultVerticalContainer(target);
        container.aEx_addChild(f.newActionbar(ui, "Fixing Cube Map Slices", TextAnchor.MiddleLeft));

      
        var vp = container.aEx_addChild(f.newVerticalPanel(3f, 24));

        // Step 1 opens a file browser rooted at targetProjectFolder and limited to the "json"
        // extension set.
        vp.aEx_addChild(f.newButton("(1) Load slide container", (v) => { 
            var tmpCfg = new CrudListFactory.CrudListConfig(false, false, false);
            HashSet<string> sh = new HashSet<string>();
            sh.Add("json");
            ui.show(new FileBrowserUiV2<FileXitem>(
                new FileXitem(targetProjectFolder) , 
                tmpCfg, sh, 
                (innerUi,selecteditems) => {
               // Nothing is loaded unless exactly one item is selected; the callback still returns
               // true either way.
               if(selecteditems.Count() == 1)
                {
                        FileX fsJson = (FileX)selecteditems.First().first;
                        // The selection is first treated as a possible zip that contains
                        // slides.json. If that child does not exist, the selected file itself is
                        // loaded. Picking a plain "export.json" therefore loads export.json
                        // directly.
                        FileX tmp = fsJson.getAsZipFileIfPossible();
                        slideContainerJson = tmp.getChild("slides.json");
                        if (!slideContainerJson.isNotNullAndExists()) {
                            slideContainerJson = fsJson;
                        }
                       
                        slideContainer = slideContainerJson.loadJsonFile<SlideContainer>();
                        // The browser screen is closed only after the container has been
                        // deserialized into the field.
                        ui.cancelAndCloseScreen();
                    }
                
                return true;
            }));
        }));

        // Shared by the closures of steps 2, 3 and 4, so the slides collected in step 2 are the
        // ones fixed and uploaded later.
        List<Slide> brokenMarker = new List<Slide>();
        vp.aEx_addChild(f.newButton("(2) Collect broken cube maps", _ => {
            // Cleared first, so pressing step 2 twice does not add the same slides twice.
            brokenMarker.Clear();
            VisitorSlideContainerWalker.visit(slideContainer, el =>
            {
               
                // Only Slide elements with a markerV3 of type "TYPE_SLICED_CUBE" are tested; every
                // other element is passed over.
                if (el is Slide)
                {
                    Slide slide = el as Slide;
                    if (slide.markerV3 != null)
                    {
                        MarkerV3 markerV3 = slide.markerV3;
                        if (markerV3.type == "TYPE_SLICED_CUBE") {

                        
                            if (markerHasInvalidSlice(markerV3)) {
                                brokenMarker.Add(slide);
     
                            }
                        
                        }
                    
                    }
                }

                return true;

            },true);

            Log.e("## broken Marker found=" + brokenMarker.Count);
            SimpleUi.UI.Toast.show("## broken Marker found=" + brokenMarker.Count);
        }));

        vp.aEx_addChild(f.newButton("(3) Fix broken cube maps", _ =>
        {
            Log.e("## broken Marker to fix =" + brokenMarker.Count);
            // An empty list stops here, before anything is downloaded or saved.
            if (brokenMarker.isNullOrEmpty()) { return; }
                fixBrokenCubeMapMarker(brokenMarker);

            // The container is saved right after fixBrokenCubeMapMarker has swapped in the new
            // slice packs and queued their downloads. The downloads report completion separately
            // through the toast set inside that method.
            FileX fslice = targetProjectFolder
                .getChild("slicesDownloaded.json", true);

            fslice.saveToJsonFile( slideContainer);
            targetProjectFolder.openInExternalApp();

        }));

        vp.aEx_addChild(f.newButton("(4) Upload broken cube maps", _ => {
            Log.e("## broken Marker to fix =" + brokenMarker.Count);
            if (brokenMarker.isNullOrEmpty()) { return; }

            // Upload tasks go through HoloUploadHelper's upload scheduler.
            TaskQueueV3<bool> uploadQueue = new TaskQueueV3<bool>(HoloUploadHelper.instance(true).getUploadTaskScheduler());

            for (int i = 0; i < brokenMarker.Count; i++)
            {
                // Slice 0 is uploaded unless slice 1 has local sources. After fixSlice1 has filled
                // slices[1].localSources with six files, slice 1 is uploaded. Index 1 exists
                // because markerHasInvalidSlice only accepts markers with exactly two slices.
                SlicePack toUpload = brokenMarker[i].markerV3.slices[0];
                if (!brokenMarker[i].markerV3.slices[1].localSources.isNullOrEmpty())
                {
                    toUpload = brokenMarker[i].markerV3.slices[1];
                }

                // Each marker gets its own fresh asset collection for addUploadTasksIfNeeded.
                ICollection<HoloUpload.ServerAsset> serverAssetCollection = new List<HoloUpload.ServerAsset>();
                HoloUploadLogicV2.addUploadTasksIfNeeded(toUpload, uploadQueue, serverAssetCollection);
            }

            // When the last upload task finishes, the work moves back to the main thread. There
            // each collected marker is written back into the container slide with the same sId,
            // and both result files are saved.
            uploadQueue.OnFinishedLastTask = () => {
                MainThread.InvokeAsync(() =>
                {

                    for (int i = 0; i < brokenMarker.Count; i++)
                    {
                        long id = brokenMarker[i].sId;
                        Slide currSlide = slideContainer.getSlideForId(id);
                        currSlide.markerV3 = brokenMarker[i].markerV3;

                    }

                    // slicesUploaded.json holds only the collected slides; the second file holds
                    // the whole updated container.
                    targetProjectFolder.getChild("slicesUploaded.json", true).saveToJsonFile(brokenMarker);
                    targetProjectFolder.getChild("slicesUploaded_slideContainer.json", true).saveToJsonFile(slideContainer);
                    targetProjectFolder.openInExternalApp();
                });
            };
            
        }));

    }
        



    /// <summary>
    /// Decides for each collected slide which of its two slice packs to rebuild, and queues the
    /// downloads into tempDownload/&lt;sId&gt;; for sId 42 that is tempDownload/42. Slice 1 is
    /// checked first: if slice 0 has sources and slice 1 is empty or holds a null, slice 1 is
    /// rebuilt from slice 0, even when slice 0 holds nulls too. Otherwise slice 0 is rebuilt when
    /// slice 1 has sources and slice 0 is empty or holds a null. If both packs are empty, neither
    /// is rebuilt.
    /// </summary>
    private void fixBrokenCubeMapMarker(List<Slide> brokenMarker)
    {
        if (brokenMarker.isNullOrEmpty()) {
            SimpleUi.UI.Toast.show("Nothing to fix, the list is empty!", 3);
            return; }

        // The temporary folder is created before any marker subfolder is used as a download
        // target.
        FileX tempDownload = targetProjectFolder.getChild("tempDownload");
        tempDownload.createDir();
        var downloadQueue = new TaskQueueV3<bool>(HoloUploadHelper.instance(true).getDownloadTaskScheduler());
        for (int i = 0; i < brokenMarker.Count; i++)
        {
            MarkerV3 markerV3 = brokenMarker[i].markerV3;
            FileX markerFolder = tempDownload.getChild(brokenMarker[i].sId.ToString());

            // Markers without exactly two slices are left untouched.
            if (markerV3.slices.Count != 2) { continue; }

            if (!markerV3.slices[0].sources.isNullOrEmpty() && 
                (markerV3.slices[1].sources.isNullOrEmpty() 
                 || hasNullEntry(markerV3.slices[1].sources)))
            {
                fixSlice1(downloadQueue, markerV3, markerFolder);
                continue;
            }

            if (!markerV3.slices[1].sources.isNullOrEmpty()
                && (markerV3.slices[0].sources.isNullOrEmpty() || hasNullEntry(markerV3.slices[0].sources)))
            {
                fixSlice0(downloadQueue, markerV3, markerFolder);
                continue;
            }

        }

        // Set after all tasks are queued, to show a toast once the download queue empties.
        downloadQueue.OnFinishedLastTask = () =>
            SimpleUi.UI.Toast.show("Done downloading slices!", 16);
    }

    /// <summary>
    /// Replaces slice 0 with a new 6x1 pack. Its localSources are the six files marker_0_1 to
    /// marker_0_6 in markerFolder, and only dimX, dimY and localSources are set here. One download
    /// is then queued for each URL of slice 1, each into the local file at the same index:
    /// slices[1].sources[2] lands in marker_0_3. Slice 1 must therefore have at most six sources.
    /// </summary>
    private static void fixSlice0(TaskQueueV3<bool> downloadQueue, MarkerV3 marker, FileX markerFolder)
    {


        var dim0 = new SlicePack();
        dim0.dimX = 6;
        dim0.dimY = 1;
        dim0.localSources = new List<FileX>();
        FileX sFileX = markerFolder.getChild("marker_0_1");
        FileX sFileX2 = markerFolder.getChild("marker_0_2");
        FileX soFileX3 = markerFolder.getChild("marker_0_3");
        FileX soFileX4 = markerFolder.getChild("marker_0_4");
        FileX soFileX5 = markerFolder.getChild("marker_0_5");
        FileX soFileX6 = markerFolder.getChild("marker_0_6");
        dim0.localSources.Add(sFileX);
        dim0.localSources.Add(sFileX2);
        dim0.localSources.Add(soFileX3);
        dim0.localSources.Add(soFileX4);
        dim0.localSources.Add(soFileX5);
        dim0.localSources.Add(soFileX6);
        marker.slices[0] = dim0;
        List<System.Threading.Tasks.Task<bool>> tl = new List<System.Threading.Tasks.Task<bool>>();
        for (int i = 0; i < marker.slices[1].sources.Count; i++)
        {
            string url = marker.slices[1].sources[i];
            string completeUrl = LoadProjectExtension.getCompleteUrl(url);

            tl.Add(downloadQueue.addTask(addDownloadSliceTask(dim0.localSources[i], completeUrl)));
        }

        // The join task that logs the marker name is added only if at least one download was
        // queued.
        if (!tl.isNullOrEmpty())
        {
            downloadQueue.addTaskWhenAllTasksDone(tl, () =>
            {
                Log.e("Done downloading slices for marker= " + marker.name);
                return true;
            });
        }

    }

    /// <summary>
    /// Mirror of fixSlice0: it rebuilds slice 1 as the same six marker_0_* files and fills them
    /// from slice 0's URLs, index by index, so slice 0 must have at most six sources.
    /// </summary>
    private static void fixSlice1(TaskQueueV3<bool> downloadQueue, MarkerV3 marker, FileX markerFolder)
    {


        var dim0 = new SlicePack();
        dim0.dimX = 6;
        dim0.dimY = 1;

            dim0.localSources = new List<FileX>();
            FileX sFileX = markerFolder.getChild("marker_0_1");
            FileX sFileX2 = markerFolder.getChild("marker_0_2");
            FileX soFileX3 = markerFolder.getChild("marker_0_3");
            FileX soFileX4 = markerFolder.getChild("marker_0_4");
            FileX soFileX5 = markerFolder.getChild("marker_0_5");
            FileX soFileX6 = markerFolder.getChild("marker_0_6");
            dim0.localSources.Add(sFileX);
            dim0.localSources.Add(sFileX2);
            dim0.localSources.Add(soFileX3);
            dim0.localSources.Add(soFileX4);
            dim0.localSources.Add(soFileX5);
            dim0.localSources.Add(soFileX6);
            marker.slices[1] = dim0;

            List<System.Threading.Tasks.Task<bool>> tl = new List<System.Threading.Tasks.Task<bool>>();
            for (int i = 0; i < marker.slices[0].sources.Count; i++)
            {
                string url = marker.slices[0].sources[i];
                string completeUrl = LoadProjectExtension.getCompleteUrl(url);

                tl.Add(downloadQueue.addTask(addDownloadSliceTask(dim0.localSources[i], completeUrl)));
            }

            if (!tl.isNullOrEmpty())
            {
                downloadQueue.addTaskWhenAllTasksDone(tl, () =>
                {
                    Log.e("Done downloading slices for marker= " + marker.name);
                    return true;
                });
            }

    }


    /// <summary>
    /// Returns a task body for the queue. When run, it starts an asynchronous download of sliceUrl
    /// into sliceFile, then polls every 10 ms on the running thread until the callback sets
    /// downloadDone. It returns true only if the downloaded file exists. On failure it logs the URL
    /// and passes an exception to onError when one is given.
    /// </summary>
    private static Func<bool> addDownloadSliceTask(FileX sliceFile, string sliceUrl, Action<Exception> onError = null)
    {
        return () =>
        {
            bool downloadDone = false;
            bool downloadOk = false;
            DateTime t = DateTime.UtcNow;
            sliceFile.downloadFileAsync(sliceUrl, true, downloadedFile =>
            {
                if (!downloadedFile.isNotNullAndExists())
                {
                    Log.e("failed downloading slice " + sliceUrl);
                    onError?.Invoke(new Exception("failed downloading file"));
                }
                else
                {
                    downloadOk = true;
                }

                // Set last in both branches, so downloadOk is already final when the wait loop
                // sees the flag.
                downloadDone = true;
            },60);
            
            while (!downloadDone)
            {
                System.Threading.Thread.Sleep(10);
            }


            return downloadOk;
        };
    }


    /// <summary>
    /// Returns false for a null marker, a marker without slices, or any slice count other than two.
    /// Otherwise it returns true when either pack's sources are empty or contain a null. Example:
    /// ["a", null] with ["b"] returns true, and ["a"] with ["b"] returns false. Two empty packs
    /// also return true, so such slides are collected in step 2 even though fixBrokenCubeMapMarker
    /// rebuilds neither pack.
    /// </summary>
    private bool markerHasInvalidSlice(MarkerV3 m)
    {
        if (m == null || m.slices.isNullOrEmpty() || m.slices.Count != 2)
        {
            return false;
        }
          //if first slice has empty sources and not the second
          if ((m.slices[0].sources.isNullOrEmpty() && (!m.slices[1].sources.isNullOrEmpty())))
          {
              return true;
          }

          if ((m.slices[1].sources.isNullOrEmpty() && (!m.slices[0].sources.isNullOrEmpty())))
          {
              return true;
          }


          //at least one slice is broken
          if (m.slices[0].sources.isNullOrEmpty() || hasNullEntry(m.slices[0].sources))
          {
              return true;
          }

          if ( m.slices[1].sources.isNullOrEmpty() || hasNullEntry(m.slices[1].sources))
          {
              return true;
          }

          
          return false;
    }

    /// <summary>
    /// Null or empty lists count as having no null entry; callers test emptiness separately.
    /// </summary>
    private bool hasNullEntry(List<string> sources)
    {
        if (sources.isNullOrEmpty()) { return false; }
        return sources.Contains(null);
    }
}
