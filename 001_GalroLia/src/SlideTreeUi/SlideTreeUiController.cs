/*
 * Loads a tree-view prefab and fills it with a container's top-level slides, expanding floorplan
 * slides into their child slide nodes on demand. Item binding sets each row's name, icon and
 * expander, and routes a row's button click to onSlideSelected. A listener on the prefab root for
 * the "enteredNewSlide" event expands the slide's floorplan and selects the matching row. The
 * tree-view handlers are detached again when the tree view's GameObject is destroyed.
 */
using System;
using Battlehub.UIControls;
using JetBrains.Annotations;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace SlideTreeUi
{
	public class SlideTreeUiController
	{
		/// <summary>
		/// Null until loadAndSetupTreeUiPrefab runs; before that, setSelectedItem's tree calls fail
		/// inside its try block and only log an error.
		/// </summary>
		[CanBeNull] private VirtualizingTreeView treeView;
		public Action<Slide> onSlideSelected;

		public SlideTreeUiController()
		{
		}

		[NotNull]
		public GameObject loadAndSetupTreeUiPrefab(SlideContainer slides)
		{
			var go = IO.loadPrefab("SlideTreeUi");
			var uiInjectionLinkMap = go.createUiInjectionLinkMap();

			treeView = uiInjectionLinkMap.getTargetComp<VirtualizingTreeView>("SlideTreeUi");
			treeView.AutoExpand = true;

			setupCallbacks(treeView);
			treeView.Items = slides.slides;

			EventBus.AddEventListener<Slide>(go, "enteredNewSlide", newSlide => { setSelectedItem(newSlide); });

			return go;
		}

		public void setSelectedItem(Slide newSlide)
		{
			var floorplan = newSlide.getParentFloorplan();
			var parenSlide = newSlide.getParentSlide();

			// A slide whose parent is a floorplan is itself a row in the tree and is selected
			// directly; for a deeper slide its parent slide is selected instead.
			var slideToSelect = parenSlide.isFloorplanSlide() ? newSlide : parenSlide;

			try
			{
				// Expanding the floorplan first makes its child rows exist so the selection can
				// find them.
				treeView.Internal_Expand(floorplan);
				treeView.SelectedItem = slideToSelect;
			}
			catch
			{
				Log.e("failed to select an item");
			}
		}

		private void setupCallbacks([NotNull] VirtualizingTreeView treeView)
		{
			treeView.ItemDataBinding += OnItemDataBinding;
			treeView.SelectionChanged += OnSelectionChanged;
			treeView.ItemExpanding += OnItemExpanding;

			var onDestroyComp = treeView.gameObject.aEx_GetOrAddComponent<OnDestroyListener>();
			// Assigning replaces any earlier onDestroy callback on this listener; removing the
			// same method groups undoes the subscriptions made above.
			onDestroyComp.onDestroy = () =>
			{
				treeView.ItemDataBinding -= OnItemDataBinding;
				treeView.SelectionChanged -= OnSelectionChanged;
				treeView.ItemExpanding -= OnItemExpanding;
			};
		}

		// called from UI
		private void OnItemDataBinding(object sender, VirtualizingTreeViewItemDataBindingArgs e)
		{
			var slide = e.Item as Slide;

			if (slide != null)
			{
				var m = e.ItemPresenter.createUiInjectionLinkMap();
				m.setupText("SlideName", slide.slideName);

				// Only floorplan slides that have slide nodes get an expander, and OnItemExpanding
				// then supplies their children.
				e.HasChildren = slide.hasSlideNodes() && slide.isFloorplanSlide();

				// icon setup
				var icon = m.getTargetComp<Image>("SlideIcon");

				if (slide.isFloorplanSlide())
				{
					icon.gameObject.aEx_SetActive(false);
				}
				else
				{
					var iconPath = "";

					icon.gameObject.aEx_SetActive(true);

					// Slides in a time-travel relation, as parent or child, get the time icon; all
					// other non-floorplan slides get the scene icon.
					if (slide.isTimetravelChild() || slide.isTimetravelParent())
					{
						iconPath = "UcHoloplayer/Icons/white/ic_tree_ui_time";
					}
					else
					{
						iconPath = "UcHoloplayer/Icons/white/ic_tree_ui_scene";
					}

					icon.sprite = IO.loadAsset<Sprite>(iconPath);
				}

				// Both indicator objects are shown for floorplan slides and hidden for all other
				// slides.
				m.getTargetComp<GameObject>("Expanded").aEx_SetActive(slide.isFloorplanSlide());
				m.getTargetComp<GameObject>("Collapsed").aEx_SetActive(slide.isFloorplanSlide());

				// onSlideSelected is read at click time, so a handler set after binding is still
				// used; if it is null, the click does nothing.
				m.setupButton("SlideTreeItemButton", delegate { onSlideSelected?.Invoke(slide); });
			}

			// Set for every item, slide or not, so no row can be dragged, dropped onto or edited.
			e.CanDrag = false;
			e.CanDrop = false;
			e.CanEdit = false;
		}


		// we need the children
		private static void OnItemExpanding(object sender, VirtualizingItemExpandingArgs e)
		{
			var data = e.Item as Slide;

			// Items with null or empty slideNodesV2 leave Children unset.
			if (data != null && !data.slideNodesV2.isNullOrEmpty())
			{
				e.Children = data.slideNodesV2;
			}
		}

		private static void OnSelectionChanged(object sender, SelectionChangedArgs e)
		{
		}
	}
}
