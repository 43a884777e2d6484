/*
 * Test screen that lists buttons for opening the floorplan HUD and its popups with mock projects.
 * createUi registers the controller and user singletons, adds a button that clones and downloads a
 * large test project on demand, and right away starts cloning a smaller one. Once that project's
 * assets are downloaded, the remaining buttons are added with its slide container and first
 * floorplan sheet captured. Popup callbacks only write to the log.
 */
using GalroLia.Algorithms;
using System;
using System.Collections.Generic;
using System.Linq;
using ZentaFen;
using ZentaFen.Controller;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.ListUi;
using UnityEngine;
using UnityEngine.UI;
using Canvas = UnityEngine.Canvas;
using GalroLia.UI.FloorplanHud;
using UnityEngine.SceneManagement;
using static GalroLia.Algorithms.AlgoFloorplanManager;
using GalroLia.UI;
using static ZentaFen.FloorplanManagerV2;
using static ZentaFen.TourManager;
using UnityEngine.TestTools;
using UnityEngine.EventSystems;

namespace GalroLia.UI.Tests
{
	[RequireComponent(typeof(SimpleUiScreen))]
	public class Ui4FloorplanHudTests : MonoBehaviour, UiScreen
	{
		#region impl UiScreen stuff 

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			// Registered first, so both are in place before any project is loaded or screen is
			// shown.
			IoC.registerDefaultSingletonProvider<HoloDetailsScreenController>(Singleton.instance<JWHoloDetailsScreenController>());
			IoC.registerDefaultSingletonProvider<UserManager>(Singleton.instance<UserManager>());

			var c = f.newDefaultVerticalScreen(ui, target, GetType().Name);

			c.aEx_addChild(f.newButton("Test with very large project", delegate (GameObject a)
			{
				MockDataV2.cloneTestProjectAsync("Test-VelvatroFloorplanHudV3", delegate (Project p)
				{
					MockDataV2.downloadProjectAssets(p, true, delegate ()
					{
						SlideContainer sc = TourManager.getSlideContainer(p);
						// First() throws if the project has no floorplan slides.
						Slide sheet = sc.getFloorplanSlides().First();

						// The HUD is opened in edit mode.
						FloorplanManagerV2.instance().setMode(Mode.edit);
						ui.show(new VelvatroFloorplanHudV3(p, sc, sheet));
					});
				}, "DefaultSlideJson/p4-large.zip", true);
			}));

			MockDataV2.cloneTestProjectAsync("Test-VelvatroFloorplanHudV3", delegate (Project p)
			{
				MockDataV2.downloadProjectAssets(p, true, delegate ()
				{
					SlideContainer sc = TourManager.getSlideContainer(p);
					Slide sheet = sc.getFloorplanSlides().First();

					// These buttons appear only after the download callback runs, so the screen
					// starts with just the large-project button.
					c.aEx_addChild(f.newButton("Show VelvatroFloorplanHudV3", delegate (GameObject a)
					{
						FloorplanManagerV2.instance().setMode(Mode.edit);
						ui.show(new VelvatroFloorplanHudV3(p, sc, sheet));
					}));

					// Test 1: PopupFloorplanHudOptions
					c.aEx_addChild(f.newButton("Show PopupFloorplanHudOptions", delegate (GameObject a)
					{
						var locationMarkerSum = sheet.getLocationMarkerSum();
						MenuOverlayV2.show<PopupFloorplanHudOptions>(new PopupFloorplanHudOptions(ui, p, locationMarkerSum));
					}));

					#region Test PopupSelectFilter

					try
					{
						// Every allowed label starts checked. If the container's labels are null,
						// the exception is logged and this button is skipped.
						var list = new List<Pair<Label, bool>>(sc.labels.allowedToUse.ConvertAll(x => new Pair<Label, bool>(x, true)));
						c.aEx_addChild(f.newButton("Show PopupSelectFilter", delegate (GameObject a)
						{
							MenuOverlayV2.show(new PopupSelectFilter(list, -1, delegate (Label filter, bool isChecked)
							{
								// Same update pattern as the options popup, but on this local list
								// rather than the filter manager's.
								int index = list.FindIndex(x => x.first == filter);
								if (index >= 0) list[index].setSecond(isChecked);
								Log.e("filter=" + filter + " is checked=" + isChecked);
							}, "Filter"));
						}));
					}
					catch (Exception e)
					{
						Log.e(e);
					}

					#endregion
					#region Popup Select Sheet

					c.aEx_addChild(f.newButton("Show PopupSelectSheet", delegate (GameObject a)
					{
						// The chosen sheet is only logged.
						MenuOverlayV2.show<FloorplanHud.PopupSelectSheet>(new FloorplanHud.PopupSelectSheet(sc, delegate (Slide selectedSheet)
						{
							Log.e("selected sheet=" + selectedSheet);
						}));
					}));
					#endregion
				});
			}, "DefaultSlideJson/p3", false);
		}

		#endregion
	}
}
