/*
 * Shows the rooms a hotspot can be linked to and reports the user's choice. createUi builds the
 * list from the floorplan slide's linkable slides for the active slide, then sets up
 * onWaypointSelected. Each RoomListItemUi row finds this screen through the UI and calls that
 * delegate when clicked. The delegate closes the screen and passes the chosen slide to the
 * callback given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UcGoogleAnalytics;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GalroLia
{
	public class SelectRoomForLinkUi : UiScreen
	{
		private Slide activeSlide;

		private Slide currentFloorplanSlide;

		internal Action<Slide> onWaypointSelected;

		private Action<Slide> onSelected;

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			AnalyticsHelper.TrackScreenEvent("SelectRoomForLinkUi", "Select room for link", string.Empty, -1);
			List<Slide> list = currentFloorplanSlide.listOfLinkableSlidesV3(activeSlide);
			// The list is reversed before display, so slides returned as A, B, C are shown as C,
			// B, A.
			list.Reverse();
			GameObject gameObject = f.newActionbar(ui, "Select room for link", TextAnchor.MiddleLeft);
			List<Slide> items = list;
			target.aEx_addChild(f.createListUi<Slide, RoomListItemUi>(ui, items, gameObject, null, -1f, false, true), false, false);
			// This delegate is set after the list is built, but rows only call it on a click, so
			// it is in place by then. The screen is saved and closed before onSelected runs.
			onWaypointSelected = delegate(Slide selectedTargetSlide)
			{
				ui.saveAndCloseScreen();
				onSelected(selectedTargetSlide);
			};
		}

		public SelectRoomForLinkUi(Slide currentWP, Slide activeSlide, Action<Slide> onSelected)
		{
			currentFloorplanSlide = currentWP;
			this.onSelected = onSelected;
			this.activeSlide = activeSlide;
		}

		internal class RoomListItemUi : RenraVo.SimpleUi.UI.ListUi.ListUiItem<Slide>
		{
			private const int textCaptionSize = 20;

			private GameObject imageGo;

			private GameObject mainTextGo;

			private Text mainText;

			private Button button;

			private SimpleUiScreen ui;

			private Slide slideListItem;

			private SelectRoomForLinkUi listUi;

			public GameObject setupUi(GameObject obj, SimpleUiScreen ui, SimpleUiFactory f, Slide item)
			{
				this.ui = ui;
				slideListItem = item;
				// The owning screen is looked up once per row and then cached, because every click
				// goes through its onWaypointSelected delegate.
				if (listUi == null)
				{
					listUi = ui.getCurrentUiModifier<SelectRoomForLinkUi>();
				}
				string iconPath = "UcHoloplayer/Icons/white/ic_hotspot";
				// A null obj means a new row has to be built. Otherwise a recycled row is rebound:
				// its click listener is replaced so it no longer selects the slide it showed
				// before.
				if (obj == null)
				{
					obj = f.newHorizontalPanel(TextAnchor.MiddleCenter);
					imageGo = obj.aEx_addChild(f.newImage(iconPath, 0.2f, null, -1f), false, false);
					mainTextGo = obj.aEx_addChild(f.newTextCaption(item.slideName, textCaptionSize, TextAnchor.MiddleLeft, 1f), false, false);
					mainText = mainTextGo.GetComponentInChildren<Text>();
					obj.aEx_GetOrAddComponent<RectMask2D>();
					button = f.setOnClick(obj, delegate
					{
						selectRoom(item);
					}, true);
				}
				else
				{
					mainText.text = item.slideName;
					button.onClick.RemoveAllListeners();
					button.onClick.AddListener(delegate
					{
						selectRoom(item);
					});
				}
				return obj;
			}

			private void selectRoom(Slide item)
			{
				listUi.onWaypointSelected(item);
				Toast.show("Linked to room '" + item.slideName + "'", 16, 1.5f);
			}
		}
	}
}
