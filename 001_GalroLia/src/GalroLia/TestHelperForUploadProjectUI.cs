/*
 * Builds a developer test screen whose buttons open the upload, upgrade and camera-password
 * dialogs against one dummy Project, so each dialog can be viewed without real data. OnEnable
 * shows the screen on the shared main screen, and showDummyScreen fills it.
 */
using UnityEngine;


using RenraVo.SimpleUi;


using RenraVo.SimpleUi.UI;


using UcHoloplayer.DataModel;

using UnityEngine.Events;

using UcHoloplayer.UI;


using UcGoogleAnalytics;

using GalroLia;

using RenraVo.SimpleUi.UI.DropdownExt;

using RenraVo.SimpleUi.Util;

namespace GalroLia
{
	public class TestHelperForUploadProjectUI : MonoBehaviour
	{
		void OnEnable() 
		{
			MainThread.getInstance();
			
			getMainScreen().show("DummyScreen", showDummyScreen);
			
		}

		void showDummyScreen(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			// One Project instance is shared by every button below, so edits made in one dialog
			// stay visible in the next.
			Project proj = new Project();
			proj.name = "bluuuub";

			GameObject root = f.newDefaultVerticalContainer(target);

			root.aEx_addChild(f.newButton("show UploadProjectUI", (GameObject button) =>
			{
				ui.show(new UploadProjectUIV2(proj, null), false);
			}));

			root.aEx_addChild(f.newButton("show UnlistedUpgradeUI", (GameObject button) =>
			{
				HoloUser loggedInUser = new HoloUser();
				SimpleUiScreen.getOrAddScreen("Upgrade Plan").show(new UnlistedUpgradeUIV2(proj, loggedInUser), false);
			}));
			root.aEx_addChild(f.newButton("show BasicUpgradeUI", (GameObject button) =>
			{
				SimpleUiScreen.getOrAddScreen("Upgrade Plan").show(new BasicUpgradeUIV2(proj), false);
			}));

		root.aEx_addChild(f.newButton("show CameraPasswordUI", (GameObject button) =>
			{
				SimpleUiScreen.getOrAddScreen("CameraPasswordUI").show(
					new CameraPasswordUI("oldPass", (string a) => {}), false);
			}));

		root.aEx_addChild(f.newButton("show SlidePassword Config UI", (GameObject button) =>
			{
				SimpleUiScreen.getOrAddScreen("CameraPasswordUI").show(
					new SlidePasswordConfiguration((string password) => { RenraVo.SimpleUi.UI.Toast.show("Password="+password, 16, 1.5f); },
						() =>{ }), false);
			}));

		}

		/// <summary>
		/// Returns the SimpleUiScreen on the "MainScreen" singleton object, creating the object or
		/// component on first use; later calls reuse it.
		/// </summary>
		public static SimpleUiScreen getMainScreen()
		{
			GameObject main = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
			return main.aEx_GetOrAddComponent<SimpleUiScreen>();
		}
		
	}
}
