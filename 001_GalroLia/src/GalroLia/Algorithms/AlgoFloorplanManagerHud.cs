/*
 * Routes taps on floor plan waypoints either to the 360 photo viewer or to photo capture, and
 * starts live-stream camera discovery. A waypoint without a marker first needs a camera connection
 * and then becomes a sphere marker. Every display request is redirected to the newest slide by
 * timestamp. showSlide then chooses between a processing toast, a not-360 toast, the
 * PhotoSphereUIV3 viewer and a capture without preview. Time-travel children are created under a
 * waypoint, named after it, and shown the same way. Live-stream discovery drops the current camera
 * connection before searching.
 */
using System;
using System.Collections.Generic;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using GalroLia.Osc;
using GalroLia.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
namespace GalroLia.Algorithms
{
    public static class AlgoFloorplanManagerHud
    {
        public static string EVENT_ON_ITEM_SELECTED_PLACEHOLDER = "OnItemSelectedTagEditor";
        public static void showConnectTo360CamScreen()
        {
            SimpleUiScreen.getOrAddScreen("Connect Cam Info").show(new ConnectCamInfoUIV3(
                camConnectInfoUi =>
                {
                    camConnectInfoUi.saveAndCloseScreen();
                }));
        }
        public static void onWaypointClickedNoTimetravel(SimpleUiScreen ui, Project proj, SlideContainer slideContainer, Slide selectedWp, bool showTooltipText = false, Action triggerPhotoWithoutPreview = null)
        {
            // A marker is set up only while the camera is connected, so a tap without a camera
            // leaves the waypoint unchanged.
            if (selectedWp.hasNoMarker())
            {
                if (Cam360Manager.getConnection().isConnectedToCamera() == false)
                {
                    // Connect to cam
                    showConnectTo360CamScreen();
                    return;
                }
                // Create sphere marker and photo sphere UI
                selectedWp.setSphereMarkerType();
                selectedWp.setParent(slideContainer);
                showLatestImageOfSlide(ui, proj, slideContainer, selectedWp, showTooltipText, triggerPhotoWithoutPreview);
            }
            else
            {
                showLatestImageOfSlide(ui, proj, slideContainer, selectedWp, showTooltipText, triggerPhotoWithoutPreview);
            }
        }

        public static void checkIfCameraConnected(Action onCameraIsConnected)
        {
            if (Cam360Manager.getConnection().isConnectedToCamera() == false)
            {
                // Connect to cam
                showConnectTo360CamScreen();
                return;
            }
            onCameraIsConnected?.Invoke();
        }

