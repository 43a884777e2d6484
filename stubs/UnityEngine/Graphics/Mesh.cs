// Stand-in for UnityEngine.Mesh and MeshFilter: vertex data, sub-meshes with topology, bounds and normals computed for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        readonly List<int[]> subIndices = new List<int[]> { new int[0] };
        readonly List<MeshTopology> subTopology = new List<MeshTopology> { MeshTopology.Triangles };

        public Mesh() { name = ""; }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); } }
        public int vertexCount { get { return m_Vertices.Length; } }
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 {
            get { return Array.ConvertAll(colors, c => (Color32)c); }
            set { colors = value == null ? new Color[0] : Array.ConvertAll(value, c => (Color)c); }
        }
        public Bounds bounds { get; set; }

        public int subMeshCount {
            get { return subIndices.Count; }
            set {
                while (subIndices.Count < value) { subIndices.Add(new int[0]); subTopology.Add(MeshTopology.Triangles); }
                if (value >= 1 && subIndices.Count > value) { subIndices.RemoveRange(value, subIndices.Count - value); subTopology.RemoveRange(value, subTopology.Count - value); }
            }
        }

        public int[] triangles {
            get { var all = new List<int>(); for (int i = 0; i < subIndices.Count; i++) if (subTopology[i] == MeshTopology.Triangles) all.AddRange(subIndices[i]); return all.ToArray(); }
            set { subMeshCount = 1; SetTriangles(value, 0); }
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh) {
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            subIndices[submesh] = indices == null ? new int[0] : (int[])indices.Clone();
            subTopology[submesh] = topology;
        }
        public int[] GetIndices(int submesh) { return (int[])subIndices[submesh].Clone(); }
        public MeshTopology GetTopology(int submesh) { return subTopology[submesh]; }
        public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh); }
        public int[] GetTriangles(int submesh) { return subTopology[submesh] == MeshTopology.Triangles ? GetIndices(submesh) : new int[0]; }

        public void Clear() {
            m_Vertices = new Vector3[0]; normals = new Vector3[0]; tangents = new Vector4[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; colors = new Color[0];
            subMeshCount = 1; subIndices[0] = new int[0]; subTopology[0] = MeshTopology.Triangles; bounds = new Bounds();
        }

        public void RecalculateBounds() {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            var b = new Bounds(); b.SetMinMax(min, max); bounds = b;
        }

        public void RecalculateNormals() {
            var n = new Vector3[m_Vertices.Length];
            for (int s = 0; s < subIndices.Count; s++) {
                if (subTopology[s] != MeshTopology.Triangles) continue;
                int[] t = subIndices[s];
                for (int i = 0; i + 2 < t.Length; i += 3) {
                    Vector3 f = Vector3.Cross(m_Vertices[t[i + 1]] - m_Vertices[t[i]], m_Vertices[t[i + 2]] - m_Vertices[t[i]]);
                    n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        // Unity's built-in primitive meshes (unit size), for GameObject.CreatePrimitive
        internal static Mesh primitive(PrimitiveType type) {
            var m = new Mesh { name = type.ToString() };
            if (type == PrimitiveType.Quad || type == PrimitiveType.Plane) {
                float h = type == PrimitiveType.Quad ? 0.5f : 5f;
                m.vertices = type == PrimitiveType.Quad
                    ? new[] { new Vector3(-h, -h, 0), new Vector3(h, -h, 0), new Vector3(-h, h, 0), new Vector3(h, h, 0) }
                    : new[] { new Vector3(-h, 0, -h), new Vector3(h, 0, -h), new Vector3(-h, 0, h), new Vector3(h, 0, h) };
                m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
                m.triangles = type == PrimitiveType.Quad ? new[] { 0, 3, 1, 3, 0, 2 } : new[] { 0, 2, 3, 0, 3, 1 };
            } else if (type == PrimitiveType.Sphere) {
                const int lon = 24, lat = 16;
                var v = new List<Vector3>(); var uvs = new List<Vector2>(); var t = new List<int>();
                for (int j = 0; j <= lat; j++)
                    for (int i = 0; i <= lon; i++) {
                        float th = Mathf.PI * j / lat, ph = 2f * Mathf.PI * i / lon;
                        v.Add(new Vector3(Mathf.Sin(th) * Mathf.Cos(ph), -Mathf.Cos(th), Mathf.Sin(th) * Mathf.Sin(ph)) * 0.5f);
                        uvs.Add(new Vector2(1f - (float)i / lon, (float)j / lat));
                    }
                for (int j = 0; j < lat; j++)
                    for (int i = 0; i < lon; i++) {
                        int a = j * (lon + 1) + i, b = a + lon + 1;
                        t.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                    }
                m.vertices = v.ToArray(); m.uv = uvs.ToArray(); m.triangles = t.ToArray();
                m.normals = v.ConvertAll(p => p.normalized).ToArray();
                return m;
            } else {
                float hy = type == PrimitiveType.Cube ? 0.5f : 1f;
                var v = new List<Vector3>();
                for (int i = 0; i < 8; i++) v.Add(new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -hy : hy, (i & 4) == 0 ? -0.5f : 0.5f));
                m.vertices = v.ToArray();
                m.triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5, 2, 6, 7, 2, 7, 3, 0, 1, 5, 0, 5, 4 };
            }
            m.RecalculateNormals();
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh {
            get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; }
            set { sharedMesh = value; }
        }
    }
}
