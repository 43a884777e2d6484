/*
 * Builds a screen that offers several ways to get a floorplan sheet image: a camera photo, a file
 * picker, Google Drive, Dropbox, Google Maps, or a bundled grid image. Each option is a clickable
 * row whose handler pushes another screen onto the same SimpleUiScreen, and most handlers first
 * log an analytics event. The camera and grid paths import the image through
 * floorplanImageToProject, which creates the project and slide container on first use and adds a
 * sheet afterwards, then show ConnectCamInfoUIV3. The file-picker and event-bus paths send single
 * images, or PDFs after conversion to jpg, to SheetPreviewUIV2 without importing them. When
 * several files are picked, all are imported at once and the floorplan manager opens. The project
 * and slideContainer fields are the shared state that these paths fill and extend.
 */
using UcHoloplayer.UI;
using System.Collections;
using System.Linq;
using UcHoloplayer.DataModel;
using UnityEngine;
using UnityEngine.Events;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UcGoogleAnalytics;
using ZentaFen;
using UcCamera.TakePhoto;
using UnityEngine.UI;

namespace GalroLia
{
/// <summary>
/// Marked obsolete with error set to true, so any reference to this type from other code stops
/// compilation.
/// </summary>
[System.Obsolete("Use ChooseFloorplanUIV2 instead", true)]
public class ChooseFloorplanUI : UiScreen
{
	const bool ENABLE_GOOGLE_DRIVE = true;
	/// <summary>
	/// Stored by createUi so that OnChooseFloorplan, which the event bus calls, can show follow-up
	/// screens; it is null until createUi runs.
	/// </summary>
	RenraVo.SimpleUi.SimpleUiScreen ui;

	/// <summary>
	/// Normally project and slideContainer are both set or both null; first imports fill both
	/// through out parameters, and later imports add sheets to them.
	/// </summary>
	Project project = null;
	SlideContainer slideContainer = null;

	/// <summary>
	/// Passed to the Drive, Dropbox, Maps and file-browser screens to decide whether more than one
	/// sheet may be chosen.
	/// </summary>
	bool allowMultiSheets;

	const float IMAGE_SPACING = 0.01f;

	/// <summary>
	/// Static, so the grid sheet file is shared by every instance of this screen.
	/// </summary>
	static FileX fileToShow;
	static GameObject pleaseWaitTextGO;
	static UnityAction<GameObject> onRotateImgPreview;
	static GameObject onRotateIcon;
	static Texture2D floorplanToShowTexture;
	static string pickedFloorplanName;

	/// <summary>
	/// Here project is still null, so the permission check runs without a project; when no user is
	/// logged in, multiple sheets are allowed.
	/// </summary>
	public ChooseFloorplanUI()
	{
		HoloUser user = UserManager.Instance.loggedInUser;
		if (user == null || user.multiFloorplanAllowed(project))
			allowMultiSheets = true;
		else
			allowMultiSheets = false;
	}
	/// <summary>
	/// The fields are assigned before the permission check so that multiFloorplanAllowed sees the
	/// real project.
	/// </summary>
	public ChooseFloorplanUI(Project holo, SlideContainer slideContainer)
	{
		project = holo;
		this.slideContainer = slideContainer;
		HoloUser user = UserManager.Instance.loggedInUser;
		if (user == null || user.multiFloorplanAllowed(project))
			allowMultiSheets = true;
		else
			allowMultiSheets = false;
	}

	public void createUi(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject target)
	{
		this.ui = ui;

		var v0 = f.newDefaultVerticalContainer(target);
		v0.aEx_addChild(f.newActionbar(ui, "Choose A Sheet", TextAnchor.MiddleLeft));

		var vertical = v0.aEx_addChild(f.newVerticalPanel(16, 24));
		vertical.aEx_addChild(f.newTextCaption("First select an image to be used as the sheet"));
		addTakeAPhotoOption(ui, f, vertical);
		addPickAFileOption(ui, f, vertical);
		addGDriveOption(ui, f, vertical);
		addDropBoxOption(ui, f, vertical);
		addGMapsOption(ui, f, vertical);
		addGridLineOption(ui, f, vertical);

		// The first callback removes every "OnChooseFloorplan" listener before adding this
		// target's, so only one handler receives the event; the second callback removes this
		// target's listener.
		target.aEx_GetOrAddComponent<RenraVo.SimpleUi.Controls.LifecycleListener>().setup(() =>
		{
			EventBus.RemoveAllEventListenersForEvent("OnChooseFloorplan");
			EventBus.AddEventListener<string>(target, "OnChooseFloorplan",  OnChooseFloorplan);
        },
        () => {
			EventBus.RemoveEventListener(target, "OnChooseFloorplan");
        });
	}

