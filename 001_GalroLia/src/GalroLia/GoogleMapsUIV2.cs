/*
 * Builds a Google Maps screen from a prefab, hides the map controls, and checks connectivity; once
 * a connection is found, googleMapsUI creates the MapController and reveals the scroll and
 * map-type controls. The crop buttons switch the map between scroll mode and select mode, with the
 * crop box and cancel/confirm bar shown only while selecting. Confirm hands the two crop handle
 * positions to the map and routes the captured texture to mapToFloorplan, which saves it as a JPG,
 * creates a project or adds a sheet, and opens the sheet preview. The map, button objects and
 * picked name are fields shared between these lambdas and methods.
 */
using System;
using System.Collections.Generic;
using UcGoogleAnalytics;
using ZentaFen;
using UcHoloplayer.DataModel;
using UcMaps;
using UnityEngine;
using UnityEngine.Events;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine.UI;
using JalmeRia;
using System.Linq;

namespace GalroLia
{
	/// <summary>
	/// version v2 
	/// </summary>
	public class GoogleMapsUIV2 : UiScreen
	{
		private Project project;
		private SlideContainer slideContainer;
		private bool allowMultiSelect;

		private MapController map;
		private GameObject mapScroll;
		private GameObject cancelConfirmBottomBar;
		/// <summary>
		/// Set only when editing of the name field ends, so it stays null if the user never edits
		/// the field.
		/// </summary>
		private string pickedFloorplanName;
		private GameObject mapType;
		private UiInjectionLinkMap uiMap;
		private Button openwifiButton;

		public GoogleMapsUIV2(Project project, SlideContainer slideContainer, bool allowMultiSelect)
		{
			this.project = project;
			this.slideContainer = slideContainer;
			this.allowMultiSelect = allowMultiSelect;
		}

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			var rootInstance = target.aEx_addChild(RenraVo.SimpleUi.Util.IO.loadPrefab("GoogleMapsUIV2"), false);
			uiMap = rootInstance.createUiInjectionLinkMap();

			var textNoAcces = uiMap.getTargetComp<GameObject>("comp-gain-access-text");
			textNoAcces.aEx_SetActive(false);

			uiMap.getTargetComp<GameObject>("scroll-wapper-parent").GetComponent<Image>().aEx_setEnabled(false);

			var cropboxGO = uiMap.getTargetComp<GameObject>("2dCropboxui");
			var cropbox = cropboxGO.GetComponent<Cropbox2d>();

			var scale = JobWalkSettings.getUiScaleFactor();
			var targetRect = target.transform as RectTransform;
			// The crop box is sized to 70% of the target's width and 50% of its height, e.g. a
			// 1000x800 target gives a 700x400 box.
			cropbox.setSizeOffset(new Vector2(targetRect.rect.width * 0.7f, targetRect.rect.height * 0.5f), Vector3.zero);
			cropboxGO.SetActive(false);

			uiMap.setupButton("button-back", _ => ui.cancelAndCloseScreen());
			// This yellow button leaves select mode and returns to scroll mode. Its lambda refers
			// to mapScroll before it is assigned, which works because it only runs on click, after
			// createUi has finished.
			var mapSelect = uiMap.setupButton("button-crop-yellow", _ =>
				{
					uiMap.getTargetComp<Button>("button-crop-yellow").gameObject.aEx_SetActive(false);
					mapScroll.aEx_SetActive(true);
					cancelConfirmBottomBar.aEx_SetActive(false);
					map.scrollMode();
					cropboxGO.SetActive(false);
				}).gameObject;

			// This white button enters select mode: it shows the crop box and the cancel/confirm
			// bar and swaps itself for the yellow button.
			mapScroll = uiMap.setupButton("button-crop-white", _ =>
				{
					mapScroll.aEx_SetActive(false);
					mapSelect.aEx_SetActive(true);
					map.selectMode();
					cropboxGO.aEx_SetActive(true);
					cancelConfirmBottomBar.aEx_SetActive(true);
				}).gameObject;

			mapType = uiMap.getTargetComp<GameObject>("dropdown");

