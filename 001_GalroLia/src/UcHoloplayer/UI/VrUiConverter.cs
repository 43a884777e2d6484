using UnityEngine;

namespace UcHoloplayer.UI
{
    /// <summary>
    /// Turns a screen space UI (Canvas) into a world space UI for VR, with a fixed size in pixels; optionally the UI
    /// follows the camera and stays in front of it
    /// </summary>
    public class VrUiConverter : MonoBehaviour
    {
        public Vector2 fixedPixelSize = new Vector2(640, 640);
        public bool enableFollowCameraLogic = true;
        public float distanceToCamera = 2f;
        public float widthInWorldUnits = 1.5f;

        void Start()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.renderMode = RenderMode.WorldSpace;
                canvas.worldCamera = Camera.main;
            }
            RectTransform rt = GetComponent<RectTransform>();
            if (rt != null)
            {
                rt.sizeDelta = fixedPixelSize;
            }
            float scale = widthInWorldUnits / Mathf.Max(1f, fixedPixelSize.x);
            transform.localScale = new Vector3(scale, scale, scale);
        }

        void LateUpdate()
        {
            Camera cam = Camera.main;
            if (!enableFollowCameraLogic || cam == null)
            {
                return;
            }
            Vector3 target = cam.transform.position + cam.transform.forward * distanceToCamera;
            transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * 2f);
            transform.rotation = Quaternion.LookRotation(transform.position - cam.transform.position);
        }
    }
}
