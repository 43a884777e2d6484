/*
 * Draws debug line segments in the scene. Each ray becomes a new GameObject with a two-point
 * LineRenderer running from a start point to start plus direction, and Start lays out the six unit
 * axis directions from the point (0,0,5).
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraRay
{
    /// <summary>
    /// Counter appended to each ray object's name, giving "ray 1", "ray 2" and so on.
    /// </summary>
    int canvasIndex = 1;

    void Start()
    {
        Vector3 origin_vector = new Vector3(0.0f, 0.0f, 5.0f);
        Vector3 direction_vector_x = new Vector3(1, 0, 0);
        Vector3 direction_vector_y = new Vector3(0, 1, 0);
        Vector3 direction_vector_z = new Vector3(0, 0, 1);
        Vector3 direction_vector_x_ = new Vector3(-1, 0, 0);
        Vector3 direction_vector_y_ = new Vector3(0, -1, 0);
        Vector3 direction_vector_z_ = new Vector3(0, 0, -1);

        drawRay(origin_vector, direction_vector_x);
        drawRay(origin_vector, direction_vector_y);
        drawRay(origin_vector, direction_vector_z);
        drawRay(origin_vector, direction_vector_x_);
        drawRay(origin_vector, direction_vector_y_);
        drawRay(origin_vector, direction_vector_z_);
    }

    public void drawRays(List<Vector3> pos_vectors, List<Vector3> dir_vectors)
    {
        // Positions and directions are paired by index, so dir_vectors needs at least as many
        // entries as pos_vectors.
        for (int i = 0; i < pos_vectors.Count; i++)
        {
            drawRay(pos_vectors[i], dir_vectors[i]);
        }
    }

    public void drawRay(Vector3 pos_vector, Vector3 dir_vector)
    {
        // The end point is start plus direction; for example, (0,0,5) + (1,0,0) gives (1,0,5), a
        // line of length 1.
        Vector3 desti = new Vector3(pos_vector.x + dir_vector.x, pos_vector.y + dir_vector.y, pos_vector.z + dir_vector.z);
        createRay(pos_vector, desti, 0.02f, Color.white);
    }

    void createRay(Vector3 start, Vector3 end, float lineSize, Color c)
    {
        GameObject myLine = new GameObject("ray " + canvasIndex);
        LineRenderer lr = myLine.AddComponent<LineRenderer>();
        lr.material.color = c;
        // Positions are local to the new object, which sits unparented at the origin, so here they
        // match world coordinates.
        lr.useWorldSpace = false;
        lr.SetWidth(lineSize, lineSize);
        lr.SetVertexCount(2);
        lr.SetPosition(0, start);
        lr.SetPosition(1, end);
        canvasIndex += 1;
    }
}
