/*
 * Builds and runs a floorplan mini-map: a dropdown of floorplan slides, a clipped, draggable and
 * zoomable floorplan image with waypoint markers, and a column of icon buttons for expand,
 * compress, fit, focus and zoom. setMiniMap builds the whole tree once. After that, EventBus
 * events drive it: "floorplanChanged" rebuilds the floorplan image and "enteredNewSlide" refreshes
 * which marker shows the selected overlay. The floorplanSpriteGO field holds the image currently
 * shown and is replaced whenever the floorplan changes. Sizing and marker placement are deferred
 * to the next update or frame, so they read rects after layout has run. Expanding moves the panel
 * into a horizontal container, and compressing moves it back to the top of the vertical panel.
 */
using System;
using System.Collections.Generic;
using UcInput;
using UC;
using UC.EventSystems;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using RenraVo.SimpleUi;
using UnityEngine.Events;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.EventSystems;
using RenraVo.SimpleUi.UI.DropdownExt;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.Controls;
using static MonoCommandFactory;

namespace UcHoloplayer.UI {
    [Obsolete("see VelvatroFloorplanHudV3 for new version")]
    public class MiniMapUI {

        /// <summary>
        /// Name given to the overlay child that marks the active waypoint; updateWaypointSpritesV2
        /// finds overlays by child count, not by this name.
        /// </summary>
        static string WAYPOINT_SELECTED_NAME = "selected";

        /// <summary>
        /// Preferred width of the clipped floorplan area in the compressed layout;
        /// onCompressIconClicked restores this value after an expand.
        /// </summary>
        public static float preferredWidthHorizontalLayoutEl = 200;
        /// <summary>
        /// Width reserved for the icon column; on expand it is subtracted from the row width so the
        /// floorplan area and the icons together fill the row.
        /// </summary>
        public static float preferredWidthIconsverticalLayoutEl = 40;

        /// <summary>
        /// Main scene controller, taken from the manager; it supplies the slides, the active slide
        /// and the active floorplan.
        /// </summary>
        SceneController zenterio;
        /// <summary>
        /// Manager that supplies the marker sprites and slide switching, and hosts the deferred
        /// calls that refresh markers.
        /// </summary>
        ZenterioV2 zenterioManager;

        /// <summary>
        /// Image currently shown. The lambdas read this field at call time, so zoom and focus act
        /// on the replacement after resetFloorplanSpriteGO.
        /// </summary>
        GameObject floorplanSpriteGO;
        GameObject miniMapUIGO;

        /// <summary>
        /// Gets true on expand and false on compress; it may be null.
        /// </summary>
        Action<bool> onMapExpanded;

        /// <summary>
        /// Stores references only; no UI exists until setMiniMap runs.
        /// </summary>
        public MiniMapUI(ZenterioV2 zenterio) {
            this.zenterioManager = zenterio;
            this.zenterio = zenterio.mainZenterio;
        }

        /// <summary>
        /// Works only after setMiniMap has assigned miniMapUIGO; before that the field is null.
        /// </summary>
        public void setMapActive(bool active) {
            miniMapUIGO.SetActive(active);
        }

