using System.Collections.Generic;
using UnityEngine;

namespace UcHoloplayer.Photosphere
{
    /// <summary>
    /// Sphere mesh from a subdivided octahedron (even triangle sizes, no pinched poles), with the equirectangular
    /// UVs of SphereGenerator (u around the y axis, v from the top) and outward normals
    /// </summary>
    public static class OctahedronSphereCreator
    {
        /// <summary>
        /// 0..5, more subdivisions would pass Unity's limit of 65535 vertices per mesh
        /// </summary>
        public const int MAX_SUBDIVISIONS = 5;

        static readonly Vector3[] corners = { Vector3.up, Vector3.forward, Vector3.left, Vector3.back, Vector3.right, Vector3.down };

        // the 8 faces (each as 3 corners, clockwise seen from outside as Unity wants for front faces)
        static readonly int[,] faces = { { 0, 1, 4 }, { 0, 4, 3 }, { 0, 3, 2 }, { 0, 2, 1 }, { 5, 4, 1 }, { 5, 3, 4 }, { 5, 2, 3 }, { 5, 1, 2 } };

        public static Mesh Create(int subdivisions, float radius)
        {
            int resolution = 1 << Mathf.Clamp(subdivisions, 0, MAX_SUBDIVISIONS);
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            for (int f = 0; f < faces.GetLength(0); f++)
            {
                Vector3 a = corners[faces[f, 0]], b = corners[faces[f, 1]], c = corners[faces[f, 2]];
                for (int i = 0; i < resolution; i++)
                {
                    for (int j = 0; j < resolution - i; j++)
                    {
                        addTriangle(vertices, normals, uvs, triangles, radius,
                            point(a, b, c, i, j, resolution), point(a, b, c, i + 1, j, resolution), point(a, b, c, i, j + 1, resolution));
                        if (j < resolution - i - 1)
                        {
                            addTriangle(vertices, normals, uvs, triangles, radius,
                                point(a, b, c, i + 1, j, resolution), point(a, b, c, i + 1, j + 1, resolution), point(a, b, c, i, j + 1, resolution));
                        }
                    }
                }
            }
            Mesh mesh = new Mesh();
            mesh.name = "Octahedron Sphere";
            mesh.vertices = vertices.ToArray();
            mesh.normals = normals.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <returns>point i steps towards b and j steps towards c from a, on the unit sphere</returns>
        static Vector3 point(Vector3 a, Vector3 b, Vector3 c, int i, int j, int resolution)
        {
            return (a + (b - a) * ((float)i / resolution) + (c - a) * ((float)j / resolution)).normalized;
        }

        // every triangle gets its own vertices, so its UVs can be fixed at the seam (u jumps from 1 to 0) and the poles
        static void addTriangle(List<Vector3> vertices, List<Vector3> normals, List<Vector2> uvs, List<int> triangles, float radius,
            Vector3 p0, Vector3 p1, Vector3 p2)
        {
            Vector3[] p = { p0, p1, p2 };
            float[] u = new float[3];
            float[] v = new float[3];
            for (int k = 0; k < 3; k++)
            {
                u[k] = Mathf.Atan2(p[k].z, -p[k].x) / (2f * Mathf.PI);
                if (u[k] < 0f)
                {
                    u[k] += 1f;
                }
                v[k] = Mathf.Acos(Mathf.Clamp(p[k].y, -1f, 1f)) / Mathf.PI;
            }
            float maxU = Mathf.Max(u[0], Mathf.Max(u[1], u[2]));
            for (int k = 0; k < 3; k++)
            {
                if (maxU - u[k] > 0.5f)
                {
                    u[k] += 1f; // across the seam
                }
            }
            for (int k = 0; k < 3; k++)
            {
                if (Mathf.Abs(p[k].y) > 0.9999f) // a pole has no u of its own: take the middle of the other two
                {
                    u[k] = (u[(k + 1) % 3] + u[(k + 2) % 3]) / 2f;
                }
            }
            for (int k = 0; k < 3; k++)
            {
                triangles.Add(vertices.Count);
                vertices.Add(p[k] * radius);
                normals.Add(p[k]);
                uvs.Add(new Vector2(u[k], 1f - v[k]));
            }
        }
    }
}
