/*
 * Shows a one-button screen that fetches the remote base and current slides.json of a project into
 * a local per-project folder. The screen's constructor prepares the folder and reads
 * projectDescr.json from it. After login, a click passes that description's modifiedAt to the
 * request, saves the current version as online.json and downloads the base entry as
 * base_<id>.holo.
 */
using UnityEngine;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;

public class DownloadBaseAndCurrentSlidesJson : MonoBehaviour {
	/// <summary>
	/// This is set in the inspector and read only once, when OnEnable builds the screen.
	/// </summary>
	public long projectId = 12345;
	
	// Use this for initialization
	void OnEnable() {
		getMainScreen().show(new DownloadBaseJsonUI(projectId));
	}

	/// <summary>
	/// Returns the SimpleUiScreen on the object obtained for the name MainScreen, adding the
	/// component if it is not there yet.
	/// </summary>
	public static SimpleUiScreen getMainScreen() {
		return "MainScreen".newGOSingleton().getOrAddComponent<SimpleUiScreen>();
	}

	private class DownloadBaseJsonUI : UiScreen {

		private const string onlineJson = "online.json";
		private const string baseSlideJson = "base.json";
		private const string localJson = "local.json";

		private long projId;
		FileX targetProjectFolder;
		private Project localProject;

		public DownloadBaseJsonUI(long projId) {
			MainThread.getInstance();
			this.projId = projId;
			var projFolder = IO.getFolderForUserFriendlyInteraction("Zenterio/DownloadedSlidesJson", false);
			// The result is <user folder>/Zenterio/DownloadedSlidesJson/<projId>. The folder is
			// created on first use, so projectDescr.json has to be placed in it before the screen
			// opens.
			targetProjectFolder = new FileX(projFolder, "/" + projId).createDirIfNeeded();
			// This is read once here. Its modifiedAt is sent with every later click, so the file
			// must be loadable before the button is used.
			localProject = new FileX(targetProjectFolder, "projectDescr.json").loadJsonFile<Project>();
		}

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			GameObject root = f.newDefaultVerticalContainer(target);
			root.addChild(f.newActionbar(ui, "Downloading base & current slides.json"));
			GameObject c = root.addChild(f.newVerticalPanel(3f, 24));

			c.addChild(f.newButton("Download base version proj:[<b>" + projId + "</b>]", a => {
				UserManager.Instance.getLoggedInUser(ui, user => {
					HoloRestHelper.downloadRemoteBaseAndCurrentSlideJson(projId, localProject.modifiedAt, responseData => {
						// A null response ends the click with nothing downloaded or saved.
						if (responseData != null) {
							responseData.data.currentVersion.downloadSlideContainer(targetProjectFolder, sc => {
									IO.saveToJsonFile(sc, new FileX(targetProjectFolder, onlineJson));
								}, (onWrongVersion) => {
									Log.e(onWrongVersion);
								});

							FileX baseFile = new FileX(targetProjectFolder, "base_" + projId + ".holo", false); // <id>.holo is the current version's download
							// The base file is downloaded and left as is, because the completion
							// callback does nothing with it.
							LoadProjectExtension.downloadFileAsync(baseFile, responseData.data.baseHistoryEntry.slideJsonUrl, false, downloadedBase => { }, 60);
						}
					});
				});
			}));
		}
	}
}
