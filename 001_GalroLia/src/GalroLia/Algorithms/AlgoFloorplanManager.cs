/*
 * Places waypoint slides on a floor plan sheet and styles their markers. A new waypoint is created
 * only when the container either does not use the 360 camera or has a live connection to it.
 * createNewSlideObj attaches the slide to the floor plan slide and then names it, either from the
 * scene count or by incrementing the latest waypoint's trailing number. Positions are stored
 * relative to the sheet, so a pixel position is divided by the sheet's pixel size before
 * setPositionOnFp. filterWaypointVisibility walks the shared GameObject-to-slide map and picks
 * each sprite by time-travel state and location-marker label, and each colour by filter state.
 */
using ZentaFen;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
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
    public static class AlgoFloorplanManager
    {
        [Obsolete("Use v2 instead", true)]
        public static Vector3 toRelative(Vector3 pos, float width, float height)
        {
            // Treats pos as measured from the sheet centre. With a width of 1200, x = −600 gives
            // (−600 + 600) / 1200 = 0 and x = 600 gives 1.
            var relative = pos;
            relative.x = (relative.x + width / 2f) / width;
            relative.y = (relative.y + height / 2f) / height;

            return relative;
        }
        public static Float4 toRelativeV2(Vector3 absPos, float width, float height)
        {
            // Treats absPos as measured from the origin, not the centre. (300, 150) on a 1200 ×
            // 600 sheet gives (0.25, 0.25), with z and w set to zero.
            return new Float4(absPos.x / width, absPos.y / height, 0, 0);
        }
        private const float WAYPOINT_SCALE = 0.2f;
        public static bool isInTimeTravelMode(Slide slide, FloorplanManagerV2.Mode floorplanMode, DateTime timeTravelStartTime, double maxTimetravelIntervalInH)
        {
            // True only in timetravel mode and when the hour difference is positive or exceeds the
            // maximum interval. With a maximum of 24, a difference of 5 or 30 qualifies and −3
            // does not.
            double timeDiffInHToTimeTravelStart = slide.calcTimeDiffInHTo(timeTravelStartTime);
            return floorplanMode == FloorplanManagerV2.Mode.timetravel && (maxTimetravelIntervalInH < timeDiffInHToTimeTravelStart || timeDiffInHToTimeTravelStart > 0);
        }
        /// <summary>
        /// "Scene X" with X = number of scenes, or the latest slide's name with its trailing number incremented.
        /// </summary>
        /// <param name="currentFloorplanSlide"></param>
        /// <param name="latestSlide"></param>
        /// <returns></returns>
        private static string getAutoSceneName(Slide currentFloorplanSlide, Slide latestSlide)
        {
            // The count is taken at call time. createNewSlideObj calls this after adding the new
            // waypoint, so the count includes it.
            int sceneCnt = currentFloorplanSlide.slideNodesCount();
            var defaultName = "Scene " + sceneCnt;
            // With no earlier waypoint, or when the latest slide is the floor plan slide itself,
            // the count-based default is used.
            if (latestSlide == null || latestSlide.slideName == currentFloorplanSlide.slideName)
            {
                return defaultName;
            }
            var lastSlideName = latestSlide.slideName;

            // Find number at the end
            var numberPart = string.Empty;
            // Collects the run of digits at the end of the name, scanning from right to left.
            // "Room 12" gives "12", while "Room 12a" gives an empty string.
            for (int i = lastSlideName.Length - 1; i >= 0; i--)
            {
                if (char.IsDigit(lastSlideName, i))
                {
                    numberPart = lastSlideName[i] + numberPart;
                }
                else
                {
                    break;
                }
            }
            string nowYear = DateTime.Now.Year.ToString();
            // A trailing number equal to the current year is not incremented; the default name is
            // used instead.
            if (numberPart.Length == 0 || numberPart == nowYear)
            {
                return defaultName;
            }
            var restPart = lastSlideName.Remove(lastSlideName.Length - numberPart.Length);
            // "Level 2 Room 09" gives the rest "Level 2 Room " and 9 + 1, so the result is "Level
            // 2 Room 10" and the leading zero is lost. A digit run too long for int makes Parse
            // throw, which setAutoSceneName catches.
            int incrementedNumberPart = int.Parse(numberPart) + 1;
            return restPart + incrementedNumberPart;
        }
        /// <summary>
        /// Creates a new waypoint slide with absolute screen position (width & height of FloorplanImage)
        /// </summary>
        /// <param name="currentFloorplanSlide"></param>
        /// <param name="slideContainer"></param>
        /// <param name="absolutePosInPixel"></param>
        /// <param name="pixelSizeOfSheet"></param>
        public static Slide createSlideWithAbsolutePos(this Slide currentFloorplanSlide, SlideContainer slideContainer, Vector3 absolutePosInPixel, Vector2 pixelSizeOfSheet)
        {
            // Returns null without creating anything when the camera is required but not
            // connected.
            var wp = createWaypoint(currentFloorplanSlide, slideContainer);
            if (wp == null)
            {
                return wp;
            }
            var relativeSheetPos = toRelativeV2(absolutePosInPixel, pixelSizeOfSheet.x, pixelSizeOfSheet.y);
            wp.setPositionOnFp(relativeSheetPos, currentFloorplanSlide);
            return wp;
        }
        public static void createSlideWithRelativePos(this Slide currentFloorplanSlide, SlideContainer slideContainer, Float4 relativePosOnSheet, Action<Slide> onSlideCreated)
        {
            var wp = createWaypoint(currentFloorplanSlide, slideContainer);
            if (wp == null)
            {
                // The callback is invoked in both cases, with null when no waypoint was created.
                onSlideCreated(null);
                return;
            }
            wp.setPositionOnFp(relativePosOnSheet, currentFloorplanSlide);
            onSlideCreated(wp);
        }
        private static Slide createWaypoint(Slide currentFloorplanSlide, SlideContainer slideContainer)
        {
            MemoryWarningUI.showMemoryWarningIfNeeded();
            // Containers that use the 360 camera need a live connection. Without one, the
            // connect-camera screen is shown and null is returned.
            if (slideContainer.usingCam360 && Cam360Manager.getConnection().isConnectedToCamera() == false)
            {
                SimpleUiScreen.getOrAddScreen("Connect Cam Info").show(new ConnectCamInfoUIV3(
                ui =>
                {
                    ui.saveAndCloseScreen();
                }));
                return null;
            }
            var newSlide = createNewSlideObj(currentFloorplanSlide, slideContainer);
            return newSlide;
        }
        public static Slide createNewSlideObj(Slide currentFloorplanSlide, SlideContainer slideContainer)
        {
            var wp = new Slide(slideContainer);
            wp.setDefault360SlideAttributes();
            // The creator is recorded only when a user is logged in.
            if (UserManager.Instance.loggedInUser != null)
            {
                wp.createdBy = UserManager.Instance.loggedInUser.userId;
            }

            // The latest slide is read before addSlide, so the new waypoint is not yet among the
            // floor plan slide's nodes when it is chosen.
            var latestSlide = currentFloorplanSlide.getLatestSlideByTimestamp();
            currentFloorplanSlide.addSlide(wp);
            setAutoSceneName(currentFloorplanSlide, wp, latestSlide);
            return wp;
        }
        private static void setAutoSceneName(Slide currentFloorplanSlide, Slide wp, Slide latestSlide)
        {
            try
            {
                wp.slideName = getAutoSceneName(currentFloorplanSlide, latestSlide);
            }
            catch (Exception e)
            {
                // Any failure while deriving the name falls back to a count-based name such as "4.
                // Scene".
                Log.e(e);
                var sceneCnt = currentFloorplanSlide.slideNodesCount();
                wp.slideName = string.Empty + sceneCnt + ". Scene";
            }
        }
        public static void startLocation(bool shouldRestart, float desiredAccuracyInMeters, float updateDistanceInMeters)
        {
            GpsLocationListener.instance(true).desiredAccuracyInMeters = desiredAccuracyInMeters;
            GpsLocationListener.instance(true).updateDistanceInMeters = updateDistanceInMeters;
            if (shouldRestart)
            {
                // With shouldRestart, the running listener is stopped before starting again with
                // the accuracy and distance values set above.
                GpsLocationListener.stopGpsListener();
            }
            GpsLocationListener.instance(true).startGpsListener(() =>
            {
                // The compass is enabled only from the listener's start callback.
                Input.compass.enabled = true;
            });
        }

        public static void filterWaypointVisibility(SlideContainer slideContainer, BidirectionalDictionary<GameObject, Slide> waypointListGO, FloorplanManagerV2.Mode timeTravelMode, Sprite hotspotDoneSprite, Sprite hotspotSprite, Sprite hotspotLocationMarker)
        {
            // Nothing is styled when the map is empty or no FilterManager instance exists.
            if (waypointListGO.isNullOrEmpty() || FilterManager.instance(false) == null)
            {
                return;
            }
            var fp = FloorplanManagerV2.instance();
            for (int count = 0; count < waypointListGO.Count(); count++)
            {
                KeyValuePair<GameObject, Slide> slideGOPair = waypointListGO.getForwardElementAt(count);
                if (slideGOPair.Key == null)
                {
                    // Entries whose GameObject is null or destroyed are skipped.
                    continue;
                }
                // An Image is added if the waypoint object has none, so every remaining entry ends
                // up with a sprite and colour.
                Image img = slideGOPair.Key.aEx_GetOrAddComponent<Image>();
                bool slideIsFilteredOut = FilterManager.instance(false).isSlideFilteredOut(slideGOPair.Value);
                // Both branches pick the sprite the same way: the done sprite in time-travel mode
                // unless the slide has a location-marker label, then the label sprite, otherwise
                // the plain hotspot. Only the colour differs.
                if (slideIsFilteredOut)
                {
                    if (isInTimeTravelMode(slideGOPair.Value, timeTravelMode, FloorplanManagerV2.timeTravelStartTime, fp.getMaxTimetravelIntervalInH()) && !slideGOPair.Value.hasLocationMarkerLabel())
                    {
                        img.sprite = hotspotDoneSprite;
                    }
                    else if (slideGOPair.Value.hasLocationMarkerLabel())
                    {
                        img.sprite = hotspotLocationMarker;
                    }
                    else
                    {
                        img.sprite = hotspotSprite;
                    }
                    // Filtered-out waypoints keep their sprite but receive the fixed inactive
                    // colour.
                    img.color = getInactiveWaypointColor();
                }
                else
                {
                    if (isInTimeTravelMode(slideGOPair.Value, timeTravelMode, FloorplanManagerV2.timeTravelStartTime, fp.getMaxTimetravelIntervalInH()) && !slideGOPair.Value.hasLocationMarkerLabel())
                    {
                        img.sprite = hotspotDoneSprite;
                    }
                    else if (slideGOPair.Value.hasLocationMarkerLabel())
                    {
                        img.sprite = hotspotLocationMarker;
                    }
                    else
                    {
                        img.sprite = hotspotSprite;
                    }
                    img.color = getActiveWaypointColor(slideContainer);
                }
            }
        }
        public static void assertIsValidSlide(Slide s)
        {
            if (!s.hasLoadedSlideNodes())
            {
                return;
            }
            var parentOfS = s.getParentSlide();
        }
        public static void addtoWPList(BidirectionalDictionary<GameObject, Slide> waypointListGO, GameObject obj, Slide selectedWp)
        {
            // The validation runs only inside the Unity editor.
            if (SystemHelper.isRunningInUnityEditor())
            {
                assertIsValidSlide(selectedWp);
            }

            waypointListGO.AddOrReplaceForward(obj, selectedWp);
        }
        public static Color getActiveWaypointColor(SlideContainer slideContainer)
        {
            try
            {
                // A missing waypointColor and one that fails to parse both lead to the built-in
                // default colour below.
                if (slideContainer.settings.waypointColor.isNullOrEmpty() == false)
                {
                    return slideContainer.settings.waypointColor.HexToColor();
                }
            }
            catch (Exception e)
            {
                Log.e("Could not parse color in settings.waypointColor", e);
            }

            return "F4E83E".HexToColor();
        }
        public static Color getInactiveWaypointColor()
        {
            return "8C8C8CFF".HexToColor();
        }
        [Obsolete("Not used anymore by the new VelvatroFloorplanHudV3")]
        public static float getNormalizedScreenSize(GameObject floorplanImgSpriteGO)
        {
            // A 1920 × 1080 screen averages to 1500. With a lossy scale magnitude of 1 the result
            // is 1500 × 0.2 = 300.
            var averagedScreenSize = (Screen.height + Screen.width) / 2.0f;
            averagedScreenSize /= floorplanImgSpriteGO.transform.lossyScale.magnitude;
            averagedScreenSize *= WAYPOINT_SCALE;
            return averagedScreenSize;
        }
        [Obsolete("use v2 instead")]
        public static void normalizeWPSize(GameObject floorplanImgSpriteGO, GameObject go, float waypointFirstScale, Slide currentFloorplanSlide)
        {
            var averagedScreenSize = getNormalizedScreenSize(floorplanImgSpriteGO);
            var resizer = go.aEx_GetOrAddComponent<LockToScreenSize>();
            resizer.sizeOnScreen = averagedScreenSize;
            var adaptingScaleFactor = JobWalkSettings.getWpSize();
            resizer.maxScaleFactor = adaptingScaleFactor;
            if (waypointFirstScale > 0)
            {
                var decreasedFirstScale = waypointFirstScale;
                // From 20 waypoints on, the first scale shrinks by 0.01 per waypoint but never
                // drops below half. A first scale of 1 gives 0.7 with 30 waypoints and 0.5 with
                // 60.
                if (currentFloorplanSlide.slideNodesCount() >= 20)
                {
                    decreasedFirstScale = Mathf.Max(decreasedFirstScale - (0.01f * currentFloorplanSlide.slideNodesCount()), waypointFirstScale / 2);
                }
                resizer.setFirstScale(decreasedFirstScale);
            }
            resizer.resize();
        }
    }
}