        /// <summary>
        /// verticalPanelChild becomes the mini-map root. parentVerticalPanel is its home when
        /// compressed and parentHorizontalContainer its home when expanded. The root must already
        /// carry a VerticalLayoutGroup and a ContentSizeFitter, because they are fetched with
        /// GetComponent, not added.
        /// </summary>
        public void setMiniMap(SimpleUiFactory f, GameObject parentHorizontalContainer, GameObject parentVerticalPanel,
            GameObject verticalPanelChild, Action<bool> onMapExpanded = null) {

            this.onMapExpanded = onMapExpanded;
            miniMapUIGO = verticalPanelChild;
            // Controller handed to the dropdown so the floorplanChanged listener can change the
            // selected entry from code.
            var dropdownContrForFloorplan = new RemoteContr();

            var floorplanEntriesDd = new List<Pair<Dropdown.OptionData, Action>>();
            int idxDropdownOption = 0;

            // When there are no floorplan slides, nothing below is built and no event listeners
            // are registered.
            var floorplanSlides = zenterio.slideContainer.getFloorplanSlides();
            var floorplanParentLayout = new GameObject("FloorplanParentLayout");


            if (!floorplanSlides.isNullOrEmpty()) {
                // With no active floorplan the first one is drawn, but the dropdown index is then
                // forced to -1, so no entry shows as selected.
                var shownFloorplanSlide = zenterio.getActiveFloorplanSlide() ?? floorplanSlides[0];
                floorplanSpriteGO = getFloorplanGO(shownFloorplanSlide, shownFloorplanSlide.floorplanDetails);
                floorplanSpriteGO.AddComponent<DraggableV3>();
                floorplanSpriteGO.AddComponent<ZoomableViaScale>();

                idxDropdownOption = getSelectedFloorplanIdx(floorplanSlides, zenterio.getActiveFloorplanSlide());
                for (int i = 0; i < floorplanSlides.Count; i++) {
                    var floorplanSlide = floorplanSlides[i];
                    // Each entry only broadcasts its own slide. The lambda captures the
                    // per-iteration local, so every option carries a different slide. The switch
                    // itself happens in the floorplanChanged listener.
                    floorplanEntriesDd.Add(new Pair<Dropdown.OptionData, Action>(
                        new Dropdown.OptionData(floorplanSlide.slideName),
                         () => {
                             EventBus.Broadcast("floorplanChanged", floorplanSlide);
                         }));
                }

                if (zenterio.getActiveFloorplanSlide() == null) {
                    idxDropdownOption = -1;
                }


                var parentVerticalPanel_rc = verticalPanelChild.
                   aEx_GetOrAddComponent<RectTransform>().aEx_initStretchStretch();

                // This layout group also serves as the owner of the enteredNewSlide listener
                // below.
                var ly = verticalPanelChild.GetComponent<VerticalLayoutGroup>();
                ly.childAlignment = TextAnchor.UpperLeft;

                var contentSizeFitterVertical = verticalPanelChild.GetComponent<ContentSizeFitter>();
                // Unconstrained vertical fit lets the stretched rect, not the content, decide the
                // panel's height.
                contentSizeFitterVertical.verticalFit = ContentSizeFitter.FitMode.Unconstrained;

                var ddFloorplans = f.newDropdown(floorplanEntriesDd, idxDropdownOption, Color.white, f.usedColors.colorContrastToBackground,
                    dropdownContrForFloorplan, 0.4f);

                // The dropdown is expected to contain a child named "BlackLine", which is
                // recoloured to the accent colour.
                var blackline = ddFloorplans.aEx_GetChild("BlackLine");
                blackline.GetComponent<Image>().color = f.usedColors.colorAccent;
                ddFloorplans.AddComponent<Image>().color = f.usedColors.colorTransparent;

                verticalPanelChild.aEx_addChild(ddFloorplans);

                // Row holding the clipped floorplan area on the left and the icon column on the
                // right.
                var floorplanHorizontalPanel = verticalPanelChild.aEx_addChild(
                       f.newHorizontalPanel(TextAnchor.MiddleCenter));
                floorplanHorizontalPanel.AddComponent<Image>().color = f.usedColors.colorTransparent;
                var hLayoutHFCHorizPanel = floorplanHorizontalPanel.aEx_GetOrAddComponent<HorizontalLayoutGroup>();
                hLayoutHFCHorizPanel.childForceExpandHeight = true;

                var contentSizeFitter = floorplanHorizontalPanel.GetComponent<ContentSizeFitter>();
                contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

                floorplanHorizontalPanel.aEx_addChild(floorplanParentLayout);
                // floorplanParentLayout is the viewport. RectMask2D clips the image when it is
                // dragged or zoomed past the area's edges.
                var sizeMaskHorizontalLayout = floorplanParentLayout.AddComponent<RectMask2D>();
                floorplanParentLayout.aEx_GetOrAddComponent<RectTransform>().aEx_initStretchStretch();
                var floorplanParentLayoutlayoutEl = floorplanParentLayout.AddComponent<LayoutElement>();
                floorplanParentLayoutlayoutEl.preferredWidth = preferredWidthHorizontalLayoutEl;

                // Scaling waits for the next update, when the viewport has a laid-out rect. The
                // image is parented to the viewport a few lines below, before this runs.
                MonoCommandFactory.execOnNextUpdate(floorplanSpriteGO, () => {
                    calculateFloorplanSpriteSize(floorplanParentLayout);

                });

              
                floorplanParentLayout.aEx_addChild(floorplanSpriteGO);

                var floorplanVerticalPanel = floorplanHorizontalPanel.aEx_addChild(f.newVerticalPanel());
                var layoutElVerticalBar = floorplanVerticalPanel.AddComponent<LayoutElement>();
                layoutElVerticalBar.preferredWidth = preferredWidthIconsverticalLayoutEl;
                var contentSizeFitterVerticalBar = floorplanVerticalPanel.aEx_GetOrAddComponent<ContentSizeFitter>();
                contentSizeFitterVerticalBar.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;


                // Both are declared as null up front so the expand handler can refer to
                // compressIcon, which is created later. The lambda reads the variable when
                // clicked.
                GameObject expandIcon = null;
                GameObject compressIcon = null;


                // Expand: notify, reparent into the horizontal container and rebuild at once so
                // widths are current. Then force the row to fill, widen the floorplan area and
                // reposition the image. On the next update, rescale it and shrink the markers.
                expandIcon = f.newImage("UcSimpleUi/SimpleUi/Icons/white/ic_expand", 0.05f, new UnityAction<GameObject>(delegate {
                    onMapExpanded.InvokeIfNotNull(true);

                    verticalPanelChild.aEx_SetParent(parentHorizontalContainer);

                    var verticalChildRC = verticalPanelChild.aEx_GetOrAddComponent<RectTransform>();
                    verticalChildRC.aEx_initStretchStretch();
                    LayoutRebuilder.ForceRebuildLayoutImmediate(verticalChildRC);


                    floorplanHorizontalPanel.GetComponent<ContentSizeFitter>().
                     verticalFit = ContentSizeFitter.FitMode.Unconstrained;

                    floorplanHorizontalPanel.GetComponent<HorizontalLayoutGroup>().childForceExpandHeight = true;
                    floorplanHorizontalPanel.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = true;
                    floorplanParentLayoutlayoutEl = floorplanParentLayout.aEx_GetOrAddComponent<LayoutElement>();
                    // Example: a row width of 800 gives a preferred width of 800 - 40 = 760 for
                    // the floorplan area.
                    floorplanParentLayoutlayoutEl.preferredWidth = floorplanHorizontalPanel.aEx_GetOrAddComponent<RectTransform>().GetWidth() - preferredWidthIconsverticalLayoutEl;
                    floorplanSpriteGO.transform.localPosition = new Vector3(0, -floorplanHorizontalPanel.aEx_GetOrAddComponent<RectTransform>().GetHeight() / 2);


                    MonoCommandFactory.execOnNextUpdate(floorplanSpriteGO, () => {
                        calculateFloorplanSpriteSize(floorplanParentLayout);

                        floorplanSpriteGO.transform.ForEachChild(delegate (GameObject waypointGO) {
                            // The marker scale is set while LockToScreenSizeV2 is disabled.
                            // Expanded markers get 0.05, compressed ones 0.15.
                            var lS = waypointGO.aEx_GetOrAddComponent<LockToScreenSizeV2>();
                            lS.aEx_setEnabled(false);
                            waypointGO.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
                            lS.aEx_setEnabled(true);

                        });

                    });


                    expandIcon.SetActive(false);
                    compressIcon.SetActive(true);

                }));

                // On each new slide, an expanded map is collapsed first. The selected overlay is
                // then moved on the next update, once the manager has switched slides.
                EventBus.AddEventListener<Slide>(ly, "enteredNewSlide", (Slide newSlide) => {
                    if (compressIcon.activeInHierarchy) {
                        onCompressIconClicked(parentVerticalPanel, verticalPanelChild, expandIcon, compressIcon, floorplanSpriteGO, floorplanParentLayout);
                    }
                    MonoCommandFactory.execOnNextUpdate(zenterioManager, () => updateWaypointSpritesV2(floorplanSpriteGO, newSlide));

                });

                // The returned LayoutElement is written back into the captured local that the
                // expand handler also reassigns, keeping both handlers on the same element.
                compressIcon = f.newImage("UcSimpleUi/SimpleUi/Icons/white/ic_compress", 0.05f, new UnityAction<GameObject>(delegate {
                    floorplanParentLayoutlayoutEl = onCompressIconClicked(parentVerticalPanel, verticalPanelChild, expandIcon, compressIcon, floorplanSpriteGO, floorplanParentLayout);
                }));





                var expandIconGO = floorplanVerticalPanel.aEx_addChild(expandIcon);
                var compressIconGO = floorplanVerticalPanel.aEx_addChild(compressIcon);
                // Only one of the expand and compress icons is visible at a time; the map starts
                // compressed.
                compressIconGO.SetActive(false);

                floorplanVerticalPanel.aEx_addChild(f.newImage("UcSimpleUi/SimpleUi/Icons/white/ic_fit_to_width", 0.05f, new UnityAction<GameObject>(delegate {
                    onFitToWidthClicked(floorplanParentLayout);

                })));
                // When the active slide belongs to a different floorplan than the one shown, there
                // may be no marker to centre on, so the view falls back to fit-to-width.
                floorplanVerticalPanel.aEx_addChild(f.newImage("UcSimpleUi/SimpleUi/Icons/white/ic_focus", 0.05f, new UnityAction<GameObject>(delegate {
                    if (zenterio.activeSlide.getParentFloorplan() != zenterio.getActiveFloorplanSlide()) {
                        onFitToWidthClicked(floorplanParentLayout);
                    } else {
                        focusOnCurrentWaypoint(floorplanParentLayout);
                    }
                })));


                // Zoom reads the component from the current image at click time, so it still works
                // after the image has been replaced.
                floorplanVerticalPanel.aEx_addChild(f.newImage("UcSimpleUi/SimpleUi/Icons/white/toolbar/ic_zoom_in_white_48dp", 0.1f, new UnityAction<GameObject>(delegate {
                    ZoomableViaScale s = floorplanSpriteGO.GetComponent<ZoomableViaScale>();
                    s.zoomIn();
                })));

                floorplanVerticalPanel.aEx_addChild(f.newImage("UcSimpleUi/SimpleUi/Icons/white/toolbar/ic_zoom_out_white_48dp", 0.1f, new UnityAction<GameObject>(delegate {
                    ZoomableViaScale s = floorplanSpriteGO.GetComponent<ZoomableViaScale>();
                    s.zoomOut();
                })));


                // Ignores null and slides not found in the list. When the floorplan is already
                // active nothing happens, so repeated broadcasts for the same floorplan do not
                // rebuild. Otherwise it syncs the dropdown, rebuilds the image, stores the new
                // active floorplan and refreshes the overlay on the next update.
                EventBus.AddEventListener<Slide>(this, "floorplanChanged", (Slide parentFloorplan) => {
                    if (parentFloorplan == null) {
                        Log.e("Passed slide was null");
                        return;
                    }

                    int idx = getSelectedFloorplanIdx(zenterio.slideContainer.getFloorplanSlides(), parentFloorplan);

                    if (dropdownContrForFloorplan != null && idx > -1) {

                        if (zenterio.getActiveFloorplanSlide() != zenterio.slideContainer.getFloorplanSlides()[idx]) {
                            dropdownContrForFloorplan.selectEntry(idx);
                            resetFloorplanSpriteGO(zenterio.slideContainer.getFloorplanSlides()[idx], floorplanParentLayout);
                            zenterio.setActiveFloorplanSlide(zenterio.slideContainer.getFloorplanSlides()[idx]);
                            MonoCommandFactory.execOnNextUpdate(zenterioManager, () => {
                                updateWaypointSpritesV2(floorplanSpriteGO, zenterio.activeSlide);

                            });
                        }
                    }


                });
            }

        }
        /// <summary>
        /// Moves the image to (0, -height/2) in the viewport, rebuilds the layout and rescales to
        /// fit. Example: a viewport 300 high puts the image at local y -150.
        /// </summary>
        private void onFitToWidthClicked(GameObject floorplanParentLayout) {
            floorplanSpriteGO.transform.localPosition =
              new Vector3(0, -floorplanParentLayout.GetComponent<RectTransform>().GetHeight() / 2);
            LayoutRebuilder.ForceRebuildLayoutImmediate(floorplanParentLayout.aEx_GetOrAddComponent<RectTransform>());
            calculateFloorplanSpriteSize(floorplanParentLayout);
        }
        /// <summary>
        /// Returns the viewport's LayoutElement so the caller can keep its captured reference in
        /// sync.
        /// </summary>
        private LayoutElement onCompressIconClicked(GameObject parentVerticalPanel, GameObject verticalPanelChild, GameObject expandIcon, 
            GameObject compressIcon, GameObject floorplanSpriteGO, GameObject floorplanParentLayout) {
            onMapExpanded.InvokeIfNotNull(false);

            verticalPanelChild.aEx_SetParent(parentVerticalPanel);
            // Sibling index 0 puts the mini-map back at the top of the vertical panel.
            verticalPanelChild.transform.SetSiblingIndex(0);
            LayoutElement floorplanParentLayoutlayoutEl;

            var verticalChildRC = verticalPanelChild.aEx_GetOrAddComponent<RectTransform>();
            verticalChildRC.aEx_initStretchStretch();
            LayoutRebuilder.ForceRebuildLayoutImmediate(verticalChildRC);

            floorplanParentLayoutlayoutEl = floorplanParentLayout.aEx_GetOrAddComponent<LayoutElement>();
            floorplanParentLayoutlayoutEl.preferredWidth = preferredWidthHorizontalLayoutEl;

            // Example: a viewport of 200x300 places the image at (100, -150).
            floorplanSpriteGO.transform.localPosition =
                new Vector3(floorplanParentLayout.GetComponent<RectTransform>().GetWidth() / 2,
                -floorplanParentLayout.GetComponent<RectTransform>().GetHeight() / 2);


            // After layout, rescale, return the markers to 0.15, then centre on the active
            // waypoint or fit, by the same rule as the focus button.
            MonoCommandFactory.execOnNextUpdate(floorplanSpriteGO, () => {
                calculateFloorplanSpriteSize(floorplanParentLayout);
                floorplanSpriteGO.transform.ForEachChild(delegate (GameObject waypointGO) {
                    var lS = waypointGO.aEx_GetOrAddComponent<LockToScreenSizeV2>();
                    lS.aEx_setEnabled(false);
                    waypointGO.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);
                    lS.aEx_setEnabled(true);

                });

                if (zenterio.activeSlide.getParentFloorplan() != zenterio.getActiveFloorplanSlide()) {
                    onFitToWidthClicked(floorplanParentLayout);
                } else {
                    focusOnCurrentWaypoint(floorplanParentLayout);
                }

            });




