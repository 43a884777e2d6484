/*
 * Small math helpers: clockwise angles between 2D vectors, medians, and conversion of rotations
 * between quaternion and matrix with axes flipped to another coordinate system.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class MathExtensions
{
    /// <summary> Clockwise angle in degrees (-180..180) that turns from onto to, so RotateClockwise(from, AngleTo(from, to)) points like to. </summary>
    public static float AngleTo(Vector2 from, Vector2 to)
    {
        float counterClockwise = Mathf.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y) * Mathf.Rad2Deg;
        return -counterClockwise;
    }

    public static Vector2 RotateClockwise(Vector2 v, float degrees)
    {
        float rad = degrees * Mathf.Deg2Rad;
        float cos = Mathf.Cos(rad), sin = Mathf.Sin(rad);
        return new Vector2(v.x * cos + v.y * sin, -v.x * sin + v.y * cos);
    }

    /// <summary> Middle value; for an even count the mean of the two middle values, 0 for no values. </summary>
    public static float getMedian(this IList<float> values)
    {
        float a, b;
        getMiddleValues(values, out a, out b);
        return (a + b) / 2f;
    }

    /// <summary> The two middle values of the sorted list (the same value twice for an odd count). </summary>
    public static void getMedian(this List<float> values, out float lower, out float upper)
    {
        getMiddleValues(values, out lower, out upper);
    }

    private static void getMiddleValues(IList<float> values, out float lower, out float upper)
    {
        if (values == null || values.Count == 0) {
            lower = upper = 0;
            return;
        }
        var sorted = values.OrderBy(v => v).ToList();
        lower = sorted[(sorted.Count - 1) / 2];
        upper = sorted[sorted.Count / 2];
    }

    /// <summary> Median of the x and of the y components. </summary>
    public static Vector2 getMedian(this List<Vector2> values)
    {
        return new Vector2(values.Select(v => v.x).ToList().getMedian(), values.Select(v => v.y).ToList().getMedian());
    }

    /// <summary> Rotation matrix of q in a coordinate system whose axes are scaled by sx, sy, sz (e.g. -1 to flip). </summary>
    public static Matrix4x4 toMatrixR(this Quaternion q, int sx, int sy, int sz)
    {
        var flip = Matrix4x4.Scale(new Vector3(sx, sy, sz));
        return flip * Matrix4x4.Rotate(q) * flip;
    }

    public static Quaternion toQuaternion(this Matrix4x4 m)
    {
        return Quaternion.LookRotation(m.GetColumn(2), m.GetColumn(1));
    }
}
