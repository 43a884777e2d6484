using System.Collections.Generic;
using UnityEngine;

namespace UcModelLoader
{
    public static class ModelOptimizations
    {
        /// <summary>
        /// Recalculates the normals: each vertex gets the average normal of the faces at its position whose normal is
        /// less than smoothingAngleDeg away from the faces of the vertex itself, so seams are smoothed and hard edges stay.
        /// </summary>
        public static void RecalculateNormals(Mesh mesh, float smoothingAngleDeg)
        {
            Vector3[] vertices = mesh.vertices;
            int[] triangles = mesh.triangles;
            Vector3[] faceNormals = new Vector3[triangles.Length / 3];
            Vector3[] ownNormals = new Vector3[vertices.Length];
            var facesAtPosition = new Dictionary<Vector3, List<int>>();
            for (int f = 0; f < faceNormals.Length; f++)
            {
                Vector3 a = vertices[triangles[f * 3]], b = vertices[triangles[f * 3 + 1]], c = vertices[triangles[f * 3 + 2]];
                faceNormals[f] = Vector3.Cross(b - a, c - a).normalized;
                for (int i = 0; i < 3; i++)
                {
                    int v = triangles[f * 3 + i];
                    ownNormals[v] += faceNormals[f];
                    List<int> faces;
                    if (!facesAtPosition.TryGetValue(vertices[v], out faces))
                    {
                        facesAtPosition[vertices[v]] = faces = new List<int>();
                    }
                    faces.Add(f);
                }
            }

            float cosThreshold = Mathf.Cos(smoothingAngleDeg * Mathf.Deg2Rad);
            Vector3[] normals = new Vector3[vertices.Length];
            for (int v = 0; v < vertices.Length; v++)
            {
                List<int> faces;
                Vector3 own = ownNormals[v].normalized;
                if (!facesAtPosition.TryGetValue(vertices[v], out faces))
                {
                    continue; // vertex used by no triangle
                }
                Vector3 sum = Vector3.zero;
                foreach (int f in new HashSet<int>(faces))
                {
                    if (Vector3.Dot(faceNormals[f], own) >= cosThreshold)
                    {
                        sum += faceNormals[f];
                    }
                }
                normals[v] = sum == Vector3.zero ? own : sum.normalized;
            }
            mesh.normals = normals;
        }
    }
}