            expandIcon.SetActive(true);
            compressIcon.SetActive(false);
            return floorplanParentLayoutlayoutEl;
        }

        /// <summary>
        /// Destroying the old image fires its OnDestroyListener, which destroys its texture. The
        /// new object needs its drag and zoom components again. It is scaled at once, while its
        /// markers are placed a frame later by setupWaypointGameObjects.
        /// </summary>
        private void resetFloorplanSpriteGO(Slide floorplanSlide, GameObject floorplanParentLayout) {
            floorplanSpriteGO.aEx_destroy();
            floorplanSpriteGO = getFloorplanGO(floorplanSlide, floorplanSlide.floorplanDetails);
            floorplanSpriteGO.AddComponent<DraggableV3>();
            floorplanSpriteGO.AddComponent<ZoomableViaScale>();

            floorplanSpriteGO.transform.localPosition = new Vector3(0, 0);
            LayoutRebuilder.ForceRebuildLayoutImmediate(floorplanSpriteGO.aEx_GetOrAddComponent<RectTransform>());

            floorplanParentLayout.aEx_addChild(floorplanSpriteGO);
            calculateFloorplanSpriteSize(floorplanParentLayout);

        }

        /// <summary>
        /// First resets the image to (0, -height/2). Then it shifts the image by the world offset
        /// from the active marker to the image's position, which brings the marker to that spot.
        /// Example: image at (0,0) and marker at (30,-20) give a shift of (-30,20).
        /// </summary>
        private void focusOnCurrentWaypoint(GameObject floorplanParentLayout) {
            var parentRC = floorplanParentLayout.GetComponent<RectTransform>();
            floorplanSpriteGO.transform.localPosition = new Vector3(0, -parentRC.GetHeight() / 2);

            var posCam = floorplanSpriteGO.transform.position;

            // Markers are named after slide ids. A time-travel child has no marker of its own, so
            // its parent's id is used.
            long activeWaypointId = zenterio.activeSlide.sId;
            if (zenterio.activeSlide.isTimetravelChild()) {
                activeWaypointId = zenterio.activeSlide.getParentSlide().sId;
            }
            var currentSlideGameObject = floorplanSpriteGO.aEx_GetChild(activeWaypointId.ToString());

            var posCurWaypoint = currentSlideGameObject.transform.position;

            var dirWaypoint = posCam - posCurWaypoint;
            floorplanSpriteGO.transform.position = floorplanSpriteGO.transform.position + dirWaypoint;
        }

