/*
 * Builds a maintenance menu of one-off repair and export tools for slide-container JSON files and
 * holo zip archives found under a configurable root folder. When the MonoBehaviour is enabled it
 * shows a MenuToFix on the shared main screen. MenuToFix lays out one button per tool. Most
 * buttons open a file browser limited to json files, take the first selected file, load it as a
 * SlideContainer, and then either change it in place or gather data from it. Results are written
 * as new files beside the source, and the folder is then opened in an external app. The other
 * buttons hand the root folder path to separate tool screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleUi.UI;
using ZentaFen;
using UcHoloplayer;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcHoloplayer.Util;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public class MainScreenToFix : MonoBehaviour {

	/// <summary>
	/// Default root folder for every tool. It is public, so it can be changed per instance, and it
	/// is read each time OnEnable builds a new menu.
	/// </summary>
	public string rootFolder = "D:/holos";

	/// <summary>
	/// Runs on every enable, and each run shows a fresh MenuToFix built from the current rootFolder
	/// value. Changing the field only takes effect at the next enable.
	/// </summary>
	private void OnEnable() {
		getMainScreen().show(new MenuToFix(rootFolder),false);
	}

	/// <summary>
	/// Static accessor, so the nested menu and other screens can reach the same SimpleUiScreen
	/// through the get-or-add helpers, keyed by the "MainScreen" name.
	/// </summary>
	public static SimpleUiScreen getMainScreen() {
		GameObject o = "MainScreen".aEx_GetOrAddGOSingleton();
		return o.aEx_GetOrAddComponent<SimpleUiScreen>();
	}


    /// <summary>
    /// The menu screen itself. It holds only the root folder, and every button callback reads from
    /// or writes next to that folder or the file the user picks.
    /// </summary>
    private class MenuToFix : UiScreen {
        /// <summary>
        /// Wrapped once in the constructor. Buttons use both the FileX itself and its path string,
        /// depending on what each target screen accepts.
        /// </summary>
        private FileX rootFolder;

        public MenuToFix(string rootFolder) {
            this.rootFolder = new FileX(rootFolder);
        }

        /// <summary>
        /// Builds the view: a vertical container with an action bar on top and a panel below it,
        /// with every tool button added in order. Nothing runs until a button is pressed.
        /// </summary>
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            GameObject container = f.newDefaultVerticalContainer(target);
            container.aEx_addChild(f.newActionbar(ui, "Options To Fix"), false);

            GameObject mainView = container.aEx_addChild(f.newVerticalPanel());

            mainView.aEx_addChild(f.newTextCaption("Root folder: " + rootFolder, alignment: TextAnchor.MiddleCenter), false);
            // The first MERGE button passes the FileX, while the picker variant further down
            // passes only the path string.
            mainView.aEx_addChild(f.newButton("MERGE", delegate (GameObject a) {
                ui.show(
                    new ManualMerge(rootFolder));
            }), false);
            mainView.aEx_addChild(f.newButton("MERGE with a picker", delegate (GameObject a) {
                ui.show(
                    new PickJsonsToMerge(rootFolder.path));
            }), false);
            // Batch variant of the 2.5 post-processing. It walks every direct child of the root
            // folder, skips any child that cannot be opened as a zip, and queues one task per
            // archive.
            mainView.aEx_addChild(f.newButton("Post process 2.5 slides.json (FOLDER!)", delegate (GameObject a) {
                CrudListFactory.CrudListConfig config = new CrudListFactory.CrudListConfig(mayBrowse: false, mayCreateNewFolder: false, mayCreateNewFile: false);
                HashSet<string> fileExtensions = new HashSet<string> {"json"};
                TaskQueueV3<bool> tq = new TaskQueueV3<bool>(5);
                for (int i = 0; i < rootFolder.getChildren().Count; i++)
                {
                    FileX t = rootFolder.getChildren()[i];
                    // The as-cast yields null for anything that is not a ZipFileX, and the
                    // continue then skips that child.
                    ZipFileX zip = ZipFileX.getAsZipFileIfPossible(t) as ZipFileX;
                    if (zip == null)
                        continue;
                    // slides.json is read here, on the calling thread, before the task is queued.
                    // Only the download and processing run inside the queue.
                    SlideContainer sc = zip.getChild("slides.json").loadJsonFile<SlideContainer>();
                    // Because zip and sc are declared inside the loop body, each lambda captures
                    // its own archive and container instead of the last ones.
                    tq.addTask(() =>
                    {
                        // Turns the callback-based helper into a blocking task. The flag is set by
                        // the completion callback, and the loop polls it every 10 ms so the task
                        // returns true only after processing has finished.
                        bool done = false;
                        SlideSplittingHelper.downloadAndLoad25SlideContainer(zip, sc, () => done = true);
                        while (!done)
                        {
                            System.Threading.Thread.Sleep(10);
                        }
                        return true;
                    });
                }
                // Logs once the queue reports that its last task has finished.
                tq.OnFinishedLastTask = delegate {
                    Log.e("Done!!!");
                };
            }), false);
            mainView.aEx_addChild(f.newButton("Post process 2.5 slides.json", delegate (GameObject a) {
                CrudListFactory.CrudListConfig config = new CrudListFactory.CrudListConfig(mayBrowse: false, mayCreateNewFolder: false, mayCreateNewFile: false);
                HashSet<string> fileExtensions = new HashSet<string> {"json"};
				ui.show(new FileBrowserUiV2<FileXitem>(new FileXitem(rootFolder,false), config, fileExtensions,
				    delegate(SimpleUiScreen sui, IEnumerable<Pair<IFileItem, bool>> selectedItems) {
				    	FileX f2 = (FileX)selectedItems.First().first;
				    	ZipFileX zip = ZipFileX.getAsZipFileIfPossible(f2) as ZipFileX;
					    SlideContainer sc = zip.getChild("slides.json").loadJsonFile<SlideContainer>();
				    	// Single-archive variant. The helper is called without a completion
				    	// callback, and the screen closes right after the call returns.
				    	SlideSplittingHelper.downloadAndLoad25SlideContainer(zip,sc);
				        sui.saveAndCloseScreen();
				        return true;
				    }));
            }), false);
            // Same processing for a plain json file instead of a .holo archive. The result goes to
            // a new sibling file, and the source stays untouched.
            mainView.aEx_addChild(f.newButton("Post process 2.5 slides.json (.json not .holo)", delegate (GameObject a) {
                CrudListFactory.CrudListConfig config = new CrudListFactory.CrudListConfig(mayBrowse: false, mayCreateNewFolder: false, mayCreateNewFile: false);
                HashSet<string> fileExtensions = new HashSet<string> {"json"};
                ui.show(new FileBrowserUiV2<FileXitem>(new FileXitem(rootFolder,false), config, fileExtensions,
				    delegate(SimpleUiScreen sui, IEnumerable<Pair<IFileItem, bool>> selectedItems) {
				    	FileX selectedFile = (FileX)selectedItems.First().first;
					    SlideContainer sc = selectedFile.loadJsonFile<SlideContainer>();
					    // The save runs inside the completion callback, so it happens only after
					    // the helper signals completion. For example, tour.json is saved as
					    // tour_processed.json in the same folder.
					    SlideSplittingHelper.downloadAndLoad25SlideContainer(selectedFile,sc, delegate {
						    selectedFile.parentDir.getChild(selectedFile.GetFileNameWithoutExtension() + "_processed.json")
							    .saveToJsonFile(sc);
					    });
				        // The browser closes at once and does not wait for the save callback
				        // above.
				        sui.saveAndCloseScreen();
				        return true;
				    }));
            }), false);
            mainView.aEx_addChild(f.newButton("Finding Waypoints from History", delegate (GameObject a) {
                // res is created first, so the user can be pointed at an existing folder when
                // currentLive.json is missing.
                if (!rootFolder.getChild("res").isNotNullAndExists()) {
                    rootFolder.getChild("res").createDir();
                }
                if (rootFolder.getChild("res").getChild("currentLive.json").isNotNullAndExists()) {
					// The progress screen is raised before the waypoint tool is shown, using the
					// "findMissingWP" key.
					ProgressScreen.showProgress("findMissingWP");
					ui.show(new FixMissingWaypoint(rootFolder.path));
				} else {
                    Toast.show("Please put currentLive.json in this folder: " + rootFolder.getChild("res"));
                }
            }), false);
            mainView.aEx_addChild(f.newButton("Download holos from History", delegate (GameObject a) {
                // The history download tool is opened only when history.json sits directly in the
                // root folder. Otherwise the toast names the folder it expects.
                if (rootFolder.getChild("history.json").isNotNullAndExists()) {
					ui.show(new ListHistoryJsonUI(rootFolder.path));
				} else {
                    Toast.show("Please put history.json in this folder: " + rootFolder);
                }
            }), false);
	        mainView.aEx_addChild(f.newButton("Re-saved slideContainer", delegate (GameObject a) {
		        CrudListFactory.CrudListConfig config =new CrudListFactory.CrudListConfig(mayBrowse:false,mayCreateNewFolder:false,mayCreateNewFile:false);
		        HashSet<string> fileExtensions = new HashSet<string> {"json"};
		        ui.show(new FileBrowserUiV2<FileXitem>( new FileXitem(rootFolder,false), config, fileExtensions,
		            delegate(SimpleUiScreen sui, IEnumerable<Pair<IFileItem, bool>> selectedItems) {
			            // Loads the file and writes it straight back through the serializer under
			            // a new name. The output name is getFileName() with "-resaved.json"
			            // appended, so the source is never overwritten.
			            FileX file = (FileX) selectedItems.First().first;
			            SlideContainer c = file.loadJsonFile<SlideContainer>();
			            file.parentDir.getChild(file.getFileName()+"-resaved.json").saveToJsonFile(c);
			            file.parentDir.openInExternalApp();
			            sui.saveAndCloseScreen();
			            return true;
		            }));
	        }), false);
	        mainView.aEx_addChild(f.newButton("Merge a simple batch (3 files)", delegate (GameObject a) {
		        ui.show(
			        new PickJsonsToMerge(rootFolder.path));

	        }), false);
	        mainView.aEx_addChild(f.newButton("Count not uploaded images", delegate (GameObject a) {
		        CrudListFactory.CrudListConfig config=new CrudListFactory.CrudListConfig(mayBrowse:false,mayCreateNewFolder:false,mayCreateNewFile:false);
		        HashSet<string> fileExtensions = new HashSet<string> {"json"};
		        ui.show(new FileBrowserUiV2<FileXitem>( new FileXitem(rootFolder,false), config, fileExtensions,
			        delegate(SimpleUiScreen sui, IEnumerable<Pair<IFileItem, bool>> selectedItems) {
				        FileX file = (FileX) selectedItems.First().first;
				        SlideContainer c = file.loadJsonFile<SlideContainer>();
				        int counter = 0;
				        // Counts MarkerV3 nodes that still list local photos to upload. The
				        // visitor delegate returns true for every element it sees.
				        VisitorSlideContainerWalker.visit(c,
					        delegate(object elem) {
						        if (elem is MarkerV3  )
						        {
						        	MarkerV3 m = elem as MarkerV3;
						        	if (m.local360PhotosToUpload != null)
								        counter++;
						        }
						        return true;
					        }
				        );

				        sui.saveAndCloseScreen();
				        return true;
			        }));
	        }), false);
	        mainView.aEx_addChild(f.newButton("Save not uploaded slide", delegate (GameObject a) {
		        CrudListFactory.CrudListConfig config=new CrudListFactory.CrudListConfig(mayBrowse:false,mayCreateNewFolder:false,mayCreateNewFile:false);
		        HashSet<string> fileExtensions = new HashSet<string> {"json"};
		        ui.show(new FileBrowserUiV2<FileXitem>( new FileXitem(rootFolder,false), config, fileExtensions,
			        delegate(SimpleUiScreen sui, IEnumerable<Pair<IFileItem, bool>> selectedItems) {
				        // Collects every slide whose marker still has pending local uploads and
				        // saves just that list as notUploadedSlides.json next to the source.
				        FileX file = (FileX) selectedItems.First().first;
				        SlideContainer c = file.loadJsonFile<SlideContainer>();
				        int counter = 0;
				        List<Slide> notUploadedSlides = new List<Slide>();
				        VisitorSlideContainerWalker.visit(c,
					        delegate(object elem) {
						        if (elem is Slide  )
						        {
						        	Slide s = elem as Slide;
						        	// Both checks are needed. A slide without a markerV3 would
						        	// throw on the second test.
						        	if (s.markerV3 != null && s.markerV3.local360PhotosToUpload != null)
						        	{
								        notUploadedSlides.Add(s);
								        counter++;
								        
						        	}
						        
						        }
						        return true;
					        }
				        );
				        file.parentDir.getChild("notUploadedSlides.json").saveToJsonFile(notUploadedSlides);
				        file.parentDir.openInExternalApp();
				        sui.saveAndCloseScreen();
				        return true;
			        }));
	        }), false);
	        // Replaces the pending local photos of each slide that has not been uploaded with
	        // placeholder images. The whole container is then saved under a new name, so the
	        // slides can be processed without their original local files.
	        mainView.aEx_addChild(f.newButton("Replace not uploaded slides", delegate (GameObject a) {
		        CrudListFactory.CrudListConfig config=new CrudListFactory.CrudListConfig(mayBrowse:false,mayCreateNewFolder:false,mayCreateNewFile:false);
		        HashSet<string> fileExtensions = new HashSet<string> {"json"};
		        ui.show(new FileBrowserUiV2<FileXitem>( new FileXitem(rootFolder,false), config, fileExtensions,
			        delegate(SimpleUiScreen sui, IEnumerable<Pair<IFileItem, bool>> selectedItems) {
				        FileX file = (FileX) selectedItems.First().first;
				        SlideContainer c = file.loadJsonFile<SlideContainer>();
				        int counter = 0;
				        List<Slide> notUploadedSlides = new List<Slide>();
				        // Same collection pass as the save tool above. The list then drives the
				        // replacement loop.
				        VisitorSlideContainerWalker.visit(c,
					        delegate(object elem) {
						        if (elem is Slide  )
						        {
						        	Slide s = elem as Slide;
						        	if (s.markerV3 != null && s.markerV3.local360PhotosToUpload != null)
						        	{
								        notUploadedSlides.Add(s);
								        counter++;
								        
						        	}
						        
						        }
						        return true;
					        }
				        );
				        Toast.show("loaded not uploaded slides=" + notUploadedSlides.Count, 7, 1.5f);
				        for (int i = 0; i < notUploadedSlides.Count; i++) {
						    Slide notUploadedSlide = notUploadedSlides[i];
						    // The slide is looked up again in the same container c by its sId. The
						    // edits below therefore land on the slide instance inside c, which is
						    // the one saved at the end.
						    Slide s = LoadProjectExtension.getSlideForId(c,notUploadedSlide.sId);
					        // One folder per marker, named SphereV3_ plus the marker name, next to
					        // the source file. The full placeholder photo inside it is named after
					        // the marker.
					        FileX f3 = file.parentDir.getChild("SphereV3_"+s.markerV3.name);
						    f3.createDir();
						    FileX jpg = f3.getChild(s.markerV3.name+".jpg");
						    
						    ReplaceHelper.getPlaceholderPhotoFile().copyTo(jpg);
						    if (s.markerV3.slices != null)
						    {
						    	for (int j = 0; j < s.markerV3.slices.Count; j++)
						    	{
						    		// For each slice pack, the remote sources are dropped and
						    		// localSources is rebuilt from scratch with dimX placeholder
						    		// tiles.
						    		SlicePack pack = s.markerV3.slices[j];
						    		pack.sources = null;
						    		// An empty or missing localSources is only logged. The pack is
						    		// still rebuilt with placeholders.
						    		if (pack.localSources.isNullOrEmpty())
						    			Log.e("marker has empty slices! " + s.markerV3.name);
							    	pack.localSources=new List<FileX>();
							    	for (int x = 0; x < pack.dimX; x++)
							    	{
									    // Tile names depend only on dimX and the index. For
									    // example, dimX = 4 gives slice_4_0.jpg to slice_4_3.jpg,
									    // so packs in one marker that share a dimX point at the
									    // same files.
									    FileX s1x1 = f3.getChild("slice_"+pack.dimX+"_"+x+".jpg");
									    ReplaceHelper.getPlaceholderPhotoFile_1x1().copyTo(s1x1);
									    pack.localSources.Add(s1x1);
							    	}
						    	}
						    } else {
						    	Log.e(" slide.markerV3.slices==null");
						    }
						    
						    // Only the first pending upload entry is redirected to the placeholder
						    // jpg.
						    s.markerV3.local360PhotosToUpload[0].localPhotoFile = jpg;
				        }
				        // The name suffix is the millisecond part of the current UTC time, a value
				        // from 0 to 999.
				        file.parentDir.getChild("replacedPath_"+DateTime.UtcNow.Millisecond+".json").saveToJsonFile(c);
				        file.parentDir.openInExternalApp();
				        sui.saveAndCloseScreen();
				        return true;
			        }));
	        }), false);
	        mainView.aEx_addChild(f.newButton("Count uploaded images", delegate (GameObject a) {
		        CrudListFactory.CrudListConfig config=new CrudListFactory.CrudListConfig(mayBrowse:false,mayCreateNewFolder:false,mayCreateNewFile:false);
		        HashSet<string> fileExtensions = new HashSet<string> {"json"};
		        ui.show(new FileBrowserUiV2<FileXitem>( new FileXitem(rootFolder,false), config, fileExtensions,
			        delegate(SimpleUiScreen sui, IEnumerable<Pair<IFileItem, bool>> selectedItems) {
				        FileX file = (FileX) selectedItems.First().first;
				        SlideContainer c = file.loadJsonFile<SlideContainer>();
				        // If the selected file does not load as a SlideContainer, it is treated as
				        // a zip archive and its inner slides.json is read instead.
				        if (c == null) {
					        ZipFileX zip = ZipFileX.getAsZipFileIfPossible(file) as ZipFileX;
					        c = zip.getChild("slides.json").loadJsonFile<SlideContainer>();
				        }
				        int counter = 0;
				        VisitorSlideContainerWalker.visit(c,
					        delegate(object elem) {
						        if (elem is MarkerV3  )
						        {
						        	MarkerV3 m = elem as MarkerV3;
						        	// A marker counts as uploaded when its originImageUrl is
						        	// non-empty.
						        	if (!m.originImageUrl.isNullOrEmpty())
								        counter++;
						        }
						        return true;
					        }
				        );

				        sui.saveAndCloseScreen();
				        return true;
			        }));
	        }), false);
	        mainView.aEx_addChild(f.newButton("Fix image quality", delegate (GameObject a) {
		        CrudListFactory.CrudListConfig config=new CrudListFactory.CrudListConfig(mayBrowse:false,mayCreateNewFolder:false,mayCreateNewFile:false);
		        HashSet<string> fileExtensions = new HashSet<string> {"json"};
		        ui.show(new FileBrowserUiV2<FileXitem>( new FileXitem(rootFolder,false), config, fileExtensions,
			        delegate(SimpleUiScreen sui, IEnumerable<Pair<IFileItem, bool>> selectedItems) {
				        FileX file = (FileX) selectedItems.First().first;
				        SlideContainer c = file.loadJsonFile<SlideContainer>();
				        // Work files go into a tempDownload folder beside the source. The folder
				        // opens in an external app once fixImageQuality invokes its callback.
				        FileX downloadFolder = file.parentDir.getChild("tempDownload");
				        downloadFolder.createDir();
				        c.fixImageQuality(downloadFolder,
					        delegate {
						        downloadFolder.openInExternalApp();
					        });
				        return true;
			        }));
	        }), false);
	        mainView.aEx_addChild(f.newButton("Fix image slicing", delegate (GameObject a) {
		        CrudListFactory.CrudListConfig config=new CrudListFactory.CrudListConfig(mayBrowse:false,mayCreateNewFolder:false,mayCreateNewFile:false);
		        HashSet<string> fileExtensions = new HashSet<string> {"json"};
		        ui.show(new FileBrowserUiV2<FileXitem>( new FileXitem(rootFolder,false), config, fileExtensions,
			        delegate(SimpleUiScreen sui, IEnumerable<Pair<IFileItem, bool>> selectedItems) {
				        FileX file = (FileX) selectedItems.First().first;
				        SlideContainer c = file.loadJsonFile<SlideContainer>();
				        // Same flow as the quality fix, but it calls fixImageSlicing on the loaded
				        // container.
				        FileX downloadFolder = file.parentDir.getChild("tempDownload");
				        downloadFolder.createDir();
				        c.fixImageSlicing(downloadFolder,
					        delegate {
						        downloadFolder.openInExternalApp();
					        });
				        return true;
			        }));
	        }), false);
	        mainView.aEx_addChild(f.newButton("Fix Cube Map slicing", delegate (GameObject a) {
		        CrudListFactory.CrudListConfig config=new CrudListFactory.CrudListConfig(mayBrowse:false,mayCreateNewFolder:false,mayCreateNewFile:false);
		        HashSet<string> fileExtensions = new HashSet<string> {"json"};
		        // Opens the cube map tool on the root path. No file is picked here.
		        ui.show(new FixCubMapSlicesUtil(rootFolder.path));
	        }), false);
	        mainView.aEx_addChild(f.newButton("Upload a new project", delegate (GameObject a) {
		        CrudListFactory.CrudListConfig config=new CrudListFactory.CrudListConfig(mayBrowse:false,mayCreateNewFolder:false,mayCreateNewFile:false);
		        HashSet<string> fileExtensions = new HashSet<string> {"json"};
		        ui.show(new FileBrowserUiV2<FileXitem>( new FileXitem(rootFolder,false), config, fileExtensions,
			        delegate(SimpleUiScreen sui, IEnumerable<Pair<IFileItem, bool>> selectedItems) {
			        	// All the work waits until a logged-in user is available. The browser
			        	// callback returns true without waiting for that callback.
			        	UserManager.InstanceV2(this).getLoggedInUser(ui, user => {
					        FileX file = (FileX) selectedItems.First().first;
					        Project p;
					        SlideContainer c;
					        // A new empty project and container are created through the out
					        // parameters. The container is then replaced by the one loaded from
					        // the file and attached to the project before the upload is prepared.
					        TourManager.createNewProjectWithoutFloorplan(out p, out c);
					        c = file.loadJsonFile<SlideContainer>();
					        p._jwSlideContainer = c;
					        // The success and error callbacks both open the parent of the project
					        // folder.
					        HoloUploadLogicV2.prepareHoloForUpload(p, TourManager.getSlideContainer(p),
							        delegate {
								        p.getProjectFolder().parentDir.openInExternalApp(); // the new project has no loaded path
							        },
							        delegate(string error)
							        {
								        p.getProjectFolder().parentDir.openInExternalApp(); // the new project has no loaded path

							        });
							    
				        });
				        return true;
			        }));
	        }), false);
	        mainView.aEx_addChild(f.newButton("Create a copy of a template project", delegate (GameObject a) {
		        CrudListFactory.CrudListConfig config=new CrudListFactory.CrudListConfig(mayBrowse:false,mayCreateNewFolder:false,mayCreateNewFile:false);
		        HashSet<string> fileExtensions = new HashSet<string> {"json"};
		        ui.show(new FileBrowserUiV2<FileXitem>( new FileXitem(rootFolder,false), config, fileExtensions,
			        delegate(SimpleUiScreen sui, IEnumerable<Pair<IFileItem, bool>> selectedItems) {
				        FileX file = (FileX) selectedItems.First().first;
				        // The progress screen is shown at 0 before loading and at 100 after it,
				        // around the synchronous JSON load.
				        ProgressScreen.showProgress("saving json", 0, true, "bluub...bluub");
				        SlideContainer c = file.loadJsonFile<SlideContainer>();
				        ProgressScreen.showProgress("saving json", 100, true, "bluub...bluub");
				        if (c.slides.isNullOrEmpty())
				        {
					        Log.e("slide container has no slides!");
				        }
				        else
				        {
					        // Keeps two levels of the tree. Top-level slides keep their child
					        // nodes, but those children lose their own nodes. For example, slide A
					        // with children B and C, each holding further nodes, ends up as A with
					        // B and C and nothing below them.
					        for (int i = 0; i < c.slides.Count; i++)
					        {
						        Slide s = c.slides[i];
						        for (int j = 0; j < s.slideNodesV2.Count; j++)
						        {
							        Slide nS = s.slideNodesV2[j];
							        nS.slideNodesV2.Clear();   
						        }
					        }
				        }

				        // Saved as template_slides.json beside the source. This screen closes
				        // through ui rather than through the browser's sui.
				        file.parentDir.getChild("template_slides.json").saveToJsonFile(c);
				        file.parentDir.openInExternalApp();
				        ui.cancelAndCloseScreen();
				        return true;
			        }));
	        }), false);
	        mainView.aEx_addChild(f.newButton("Create a copy of a project SHEETs only", delegate (GameObject a) {
		        CrudListFactory.CrudListConfig config=new CrudListFactory.CrudListConfig(mayBrowse:false,mayCreateNewFolder:false,mayCreateNewFile:false);
		        HashSet<string> fileExtensions = new HashSet<string> {"json"};
		        ui.show(new FileBrowserUiV2<FileXitem>( new FileXitem(rootFolder,false), config, fileExtensions,
			        delegate(SimpleUiScreen sui, IEnumerable<Pair<IFileItem, bool>> selectedItems) {
				        FileX file = (FileX) selectedItems.First().first;
				        ProgressScreen.showProgress("saving json", 0, true, "bluub...bluub");
				        SlideContainer c = file.loadJsonFile<SlideContainer>();
				        ProgressScreen.showProgress("saving json", 100, true, "bluub...bluub");
				        if (c.slides.isNullOrEmpty())
				        {
					        Log.e("slide container has no slides!");
				        }
				        else
				        {
					        // Keeps only the top-level sheets. Every top-level slide's child node
					        // list is cleared before saving as sheets_only_slides.json.
					        for (int i = 0; i < c.slides.Count; i++)
					        {
						        Slide s = c.slides[i];
						        s.slideNodesV2.Clear();
					        }
				        }

				        file.parentDir.getChild("sheets_only_slides.json").saveToJsonFile(c);
				        file.parentDir.openInExternalApp();
				        ui.cancelAndCloseScreen();
				        return true;
			        }));
	        }), false);
            

            
        }
    }
}
