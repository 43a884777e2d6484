/*
 * Shows the options popup for one waypoint on a floorplan sheet and turns its buttons into actions
 * on that slide. The captions switch between location-marker and waypoint wording. Delete asks for
 * confirmation before removing the slide and refreshing the container, and move only tells the
 * user how to drag the waypoint. Each button closes the popup through saveAndCloseScreen.
 */
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using UnityEngine;
using static GalroLia.Algorithms.AlgoSiteStream;
using static GalroLia.Algorithms.AlgoFloorplanManagerHud;
using GalroLia.Algorithms;

namespace GalroLia.UI.FloorplanHud
{
	class PopupWaypointOptions : MenuOverlayV2
	{
		Project holo;
		Slide selectedWaypoint;
		SlideContainer slideContainer;
		System.Action onDeleted;
		SimpleUiScreen mainUiScreen;

		public PopupWaypointOptions(SimpleUiScreen mainUiScreen, Project proj, SlideContainer slideContainer, Slide selectedWaypoint, System.Action onDeleted)
			: base("WaypointOptions")
		{
			holo = proj;
			this.selectedWaypoint = selectedWaypoint;
			this.slideContainer = slideContainer;
			this.onDeleted = onDeleted;
			this.mainUiScreen = mainUiScreen;
		}

		public override void setupUiLinks(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, UiInjectionLinkMap map)
		{
			string weypointTitle = selectedWaypoint.hasLocationMarkerLabel() ? "Location Marker options" : "Waypoint options";
			map.setupText("CaptionNameText", weypointTitle);

			string moveWaypointTitle = selectedWaypoint.hasLocationMarkerLabel() ? "Move location marker" : "Move waypoint";
			map.setupText("Label-move", moveWaypointTitle);

			// The site stream button is wired but hidden right after setup. When used, it closes
			// the popup after discovery and starts streaming only if a camera connection instance
			// still exists.
			var sitestreamBtn = map.setupButton("button-sitestream", delegate (GameObject a)
				{
					AlgoFloorplanManagerHud.startSiteStreamDiscovery(mainUiScreen, target, delegate()
					{
						ui.saveAndCloseScreen();
						if (CameraWiFiClientConnection.instance(false) != null)
						{
							AlgoSiteStream.setupSiteStream(ui, holo, selectedWaypoint);
						}
                        else
                        {
							Log.e("CameraWiFiClientConnection has been destroyed");
                        }
					});
				});
			sitestreamBtn.gameObject.SetActive(false);

			map.setupButton("button-delete", delegate (GameObject a)
			{
				// The dialog is shown before the popup closes below, so the confirm callback runs
				// after this popup is gone.
				DialogBoxOverlayV2.show("Delete this scene", "Do you want to delete this scene?", "DELETE", delegate ()
				{
					bool removed = selectedWaypoint.removeSlideFromHolo();
					if (removed)
					{
						slideContainer.updateStatus(holo);
					}
					else
					{
						Log.e("Could not remove slide: " + selectedWaypoint);
					}
					// onDeleted fires whether or not the removal succeeded, while the status
					// refresh happens only on success.
					onDeleted.InvokeIfNotNull();
				});
				ui.saveAndCloseScreen();
			});

			map.setupButton("button-move-waypoint", delegate (GameObject a)
			{
				Toast.show("Please press & hold the waypoint to move it");
				ui.saveAndCloseScreen();
			});
		}
	}
}
