using System;
using System.Collections.Generic;
using System.Linq;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using static RenraVo.SimpleUi.UI.ListUi.CrudListFactory;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using CoreUnityExtensionV2.CoreUnityExtensions;

/// <summary>
/// Offers a screen for a three-way merge of slides.json files. Three buttons each open a file
/// browser and store one pick: base, velvatro (the local side) or online. Each pick is taken from
/// inside a zip when possible and otherwise is the chosen file itself. MERGE needs all three picks:
/// it loads them, runs preProcessContainersForMerge and then SlideContainerMergeable.merge. Without
/// conflicts it saves right away; with conflicts, saving waits until MergeConflictUIV2 completes.
/// The output name contains a node count from getSphereSum.
/// </summary>
public class PickJsonsToMerge : UiScreen {
	
	private const string webJson = "web.json";
	private const string baseSlideJson = "base.json";
	private const string velvatroJson = "velvatro.json";
	private long projId;
	private FileX targetProjectFolder;
	/// <summary>
	/// Passed to MergeConflictUIV2 as it stands. After each finished merge it is replaced by a new
	/// Project holding the merged container.
	/// </summary>
	private Project localProject;
	private FileX baseVersion;
	private FileX velvatroVersion;
	private FileX onlineVersion;

	public PickJsonsToMerge(String rootFolder)
	{
		MainThread.getInstance();
		targetProjectFolder = new FileX(rootFolder);
		localProject = new Project();
	}

