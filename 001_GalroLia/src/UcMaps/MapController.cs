/*
 * Hosts an Online Maps tileset under a singleton "Map" object, places it in front of the main
 * camera, and centres it once on the user's GPS position. MapLayer groups markers so a whole set
 * can be removed from the map and later re-shown. Range listeners fire callbacks when a location
 * update brings the user near a marker. Location updates flow from the location service into
 * OnLocationChanged, which does the one-time centring and then checks the listeners. In select
 * mode the map ignores input so a screen box can be chosen; confirm then hides markers,
 * screenshots the frame, crops the box, stamps a watermark and hands the texture to
 * captureSelection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RenraVo.SimpleUi.Util;
using SimpleUi.UI;
using SimpleUi;

namespace UcMaps
{
    public class MapController : MonoBehaviour
    {
        /// <summary>
        /// Created in OnEnable; most methods use it without a null check, so they must not run
        /// before the component is enabled.
        /// </summary>
        internal OnlineMaps map;
        /// <summary>
        /// Shared by the centring scheduled in OnEnable and by OnLocationChanged, so only whichever
        /// runs first moves the map.
        /// </summary>
        bool onLocationChangedBefore = false;

        [HideInInspector]
        public Texture2D mapSelectionTex;

        /// <summary>
        /// Filled by capture as [top-left, bottom-right], each as (longitude, latitude).
        /// </summary>
        public Vector2[] mapCornerGPSCoords;
        /// <summary>
        /// Static, so code can subscribe before any controller exists; storeTexture passes every
        /// finished capture to it.
        /// </summary>
        public static Action<Texture2D> captureSelection;
        private ICollection<RangeListener> rangeListeners = new HashSet<RangeListener>();
        private ICollection<MapLayer> mapLayers = new HashSet<MapLayer>();
        /// <summary>
        /// Zoom used only by the one-time centring; centerMapToPos passes 0 instead.
        /// </summary>
        private int initialZoom = 11;

        /// <summary>
        /// With createIfNull false the component is not added, so the result compares equal to null
        /// when none was attached, which getUserPosLongLatPair relies on.
        /// </summary>
        public static MapController instance(bool createIfNull)
        {
            if (createIfNull)
            {
                return Singleton.aEx_GetOrAddGOSingleton("Map").aEx_GetOrAddComponent<MapController>();
            }
            return Singleton.aEx_GetOrAddGOSingleton("Map").GetComponent<MapController>();
        }

        void OnEnable()
        {
            // The prefab becomes a child of this object, so centerMapInMainCamsFOV can move this
            // object and carry the map with it.
            map = gameObject.aEx_addChild(IO.loadPrefab("UcMaps/GoogleMapPrefab")).GetComponent<OnlineMaps>();
            // Deferred via execOnNextUpdate rather than run now; it only moves the map if no
            // location change has centred it first.
            map.execOnNextUpdate(() => centerMapToInitialUserPos(getCurrentUserPosition()));
            centerMapInMainCamsFOV();
        }

        /// <summary>
        /// Only hides the layers; they stay registered, so setting visible back to true re-adds
        /// their markers.
        /// </summary>
        internal void clearAllMapLayers()
        {
            foreach (var l in mapLayers)
            {
                l.visible = false;
            }
        }

        public MapLayer addLayer(MapLayer l)
        {
            // mc must be set before visible, because the visible getter reports false while mc is
            // null.
            l.mc = this;
            l.visible = true;
            mapLayers.Add(l);
            return l;
        }

        void centerMapInMainCamsFOV()
        {
            // we want to see the map from above
            Camera cam = Camera.main;
            // Identity rotation makes the camera look along world +Z, which the distance and
            // placement below assume.
            cam.transform.rotation = Quaternion.Euler(0, 0, 0);
            cam.fieldOfView = 60;

            // calc distance between camera and map (depending on current FoV)
            var dist = 0.0f;
            // Portrait screens (aspect below 1) fit the tileset's height to the view and landscape
            // screens fit its width, so the map fills the view along its tighter dimension.
            if (cam.aspect < 1)
            {
                dist = map.tilesetSize.y / cam.distToHeightFactor();
            }
            else
            {
                dist = map.tilesetSize.x / cam.distToWidthFactor();
            }

            // make near and far plane visible
            cam.farClipPlane = dist * 2;

            // calc map location
            var p = cam.transform.position + cam.transform.forward * dist;

            // teleport map to new location
            transform.position = p;

            // turn it into the looking direction
            map.transform.localRotation = Quaternion.Euler(90, 0, 0);

            // "center" it to world space (relative to looking direction)
            map.transform.localPosition = new Vector3(map.tilesetSize.x / 2, map.tilesetSize.y / 2, 0);

            // Points this object's forward axis at the camera, so the child's local rotation and
            // offset are applied relative to the viewing direction.
            gameObject.transform.LookAt(cam.transform);
        }

        public static Vector2 getUserPosLongLatPair()
        {
            MapController mapCtrl = instance(false);
            // The fallback returns the last device reading in the same (longitude, latitude) order
            // as the map path.
            if (mapCtrl == null) // if no map available
            {
                // then user must rely on internal gps
                Debug.LogWarning("Fallback to Input.location GPS data");
                LocationInfo gpsPos = Input.location.lastData;
                return new Vector2(gpsPos.longitude, gpsPos.latitude);
            }
            else
            {
                return mapCtrl.getCurrentUserPosition();
            }
        }
        
        Vector2 getCurrentUserPosition()
        {
            // x is longitude and y is latitude, the order in which SetPositionAndZoom receives
            // them below.
            return map.GetComponentInChildren<OnlineMapsLocationService>().position;
        }

        /// <summary>
        /// helpfull method to calc the dist between server location and player
        /// position (within a 2D map)
        /// </summary>
        /// <param name="longLatPair1">Long lat pair1.</param>
        /// <param name="longLatPair2">Long lat pair2.</param>
        public static double calcDistanceInMetersBetween(Vector2 longLatPair1, Vector2 longLatPair2)
        {
            // in kilos
            double distance = OnlineMapsUtils.DistanceBetweenPointsD(longLatPair1, longLatPair2);
            // in meters
            return distance * 1000;
        }

        public void setMapTypeToGoogleMapsTerrain()
        {
            // Selects the tile provider by its id string; the two setters below differ only in the
            // id.
            this.map.activeType = OnlineMapsProvider.FindMapType("google.terrain");
        }

        public void setMapTypeToGoogleMapsRelief()
        {
            this.map.activeType = OnlineMapsProvider.FindMapType("google.relief");
        }

        public void setMapTypeToGoogleMapsSatellite()
        {
            this.map.activeType = OnlineMapsProvider.FindMapType("google.satellite");
        }

        internal OnlineMaps getOnlineMapsInstance()
        {
            return map;
        }

        /// <summary>
        /// Each call adds one listener. OnLocationChanged is assigned rather than added to, so the
        /// service always calls this controller's handler.
        /// </summary>
        internal void addRangeListenerFor(OnlineMapsMarkerBase marker, float distanceInM, Func<bool> onUserInRange)
        {
            var rl = new RangeListener();
            rl.marker = marker;
            rl.distanceInM = distanceInM;
            rl.onUserInRange = onUserInRange;

            // A fresh RangeListener is created on every call, so registering the same marker twice
            // keeps two independent listeners.
            rangeListeners.Add(rl);

            var loc = GetComponentInChildren<OnlineMapsLocationService>();
            loc.OnLocationChanged = this.OnLocationChanged;
        }

        private void OnLocationChanged(Vector2 userLocation)
        {
            centerMapToInitialUserPos(userLocation);
            informAllRangeListeners(userLocation);
        }

        private void centerMapToInitialUserPos(Vector2 userLocation)
        {
            // The flag makes this a one-shot: the first position from either caller sets the map
            // to initialZoom, and later calls do nothing.
            if (!onLocationChangedBefore)
            {
                this.onLocationChangedBefore = true;
                map.SetPositionAndZoom(userLocation.x, userLocation.y, this.initialZoom);
            }
        }

        public bool centerMapToCurrentUserPos()
        {
            // Without a running location service this returns false and leaves the map where it
            // is.
            if (Input.location.status == LocationServiceStatus.Running)
            {
                Vector2 pos = getUserPosLongLatPair();
                // pos is (longitude, latitude), hence y is passed as latitude and x as longitude.
                return centerMapToPos(pos.y, pos.x);
            }
            return false;
        }

        public bool centerMapToPos(float latitude, float longitude)
        {
            if (this.map == null)
            {
                return false;
            }

            // no need to find out current zoom level
            this.map.SetPositionAndZoom(longitude, latitude, 0);
            return true;
        }

        private void informAllRangeListeners(Vector2 userLocation)
        {
            if (rangeListeners.isNullOrEmpty())
            {
                return;
            }

            // Created only when a listener fires, so updates where nobody is in range allocate
            // nothing.
            HashSet<RangeListener> markForRemoval = null;
            foreach (var rl in rangeListeners)
            {
                var dist = calcDistanceInMetersBetween(userLocation, rl.marker.position);
                // Short-circuit && runs the callback only when the user is in range, and a
                // listener is dropped only if the callback also returns true. Example: with
                // distanceInM 20 and the user 15 m away, a callback returning false keeps the
                // listener, and it is asked again on the next update.
                if (dist < rl.distanceInM && rl.onUserInRange())
                {
                    if (markForRemoval == null)
                    {
                        markForRemoval = new HashSet<RangeListener>();
                    }
                    markForRemoval.Add(rl);
                }
            }
            // Removal waits until after the loop because a HashSet cannot be modified while it is
            // being enumerated.
            rangeListeners.RemoveAll(markForRemoval);
        }

        /// <summary>
        /// disable the failsave restoral, as this is not working together with
        /// markers
        /// </summary>
        void Start()
        {
            // Start runs after OnEnable, so map already exists here.
            map.GetComponent<OnlineMapsLocationService>().restoreAfter = 0;
        }

        public void selectMode()
        {
            Toast.show("Adjust box to select an area", 3, 1.5f);
            // With the map's control off, input no longer moves the map while the user adjusts the
            // selection box; scrollMode turns it back on.
            this.map.control.enabled = false;
        }

        public void scrollMode()
        {
            this.map.control.enabled = true;
        }

        public void confirm(Vector2 bl, Vector2 tr)
        {
            // Every child's "Markers" object is deactivated so markers are absent from the
            // screenshot taken in capture.
            gameObject.ForEachChild(go =>
            {
                GameObject markers = go.aEx_GetChild("Markers");
                if (markers != null)
                {
                    markers.SetActive(false);
                }
            });
            StartCoroutine(capture(bl, tr));
        }

        IEnumerator capture(Vector2 bl, Vector2 tr)
        {
            // wait one iteration to ensure all is properly rendered
            yield return new WaitForEndOfFrame();

            // now grab the rendertexture
            Texture2D srcTexture = new Texture2D(Screen.width, Screen.height);
            // Reads the whole screen from the current render target, which only holds the finished
            // frame after WaitForEndOfFrame.
            srcTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            srcTexture.Apply();
            gameObject.ForEachChild(go =>
            {
                GameObject markers = go.aEx_GetChild("Markers");
                if (markers != null)
                {
                    markers.SetActive(true);
                }
            });

            // compute provided selection coordinates to gps coordinates (ignore altitude)
            Vector2 blC = OnlineMapsTileSetControl.instance.GetCoords(bl);
            Vector2 trC = OnlineMapsTileSetControl.instance.GetCoords(tr);

            // The other two corners each combine one box corner's longitude with the other's
            // latitude: top-left takes bl's longitude and tr's latitude.
            Vector2 tlC = new Vector2(blC.x, trC.y);
            Vector2 brC = new Vector2(trC.x, blC.y);

            // cut the needed area from the image, positions have to be floored
            int sx = (int)Math.Min(bl.x, tr.x);
            // Taking the minimum and the absolute difference accepts the corners in either order.
            // Example: bl (100, 200) and tr (400, 50) give sx 100, sy 50, sw 300, sh 150; the int
            // casts drop fractions.
            int sy = (int)Math.Min(bl.y, tr.y);
            int sw = (int)Math.Abs(bl.x - tr.x);
            int sh = (int)Math.Abs(bl.y - tr.y);
            var dstTexture = new Texture2D(sw, sh);
            Color[] pix = srcTexture.GetPixels(sx, sy, sw, sh);
            dstTexture.SetPixels(0, 0, dstTexture.width, dstTexture.height, pix);
            dstTexture.Apply();

            // cornerCoords bl and tr are still valid, as they are set by
            // the selection controller
            mapCornerGPSCoords = new Vector2[] { tlC, brC };

            // The sprite's underlying texture is the watermark that AddWatermark blends into the
            // crop.
            Texture2D google_logo = Resources.Load<Sprite>("UcMaps/Icons/google_white2").texture;

            // result is the same texture object as the first argument, so dstTexture still refers
            // to the cropped image, now watermarked.
            AddWatermark(dstTexture, google_logo, out dstTexture);
            storeTexture(dstTexture);
        }

        private static void AddWatermark(Texture2D target, Texture2D watermark, out Texture2D result)
        {
            // Lookup table from a byte alpha of 0–255 to a blend factor of 0–1; for example, 51
            // becomes 0.2.
            float[] alphaScalar = new float[256];
            for (int i = 255; i >= 0; --i)
            {
                alphaScalar[i] = ((float)i) / 255f;
            }

            Color32[] watermark_pixels = watermark.GetPixels32();
            Color32[] target_pixels = target.GetPixels32();
            for (int row = watermark.height - 1; row >= 0; --row)
            {
                for (int col = watermark.width - 1; col >= 0; --col)
                {
                    // Each row is offset by target.width - watermark.width, so the watermark sits
                    // flush with the right edge. Unity pixel arrays start at the bottom row, so
                    // this is the bottom-right corner. Example: target width 300, watermark width
                    // 64, row 2, col 5 gives 600 + 236 + 5 = 841.
                    int target_index = (row * target.width) + (target.width - watermark.width);
                    target_index += col;
                    int wm_index = (row * watermark.width) + col;
                    // make sure we are in bounds
                    if (target_index < row * target.width || target_index >= target_pixels.Length || wm_index >= watermark_pixels.Length)
                    {
                        continue;
                    }
                    Color32 target_pixel = target_pixels[target_index];
                    Color32 wm_pixel = watermark_pixels[wm_index];
                    float alpha = alphaScalar[wm_pixel.a];
                    // Blends by the watermark's own alpha: 255 replaces the pixel, 0 leaves it
                    // unchanged and 128 mixes roughly half and half.
                    target_pixels[target_index] = Color32.Lerp(target_pixel, wm_pixel, alpha);
                }
            }
            target.SetPixels32(target_pixels);
            target.Apply();
            result = target;
        }

        public void storeTexture(Texture2D tex)
        {
            this.mapSelectionTex = tex;
            // The texture stays in mapSelectionTex as well as going to captureSelection.
            captureSelection.InvokeIfNotNull(mapSelectionTex);
        }

        /// <summary>
        /// Plain record of one proximity registration, owned by the rangeListeners set.
        /// </summary>
        class RangeListener
        {
            internal float distanceInM;
            internal OnlineMapsMarkerBase marker;
            internal Func<bool> onUserInRange;
        }
    }

    /// <summary>
    /// Holds a set of markers that are shown on or removed from the controller's map as a group;
    /// markers stay in the set while hidden, so showing the layer puts them back.
    /// </summary>
    public class MapLayer
    {
        internal MapController mc;
        private string layerName;
        private ICollection<OnlineMapsMarkerBase> markers = new HashSet<OnlineMapsMarkerBase>();
        private bool _visible = true;

        public MapLayer(string layerName)
        {
            this.layerName = layerName;
        }

        public bool visible
        {
            get
            {
                // mc is set only by MapController.addLayer, so a layer never added reports false
                // whatever _visible holds.
                if (mc == null)
                {
                    Debug.LogWarning("MapController was null, layer not yet on map, so visible = false");
                    return false;
                }
                return _visible;
            }
            set
            {
                // Hiding touches the map only on a real change of state; showing always re-adds
                // any marker the map does not hold yet.
                if (_visible != value || value)
                {
                    _visible = value;
                    if (!_visible)
                    {
                        // Hiding removes the markers from the map but keeps them in markers, which
                        // showAllMyMarkers needs in order to bring them back.
                        deleteAllMarkersFromMap();
                    }
                    else
                    {
                        showAllMyMarkers();
                    }
                }
            }
        }

        private bool showAllMyMarkers()
        {
            if (!visible)
            {
                return false;
            }
            foreach (var m in markers)
            {
                showMarkerOnMap(m as OnlineMapsMarker);
            }
            return true;
        }

        /// <summary>
        /// once a marker is cleared from the world space, it will be removed from the marker-list
        /// </summary>
        /// <returns><c>true</c>, if marker from map was deleted, <c>false</c> otherwise.</returns>
        /// <param name="m">the marker to remove. </param>
        public bool removeMarker(OnlineMapsMarkerBase m)
        {
            // deleteMarkerFromMap always returns true, so the marker is always taken off the map
            // and then out of the set; the result is false only if the set did not hold it.
            if (deleteMarkerFromMap(m))
            {
                return markers.Remove(m);
            }
            return false;
        }

        public void removeAllMarkers()
        {
            // The markers are taken off the map before the set is cleared, because the loop in
            // deleteAllMarkersFromMap needs the set's contents.
            deleteAllMarkersFromMap();
            markers.Clear();
        }

        private bool deleteAllMarkersFromMap()
        {
            var success = true;
            foreach (var m in markers)
            {
                // &= keeps false once any removal fails; with deleteMarkerFromMap always returning
                // true, the result is true.
                success &= deleteMarkerFromMap(m);
            }
            return success;
        }

        private bool deleteMarkerFromMap(OnlineMapsMarkerBase m)
        {
            mc.map.RemoveMarker(m as OnlineMapsMarker, markSurface: true);
            return true;
        }

        private bool showMarkerOnMap(OnlineMapsMarker m)
        {
            if (!visible)
            {
                return false;
            }
            // Adds the marker only when the map does not already hold it, so repeated show calls
            // never duplicate it.
            if (mc.map.markers.isNullOrEmpty() || !mc.map.markers.Contains(m))
            {
                mc.map.AddMarker(m);
                return true;
            }
            return false;
        }

        internal OnlineMapsMarker add2dMarker(double latitude, double longitude, Texture2D markerTexture, Action<OnlineMapsMarker> onClick, float referenceIconSize = 32)
        {
            // https://infinity-code.com/help/online_maps/markers_simple/add_marker.html
            var m = new OnlineMapsMarker();
            // Recorded in the layer first, so the marker is re-shown whenever the layer becomes
            // visible again.
            markers.Add(m);
            // Apply a texture to marker.
            m.texture = markerTexture;
            // Calculate marker scale.
            var minRefImgSize = (markerTexture.width < markerTexture.height) ? markerTexture.width : markerTexture.height;
            // The scale makes the texture's shorter side correspond to referenceIconSize, using
            // float division. Example: a 64×128 texture with size 32 gives 32 / 64 = 0.5.
            m.scale = referenceIconSize / minRefImgSize;
            // Set the position of the marker using the longitude and latitude.
            m.SetPosition(longitude, latitude);

            // Set Action (optional)
            if (onClick != null)
            {
                // The wrapper ignores the argument Online Maps passes and hands onClick this
                // marker instead.
                m.OnClick = (a) => onClick(m);
            }

            if (mc != null)
            {
                // Showing waits for the next update; showMarkerOnMap checks visibility again at
                // that time.
                mc.execOnNextUpdate(() => showMarkerOnMap(m));
            }

            return m;
        }
    }
}
