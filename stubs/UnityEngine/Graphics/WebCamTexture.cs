// Stand-in for UnityEngine.WebCamTexture, WebCamDevice and MovieTexture: no camera or video decoder exists here, so a
// playing webcam delivers blank frames of the requested size (or the image set as sceneInView, what the camera looks at)
// and a movie never becomes ready.
using System;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    public sealed class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices { get { return new WebCamDevice[0]; } }
        public static Texture2D sceneInView;

        public string deviceName { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public float requestedFPS { get; set; }
        public bool isPlaying { get; private set; }
        public bool didUpdateThisFrame { get { return isPlaying; } }
        public int videoRotationAngle { get { return 0; } }
        public bool videoVerticallyMirrored { get { return false; } }

        public WebCamTexture() : this("", 640, 480, 30) { }
        public WebCamTexture(int requestedWidth, int requestedHeight) : this("", requestedWidth, requestedHeight, 30) { }
        public WebCamTexture(string deviceName) : this(deviceName, 640, 480, 30) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(deviceName, requestedWidth, requestedHeight, 30) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) {
            this.deviceName = deviceName; this.requestedWidth = requestedWidth; this.requestedHeight = requestedHeight; this.requestedFPS = requestedFPS;
            m_Width = m_Height = 16;
        }

        public void Play() {
            isPlaying = true;
            m_Width = sceneInView != null ? sceneInView.width : Math.Max(16, requestedWidth);
            m_Height = sceneInView != null ? sceneInView.height : Math.Max(16, requestedHeight);
        }
        public void Stop() { isPlaying = false; }

        public Color[] GetPixels() { var res = new Color[m_Width * m_Height]; for (int i = 0; i < res.Length; i++) res[i] = Color.black; return res; }
        public Color32[] GetPixels32() { return GetPixels32(null); }
        public Color32[] GetPixels32(Color32[] colors) {
            if (sceneInView != null && sceneInView.width == m_Width && sceneInView.height == m_Height) return sceneInView.GetPixels32();
            if (colors == null || colors.Length != m_Width * m_Height) colors = new Color32[m_Width * m_Height];
            for (int i = 0; i < colors.Length; i++) colors[i] = new Color32(0, 0, 0, 255);
            return colors;
        }
    }

    public sealed class MovieTexture : Texture
    {
        public AudioClip audioClip { get; internal set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        public bool isReadyToPlay { get { return false; } }

        public void Play() { isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; }
    }
}
