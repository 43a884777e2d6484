/*
 * Builds the floorplan HUD's options popup and the popups it opens: a label filter list and a
 * sheet picker. PopupFloorplanHudOptions wires its buttons to the project's slide container, the
 * shared filter list and the HDR setting. The Filter button opens PopupSelectFilter, which wraps
 * each label/checked pair in a LabelCategory and hands them to a list UI that builds one
 * FilterItemUi per entry. Checkbox changes travel back through the LabelCategory callback into the
 * options popup, which writes the new state into the shared filter list and raises onFilterUpdate.
 * PopupSelectSheet lists the container's floorplan slides and reports the tapped one through its
 * callback.
 */
using UcHoloplayer.Controller;
using System;
using RenraVo.SimpleUi.UI;
using UnityEngine;
using RenraVo.SimpleUi;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.ListUi;
using ZentaFen;
using UcHoloplayer.DataModel;
using UnityEngine.UI;
using RenraVo.SimpleUi.UI.Helper;
using Canvas = UnityEngine.Canvas;

namespace GalroLia.UI.FloorplanHud
{
	class PopupFloorplanHudOptions: MenuOverlayV2
	{
		Project holo;
		SimpleUiScreen mainUiScreen;
		/// <summary>
		/// Count shown next to the "Location Marker" filter entry; it is passed to
		/// PopupSelectFilter unchanged.
		/// </summary>
		int locationMarkerSum;

		/// <summary>
		/// Raised after every filter checkbox change, whether or not the label was found in the
		/// filter list.
		/// </summary>
		public System.Action onFilterUpdate;

		public PopupFloorplanHudOptions(SimpleUiScreen mainUiScreen, Project proj, int locationMarkerSum): base("PopupFloorplanHudOptions")
		{
			holo = proj;
			this.mainUiScreen = mainUiScreen;
			this.locationMarkerSum = locationMarkerSum;
		}

		public override void setupUiLinks(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, UiInjectionLinkMap map)
		{
			// The handler repeats the visibility check from below, so a tap does nothing if the
			// container has no usable labels.
			var filterButton = map.setupButton("Filter", delegate(GameObject a)
			{
				if (TourManager.getSlideContainer(holo).labels != null && !TourManager.getSlideContainer(holo).labels.allowedToUse.isNullOrEmpty())
				{
					show(new PopupSelectFilter(FilterManager.instance(false).getFilterLabelList(), locationMarkerSum, delegate(Label selectedFilter, bool isChecked)
					{
						// Matches with == on Label and updates the pair inside the list returned
						// by FilterManager, so the choice outlives this popup; an unknown label
						// leaves the list untouched.
						int index = FilterManager.instance(false).getFilterLabelList().FindIndex(x => x.first == selectedFilter);
						if(index >= 0) FilterManager.instance(false).getFilterLabelList()[index].setSecond(isChecked);

						onFilterUpdate?.Invoke();
					}, "Filter"));
				}
			});
			// Hidden when the slide container has no labels or an empty allowedToUse list, since
			// there is then nothing to filter.
			filterButton.gameObject.SetActive(TourManager.getSlideContainer(holo).labels != null && !TourManager.getSlideContainer(holo).labels.allowedToUse.isNullOrEmpty());

			map.setupButton("AddSheet", delegate(GameObject a)
			{
				// The popup is closed on its own screen first, then the floorplan chooser opens on
				// the main screen given at construction.
				ui.cancelAndCloseScreen();
				mainUiScreen.show(new ChooseFloorplanUIV2(holo, TourManager.getSlideContainer(holo)));
			});

			map.setupToggleCheckbox("HDRCheckMode", JobWalkSettings.getHDREnabled(), delegate(bool isChecked)
			{
				// setHDREnabled reports false when the switch is refused; the user then gets a
				// dialog asking for a camera connection, and the callback still returns true.
				var ok = JobWalkSettings.setHDREnabled(isChecked);
				if (!ok)
				{
					DialogBoxOverlayV2.showInfo("Can't switch HDR mode", "Please connect to a 360 camera before switching HDR mode.", "OK", delegate ()
					{

					});
				}
				return true;
			});

			map.setupText("ProjectNameText", holo.name);

			// Cancelling the popup saves the screen instead of discarding it.
			target.AddComponent<OnCancelListener>().onCancel = delegate{
				ui.saveScreen();
				return true;
			};
		}
	}

	class PopupSelectFilter: RenraVo.SimpleUi.UI.MenuOverlayV2
	{
		Action<Label, bool> onLabelSelected;
		List<Pair<Label, bool>> list;
		string title;
		int locationMarkerSum;

		public PopupSelectFilter(List<Pair<Label, bool>> list, int locationMarkerSum, Action<Label, bool> onLabelSelected, string title): base("PopupSelectFilter")
		{
			this.onLabelSelected = onLabelSelected;
			this.list = list;
			this.title = title;
			this.locationMarkerSum = locationMarkerSum;
		}