			List<Pair<Dropdown.OptionData, Action>> mapTypes = new List<Pair<Dropdown.OptionData, Action>>
			{
				new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData("Satellite"), () => map.setMapTypeToGoogleMapsSatellite()),
				new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData("Terrain"), () => map.setMapTypeToGoogleMapsTerrain()),
				new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData("Relief"), () => map.setMapTypeToGoogleMapsRelief())
			};
			// The option order must match the list, and index 0 (Satellite) starts selected.
			f.setDropdownFromUiInjection(mapType, mapTypes, 0);

			var inputFieldGO = uiMap.setupInputField("input-floorplan-name", "Google Maps");
			inputFieldGO.onEndEdit.AddListener(delegate(string newText)
			{
				pickedFloorplanName = newText;
			});
			uiMap.setupButton("button-edit", _ =>
				{
					if (inputFieldGO != null)
					{
						inputFieldGO.Select();
						inputFieldGO.ActivateInputField();
					}
				});

			cancelConfirmBottomBar = uiMap.getTargetComp<GameObject>("button-cancel-confirm-parent");
			uiMap.setupButton("button-footer-cancel", _ =>
				{
					map.scrollMode();
					mapSelect.aEx_SetActive(false);
					mapScroll.aEx_SetActive(true);
					cancelConfirmBottomBar.aEx_SetActive(false);
					cropboxGO.aEx_SetActive(false);
				});

			uiMap.setupButton("button-footer-confirm", _ =>
				{
					var handle1 = cropbox.getHandle1Position();
					var handle2= cropbox.getHandle2Position();
					target.aEx_GetParent().aEx_SetActive(false);
					map.confirm(handle1, handle2);
					// Assigns the static capture callback, so a texture passed to it goes to
					// mapToFloorplan for this screen.
					MapController.captureSelection = tex => mapToFloorplan(ui, tex);
					cancelConfirmBottomBar.aEx_SetActive(false);
					cropboxGO.aEx_SetActive(false);
				});

			// The third callback destroys the map object if one was created, so the map does not
			// outlive this screen.
			target.aEx_GetParent().aEx_GetOrAddComponent<LifecycleListener>().setup(() => {}, null, () =>
				{
					if (map != null)
						map.aEx_destroyGameObject();
				});

			// The key is written before the info screen opens, so the tutorial appears only on the
			// first visit.
			if (!PlayerPrefs.HasKey("SHOW_MAPS_TUTORIAL"))
			{
				PlayerPrefs.SetInt("SHOW_MAPS_TUTORIAL", 1);
				GoogleMapsInfoScreen.showV2();
			}

			// All map controls stay hidden until a connection is confirmed and googleMapsUI
			// reveals them.
			mapScroll.aEx_SetActive(false);
			mapSelect.aEx_SetActive(false);
			mapType.aEx_SetActive(false);
			cancelConfirmBottomBar.aEx_SetActive(false);

			Button openwifiButton = uiMap.setupButton("button-open-wifi", (_) =>
				{
					AnalyticsHelper.TrackScreenEvent("Google Maps", "openWifiSettings");
					ShareHelper.openWifiSettings();
				});
			openwifiButton.gameObject.aEx_SetActive(false);

			InternetConnectionHelper.hasInternet((bool hasInternet) =>
				{
					if (!hasInternet)
					{
						textNoAcces.aEx_SetActive(true);
						openwifiButton.gameObject.aEx_SetActive(ShareHelper.isOpenWifiSettingsSupported());
						waitForInetToOpenMaps(ui, f,  textNoAcces, openwifiButton, target);
					}
					else
						googleMapsUI(ui, f, target);
				}, 1.5f); 
		}

		/// <summary>
		/// Polls every 0.5 seconds by scheduling a new check from inside the previous one, rather
		/// than by looping. It stops once a connection is found or the target has been destroyed.
		/// </summary>
		void waitForInetToOpenMaps(SimpleUiScreen ui, SimpleUiFactory f, GameObject textNoAcces, Button openwifiButton, GameObject target) 
		{
			MainThread.getInstance().execAfterXSec(0.5f, () =>
				{
					InternetConnectionHelper.hasInternet((bool hasInternet) =>
						{
							// A destroyed Unity object compares equal to null, so closing the
							// screen ends the polling.
							if (target == null)
								return;
							if (hasInternet)
							{
								textNoAcces.aEx_SetActive(false);
								openwifiButton.gameObject.aEx_SetActive(false);
								googleMapsUI(ui, f,  target);
							}
							else
								waitForInetToOpenMaps(ui, f,  textNoAcces, openwifiButton, target);			
						}, 1.5f);
				});
		}


		/// <summary>
		/// Requires createUi to have run first, because mapScroll and mapType are assigned there.
		/// </summary>
		void googleMapsUI(SimpleUiScreen ui, SimpleUiFactory f,  GameObject target)
		{
			map = MapController.instance(true);
			mapScroll.aEx_SetActive(true);
			mapType.aEx_SetActive(true);

			if (openwifiButton != null)
				openwifiButton.gameObject.aEx_SetActive(false);
		}

		private FileX saveSelectionToFile(Texture2D selection)
		{
			// The name has one-second resolution, so two saves within the same second get the same
			// file name.
			var path = new FileX(LoadProjectExtension.getHoloProjectsFolder(), DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".jpg", false);
			RenraVo.SimpleUi.Util.IO.saveTextureAsJpg(selection, path);
			// The texture is destroyed after saving, so callers must not use it afterwards.
			UnityEngine.Object.Destroy(selection);
			if (map != null)
				map.aEx_destroyGameObject();
			return path;
		}

		private void addNewSheetOrProject(FileX floorplanImage)
		{
			// With no slide container, newProject fills project and slideContainer through its out
			// parameters, so any later call on this instance adds a sheet instead.
			if (slideContainer == null)
				TourManager.newProject(floorplanImage, out project, out slideContainer, pickedFloorplanName, map.mapCornerGPSCoords);
			else
				TourManager.addAdditionalSheet(floorplanImage, project, slideContainer, pickedFloorplanName, map.mapCornerGPSCoords);
		}

		private void mapToFloorplan(SimpleUiScreen ui, Texture2D tex)
		{
			addNewSheetOrProject(saveSelectionToFile(tex));
			SheetPreviewUIV2.showNextScreenAction(ui, project, slideContainer);
			if (map != null)
				map.aEx_destroyGameObject();
		}
	}
}