        /// <summary>
        /// Uniform scale equals the viewport's longer side over the image's longer side, then
        /// clamped so the scaled width and height fit the viewport. Example: viewport 200x300 and
        /// image 100x50 give 300/100 = 3. The width of 300 exceeds 200, so scale becomes 2, and the
        /// height of 100 fits.
        /// </summary>
        private void calculateFloorplanSpriteSize(GameObject floorplanParentLayout) {
            var maxSizerParent = floorplanParentLayout.GetComponent<RectTransform>();

            var sParent = maxSizerParent.rect.width > maxSizerParent.rect.height ? maxSizerParent.rect.width : maxSizerParent.rect.height;

            var maxPSpriteW = new Vector2(maxSizerParent.rect.position.x + sParent, maxSizerParent.rect.position.y);
            var minPSpriteW = new Vector2(maxSizerParent.rect.position.x, maxSizerParent.rect.position.y);

            var maxSprite = floorplanSpriteGO.GetComponent<RectTransform>();
            var sSprite = maxSprite.rect.width > maxSprite.rect.height ? maxSprite.rect.width : maxSprite.rect.height;

            var minPSizerSprite = new Vector2(maxSprite.rect.position.x - sSprite / 2, maxSprite.rect.y);
            var maxPSizerSprite = new Vector2(maxSprite.rect.position.x + sSprite / 2, maxSprite.rect.y);


            var scale = (minPSpriteW - maxPSpriteW).magnitude / (minPSizerSprite - maxPSizerSprite).magnitude;

            if (maxSprite.rect.width * scale > maxSizerParent.rect.width) {
                scale = maxSizerParent.rect.width / maxSprite.rect.width;
            }
            if (maxSprite.rect.height * scale > maxSizerParent.rect.height) {
                scale = maxSizerParent.rect.height / maxSprite.rect.height;
            }

            floorplanSpriteGO.transform.localScale = new Vector3(scale, scale, scale);
        }

