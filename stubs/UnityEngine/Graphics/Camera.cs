// Stand-in for UnityEngine.Camera: settings plus the screen/viewport/world conversions computed for real from the
// camera transform, field of view (vertical) or orthographic size, and the Screen or target texture size. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();
        float? m_Aspect;

        public Camera() { lock (cameras) cameras.Add(this); }

        static List<Camera> live() {
            lock (cameras) {
                cameras.RemoveAll(c => c == null);
                return cameras.FindAll(c => c.isActiveAndEnabled);
            }
        }

        // The first enabled camera tagged "MainCamera"; without any such tag, the first enabled camera.
        public static Camera main {
            get {
                var l = live();
                return l.Find(c => c.gameObject.tag == "MainCamera") ?? (l.Count > 0 ? l[0] : null);
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect {
            get {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                float x0 = Mathf.Clamp01(r.xMin), y0 = Mathf.Clamp01(r.yMin), x1 = Mathf.Clamp01(r.xMax), y1 = Mathf.Clamp01(r.yMax);
                return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
            }
            set {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }
        public float aspect {
            get { if (m_Aspect.HasValue) return m_Aspect.Value; Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; }
            set { m_Aspect = value; }
        }

        public void Render() { }

        public void CopyFrom(Camera other) {
            fieldOfView = other.fieldOfView; orthographic = other.orthographic; orthographicSize = other.orthographicSize;
            nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; depth = other.depth; cullingMask = other.cullingMask;
            clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; targetTexture = other.targetTexture; rect = other.rect;
            m_Aspect = other.m_Aspect;
            if (transform != null && other.transform != null) {
                transform.position = other.transform.position; transform.rotation = other.transform.rotation;
                gameObject.layer = other.gameObject.layer;
            }
        }

        Vector3 camPos { get { return transform == null ? Vector3.zero : transform.position; } }
        Quaternion camRot { get { return transform == null ? Quaternion.identity : transform.rotation; } }

        // half extents of the view at depth z, in camera space
        Vector2 halfExtents(float z) {
            float hy = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(hy * aspect, hy);
        }

        public Vector3 WorldToViewportPoint(Vector3 position) {
            Vector3 local = Quaternion.Inverse(camRot) * (position - camPos);
            Vector2 h = halfExtents(local.z);
            return new Vector3((local.x / h.x + 1f) * 0.5f, (local.y / h.y + 1f) * 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) {
            Vector2 h = halfExtents(position.z);
            var local = new Vector3((position.x * 2f - 1f) * h.x, (position.y * 2f - 1f) * h.y, position.z);
            return camPos + camRot * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position) {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) {
            Rect p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        public Ray ViewportPointToRay(Vector3 position) {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, orthographic ? camRot * Vector3.forward : origin - camPos);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }
}
