/*
 * Builds a sidebar listing a slide container's slides, shown and hidden by a toolbar button.
 * Floorplan slides become collapse panels with one entry per slide node, and other slides become
 * clickable text entries. slidePanelEntryMap links each slide or slide node to its entry and is
 * filled while the panel is built. It is then used to highlight the active slide's entry with a
 * dark Image background, which is removed from the previous entry when "leftOldSlide" fires.
 * Clicks broadcast "floorplanChanged" or "SlideClicked", or ask the scene controller to switch
 * slides.
 */
using System.Collections.Generic;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Toolbar;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UcHoloplayer.UI
{
    public class SidebarUI
    {
        /// <summary>
        /// May be null at construction; newSideBarVerticalContainer creates it then. A dictionary
        /// passed in receives the entries directly.
        /// </summary>
        private Dictionary<Slide, GameObject> slidePanelEntryMap = null;

        public SidebarUI(SceneController zenterio, Dictionary<Slide, GameObject> slidePanelEntryMap) {

            this.zenterio = zenterio;
            this.slidePanelEntryMap = slidePanelEntryMap;
        }

        private SceneController zenterio;

        public GameObject getSideBarOverlay (SimpleUiFactory f, GameObject verticalBar) {
            var sidebarButtonContainer = PlayerMode2dHUD.getHorizontalPanelWithDefaultBg( f );

            var p1RectTransform = sidebarButtonContainer.GetComponent<RectTransform>();
            p1RectTransform.aEx_init( 0, 1, 0, 0, 1, 1 );

            var contentSizeFitter = sidebarButtonContainer.GetComponent<ContentSizeFitter>();
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

            var layoutGroup = sidebarButtonContainer.GetComponent<HorizontalLayoutGroup>();
            if( layoutGroup != null ) 
            {
                layoutGroup.childAlignment = TextAnchor.UpperLeft;
            }

		    GameObject sideBarGO = newSideBarVerticalContainer( f );
            // The panel starts hidden; the sidebar button toggles it based on activeInHierarchy.
            sideBarGO.aEx_SetActive(false);

		    var sidebarBtn = f.newIcon ("UcSimpleUi/SimpleUi/Icons/white/toolbar/ic_list_white",
                (gameObj) => {
			        if (!sideBarGO.activeInHierarchy) {
					    sideBarGO.aEx_SetActive (true);
				    } else {
					    sideBarGO.aEx_SetActive (false);
				    }
            }, false);
                
		    f.addYellowLineToIcon (sidebarBtn);

		    LayoutElement le = sidebarBtn.AddComponent<LayoutElement> ();
		    le.preferredHeight = 32;
		    le.preferredWidth = 32;

		    sidebarButtonContainer.aEx_addChild (sidebarBtn);
            verticalBar.aEx_addChild (sidebarButtonContainer);

            // Order on a slide change: the new slide's entry is marked first, then the Image is
            // removed from the entry of the slide just left.
            EventBus.AddEventListener<Slide, Slide>(this, "leftOldSlide",
                delegate(Slide oldActiveSlide, Slide newActiveSlide) {
                // Returns early when no entries exist or when no slide was previously active.
                if (slidePanelEntryMap.isNullOrEmpty() || oldActiveSlide == null) {
                    return;
                }
                
                markSlideEntryInSlidePanelAsSelected(newActiveSlide);

                var slideOfSidebar = getSlideOfSidebar(oldActiveSlide);
                if (slideOfSidebar == null)
                {
                    return;
                }

                var gameObjOfSlidePanelEntry = slidePanelEntryMap.getValue(slideOfSidebar, null);

                if (gameObjOfSlidePanelEntry != null) {
                    gameObjOfSlidePanelEntry.aEx_RemoveComponent<Image>();
                }
            });

            // Runs after newSideBarVerticalContainer has filled the map, so the entry of the slide
            // active at build time is highlighted.
            markSlideEntryInSlidePanelAsSelected(zenterio.activeSlide);

            return sideBarGO;
        }

        private void markSlideEntryInSlidePanelAsSelected(Slide slide)
        {
            if (slidePanelEntryMap.isNullOrEmpty()) {
                return;
            }

            var slideOfSidebar = getSlideOfSidebar(slide);
            if (slideOfSidebar == null)
            {
                return;
            }

            var entryGameObj = slidePanelEntryMap.getValue(slideOfSidebar, null);

            if (entryGameObj != null) {
                var uiModifier = entryGameObj.aEx_GetOrAddComponent<Image>();
                // Adding or recolouring an Image is what marks an entry; removing the Image clears
                // the mark.
                uiModifier.color = "242424".HexToColor();
            }
        }

        /// <summary>
        /// Maps a slide to its map key. A slide whose parent is a floorplan maps to itself. Any
        /// other slide maps to its parent, so a slide with no parent yields null and nothing is
        /// marked.
        /// </summary>
        private static Slide getSlideOfSidebar(Slide slide)
        {
            Slide parentFloorplan = slide.getParentSlide();
            return (parentFloorplan != null && parentFloorplan.isFloorplanSlide()) ? slide : parentFloorplan;
        }

        private GameObject newSideBarVerticalContainer (SimpleUiFactory f) {
            // The map is created lazily when the constructor received null.
            if (slidePanelEntryMap == null) {
		        slidePanelEntryMap = new Dictionary<Slide, GameObject> ();
		    }

		    var scrollableContent = f.newVerticalPanel();
            var scrollWrapper = f.newScrollWrapper( scrollableContent );

            var r1 = scrollWrapper.aEx_GetOrAddComponent<RectTransform>();
            r1.aEx_init( 0.5f, 1, 0, 0, 0, 1 );

            var img = scrollWrapper.aEx_GetOrAddComponent<Image>();
            img.color = f.usedColors.colorBg;

            var le = scrollWrapper.aEx_GetOrAddComponent<LayoutElement> ();
            le.flexibleHeight = 1;
            le.flexibleWidth = 1;

            var cs = scrollWrapper.aEx_GetOrAddComponent<ContentSizeFitter>();
            
            scrollableContent.aEx_GetOrAddComponent<Image>().aEx_setColor( f.usedColors.colorBg );
            
		    // Entries are added in the container's slide order, so the sidebar keeps that order.
		    foreach (var slide in zenterio.slideContainer.slides) {
                if (slide.isFloorplanSlide()) 
                {
                    scrollableContent.aEx_addChild( newSlidePanelEntryForFloorplan(  f, slide) );
                } else 
                {
                    scrollableContent.aEx_addChild( newSlidePanelEntryForSlide(  f, slide) );
                }
            }
            
			
            return scrollWrapper;
		}

		GameObject newSlidePanelEntryForFloorplan(SimpleUiFactory f, Slide slide) {
			// The arrow icon marks floorplans that have child slide nodes.
			var addIcon = (!slide.hasSlideNodes()) ? "UcHoloplayer/Icons/white/ic_tree_ui_sheet" : "UcHoloplayer/Icons/white/ic_tree_ui_sheet_arrow";
			var floorplanCollapsePanel = f.newVerticalCollapsePanel( slide.slideName, -1, 8, 0.12f, addIcon, false, 
				delegate(){
					EventBus.Broadcast("floorplanChanged", slide.getParentFloorplan());
				});

			// The header click plane is the first child of the panel's first child.
			var floorplanClickPlane = floorplanCollapsePanel.aEx_GetChild (0).aEx_GetChild (0);
			floorplanClickPlane.GetComponent<Image> ().color = f.usedColors.colorWeakContrastToBackground;
			setImgPreferredWidthHeight (floorplanClickPlane, 32f);

			setupPaddingAndSpacing (floorplanCollapsePanel);

			if (slide.hasSlideNodes ()) {
				for (int i = 0; i < slide.slideNodesV2.Count; i++) {
					var slideNode = slide.slideNodesV2 [i];
					var fpChild = newSlidePanelEntryForFloorplanChild (f, slide, slideNode);
					floorplanCollapsePanel.aEx_addChild (fpChild);
					// Dictionary.Add throws if a slide node is already a key, so each node may
					// appear only once in the map. A floorplan without nodes is keyed by itself
					// instead.
					slidePanelEntryMap.Add (slideNode, fpChild);
				}
			} else {
				slidePanelEntryMap.Add (slide, floorplanCollapsePanel);
			}

			return floorplanCollapsePanel;
		}

		private static void setupPaddingAndSpacing (GameObject collapsePanel) {
			var vlg = collapsePanel.aEx_GetOrAddComponent<VerticalLayoutGroup> ();
			// Negative spacing pulls child entries 16 units closer than their layout would place
			// them.
			vlg.spacing = -16;
			vlg.padding.left = 16;
			vlg.padding.right = 16;
			vlg.padding.top = 8;
			vlg.padding.bottom = 8;
		}

		GameObject newSlidePanelEntryForFloorplanChild (SimpleUiFactory f, Slide parentFloorplan, Slide fpChild) {
			// The placeholder before the entry indents floorplan children.
			var dummyGO = f.newHorizontalPanel ();
			dummyGO.aEx_addChild (f.newPlaceholder ());

			var addIcon = (!fpChild.hasSlideNodes()) ? "UcHoloplayer/Icons/white/ic_tree_ui_scene" : "UcHoloplayer/Icons/white/ic_tree_ui_time";
			var entry = f.newTextWithImage (addIcon, fpChild.slideName, 0.12f, TextAnchor.MiddleLeft, 8);
			entry.GetComponentInChildren<Image> ().color = f.usedColors.colorWeakContrastToBackground;
			var entryIcon = entry.aEx_GetChild (0);
			setImgPreferredWidthHeight (entryIcon, 32f);
			dummyGO.aEx_addChild (entry);

			f.setOnClick (dummyGO, 
				delegate(GameObject obj) {
					// "floorplanChanged" is sent only when the clicked entry belongs to a
					// floorplan other than the active slide's parent.
					if (parentFloorplan != zenterio.activeSlide.getParentSlide()) {
						EventBus.Broadcast("floorplanChanged", parentFloorplan);
					}
					// Picks the slide of fpChild whose timestamp is close to the active slide's,
					// so switching keeps roughly the same point in time.
					var slideNode = fpChild.getSlideWithSimilarTimestamp(zenterio.activeSlide);
					zenterio.switchToSlideWithSimilarTimestampToCurrentSlide(
						slideNode,
						ZenterioV2.getMainScreenGameObjParent());
				}, false);

			return dummyGO;
		}

		private static void setImgPreferredWidthHeight (GameObject imgGO, float size) {
			// Any existing LayoutElement is removed so that the added one carries only the given
			// square size.
			imgGO.aEx_RemoveComponent<LayoutElement> ();
			var le1 = imgGO.aEx_GetOrAddComponent<LayoutElement> ();
			le1.preferredHeight = size;
			le1.preferredWidth = size;
		}

		GameObject newSlidePanelEntryForSlide(SimpleUiFactory f, Slide slide) {
			var addIcon = (!slide.hasSlideNodes()) ? "UcHoloplayer/Icons/white/ic_tree_ui_scene" : "UcHoloplayer/Icons/white/ic_tree_ui_time";
			var entry = f.newTextWithImage (addIcon, slide.slideName, 0.12f, TextAnchor.MiddleLeft, 8);
			entry.GetComponentInChildren<Image>().color = f.usedColors.colorWeakContrastToBackground;
			var entryIcon = entry.aEx_GetChild (0);
			setImgPreferredWidthHeight (entryIcon, 32f);

			f.setOnClick (entry, 
				delegate(GameObject obj) {
					// A click here only broadcasts "SlideClicked" with the slide; this method does
					// no switching itself.
					EventBus.Broadcast("SlideClicked", slide);
				}, false);

            var le = entry.aEx_GetOrAddComponent<HorizontalLayoutGroup>();
            le.padding.left = le.padding.right = 24;
			le.padding.top = le.padding.bottom = 8;

            return entry;
		}
    }
}
