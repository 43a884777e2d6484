// Stand-in for the Online Maps asset (OnlineMaps, markers, location service, tileset control, utils, providers).
// No tiles are drawn; the map keeps centre and zoom and derives its corners with Web Mercator. The location service
// (GPS hardware) stays at (0,0) and never reports a change. Coordinates are (x = longitude, y = latitude).
using System;
using System.Collections.Generic;
using UnityEngine;

public class OnlineMaps : MonoBehaviour
{
    double lng, lat;
    float zoom = 1;
    public Vector2 tilesetSize = new Vector2(1024, 1024);
    public OnlineMapsMarker[] markers = new OnlineMapsMarker[0];
    public OnlineMapsProvider.MapType activeType { get; set; }

    public OnlineMapsControlBase control {
        get {
            var c = GetComponent<OnlineMapsControlBase>();
            return c != null ? c : gameObject.AddComponent<OnlineMapsTileSetControl>();
        }
    }

    public void SetPositionAndZoom(double lng, double lat, float zoom) { this.lng = lng; this.lat = lat; this.zoom = zoom; }

    public Vector2 topLeftPosition { get { double x, y; GetTopLeftPosition(out x, out y); return new Vector2((float)x, (float)y); } }
    public Vector2 bottomRightPosition { get { double x, y; GetBottomRightPosition(out x, out y); return new Vector2((float)x, (float)y); } }

    public void GetTopLeftPosition(out double lng, out double lat) { corner(-0.5, -0.5, out lng, out lat); }
    public void GetBottomRightPosition(out double lng, out double lat) { corner(0.5, 0.5, out lng, out lat); }

    // Corner (fx, fy) * tilesetSize pixels away from the centre, at 256-pixel tiles.
    void corner(double fx, double fy, out double cornerLng, out double cornerLat) {
        coordsAt(fx * tilesetSize.x, fy * tilesetSize.y, out cornerLng, out cornerLat);
    }

    // The coordinates dx, dy map pixels (y down) away from the centre.
    internal void coordsAt(double dx, double dy, out double cornerLng, out double cornerLat) {
        double world = 256 * Math.Pow(2, zoom);
        double latRad = lat * Math.PI / 180;
        double x = (lng + 180) / 360 * world + dx;
        double y = (1 - Math.Log(Math.Tan(latRad) + 1 / Math.Cos(latRad)) / Math.PI) / 2 * world + dy;
        cornerLng = x / world * 360 - 180;
        cornerLat = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y / world))) * 180 / Math.PI;
    }

    public OnlineMapsMarker AddMarker(OnlineMapsMarker marker) {
        var list = new List<OnlineMapsMarker>(markers) { marker };
        markers = list.ToArray();
        return marker;
    }

    public void RemoveMarker(OnlineMapsMarker marker, bool markSurface = true) {
        markers = Array.FindAll(markers, m => m != marker);
    }
}

public class OnlineMapsMarkerBase
{
    public Vector2 position { get; set; }
    public float scale = 1;
    public Action<OnlineMapsMarkerBase> OnClick;
    public void SetPosition(double lng, double lat) { position = new Vector2((float)lng, (float)lat); }
}

public class OnlineMapsMarker : OnlineMapsMarkerBase
{
    public Texture2D texture;
}

public class OnlineMapsLocationService : MonoBehaviour
{
    public Vector2 position;
    public int restoreAfter = 10;
    public Action<Vector2> OnLocationChanged;
}

public class OnlineMapsControlBase : MonoBehaviour { }

// The tileset fills the screen's height on a portrait screen, else its width (as MapController places it before the
// camera), its centre at the screen's centre; coordinates map onto the tileset plane (local x right, z down).
public class OnlineMapsTileSetControl : OnlineMapsControlBase
{
    public static OnlineMapsTileSetControl instance { get; private set; }

    void Awake() { instance = this; }

    OnlineMaps map { get { var m = GetComponent<OnlineMaps>(); return m != null ? m : FindObjectOfType<OnlineMaps>(); } }

    public Vector2 GetCoords(Vector2 position) {
        var m = map;
        double perScreenPx = Screen.width < Screen.height ? m.tilesetSize.y / Math.Max(1, Screen.height) : m.tilesetSize.x / Math.Max(1, Screen.width);
        double lng, lat;
        m.coordsAt((position.x - Screen.width / 2.0) * perScreenPx, (Screen.height / 2.0 - position.y) * perScreenPx, out lng, out lat);
        return new Vector2((float)lng, (float)lat);
    }

    public Vector3 GetWorldPosition(Vector2 coords) {
        Vector2 tl = map.topLeftPosition, br = map.bottomRightPosition;
        float fx = (coords.x - tl.x) / (br.x - tl.x), fy = (coords.y - tl.y) / (br.y - tl.y);
        return transform.TransformPoint(new Vector3(fx * map.tilesetSize.x, 0, -fy * map.tilesetSize.y));
    }
}

public static class OnlineMapsUtils
{
    // Great-circle distance in kilometres.
    public static double DistanceBetweenPointsD(Vector2 point1, Vector2 point2) {
        double r = Math.PI / 180, dLat = (point2.y - point1.y) * r, dLng = (point2.x - point1.x) * r;
        double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                   + Math.Cos(point1.y * r) * Math.Cos(point2.y * r) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
        return 6371.0 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
    }
}

public class OnlineMapsProvider
{
    public class MapType
    {
        public readonly string fullID;
        public MapType(string fullID) { this.fullID = fullID; }
    }

    public static MapType FindMapType(string mapTypeID) { return new MapType(mapTypeID); }
}
