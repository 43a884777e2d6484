/*
 * A Google Maps screen that lets the user crop a map area and save it as a floorplan sheet. The
 * Obsolete attribute has error set, so any code that references the class fails to compile.
 * createUi checks for internet: without it, the screen shows a notice and a Wi‑Fi settings button
 * and polls every half second, otherwise it builds the map UI. The UI pairs a header with an
 * editable name, a map-type dropdown and two crop-toggle icons, a hidden Cropbox2d overlay and a
 * hidden cancel/confirm bar. Confirming passes the crop handle positions to the shared
 * MapController and registers captureSelection, which saves the texture as a JPEG, adds it with
 * the map's corner GPS coordinates and opens the camera connection screen. GoogleMapsInfoScreen
 * shows the crop tutorial overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ionic.Zlib;
using UcGoogleAnalytics;
using ZentaFen;
using UcHoloplayer.Util;
using UcMaps;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GameObject = UnityEngine.GameObject;
using Object = UnityEngine.Object;
using UcHoloplayer.DataModel;
using Debug = UnityEngine.Debug;

namespace GalroLia {
	
	/// <summary>
	/// The error flag makes every use of this type a compile error, and GoogleMapsUIV2 is named as
	/// the type to use.
	/// </summary>
	[Obsolete("use GoogleMapsUIV2", error:true)]
	class GoogleMapsJWUi : UiScreen {
		private GameObject pleaseWaitGO;
		private Project project;
		private SlideContainer slideContainer;
		private bool allowMultiSelect;


		/// <summary>
		/// Kept so that mapToFloorplan, which runs later from the capture callback, can close and
		/// open screens.
		/// </summary>
		public SimpleUiScreen ui;
		private MapController map;
		public GameObject mapScroll;
		public GameObject mapSelect;
		public GameObject cancelConfirmBottomBar;
		/// <summary>
		/// Starts as the header title, is replaced when the user finishes editing the name, and
		/// becomes the sheet name.
		/// </summary>
		private string pickedFloorplanName;
		public GameObject mapType;

		public GameObject mapSearch;
		public GameObject locationSearchTopBar;

		/// <summary>
		/// Set only in the no-internet branch of createUi, to the ScrollWrapper child; googleMapsUI
		/// destroys it.
		/// </summary>
		GameObject waitForInetGO;
		/// <summary>
		/// The cropbox is created once per instance and stays hidden outside select mode.
		/// </summary>
		GameObject cropboxGO;
		Cropbox2d cropbox;



		public GoogleMapsJWUi(Project project, SlideContainer slideContainer, bool allowMultiSelect) {
			this.project = project;
			this.slideContainer = slideContainer;
			this.allowMultiSelect = allowMultiSelect;
		}

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {

			this.ui = ui;
			// The connectivity check uses a 1.5 s timeout; both branches build their UI inside the
			// callback.
			InternetConnectionHelper.hasInternet(hasInternet => {
				if (!hasInternet) {
					GameObject verticalContainer = f.newDefaultVerticalContainer(target, -1f, 0);
					waitForInetGO = target.aEx_GetChild("ScrollWrapper");
					verticalContainer.aEx_addChild(f.newActionbar(ui, "Maps", TextAnchor.MiddleLeft));
					verticalContainer.aEx_addChild(f.newPlaceholder(0.2f));
					GameObject waitForInetText = f.newTextCaption("To gain access to Google Maps please connect to the internet.", 20);
					UIHelperClass.addRowOnVerticalPanel(f, verticalContainer, waitForInetText, 0.1f);
					verticalContainer.aEx_addChild(f.newPlaceholder(0.2f));

					GameObject horizontalPanel = verticalContainer.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
					addWifiSettingsButton(f, horizontalPanel);					

					waitForInetToOpenMaps(ui, f, target);
				} else {
					googleMapsUI(ui, f, target);
				}

			}, timeoutInSec: 1.5f);
		}
		
		static void addWifiSettingsButton(SimpleUiFactory f, GameObject horizontalPanel) {
			if(ShareHelper.isOpenWifiSettingsSupported()) {
				horizontalPanel.aEx_addChild(f.newPlaceholder(0.1f));
				horizontalPanel.aEx_addChild(f.newButton("OPEN WIFI SETTINGS", 1.0f, f.usedColors.colorAccent, _ => {
					AnalyticsHelper.TrackScreenEvent("Google Maps", "openWifiSettings");
					ShareHelper.openWifiSettings();
				}));
				horizontalPanel.aEx_addChild(f.newPlaceholder(0.1f));
			}
		}

		/// <summary>
		/// Rechecks every 0.5 s and returns early if the target was destroyed either before or
		/// after the check; otherwise it reschedules itself.
		/// </summary>
		void waitForInetToOpenMaps(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			MainThread.getInstance().execAfterXSec(0.5f,
			delegate {
				if(target == null) return;
				InternetConnectionHelper.hasInternet(hasInternet => {
					if(target == null) return;
					if(hasInternet) {
						googleMapsUI(ui, f, target);
					} else {
						waitForInetToOpenMaps(ui, f, target);
					}
				}, timeoutInSec: 1.5f);
			});
		}

		private void googleMapsUI(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			waitForInetGO.aEx_destroy(false);
			var ms = f.newDefaultVerticalContainer(target, -1f, 0);
			GameObject header = f.newActionbar(ui, string.Empty, TextAnchor.MiddleLeft);
			ms.aEx_addChild(header);

			addMapController(ui, f, target);
			target.aEx_GetChild("ScrollWrapper").GetComponent<Image>().aEx_setEnabled(false);

			Text t = header.GetComponentInChildren<Text>();

			// fit the screenname
			t.resizeTextForBestFit = true;
			// Best fit lets the title shrink from its current font size down to 8 points so long
			// names still fit.
			t.resizeTextMaxSize = t.fontSize;
			t.resizeTextMinSize = 8;
			t.text = "Google Maps";
			pickedFloorplanName = t.text;	

			// The guard keeps repeated calls from stacking a second cropbox.
			if(cropboxGO == null) {
				cropboxGO = target.aEx_addChild(IO.loadPrefab("Cropbox2dPrefab"));
				cropbox = cropboxGO.GetComponent<Cropbox2d>();
				// The size is 30% of the screen in each direction, for example 576×324 on a
				// 1920×1080 screen.
				cropbox.setSizeOffset(new Vector2(Screen.width * 0.3f, Screen.height * 0.3f), Vector3.zero);
				target.aEx_addChild(cropboxGO);
				cropboxGO.SetActive(false);
			}
			
			// The two icons use the same image and swap visibility. mapScroll enters select mode
			// and shows the cropbox and bottom bar; mapSelect, tinted with the accent color,
			// reverses all three.
			mapScroll = f.newIcon("UcHoloplayer/Icons/white/ic_crop", _ => {
				mapScroll.SetActive(false);
				mapSelect.SetActive(true);
				cancelConfirmBottomBar.SetActive(true);
				map.selectMode();
				cropboxGO.SetActive(true);
			}, true);
			mapSelect = f.newIcon("UcHoloplayer/Icons/white/ic_crop", _ => {
				mapSelect.SetActive(false);
				mapScroll.SetActive(true);
				cancelConfirmBottomBar.SetActive(false);
				map.scrollMode();
				cropboxGO.SetActive(false);
			}, true);
			mapSelect.aEx_GetOrAddComponent<Image>().color = f.usedColors.colorAccent;
			mapSelect.SetActive(false);
			
			
			// Each dropdown entry pairs a label with the MapController call that switches to that
			// map type.
			mapType = f.newDropdown(new List<Pair<Dropdown.OptionData, Action>>() {
				new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData("Satellite"), () => {
					map.setMapTypeToGoogleMapsSatellite();
				}),
				new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData("Terrain"), () => {
					map.setMapTypeToGoogleMapsTerrain();
				}),
				new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData("Relief"), () => {
					map.setMapTypeToGoogleMapsRelief();
				})
			});
			
			mapType.aEx_GetOrAddComponent<LayoutElement>().flexibleWidth = 0.50f;

            // The InputField is attached to the title Text on the next update, so the title itself
            // becomes editable. The header icons are appended in the same step.
            MonoCommandFactory.execOnNextUpdate(target, delegate {
				var inputField = t.gameObject.aEx_GetOrAddComponent<InputField>();
				inputField.textComponent = t;
				inputField.onEndEdit.AddListener(delegate(string text) {
					pickedFloorplanName = text;
				});
				// The initial text matches the title, so pickedFloorplanName stays "Google Maps"
				// unless the user edits and ends the edit.
				inputField.text = "Google Maps";

				header.aEx_addChild(f.newIcon("UcSimpleUi/SimpleUi/Icons/white/toolbar/25359", _ => {
					inputField.Select();
					inputField.ActivateInputField();
				}, true));
				header.aEx_addChild(mapType);
				header.aEx_addChild(mapScroll);
				header.aEx_addChild(mapSelect);
			});


			// The bottom bar is 40% black, stretched along the bottom edge and hidden until select
			// mode.
			cancelConfirmBottomBar = target.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
			var image = cancelConfirmBottomBar.aEx_GetOrAddComponent<Image>();
			image.aEx_setColor(new Color(0, 0, 0, 0.4f));
			f.initTransformStretchBottom(cancelConfirmBottomBar);
			cancelConfirmBottomBar.aEx_addChild(f.newPlaceholder(0.3f));
			// The cancel icon restores scroll mode the same way the mapSelect icon does.
			cancelConfirmBottomBar.aEx_addChild(f.newIcon("UcSimpleUi/SimpleUi/Icons/white/25364", _ => {
				map.scrollMode();
				mapSelect.SetActive(false);
				mapScroll.SetActive(true);
				cancelConfirmBottomBar.SetActive(false);
				cropboxGO.SetActive(false);
			}, true));
			cancelConfirmBottomBar.aEx_addChild(f.newIcon("UcSimpleUi/SimpleUi/Icons/white/25179", _ => { /* add floorplan from area selection to project*/

				// Both handle positions are read before anything is hidden, then passed to
				// map.confirm.
				var point1 = cropbox.getHandle1Position();
				var point2 = cropbox.getHandle2Position();

				target.aEx_GetParent().SetActive(false);
				map.confirm(point1, point2);
				// captureSelection is a static field, so every user of MapController shares it and
				// the last assignment wins.
				MapController.captureSelection = tex => {
					mapToFloorplan(tex);
				};

				cancelConfirmBottomBar.SetActive(false);
				cropboxGO.SetActive(false);
			}, true));
			cancelConfirmBottomBar.aEx_addChild(f.newPlaceholder(0.3f));
			cancelConfirmBottomBar.SetActive(false);

			// destroy the map controller when close
			target.aEx_GetParent().aEx_GetOrAddComponent<LifecycleListener>().setup(
				delegate {
				},
				null,
				delegate {
					// Closing the screen destroys the map, guarded by a null check because capture
					// may already have destroyed it.
					if(map != null)
						map.aEx_destroyGameObject(true);
				}

			);

			// tutorial screen
			if(!PlayerPrefs.HasKey("SHOW_MAPS_TUTORIAL")) {
				// The key is written before the tutorial is shown, so the tutorial appears only
				// while PlayerPrefs lacks it.
				PlayerPrefs.SetInt("SHOW_MAPS_TUTORIAL", 1);
				GoogleMapsInfoScreen.showV2();
			}
		}

		void addMapController(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			// Fetches the shared MapController instance.
			map = MapController.instance(true);
		}

		FileX saveSelectionToFile(Texture2D selection) {
			// The file name is the local time to the second in year-month-day-hour-minute-second
			// order, so two captures in the same second write the same path. The texture is
			// destroyed after it is encoded.
			FileX floorplanImage = new FileX(LoadProjectExtension.getHoloProjectsFolder(), DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".jpg");
			System.IO.File.WriteAllBytes(floorplanImage.getFullPath(), selection.EncodeToJPG());
			Object.Destroy(selection);
			if(map != null)
				map.aEx_destroyGameObject(true);
			return floorplanImage;
		}

		void addNewSheetOrProject(FileX floorplanImage) {
			if(slideContainer == null) {
				// The map's corner GPS coordinates are passed along with the image and the chosen
				// name.
				TourManager.newProject(floorplanImage, out project, out slideContainer, pickedFloorplanName, map.mapCornerGPSCoords);
			} else {
				TourManager.addAdditionalSheet(floorplanImage, project, slideContainer, pickedFloorplanName, map.mapCornerGPSCoords);
			}
		}

		/// <summary>
		/// The steps are: save and add the sheet, close the map screen, then show
		/// ConnectCamInfoUIV3, whose callback closes it and moves on through SheetPreviewUIV2.
		/// </summary>
		void mapToFloorplan(Texture2D tex) {
			addNewSheetOrProject(saveSelectionToFile(tex));
			ui.cancelAndCloseScreen();
			ui.show(new ConnectCamInfoUIV3(connectCamInfoUi => {
				ui.cancelAndCloseScreen();
				SheetPreviewUIV2.showNextScreenAction(connectCamInfoUi, project, slideContainer);
			}));
			if(map != null)
				map.aEx_destroyGameObject(true);
		}
	}

	public class GoogleMapsInfoScreen {
		private const string textMaps0 = "1. Toggle between map navigation and selection by tapping on ";
		private const string textMaps1 = "2. To use maps as a floorplan, please touch ";
		private const string textMaps1_1 = " to select area from the map.";
		private const string textMaps3 = "3. Then touch and drag on the map to select an area.";
		private const string textMaps4 = "4. Once selected, click checkmark to confirm or x to reselect the area.";

		public const string firstTextCap = "";

		public GoogleMapsInfoScreen() {
			
		}

		public static void showV2() {
			// The overlay closes on a long click, with an artificial long-click time of 200 ms. It
			// adds a right-aligned crop image, at 10% relative width, to a panel two levels above
			// the target, plus a centered caption.
			TransparentOverlay.showOverlay(delegate(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
				var e = target.aEx_GetParent().aEx_GetParent().aEx_addChild(f.newHorizontalPanel(0, 0, TextAnchor.MiddleRight));
				e.aEx_addChild(f.newPlaceholder(1));
				var layout = e.aEx_GetOrAddComponent<HorizontalLayoutGroup>();
				layout.childAlignment = TextAnchor.MiddleRight;
				var img = e.aEx_addChild(f.newImage("UcMaps/ic_crop_black_bg", relativeWidth:0.1f));
				img.aEx_RemoveComponent<LayoutElement>();
				f.initTransformStretchTop(e);


				var m = target.aEx_addChild(f.newTextCaption(
					"Click the crop icon to select an area.\n" +
					"Then adjust the crop box on the map to crop the area you want to use as a sheet."
				));
				f.initTransformStretchMiddle(m);
			}, longClickCloses:true, artificialLongClickTimeMs:200);
		}
	}
}
