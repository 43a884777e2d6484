/*
 * Camera helpers: culling layers, viewport and the visible area at a distance (perspective cameras).
 */
using UnityEngine;
using UnityEngine.EventSystems;

public static class CameraExtensions {
    public static void clearAllCullingLayers(this Camera cam) {
        cam.cullingMask = 0;
    }

    public static void setCullingLayerIsRendered(this Camera cam, int layer, bool isRendered) {
        if (isRendered) cam.cullingMask |= 1 << layer;
        else cam.cullingMask &= ~(1 << layer);
    }

    public static void setCullingLayerIsRendered(this Camera cam, string layerName, bool isRendered = true) {
        cam.setCullingLayerIsRendered(LayerMask.NameToLayer(layerName), isRendered);
    }

    /// <summary> Sets the viewport's relative width and height, keeping its position. </summary>
    public static void setViewportSize(this Camera cam, float relativeWidth, float relativeHeight) {
        var r = cam.rect;
        cam.rect = new Rect(r.x, r.y, relativeWidth, relativeHeight);
    }

    /// <returns>visible height per unit of distance from the camera</returns>
    public static float distToHeightFactor(this Camera cam) {
        return 2f * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
    }

    /// <returns>visible width per unit of distance from the camera</returns>
    public static float distToWidthFactor(this Camera cam) {
        return cam.distToHeightFactor() * cam.aspect;
    }

    /// <param name="worldPos">the point in front of the screen centre at the distance</param>
    /// <param name="visibleSize">width and height of the visible area at that distance</param>
    public static void calcWorldSpaceCoordsToCenterObject(this Camera cam, out Vector3 worldPos, out Vector2 visibleSize, float distance = 1f) {
        worldPos = cam.transform.position + cam.transform.forward * distance;
        visibleSize = new Vector2(cam.distToWidthFactor() * distance, cam.distToHeightFactor() * distance);
    }

    /// <returns>the pointer position in the local space of the clicked RectTransform</returns>
    public static Vector2 getLocalPositionOnClickedRectTransform(this PointerEventData e) {
        Vector2 local;
        var rt = e.pointerPress.GetComponent<RectTransform>();
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, e.position, e.pressEventCamera, out local);
        return local;
    }
}
