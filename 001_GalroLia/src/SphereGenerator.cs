/*
 * Generates a UV-mapped sphere mesh, or a partial one limited by phi and theta ranges, from a
 * latitude-longitude grid of vertices joined into up to two triangles per cell.
 */
using UnityEngine;

public class SphereGenerator
{
    public static Mesh CreateSphere(float    radius = 50.0f,
                                    int          widthSegments = 8,
                                    int          heightSegments = 6,
                                    float      phiStart = 0,
                                    float      phiLength = Mathf.PI * 2,
                                    float      thetaStart = 0,
                                    float      thetaLength = Mathf.PI)
    {
        // At least 3 columns and 2 rows are needed for a closed shape, so smaller values are
        // raised to those minimums.
        widthSegments = Mathf.Max(3, widthSegments);
        heightSegments = Mathf.Max(2, heightSegments);

        var thetaEnd = thetaStart + thetaLength;

        // Columns and rows each get one extra vertex so the seam and both poles have their own
        // copies; the defaults of 8 by 6 give 9 × 7 = 63 grid vertices.
        var vertexCount = (widthSegments + 1) * (heightSegments + 1);
        var vertices = new Vector3[vertexCount*3];
        var normals = new Vector3[vertexCount*3];
        var uvs = new Vector2[vertexCount*3];

        var index = 0;
        var vertex = new Vector3();
        var grid = new int[heightSegments + 1][];
        for (var iy = 0; iy <= heightSegments; iy++)
        {
            var verticesRow = new int[widthSegments + 1];
            var v = (float)iy / heightSegments;
            for (var ix = 0; ix <= widthSegments; ix++)
            {
                var u = (float)ix / widthSegments;
                // Spherical coordinates with theta measured from the +Y pole and phi going around
                // Y; x is negated.
                var x = -radius * Mathf.Cos(phiStart + u * phiLength) * Mathf.Sin(thetaStart + v * thetaLength);
                var y = radius * Mathf.Cos(thetaStart + v * thetaLength);
                var z = radius * Mathf.Sin(phiStart + u * phiLength) * Mathf.Sin(thetaStart + v * thetaLength);
                vertex.Set(x, y, z);
                // Each normal is the unit direction from the centre, so normals point outward.
                vertex = vertex.normalized;

                vertices[index].Set(x, y, z);
                normals[index].Set(vertex.x, vertex.y, vertex.z);
                // V is flipped so the top row gets a texture y of 1.
                uvs[index].Set(u, 1 - v);
                verticesRow[ix] = index;
                index++;
            }
            grid[iy] = verticesRow;
        }

        var ii = 0;
        var indices = new int[widthSegments * heightSegments * 2 * 3 * 3];
        
        for (var iy = 0; iy < heightSegments; iy++)
        {
            for (var ix = 0; ix < widthSegments; ix++)
            {
                var a = grid[iy][ix + 1];
                var b = grid[iy][ix];
                var c = grid[iy + 1][ix];
                var d = grid[iy + 1][ix + 1];

                // When row 0 lies on the north pole (theta 0), every vertex of that row has the
                // same position, so a and b coincide and the triangle would be degenerate; it is
                // skipped. The next check does the same for c and d at the south pole.
                if (iy != 0 || thetaStart > 0)
                {
                    indices[ii++] = a;
                    indices[ii++] = b;
                    indices[ii++] = d;
                }
                if (iy != heightSegments - 1 || thetaEnd < Mathf.PI)
                {
                    indices[ii++] = b;
                    indices[ii++] = c;
                    indices[ii++] = d;
                }

            }
        }

        var mesh = new Mesh();
        mesh.name = "Sphere";
        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.SetIndices(indices, MeshTopology.Triangles, 0);

        return mesh;

    }
}