	void addTakeAPhotoOption(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject vertical)
	{
		var option = vertical.aEx_addChild(f.newHorizontalPanel(16, 16));
		var img = option.aEx_addChild(f.newImage("UcHoloplayer/Icons/white/ic_camera", 0.12f, null));
		changeToAccentColor(f, img);
		option.aEx_addChild(f.newTextCaption("Take photo of your sheet", 20));
		f.setOnClick(option, a =>
		{
			AnalyticsHelper.TrackScreenEvent("ChooseFloorplanUI", "choose", "take photo", -1);

			// The permission request runs as a coroutine, so its result arrives later through the
			// callback, not as a return value.
			MainThread.startCoroutine(checkCameraAccess(allowed => 
			{
				if (allowed)
				{
					// The photo goes into the projects folder, named after the local time to the
					// second; TakePhoto then passes the screen and this file to
					// proceedWithCamConnectAndSheetPreviewUi.
					var target = LoadProjectExtension.getHoloProjectsFolder().getChild(ServerDate.getLocalDateTime().ToString("yyyy-MM-dd-HH-mm-ss") + ".jpg");
					TakePhoto.startCapturePhotoProcess(ui, target, this.proceedWithCamConnectAndSheetPreviewUi);
				}
				else
				{
					TransparentOverlay.showOverlay((tui, tf, ttarget) =>
					{
						tf.initTransformStretchMiddle(ttarget.aEx_addChild(tf.newText("The app doesn't have an access permission to the camera.\nPlease enable the camera access in the phone privacy settings.", 1)));
					});
				}
			}));
		}, true);
	}

	void proceedWithCamConnectAndSheetPreviewUi(RenraVo.SimpleUi.SimpleUiScreen ui, FileX takenPhoto)
	{
		// A missing or null photo only raises a toast; nothing is imported and no screen opens.
		if (!takenPhoto.isNotNullAndExists())
		{
			Toast.show("image does not exist: " + takenPhoto);
			return;
		}

		floorplanImageToProject(takenPhoto);

		// The import runs before the connect screen, so its callback hands SheetPreviewUIV2 a
		// project and slideContainer that are already filled.
		ui.show(new ConnectCamInfoUIV3(connectCamInfoUi => {
			SheetPreviewUIV2.showNextScreenAction(
				connectCamInfoUi, 
				project, 
				slideContainer);
		}));
	}

	System.Collections.IEnumerator checkCameraAccess(System.Action<bool> onAllowed)
	{
		// Waits until the permission dialog resolves, then reports the current authorization; a
		// refusal calls onAllowed with false.
		yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
		if (Application.HasUserAuthorization(UserAuthorization.WebCam))
		{
			onAllowed.InvokeIfNotNull(true);
		}
		else
		{
			onAllowed.InvokeIfNotNull(false);
		}
	}

	void addGridLineOption(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject vertical)
	{
		var option = vertical.aEx_addChild(f.newHorizontalPanel(16, 16));
		var img = option.aEx_addChild(f.newImage("GalroLia/Icons/white/ic_grid", 0.12f, null));
		option.aEx_addChild(f.newTextCaption("I don't have a sheet", 20));
		changeToAccentColor(f, img);

		f.setOnClick(option, a =>
		{
			// Saves the bundled grid texture as a jpg with a fixed name in the projects folder and
			// then imports it like a photo.
			var defaultSheetTex = IO.loadAsset<Texture2D>("GalroLia/gridline");
			var filename = "gridline.jpg";
			fileToShow = new FileX(LoadProjectExtension.getHoloProjectsFolder(), filename);
			IO.saveTextureAsJpg(defaultSheetTex, fileToShow);
			
			// Import errors are only logged; the connect-camera screen opens regardless.
			try
            {
                floorplanImageToProject(fileToShow);
            }
            catch(System.Exception e)
            {
                Debug.LogError("err: "+ e);
            }

            ui.show(new ConnectCamInfoUIV3(connectCamInfoUi =>
            {
                SheetPreviewUIV2.showNextScreenAction(
                    connectCamInfoUi, 
                    project, 
                    slideContainer);
            }));
		}, true);
	}

