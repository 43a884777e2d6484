// Stand-in for UnityEngine.Collider (Box, Sphere, Mesh), RaycastHit, Physics and LayerMask: ray casts are computed
// for real against the box / sphere shapes of the active colliders (no rigid-body simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public class Collider : Component
    {
        static readonly List<Collider> all = new List<Collider>();

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Collider() { lock (all) all.Add(this); }

        internal static List<Collider> active() {
            lock (all) {
                all.RemoveAll(c => c == null);
                return all.FindAll(c => c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy);
            }
        }

        public Bounds bounds { get { return Renderer.toWorld(localShape, transform); } }
        internal virtual Bounds localShape { get { return new Bounds(); } }

        // box test in local space (handles rotation and scale), spheres override
        internal virtual bool hit(Ray ray, out RaycastHit hit, float maxDistance) {
            hit = new RaycastHit();
            Transform t = transform;
            Bounds b = localShape;
            Vector3 o = t.InverseTransformPoint(ray.origin), d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++) {
                if (Math.Abs(d[i]) < 1e-12f) { if (o[i] < b.min[i] || o[i] > b.max[i]) return false; continue; }
                float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmax < 0f) return false;
            float tl = Math.Max(tmin, 0f);
            Vector3 p = t.TransformPoint(o + d * tl);
            float dist = Vector3.Distance(ray.origin, p);
            if (dist > maxDistance) return false;
            Vector3 n = Vector3.zero;
            n[axis] = -Math.Sign(d[axis]);
            hit = new RaycastHit { point = p, distance = dist, normal = (t.rotation * n).normalized, collider = this };
            return true;
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
            hitInfo = new RaycastHit();
            return enabled && gameObject != null && gameObject.activeInHierarchy && hit(ray, out hitInfo, maxDistance);
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Size = Vector3.one, m_Center;
        bool fitted;

        // Unity fits a new box to the renderer of its GameObject; done here on first use
        void fit() {
            if (fitted || gameObject == null) return;
            fitted = true;
            var r = GetComponent<Renderer>();
            if (r == null) return;
            Bounds b = r.localBounds;
            if (b.size == Vector3.zero) return;
            m_Size = b.size; m_Center = b.center;
        }

        public Vector3 size { get { fit(); return m_Size; } set { fit(); m_Size = value; } }
        public Vector3 center { get { fit(); return m_Center; } set { fit(); m_Center = value; } }
        internal override Bounds localShape { get { return new Bounds(center, size); } }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        internal override Bounds localShape { get { return new Bounds(center, Vector3.one * radius * 2f); } }

        internal override bool hit(Ray ray, out RaycastHit hit, float maxDistance) {
            hit = new RaycastHit();
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 c = transform.TransformPoint(center), oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r, disc = b * b - q;
            if (disc < 0f) return false;
            float sq = (float)Math.Sqrt(disc), t = -b - sq;
            if (t < 0f) t = -b + sq;
            if (t < 0f || t > maxDistance) return false;
            Vector3 p = ray.GetPoint(t);
            hit = new RaycastHit { point = p, distance = t, normal = (p - c).normalized, collider = this };
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds localShape {
            get {
                if (sharedMesh != null) return sharedMesh.bounds;
                var f = GetComponent<MeshFilter>();
                return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds();
            }
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (var h in RaycastAll(ray, maxDistance, layerMask))
                if (!found || h.distance < hitInfo.distance) { hitInfo = h; found = true; }
            return found;
        }

        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return RaycastAll(ray, maxDistance, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) {
            var res = new List<RaycastHit>();
            foreach (var c in Collider.active()) {
                RaycastHit h;
                if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.hit(ray, out h, maxDistance)) res.Add(h);
            }
            return res.ToArray();
        }
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        public static int NameToLayer(string layerName) {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(names, layerName);
        }
    }
}
