using UnityEngine;

namespace UcCamera
{
    /// <summary>
    /// The quad behind the 3D scene that shows the live camera or video frame. Sized each frame to the main camera's view;
    /// holds the frame size and the intrinsics (in pixels) that match the frame as it is shown.
    /// </summary>
    public class ARBackground : MonoBehaviour
    {
        public enum Mode { FILL_SCREEN, SHOW_COMPLETE_TEXTURE }

        public static float frameWidth;
        public static float frameHeight;

        public bool flipVertical;
        public Mode fillBackgroundMode = Mode.FILL_SCREEN;
        public float focalLengthInPixelX;
        public float focalLengthInPixelY;

        public static ARBackground instance(bool createIfNull)
        {
            if (!createIfNull)
            {
                return UserHead.hasArBackgroundCreated() ? UserHead.arBackground.GetComponent<ARBackground>() : null;
            }
            return UserHead.arBackground.aEx_GetOrAddComponent<ARBackground>();
        }

        void Awake()
        {
            GetComponent<Renderer>().material.shader = Shader.Find("Unlit/Texture");
        }

        public Texture getBackgroundTexture()
        {
            return GetComponent<Renderer>().material.mainTexture;
        }

        public void setBackgroundTexture(Texture tex)
        {
            GetComponent<Renderer>().material.mainTexture = tex;
            if (tex != null)
            {
                frameWidth = tex.width;
                frameHeight = tex.height;
            }
            fitToCamera();
        }

        public void setBackgroundTexture(Texture2D tex, string name)
        {
            tex.name = name;
            setBackgroundTexture(tex);
        }

        /// <summary>
        /// Writes a raw RGB24 frame into the current background texture
        /// </summary>
        public void setBackgroundTexture(byte[] rgb24Frame)
        {
            Texture2D tex = getBackgroundTexture() as Texture2D;
            tex.LoadRawTextureData(rgb24Frame);
            tex.Apply();
        }

        public float getBackgroundToUserHeadDistance()
        {
            return Vector3.Distance(transform.position, UserHead.transform.position);
        }

        void LateUpdate()
        {
            fitToCamera();
        }

        private void fitToCamera()
        {
            Camera cam = UserHead.mainCamera.GetComponent<Camera>();
            float d = transform.localPosition.z;
            if (cam == null || frameWidth <= 0 || frameHeight <= 0 || d <= 0)
            {
                return;
            }
            float visibleHeight = 2f * d * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float frameAspect = frameWidth / frameHeight;
            // fill screen: the frame overlaps the view on one side; complete texture: the whole frame is inside the view
            bool fitToWidth = (frameAspect > cam.aspect) == (fillBackgroundMode == Mode.SHOW_COMPLETE_TEXTURE);
            float h = fitToWidth ? visibleHeight * cam.aspect / frameAspect : visibleHeight;
            float w = h * frameAspect;
            transform.localScale = new Vector3(w, flipVertical ? -h : h, 1f);
            focalLengthInPixelX = frameWidth * d / w;
            focalLengthInPixelY = frameHeight * d / h;
        }
    }
}