        public static void showLatestImageOfSlide(SimpleUiScreen ui, Project proj, SlideContainer slideContainer, Slide slideToShow, bool showTooltipText, Action triggerPhotoWithoutPreview = null)
        {
            // Shows the newest slide by timestamp instead of the tapped slide itself.
            var latestSlideToShow = slideToShow.getLatestSlideByTimestamp();
            showSlide(ui, proj, slideContainer, latestSlideToShow, showTooltipText, triggerPhotoWithoutPreview);
        }
        public static void showSlide(SimpleUiScreen ui, Project proj, SlideContainer slideContainer, Slide slideToShow, bool showTooltipText, Action triggerPhotoWithoutPreview)
        {
            // A time-travel child is checked and positioned through its parent waypoint, while the
            // viewer still opens the child itself.
            Slide wp = slideToShow.isTimetravelChild() ? slideToShow.getParentSlide() : slideToShow;
            // The lock check comes first, so a photo that is still locked is never opened.
            if (isImageCurrentlyProcessing(slideToShow))
            {
                // Is currently being converted
                Toast.show("Processing image. Please wait, try again later...", 16, 1.5f);
            }
            else if (wp.is360Slide() == false)
            {
                Toast.show("Selected location is not a 360 image", 16, 1.5f);
            }
            else if (JobWalkSettings.isPreviewDisabled() == false || slideToShow.hasOneOrMorePhotos())
            {
                List<Slide> slidesByTimestamps = wp.slidesByTimestamp();
                Slide previousSlide = null;
                if (slidesByTimestamps != null && slidesByTimestamps.Count > 1)
                {
                    // With two or more entries, the one before the last is passed as the previous
                    // slide; with one entry it stays null.
                    previousSlide = slidesByTimestamps[slidesByTimestamps.Count - 2];
                }
                FloorplanItem floorplanItem = wp.getFloorplanItem();
                // A child without its own floor plan item uses its parent's item.
                if (floorplanItem == null && wp.getParentSlide() != null)
                {
                    floorplanItem = wp.getParentSlide().getFloorplanItem();
                }
                var floorplanImage = ui.findLatestScreenOfType<VelvatroFloorplanHudV3>().getFloorplanImage();
                var sprite = floorplanImage.sprite;
                var tex = sprite.texture;
                var imgLocalScale = floorplanImage.transform.localScale;
                // The offset is the negated item position in scaled texture pixels. x = 0.25 on a
                // 2000-pixel-wide texture at scale 1 gives −500.
                var pos = new Vector2(-1f * floorplanItem.x * tex.width * imgLocalScale.x, -1f * floorplanItem.y * tex.height * imgLocalScale.y);
                ui.show(new PhotoSphereUIV2(slideToShow, wp.getParentFloorplan(), slideContainer, proj, showTooltipText));
            }
            else if (Cam360Manager.getConnection().isConnectedToCamera())
            {
                triggerPhotoWithoutPreview?.Invoke();
            }
        }
        /// <summary>
        /// Returns true if the latest local 360 photo exists and is locked, e.g. while it is being converted
        /// </summary>
        /// <param name="slideToCheck"></param>
        /// <returns></returns>
        private static bool isImageCurrentlyProcessing(Slide slideToCheck)
        {
            // Only an existing, locked file counts as processing. No local photo or a missing file
            // counts as not processing.
            LocalMarkerV3Photo local360Photo = slideToCheck.markerV3.getLatestLocal360Photo();
            if (local360Photo != null && local360Photo.localPhotoFile.isNotNullAndExists() && local360Photo.localPhotoFile.IsFileLocked())
            {
                // Is currently being converted
                return true;
            }
            return false;
        }
        public static void createNewTimetravelChildSlide(SimpleUiScreen ui, Project project, SlideContainer slideContainer, Slide parentWp, Action<Slide> triggerPhotoWithoutPreview)
        {
            MemoryWarningUI.showMemoryWarningIfNeeded();
            Slide parentSlide = parentWp.getParentSlide();
            var wp = new Slide(slideContainer);
            wp.setDefault360SlideAttributes();
            // The name is the parent's name followed, in brackets, by the child's creation time as
            // a local date.
            wp.slideName = parentWp.slideName + " (" + wp.getTimeStampUtc().ToLocalTime().ToString("MMM. dd, yyyy") + ")";
            // The child is added and the project status is updated even when no camera is
            // connected; only showing the child depends on the connection.
            parentWp.addSlide(wp);
            ProjectStatusExtensions.updateStatus(slideContainer, project, null, null);
            if (Cam360Manager.getConnection().isConnectedToCamera())
            {
                // The capture callback receives the new child slide, not the tapped parent.
                showLatestImageOfSlide(ui, project, slideContainer, wp, false, () => { triggerPhotoWithoutPreview?.Invoke(wp); });
            }
            else
            {
                Toast.show("Please connect 360° camera", 16, 1.5f);
            }

        }
        public static void showSiteStreamInfoScreen(SimpleUiScreen ui)
        {
            ui.show(new SiteStreamHowToUI());
        }
        public static void startSiteStreamDiscovery(SimpleUiScreen ui, GameObject target, Action onCameraDiscovered)
        {
            // The current camera connection is destroyed first, and the discovery screen is opened
            // 0.2 seconds later on the main thread.
            Cam360Manager.destroyInstance(Cam360Manager.getConnection());
            MainThread.getInstance().execAfterXSec(0.2f, () =>
                {
                    var discoveryScreen = new SiteStreamCamDiscovery(() =>
                    {
                        // Success is judged by whether a CameraWiFiClientConnection instance
                        // exists when discovery reports back.
                        if (CameraWiFiClientConnection.instance(false) != null)
                        {
                            onCameraDiscovered.InvokeIfNotNull();
                        }
                        else
                        {
                            Toast.show("Can't find camera for live streaming!", 16, 1.5f);
                        }
                    });
                    discoveryScreen.startDiscovery(ui, target);
                });

        }
    }
    class SiteStreamHowToOverlayUI : UiScreen
    {
        private Action OnOKClicked;
        public SiteStreamHowToOverlayUI(Action OnOKClicked)
        {
            this.OnOKClicked = OnOKClicked;
        }
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            // The overlay prefab is added as a child of target. Its OK button closes the screen
            // before the stored callback runs.
            var overlay = target.aEx_addChild(IO.loadPrefab("SiteStreamHowToOverlay", false), false, false);
            var linkMap = overlay.createUiInjectionLinkMap();
            linkMap.setupButton("button-ok", (gameObject1) =>
            {
                ui.cancelAndCloseScreen();
                OnOKClicked.InvokeIfNotNull();
            });
        }
    }
}
