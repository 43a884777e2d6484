// Stand-in for UnityEngine.Renderer, SpriteRenderer, MeshRenderer and LineRenderer: materials and settings are held,
// world bounds are computed from the sprite / mesh and the transform (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool instanced;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        public Material sharedMaterial {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; instanced = false; }
        }
        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; } }

        // As in Unity, reading material gives this renderer its own copy; without any material a default one is made.
        public Material material {
            get {
                if (m_Materials.Length == 0 || m_Materials[0] == null) { sharedMaterial = new Material(Shader.Find(defaultShader)); instanced = true; }
                if (!instanced) { instanceAll(); }
                return m_Materials[0];
            }
            set { sharedMaterial = value; instanced = true; }
        }
        public Material[] materials {
            get { if (!instanced) instanceAll(); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; instanced = true; }
        }

        void instanceAll() {
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
            instanced = true;
        }

        internal virtual string defaultShader { get { return "Standard"; } }
        internal virtual Bounds localBounds { get { return new Bounds(); } }

        public Bounds bounds { get { return worldBounds; } }
        internal virtual Bounds worldBounds { get { return toWorld(localBounds, transform); } }

        internal static Bounds toWorld(Bounds local, Transform t) {
            if (t == null) return local;
            Vector3 c = local.center, e = local.extents;
            var b = new Bounds(t.TransformPoint(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        internal override string defaultShader { get { return "Sprites/Default"; } }
        internal override Bounds localBounds { get { return sprite == null ? new Bounds() : sprite.bounds; } }
    }

    public sealed class MeshRenderer : Renderer
    {
        internal override Bounds localBounds {
            get { var f = GetComponent<MeshFilter>(); return f == null || f.sharedMesh == null ? new Bounds() : f.sharedMesh.bounds; }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public int positionCount { get { return positions.Length; } set { Array.Resize(ref positions, Math.Max(0, value)); } }
        public void SetVertexCount(int count) { positionCount = count; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }

        internal override Bounds worldBounds { get { return useWorldSpace ? localBounds : base.worldBounds; } }
        internal override Bounds localBounds {
            get {
                if (positions.Length == 0) return new Bounds();
                var b = new Bounds(positions[0], Vector3.zero);
                foreach (var p in positions) b.Encapsulate(p);
                return b;
            }
        }
    }
}