        /// <summary>
        /// Compares by reference across the whole list and returns the last matching index, or -1
        /// for a null or empty list or when nothing matches.
        /// </summary>
        private int getSelectedFloorplanIdx(List<Slide> floorplanSlides, Slide activeFloorplanSlide) {
            int idx = -1;
            if (floorplanSlides.isNullOrEmpty()) {
                return idx;
            }
            for (var i = 0; i < floorplanSlides.Count; i++) {
                var fpSlide = floorplanSlides[i];
                if (fpSlide == activeFloorplanSlide) {
                    idx = i;
                }
            }
            return idx;
        }

        /// <summary>
        /// Loads the sprite from the project folder and keeps its aspect. The texture is destroyed
        /// together with the object. Markers are created only when the floorplan has hotspotsV2.
        /// </summary>
        public GameObject getFloorplanGO(Slide floorplanslide, Floorplan floorplan) {
            var floorplanToShow = floorplan.getFloorplanToShow(zenterio.project.getProjectFolder());
            var planGo = new GameObject("fpImg");

            var img = planGo.AddComponent<Image>();
            img.sprite = RenraVo.SimpleUi.Util.IO.loadAsset<Sprite>(floorplanToShow);
            img.preserveAspect = true;

            planGo.AddComponent<OnDestroyListener>().onDestroy = () => {
                var texture = img.sprite.texture;
                if (texture != null) {
                    texture.destroy();
                }
            };

            if (floorplan.hotspotsV2 != null) {
                setupWaypointGameObjects(floorplanslide, floorplan, planGo);
            }
            return planGo;
        }