	public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {


		GameObject root = f.newDefaultVerticalContainer(target);

		root.aEx_addChild(f.newActionbar(ui, "Json merge helper", TextAnchor.MiddleLeft));

		GameObject container = root.aEx_addChild(f.newVerticalPanel(3.0f, 24));
      // The same config and the single-entry type set "json" are shared by all three file browsers
      // below.
      CrudListConfig config = new CrudListConfig(false, false, false);
      HashSet<string> types = new HashSet<string>();
      types.Add("json");


      container.aEx_addChild(f.newButton("Download json", (a) => {
            ui.show(new ListHistoryJsonUI(targetProjectFolder.path));
      }));
       container.aEx_addChild(f.newButton("add base version", (a) => {
         ui.show(new FileBrowserUiV2<FileXitem>(new FileXitem(targetProjectFolder), config, types, (sui, selectedItems) => {
            
            // With zero or several items selected, nothing is stored and the screen stays open.
            if (selectedItems.Count() == 1) {
               FileX selectedEntry = (FileX) selectedItems.First().first;
               //check whether we got a zip and search for slides.json inside
               
               FileX zipfile = ZipFileX.getAsZipFileIfPossible(selectedEntry);

               baseVersion = zipfile.getChild("slides.json");
               // If the zip yields no existing slides.json, the selected entry itself becomes the
               // base version.
               if (!baseVersion.isNotNullAndExists()) {
                  //possible that the json is not in a zip, but just took a file, not well supported though ...
                  baseVersion = selectedEntry;
               }
               ui.cancelAndCloseScreen();
            }
            return true;
         }));
      }));
      
      
      // Same pick logic as the base button, stored as the velvatro (local) side of the merge.
      container.aEx_addChild(f.newButton("add velvatro version", (a) => {
               ui.show(new FileBrowserUiV2<FileXitem>(new FileXitem(targetProjectFolder), config, types, (sui, selectedItems) => {
            if (selectedItems.Count() == 1) {
               FileX selectedEntry = (FileX) selectedItems.First().first;
               //check whether we got a zip and search for slides.json inside
               FileX zipFile = ZipFileX.getAsZipFileIfPossible(selectedEntry);

               velvatroVersion = zipFile.getChild("slides.json");
               if (!velvatroVersion.isNotNullAndExists()) {
                  //possible that the json is not in a zip, but just took a file, not well supported though ...
                  velvatroVersion = selectedEntry;
               }
               ui.cancelAndCloseScreen();
            }
            return true;
         }));
      }));



      // Same pick logic again, stored as the online side.
      container.aEx_addChild(f.newButton("add online version", (a) => {
              ui.show(new FileBrowserUiV2<FileXitem>(new FileXitem(targetProjectFolder), config, types, (sui, selectedItems) => {
            if (selectedItems.Count() == 1) {
               FileX selectedEntry = (FileX) selectedItems.First().first;
               //check whether we got a zip and search for slides.json inside
               FileX zip = ZipFileX.getAsZipFileIfPossible(selectedEntry);

               onlineVersion = zip.getChild("slides.json");
               if (!onlineVersion.isNotNullAndExists()) {
                  //possible that the json is not in a zip, but just took a file, not well supported though ...
                  onlineVersion = selectedEntry;
               }
               ui.cancelAndCloseScreen();
            }
            return true;
         }));
      }));

      container.aEx_addChild(f.newButton("MERGE", (a) => {

            // All three picks must exist on disk before anything is loaded.
            if (!baseVersion.isNotNullAndExists() || !velvatroVersion.isNotNullAndExists() || !onlineVersion.isNotNullAndExists()) {
               Debug.LogError("Can't do merge! can't find slides.json");
               return;
            }

            SlideContainer localSlideContainer = velvatroVersion.loadJsonFile<SlideContainer>();
            SlideContainer baseSlideContainer = baseVersion.loadJsonFile<SlideContainer>();
            SlideContainer onlineSlideContainer = onlineVersion.loadJsonFile<SlideContainer>();

            if (localSlideContainer == null || baseSlideContainer == null || onlineSlideContainer == null) {
               Debug.LogError("Can't do merge! can't load slide container");
               return;
            }
            
            MergeManager mergeManager = new MergeManager();
            
            // The merge itself continues only inside the callback, after preprocessing finishes.
            baseSlideContainer.preProcessContainersForMerge(localSlideContainer, onlineSlideContainer, mergeManager, delegate() {
               SlideContainerMergeable mscl = new SlideContainerMergeable(localSlideContainer);
               SlideContainerMergeable msbase = new SlideContainerMergeable(baseSlideContainer);
               SlideContainerMergeable mson = new SlideContainerMergeable(onlineSlideContainer);

               if (!msbase.merge(mscl, mson, mergeManager)) {
                  Debug.LogError("The server reported a merge confl. but the slideContainer merge said that no merge was needed");
               }
               // In the conflict branch, saving is deferred to the conflict UI's completion
               // callback, and that file name has no millisecond suffix.
               if (mergeManager.hasMergeConflicts()) {
                  LastEditor lastEditor = new LastEditor();
                  lastEditor.name = "Test last editor";

                  SimpleUiScreen.getOrAddScreen("MergeUi")
                     .show(new MergeConflictUIV2(localProject, mergeManager, lastEditor, delegate() {
                        baseSlideContainer = msbase.finalizeSCMerge();
                        localProject = new Project();
                        localProject.setSlideContainer(baseSlideContainer);

                        int lastSlidePosAndSphereSum = this.getSphereSum(baseSlideContainer);

                        IO.saveToJsonFile(baseSlideContainer, new FileX(targetProjectFolder,
                           "merged_slides_" + lastSlidePosAndSphereSum + ".json"));
                     }));


               } else {
                  baseSlideContainer = msbase.finalizeSCMerge();
                  localProject = new Project();
                  localProject.setSlideContainer(baseSlideContainer);


                  // This is only the millisecond part of the current time, 0 to 999. For example,
                  // a count of 12 at 457 ms gives merged_slides_12_457.json.
                  int nowMillisecond = System.DateTime.Now.Millisecond;
                  int lastSlidePosAndSphereSum = this.getSphereSum(baseSlideContainer);

                  IO.saveToJsonFile(baseSlideContainer, new FileX(targetProjectFolder,
                     "merged_slides_" + lastSlidePosAndSphereSum + "_" + nowMillisecond + ".json"));
               }

               return;
            });
      }));
      // The button label shows the folder name, and pressing it opens that folder with
      // ShareHelper.
      container.aEx_addChild(f.newButton("Open folder: " + targetProjectFolder.name, (a) => {
            ShareHelper.openFile(targetProjectFolder);
      }));
	}

   /// <summary>
   /// Counts only floorplan slides that have nodes. It adds the recursive count and then the direct
   /// node count again. For example, a floorplan with 3 leaf nodes gives 3 from
   /// getSphereSumInChildren plus 3, which is 6.
   /// </summary>
   private int getSphereSum(SlideContainer sc) {
      int num = 0;
      if (sc.slides.isNullOrEmpty()) return num;
      for (int i = 0; i < sc.slides.Count; i++) {
         Slide slide = sc.slides[i];

         if (slide.isFloorplanSlide() && !slide.slideNodesV2.isNullOrEmpty()) {
            num += this.getSphereSumInChildren(slide);
            num += slide.slideNodesV2.Count;
         }
      }

      return num;
   }

   /// <summary>
   /// Returns the node count of this slide plus, recursively, the counts of all descendants. For
   /// example, 2 nodes where the first has 1 leaf child gives 2 + 1 = 3.
   /// </summary>
   private int getSphereSumInChildren(Slide parentSlide) {
      if (parentSlide.slideNodesV2.isNullOrEmpty()) return 0;
      int num = parentSlide.slideNodesV2.Count;
      for (int i = 0; i < parentSlide.slideNodesV2.Count; i++) {
         Slide slide = parentSlide.slideNodesV2[i];
         num += this.getSphereSumInChildren(slide);
      }

      return num;
   }
}