		public override void setupUiLinks(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, UiInjectionLinkMap map)
		{
			map.setupText("Title", title);

			// Each pair becomes a LabelCategory; only the label named exactly "Location Marker"
			// carries locationMarkerSum, and all others get -1.
			var filteredList = new FilterableList<LabelCategory>(list.ConvertAll(x => new LabelCategory(x.first, x.second, onLabelSelected, (x.first.name == "Location Marker" ? locationMarkerSum: -1 ))));

			NonPooledFilterableListUi.createNonPooledListUi<LabelCategory, FilterItemUi>(filteredList, ui, f, map.getGameObject("CategoryContainer"));
		}

	}

	class FilterItemUi : ListUiItem<LabelCategory>
	{
		string prefabName = "FilterItemVelvatro";
		Text title;
		Toggle checkbox;

		/// <summary>
		/// The object is built from the prefab only when no reusable one is passed. Otherwise the
		/// Text and Toggle captured on that first build are pointed at the new model, while the
		/// checked state, count and icon keep their first values.
		/// </summary>
		public GameObject setupUi(GameObject reusableObj, SimpleUiScreen ui, SimpleUiFactory f, LabelCategory model)
		{
			Func<bool, bool> onCheckboxChanged = delegate (bool isChecked)
			{
				// Forwards the change to the callback stored in the model, which the filter popup
				// supplied.
				model.getOnSelectedAction()?.InvokeIfNotNull(model.getLabel(), isChecked);
				return true;
			};

			if (reusableObj == null)
			{
				reusableObj = RenraVo.SimpleUi.Util.IO.loadPrefab(prefabName);
				var map = reusableObj.createUiInjectionLinkMap();

				title = map.setupText("FilterName", model.getLabel().name);
				checkbox = map.setupToggleCheckbox(prefabName, model.isSelected(), null, onCheckboxChanged);
				map.setupText("notification-number", model.getSum().ToString());

				// Example: a sum of 3 on "Location Marker" shows the icon; a sum of 0 or -1, or
				// any other label, hides it.
				var show = model.getSum() > 0 && model.getLabel().name == "Location Marker";
				map.getTargetComp<GameObject>("notification-icon").aEx_SetActive(show);
			}
			else
			{
				title.text = model.getLabel().name;
				checkbox.setOnValueChangedAction(onCheckboxChanged);
			}

			return reusableObj;
		}
	}

	/// <summary>
	/// Row model for one filter entry: the label, its initial checked state, the change callback,
	/// and a count where -1 means none was given.
	/// </summary>
	public class LabelCategory
	{
		Label label;
		Action<Label, bool> onLabelSelected;
		bool selected;
		int sum;

		public LabelCategory(Label label, bool selected, Action<Label, bool> onLabelSelected, int sum = -1)
		{
			this.label = label;
			this.onLabelSelected = onLabelSelected;
			this.selected = selected;
			this.sum = sum;
		}

		public Label getLabel()
		{
			return label;
		}

		public Action<Label, bool> getOnSelectedAction()
		{
			return onLabelSelected;
		}

		public bool isSelected()
		{
			return selected;
		}
		
		public int getSum()
		{
			return sum;
		}
	}


	class PopupSelectSheet: RenraVo.SimpleUi.UI.MenuOverlayV2
	{
		SlideContainer slideContainer;
		Action<Slide> onSlideSelected;

		public PopupSelectSheet(SlideContainer slideContainer, System.Action<Slide> onSlideSelected): base("PopupSelectSheet")
		{
			this.slideContainer = slideContainer;
			this.onSlideSelected = onSlideSelected;
		}

		public override void setupUiLinks(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, UiInjectionLinkMap map)
		{
			// One row per floorplan slide of the container.
			var filteredList = new FilterableList<Slide>( slideContainer.getFloorplanSlides() );
			NonPooledFilterableListUi.createNonPooledListUi<Slide, SheetUiItem>(filteredList, ui, f, map.getGameObject("SheetContainer"));
		}

		class SheetUiItem: ListUiItem<Slide>
		{
			string prefabName = "SheetItemVelvatro";
			Text title;
			Button button;

			public GameObject setupUi(GameObject reusableObj, SimpleUiScreen ui, SimpleUiFactory f, Slide model)
			{
				var itemClicked = new UnityEngine.Events.UnityAction<GameObject>(delegate (GameObject a)
				{
					// The nested item reaches the open PopupSelectSheet through the screen to call
					// its private callback, and only then closes the popup.
					var thisScreen = ui.getCurrentScreenAs<PopupSelectSheet>();
					thisScreen.onSlideSelected(model);
					ui.cancelAndCloseScreen();
				});

				if (reusableObj == null)
				{
					reusableObj = RenraVo.SimpleUi.Util.IO.loadPrefab(prefabName);
					var map = reusableObj.createUiInjectionLinkMap();

					title = map.setupText("SheetName", model.slideName);
					button = map.setupButton("button-sheet-item", itemClicked);
				}
				else
				{
					title.text = model.slideName;
					button.setOnClickAction(itemClicked);
				}

				return reusableObj;
			}
		}
	}
}