        /// <summary>
        /// Clears old markers, then waits a frame for a real rect. The image's own rect is then
        /// matched to the texture aspect: a wide rect gets width = height * ratio, otherwise height
        /// = width / ratio. Example: a rect of 400x300 and a texture of 1000x500 (ratio 2) set the
        /// width to 600.
        /// </summary>
        private void setupWaypointGameObjects(Slide floorplanslide, Floorplan floorplan, GameObject planGo) {
            planGo.aEx_destroyAllChildren();
            LayoutRebuilder.ForceRebuildLayoutImmediate(planGo.aEx_GetOrAddComponent<RectTransform>());
            planGo.execOnNextFrame(() => {
                var maxSprite = planGo.GetComponent<RectTransform>();
                var sprite = planGo.GetComponent<Image>().sprite;
                var ratio = 1f * sprite.texture.width / sprite.texture.height;
                if (maxSprite.rect.width > maxSprite.rect.height) {
                    maxSprite.SetWidth(maxSprite.rect.height * ratio);
                } else {
                    maxSprite.SetHeight(maxSprite.rect.width / ratio);
                }
                LayoutRebuilder.ForceRebuildLayoutImmediate(maxSprite);
                foreach (var spot in floorplan.hotspotsV2) {
                    var pos = zenterio.slideContainer.getSlideForId(spot.sId).getPositionOnFp(floorplanslide);
                    // Hotspots whose slide has no position on this floorplan get no marker.
                    if (pos == null) { continue; }
                    var go = addHotspotGOV3(spot, planGo);
                    go.transform.localPosition = toAbsolute(pos.toVector3(), maxSprite.rect.height, maxSprite.rect.width);

                }
            });
        }

