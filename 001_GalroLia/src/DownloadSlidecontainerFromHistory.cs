/*
 * This screen also acts as a MonoBehaviour. It takes a project id and reads
 * histories/<id>/history.txt under the outer Zenterio folder as a version list. It then queues one
 * task per entry, which downloads that version's .holo, unzips it into a folder named by the
 * timestamp, and moves its slides.json out as <timestamp>_slides.json. When the last queued task
 * ends, the project folder is opened.
 */
using System.Threading;
using System.Timers;
using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RenraVo.SimpleUi.Util;
using GalroLia.TestScripts.Util;

public class DownloadSlideContainerFromHistory : MonoBehaviour, UiScreen {
	
	/// <summary>
	/// This holds the raw text from the input field. It is set only by the field's callback, so it
	/// stays null until that callback runs.
	/// </summary>
	string projectId; 

	void OnEnable() {
		MainThread.getInstance();
	}

	public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
		var root = f.newDefaultVerticalContainer(target);        
		root.addChild(f.newActionbar(ui, "Download From History UI", false));
		GameObject c = root.addChild(f.newVerticalPanel(3f, 16));
		c.addChild(f.newText("Please copy history.txt into /Zenterio/histories/project id.\n " + 
				 "Insert the project id below and click download.", 1));
		c.addChild(f.newInputFieldV2("insert project id", 1, "0", (value) => {
				projectId = value;
				Log.e("projectId: " + projectId);
				return true;
				}, null, InputField.ContentType.Autocorrected));
		c.addChild(f.newButton("Download", (_) => {
				// The download starts only when saveScreen returns true.
				if (ui.saveScreen()) {
				OnDownloadClicked();
				}
				}));
		c.addChild(f.newButton("Open Active Folder", (_) => {
				ShareHelper.openFile(LoadProjectExtension.getOuterZenterioFolder().getChild("histories").createDirIfNeeded());
				}));
	}

	private void OnDownloadClicked() {
		FileX histories = LoadProjectExtension.getOuterZenterioFolder().getChild("histories");
		FileX projectFolder = histories.getChild(projectId);
		FileX tempHolos = projectFolder.getChild("tempHolos").createDirIfNeeded();

		FileX historyTxt = projectFolder.getChild("history.txt");
		// history.txt must already be in histories/<id>, because this screen only reads it and
		// never fetches it.
		HoloVersionListResponse history = historyTxt.loadJsonFile<HoloVersionListResponse>();


		// A null or empty entry list queues nothing, and the folder is not opened.
		if(history.data.entries.isNullOrEmpty() == false) {
			TaskQueueV3<bool> downloadQueue = new TaskQueueV3<bool>(1);

			foreach(BaseHistory entry in history.data.entries) {
				// For example, timestamp 1500 downloads 1500_slides.holo, unzips it into folder
				// 1500, and leaves 1500_slides.json in the project folder.
				var filename = entry.timestamp + "_slides.json";
				FileX fileToDownload = projectFolder.getChild(entry.timestamp + "_slides.holo");
				addDownloadTask(projectFolder, projectFolder.getChild(entry.timestamp.ToString()).createDirIfNeeded(), downloadQueue, entry, filename, fileToDownload);
			}

			downloadQueue.OnFinishedLastTask = () => {
				// Logging and opening the folder are handed to MainThread.InvokeAsync instead of
				// running inside the queue's callback.
				MainThread.InvokeAsync(() => {
						Log.e("DONE downloading all slidecontainer");
						ShareHelper.openFile(projectFolder);
						});
			};
		}
	}

	private static void addDownloadTask(FileX projectFolder, FileX tempProjFolder, TaskQueueV3<bool> downloadQueue, BaseHistory entry, string filename, FileX fileToDownload) {
		downloadQueue.addTask(() => {
				bool downloadDone = false;

				LoadProjectExtension.downloadFileAsync(fileToDownload, entry.slideJsonUrl, true, downloadedHolo => {
					ZipHelper.unzipAsync(downloadedHolo, tempProjFolder,
						_ => {
							FileX slidesJson = tempProjFolder.getChild("slides.json");
							// slides.json is moved out before the temp folder is deleted, since
							// the delete would remove it otherwise.
							slidesJson.moveTo(projectFolder.getChild(filename));
							tempProjFolder.delete();
							downloadedHolo.delete();
							downloadDone = true;
						});

				}, 60);

				// The task returns only after the unzip callback sets downloadDone, checking every
				// 10 ms. This makes the queue count a task as finished only once its file has been
				// moved.
				while(downloadDone == false) {
					Thread.Sleep(10);
				}

				return true;
				}, (ex) => Log.e("failed downloading: " + filename));
	}
}
