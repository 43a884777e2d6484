// Stand-in for the old AssimpNet API (AssimpImporter, Scene, Mesh, Material, TextureSlot, Vector2D/3D, Color4D,
// Matrix4x4, Configs, Unmanaged.AiString); the project's AssimpTypes.cs has the enums, so this file belongs to
// 001_GalroLia. There is no native Assimp here: ImportFile reads Wavefront OBJ geometry (one mesh, one plain material)
// and throws for other formats.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Assimp.Configs;

namespace Assimp
{
    public struct Vector2D
    {
        public float X, Y;
        public Vector2D(float x, float y) { X = x; Y = y; }
    }

    public struct Vector3D
    {
        public float X, Y, Z;
        public Vector3D(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public struct Color4D
    {
        public float R, G, B, A;
        public Color4D(float r, float g, float b, float a) { R = r; G = g; B = b; A = a; }
    }

    public struct Matrix4x4
    {
        public float A1, A2, A3, A4, B1, B2, B3, B4, C1, C2, C3, C4, D1, D2, D3, D4;
    }

    public struct TextureSlot
    {
        public string FilePath;
    }

    public class Material
    {
        public bool HasColorDiffuse { get { return false; } }
        public bool HasColorAmbient { get { return false; } }
        public bool HasColorEmissive { get { return false; } }
        public bool HasColorReflective { get { return false; } }
        public bool HasColorTransparent { get { return false; } }
        public bool HasColorSpecular { get { return false; } }
        public Color4D ColorDiffuse { get { return new Color4D(1, 1, 1, 1); } }
        public Color4D ColorAmbient { get { return new Color4D(); } }
        public Color4D ColorEmissive { get { return new Color4D(); } }
        public Color4D ColorReflective { get { return new Color4D(); } }
        public Color4D ColorTransparent { get { return new Color4D(); } }
        public Color4D ColorSpecular { get { return new Color4D(); } }
        public TextureSlot[] GetAllTextures() { return new TextureSlot[0]; }
    }

    public class Mesh
    {
        internal Vector3D[] uvs;
        internal int[] indices;
        public Vector3D[] Vertices { get; internal set; }
        public Vector3D[] Normals { get; internal set; }
        public Vector3D[] Tangents { get { return null; } }
        public bool HasNormals { get { return Normals != null; } }
        public bool HasTangentBasis { get { return false; } }
        public PrimitiveType PrimitiveType { get { return PrimitiveType.Triangle; } }
        public int MaterialIndex { get { return 0; } }
        public bool HasVertexColors(int channelIndex) { return false; }
        public Color4D[] GetVertexColors(int channelIndex) { return null; }
        public bool HasTextureCoords(int channelIndex) { return channelIndex == 0 && uvs != null; }
        public Vector3D[] GetTextureCoords(int channelIndex) { return channelIndex == 0 ? uvs : null; }
        public int[] GetIntIndices() { return indices; }
    }

    public class Scene
    {
        public Mesh[] Meshes { get; internal set; }
        public Material[] Materials { get; internal set; }
    }

    public class AssimpImporter : IDisposable
    {
        public void SetConfig(PropertyConfig config) { }

        public Scene ImportFile(string file, PostProcessSteps postProcessFlags) {
            if (!Path.GetExtension(file).Equals(".obj", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("No Assimp importer for " + Path.GetExtension(file) + " in this build: " + file);
            var v = new List<Vector3D>(); var vt = new List<Vector3D>(); var vn = new List<Vector3D>();
            var pos = new List<Vector3D>(); var uv = new List<Vector3D>(); var nrm = new List<Vector3D>();
            var corners = new Dictionary<string, int>(); var indices = new List<int>();
            var inv = CultureInfo.InvariantCulture;
            foreach (var raw in File.ReadLines(file)) {
                var p = raw.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 0) continue;
                Func<int, float> f = i => i < p.Length ? float.Parse(p[i], inv) : 0f;
                if (p[0] == "v") v.Add(new Vector3D(f(1), f(2), f(3)));
                else if (p[0] == "vt") vt.Add(new Vector3D(f(1), f(2), 0));
                else if (p[0] == "vn") vn.Add(new Vector3D(f(1), f(2), f(3)));
                else if (p[0] == "f") {
                    var face = new List<int>();
                    for (int i = 1; i < p.Length; i++) {
                        int index;
                        if (!corners.TryGetValue(p[i], out index)) {
                            var c = p[i].Split('/');
                            Func<int, int, int> at = (k, count) => {
                                if (k >= c.Length || c[k] == "") return -1;
                                int n = int.Parse(c[k]);
                                return n < 0 ? count + n : n - 1;
                            };
                            int a = at(0, v.Count), b = at(1, vt.Count), n2 = at(2, vn.Count);
                            index = corners[p[i]] = pos.Count;
                            pos.Add(v[a]);
                            uv.Add(b >= 0 ? vt[b] : new Vector3D());
                            nrm.Add(n2 >= 0 ? vn[n2] : new Vector3D());
                        }
                        face.Add(index);
                    }
                    for (int i = 2; i < face.Count; i++) indices.AddRange(new[] { face[0], face[i - 1], face[i] });
                }
            }
            var mesh = new Mesh { Vertices = pos.ToArray(), indices = indices.ToArray(), uvs = vt.Count > 0 ? uv.ToArray() : null };
            if (vn.Count > 0) mesh.Normals = nrm.ToArray();
            else if ((postProcessFlags & (PostProcessSteps.GenerateNormals | PostProcessSteps.GenerateSmoothNormals)) != 0) mesh.Normals = faceNormals(mesh);
            return new Scene { Meshes = new[] { mesh }, Materials = new[] { new Material() } };
        }

        // Each vertex gets the normalised sum of the normals of the triangles that use it.
        static Vector3D[] faceNormals(Mesh m) {
            var n = new Vector3D[m.Vertices.Length];
            for (int i = 0; i + 2 < m.indices.Length; i += 3) {
                Vector3D a = m.Vertices[m.indices[i]], b = m.Vertices[m.indices[i + 1]], c = m.Vertices[m.indices[i + 2]];
                float ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z, vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
                var f = new Vector3D(uy * vz - uz * vy, uz * vx - ux * vz, ux * vy - uy * vx);
                foreach (int k in new[] { m.indices[i], m.indices[i + 1], m.indices[i + 2] })
                    n[k] = new Vector3D(n[k].X + f.X, n[k].Y + f.Y, n[k].Z + f.Z);
            }
            for (int k = 0; k < n.Length; k++) {
                float len = (float)Math.Sqrt(n[k].X * n[k].X + n[k].Y * n[k].Y + n[k].Z * n[k].Z);
                if (len > 0) n[k] = new Vector3D(n[k].X / len, n[k].Y / len, n[k].Z / len);
            }
            return n;
        }

        public void Dispose() { }
    }
}

namespace Assimp.Configs
{
    public abstract class PropertyConfig { }

    public class MeshVertexLimitConfig : PropertyConfig
    {
        public MeshVertexLimitConfig(int maxVertexLimit) { }
    }
}

namespace Assimp.Unmanaged
{
    public struct AiString
    {
        public uint Length;
        public byte[] Data;
    }
}