        /// <summary>
        /// Maps normalized 0..1 coordinates to local coordinates centred on the image. Example:
        /// width 600, height 300 and pos (0.25, 0.5) give (-150, 0).
        /// </summary>
        private Vector2 toAbsolute(Vector2 pos, float height, float width) {
            var direction = pos;
            direction.x = direction.x * width - width / 2;
            direction.y = direction.y * height - height / 2;
            return direction;
        }

        /// <summary>
        /// Each marker is named by its slide id so focus and overlay updates can find it by name.
        /// The active one gets the selected overlay. A click switches slides and then refreshes the
        /// overlays on this image.
        /// </summary>
        private GameObject addHotspotGOV3(FloorplanItem spot, GameObject planGo) {
            var go = planGo.aEx_addChild(new GameObject(spot.sId.ToString()));
            var img = go.AddComponent<Image>();
            img.sprite = zenterioManager.hotspotSprite;

            if (spot.sId.Equals(zenterio.activeSlide.sId)) {
                addBlockSelectedGameObject(go);
            }

            img.color = ColorUtil.HexToColor("F4E83E");
            go.AddComponent<OnClickCommand>().onClick = (PointerEventData a) => {
                var targetSlide = zenterio.slideContainer.getSlideForId(spot.sId);

                zenterioManager.switchToSlideWithSimilarTimestampToCurrentSlide(targetSlide, false, true);
                updateWaypointSpritesV2(planGo, zenterio.activeSlide);
            };
            normalizeWPSizeV2(go, planGo);

            return go;
        }

