/*
 * Keeps a camera's viewport height in step with the drag bar's vertical screen position, updating
 * when enabled and on every drag. For example, a bar at y = 540 on a 1080-pixel-high screen gives
 * a relativeHeight of 0.5.
 */
using UcInput;

using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(DraggableV3))]
public class SplitScreenSizeDragListener : MonoBehaviour, IDragHandler {
    public Camera targetCamera;
    [ReadOnly]
    public int oldY = -1;
    [ReadOnly]
    public float relativeHeight;



    void OnEnable() {
        refreshViewportSize();
    }



    public void OnDrag(PointerEventData eventData) {
        refreshViewportSize();
    }



    private void refreshViewportSize() {
        int yPos = (int)transform.position.y;
        if(yPos != oldY && targetCamera) {
            oldY = yPos;
            relativeHeight = (float)yPos / (float)Screen.height;

            targetCamera.setViewportSize(1f, relativeHeight);
        }
    }
}