	static void changeToAccentColor(RenraVo.SimpleUi.SimpleUiFactory f, GameObject icon)
	{
		// Adds an Image component if the icon has none, then tints it with the factory's accent
		// colour.
		Image img = icon.aEx_GetOrAddComponent<Image>();
		img.color = f.usedColors.colorAccent;
	}

	void addGMapsOption(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject vertical)
	{
		var option = vertical.aEx_addChild(f.newHorizontalPanel(16, 16));
		var img = option.aEx_addChild(f.newImage("UcHoloplayer/Icons/white/ic_gmaps", 0.12f, null));
		changeToAccentColor(f, img);
		option.aEx_addChild(f.newTextCaption("Use Google Maps", 20));
		f.setOnClick(option, a =>
		{
			// With GPS off the user only sees a warning; the Maps screen still opens.
			if (!UnityEngine.Input.location.isEnabledByUser)
			{
				Toast.show("Please turn on GPS on your device.");
			}

			AnalyticsHelper.TrackScreenEvent("ChooseFloorplanUI", "choose", "GoogleMaps", -1);

			ui.show(new GoogleMapsUIV2(project, slideContainer, allowMultiSheets));
		}, true);
	}

	void addDropBoxOption(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject vertical)
	{
		var option = vertical.aEx_addChild(f.newHorizontalPanel(16, 16));
		var img = option.aEx_addChild(f.newImage("GalroLia/Icons/white/ic_dropbox", 0.12f, null));
		changeToAccentColor(f, img);
		option.aEx_addChild(f.newTextCaption("Download from Dropbox", 20));
		f.setOnClick(option, a =>
		{
			AnalyticsHelper.TrackScreenEvent("ChooseFloorplanUI", "choose", "dropbox", -1);
			ui.show(new UI.DropboxJWUI(project, slideContainer, allowMultiSheets, "UcHoloplayer/Icons/yellow/ic_folder_up", "UcHoloplayer/Icons/yellow/ic_folder", "UcHoloplayer/Icons/yellow/ic_file"));
		}, true);
	}

	void addGDriveOption(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject vertical)
	{
		var option = vertical.aEx_addChild(f.newHorizontalPanel(16, 16));
		var img = option.aEx_addChild(f.newImage("UcHoloplayer/Icons/white/ic_gdrive", 0.12f, null));
		changeToAccentColor(f, img);
		option.aEx_addChild(f.newTextCaption("Download from GoogleDrive", 20));
		f.setOnClick(option, a =>
		{
			AnalyticsHelper.TrackScreenEvent("ChooseFloorplanUI", "choose", "GoogleDrive", -1);

			ui.show(new GoogleDriveJWUi(project, slideContainer, allowMultiSheets));
		}, true);
	}