        /// <summary>
        /// Marks the active waypoint by swapping its sprite, not by adding an overlay child.
        /// </summary>
        [Obsolete("Use addHotspotGOV3 instead")]
        private GameObject addHotspotGOV2(FloorplanItem spot, GameObject planGo) {
            var go = planGo.aEx_addChild(new GameObject(spot.sId.ToString()));
            var img = go.AddComponent<Image>();
            Sprite spriteToLoad;
            if (spot.sId.Equals(zenterio.activeSlide.sId)) {
                spriteToLoad = zenterioManager.hotspotSpriteActive;
            } else {
                spriteToLoad = zenterioManager.hotspotSprite;
            }

            img.sprite = spriteToLoad;
            go.AddComponent<OnClickCommand>().onClick = (PointerEventData a) => {
                var targetSlide = zenterio.slideContainer.getSlideForId(spot.sId);

                zenterioManager.switchToSlideWithSimilarTimestampToCurrentSlide(targetSlide, false, true);
                updateWaypointSpritesV2(planGo, zenterio.activeSlide);
            };
            normalizeWPSizeV2(go, planGo);

            return go;
        }

        /// <summary>
        /// Markers start at 0.15 when the image scale is at most 3 and at 0.05 above that.
        /// LockToScreenSizeV2 is capped at a factor of 10.
        /// </summary>
        private void normalizeWPSizeV2(GameObject go, GameObject fpGo) {
            if (fpGo.transform.localScale.x <= 3f) {
                go.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);

            } else {
                go.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
            }

            var lockToScreenSize = go.aEx_GetOrAddComponent<LockToScreenSizeV2>();
            lockToScreenSize.maxScaleFactor = 10f;

        }

        /// <summary>
        /// Child count stands for "has overlay". Every non-active marker loses all its children,
        /// and the active marker gains an overlay only if it has none, so repeated calls never
        /// stack overlays. An image with no markers returns early.
        /// </summary>
        void updateWaypointSpritesV2(GameObject floorplanSpriteGO, Slide activeSlide) {
            if (floorplanSpriteGO.aEx_GetChildCount() == 0) {
                return;
            }

            long activeSlideId = activeSlide.sId;
            if (activeSlide.isTimetravelChild()) {
                activeSlideId = activeSlide.getParentSlide().sId;
            }

            floorplanSpriteGO.transform.ForEachChild(delegate (GameObject child) {
                if (child.name != activeSlideId.ToString()) {
                    child.aEx_destroyAllChildren();
                } else if (child.aEx_GetChildCount() == 0) {
                    addBlockSelectedGameObject(child);
                }
            });
        }

        /// <summary>
        /// Sprite-swapping variant: sets the active or normal sprite on each marker, with no
        /// overlay children.
        /// </summary>
        [Obsolete("Use updateWaypointSpritesV2 instead")]
        private void updateWaypointSprites(GameObject floorplanSpriteGO, Slide activeSlide) {
            if (floorplanSpriteGO.aEx_GetChildCount() == 0) {
                return;
            }

            long activeSlideId = activeSlide.sId;
            if (activeSlide.isTimetravelChild()) {
                activeSlideId = activeSlide.getParentSlide().sId;
            }

            floorplanSpriteGO.transform.ForEachChild(delegate (GameObject child) {
                if (child.name != activeSlideId.ToString()) {
                    child.GetComponent<Image>().sprite = zenterioManager.hotspotSprite;
                } else {
                    child.GetComponent<Image>().sprite = zenterioManager.hotspotSpriteActive;
                }
            });
        }

        /// <summary>
        /// The underlying gameobject has to be a gameobject with an image
        /// </summary>
        private void addBlockSelectedGameObject(GameObject key) {
            // As a child, the overlay draws over the marker's own image, using the active sprite
            // tinted with the selected-waypoint colour.
            var blockGameObject = new GameObject(WAYPOINT_SELECTED_NAME);

            blockGameObject.aEx_GetOrAddComponent<Image>().sprite = zenterioManager.hotspotSpriteActive;

            blockGameObject.aEx_GetOrAddComponent<Image>().color = Constants.colorWaypointBlockSelected;

            key.aEx_addChild(blockGameObject);
        }

    }
}