	void addPickAFileOption(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject vertical)
	{
		var option = vertical.aEx_addChild(f.newHorizontalPanel(16, 16));
		var img = option.aEx_addChild(f.newImage("UcSimpleUi/SimpleUi/Icons/white/ic_file_white", 0.12f));

		changeToAccentColor(f, img);
		option.aEx_addChild(f.newTextCaption("Pick a file", 20));
		f.setOnClick(option, a =>
		{
			AnalyticsHelper.TrackScreenEvent("ChooseFloorplanUI", "choose", "file browser", -1);

			var startFolder = IO.getFolderForUserFriendlyInteraction(null, false, true);

			var cfg = new CrudListFactory.CrudListConfig(allowMultiSheets);
			// Each list item's icon is tinted with the accent colour; the browser shows only types
			// in jobWalkFloorplanValidType.
			cfg.onUiForItemUpdated = (i, name, descr, uiIcon) => { uiIcon.color = f.usedColors.colorAccent; };
			ui.show(new FileBrowserUiV2<FileXitem>(new FileXitem(startFolder, false), cfg, JWConstants.jobWalkFloorplanValidType,
				(sui, selectedItems) =>
				{
					// One file: a PDF is converted asynchronously and the preview opens from the
					// callback, while the handler returns true at once; any other file goes
					// straight to the preview; neither is imported here.
					if (selectedItems.Count() == 1)
					{
						FileX selectedFile = (FileX)selectedItems.First().first;
						if (selectedFile.extension.Equals("pdf", System.StringComparison.OrdinalIgnoreCase))
						{
							PdfConverter.convertToJpg(selectedFile, jpgImage =>
							{
								ui.show(new SheetPreviewUIV2(project, slideContainer, jpgImage));
							}); // converts pdf to jpg; imports the converted jpg

							return true;
						}
						return ui.show(new SheetPreviewUIV2(project, slideContainer, (FileX)selectedItems.First().first));
					}
					// Several files are imported in order; newProject fills slideContainer through
					// its out parameter, so the first file creates the project and the rest take
					// the add-sheet branch.
					selectedItems.ForEach(fp =>
					{
						var floorplanImage = (FileX)fp.first;
						if (slideContainer == null)
							TourManager.newProject(floorplanImage, out project, out slideContainer, floorplanName: floorplanImage.getFileName());   // imports the first image
						else
							TourManager.addAdditionalSheet(floorplanImage, project, slideContainer, floorplanName: floorplanImage.GetFileNameWithoutExtension());   // imports additional image
					});
					return ui.show(new FloorplanManagerHudV2(project, slideContainer, null, FloorplanManagerV2.Mode.edit, 0));
				}));
		}, true);
	}

	void floorplanImageToProject(FileX floorplanImage)
	{
		// Only logs when exactly one of the two is null; the next check then treats it as a first
		// import and replaces both fields.
		if (project == null && slideContainer != null || project != null && slideContainer == null)
		{
			Debug.LogError("ChooseFloorplanUI - prepareProject: something is wrong with project and/or slideContainer");
		}

		if (project == null || slideContainer == null)  // first import
		{
			// The out parameters fill the fields, so later calls on this instance add sheets to
			// the same project.
			TourManager.newProject(floorplanImage, out project, out slideContainer, floorplanName: pickedFloorplanName);
		}
		else // add sheet
		{
			TourManager.addAdditionalSheet(floorplanImage, project, slideContainer, floorplanName: pickedFloorplanName);
		}
	}


	void OnChooseFloorplan(string intentData)
	{
		// The event payload is used as a file path.
		FileX selectedFile = new FileX(intentData);
		onFilePicked(selectedFile, ui);
	}

	public void chooseFloorplan(FileX selectedFile, RenraVo.SimpleUi.SimpleUiScreen ui)
	{
		onFilePicked(selectedFile, ui);
	}

	[System.Obsolete("")]
	bool onFilePicked(FileX selectedFile, RenraVo.SimpleUi.SimpleUiScreen ui)
	{
		// Only an unsupported extension returns false and shows a toast; other paths return true
		// before the asynchronous conversion or resize finishes.
		if (!JWConstants.jobWalkFloorplanValidType.containsUsingToLower(selectedFile.extension))
		{
			Toast.show("Supported image file: " + ".jpeg, .jpg, " + ".pdf");
			return false;
		}

		string eValue = selectedFile.extension;
		if(eValue != null){
			eValue = eValue.ToLower ();
		}

		// A PDF is converted to jpg first, as in the file-picker path, and the preview is shown
		// from the converter's callback.
		if (eValue.Equals("pdf", System.StringComparison.OrdinalIgnoreCase))
		{
			PdfConverter.convertToJpg(selectedFile, jpgImage =>
			{
				ui.show(new SheetPreviewUIV2(project, slideContainer, jpgImage));
			}); // convert pdf to jpg; import the converted jpg

			return true;
		}
		// insert the image
		JpgHelper.getResizedImageTextureGPU(selectedFile, new FileX(), resizedImg =>
		{
			// The preview receives the resized image from the callback, not selectedFile; the
			// project is left unchanged here.
			ui.show(new SheetPreviewUIV2(project, slideContainer, resizedImg));
		});
		return true;
	}
}
}
