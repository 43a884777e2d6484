/*
 * Serializable four-component float value with component-wise addition and subtraction, a
 * conversion that keeps the first three components as a Unity Vector3, exact equality, and a
 * separate tolerance check for single floats.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Float4 : IEquatable<Float4>
{
    public float x;
    public float y;
    public float z;
    public float t;

    public Float4()
    {
    }
    public Float4(float x, float y, float z, float t)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.t = t;
    }
    public static Float4 operator +(Float4 a, Float4 b)
    {
        // == is reference comparison here, since the class defines no == operator; a null operand
        // is logged and yields null instead of throwing.
        if (a == null || b == null)
        {
            Debug.LogError(a + " + " + b + " invalid");
            return null;
        }
        return new Float4(b.x + a.x, b.y + a.y, b.z + a.z, b.t + a.t);
    }
    public static Float4 operator -(Float4 a, Float4 b)
    {
        if (a == null || b == null)
        {
            Debug.LogError(a + " - " + b + " invalid");
            return null;
        } 
        return new Float4(-b.x + a.x, -b.y + a.y, -b.z + a.z, -b.t + a.t);
    }
    public Vector3 toVector3()
    {
        return new Vector3(this.x, this.y, this.z);
    }

    public override string ToString()
    {
        return "("+this.x+", "+this.y+", "+this.z+ ", "+this.t+")";
    }

    public bool Equals(Float4 other)
    {
        return other != null
               && this.x == other.x
               && this.y == other.y
               && this.z == other.z
               && this.t == other.t;
    }

    public static bool isWithinMargin(float x, float y)
    {
        // Example: 1.00005 and 1.0 differ by 0.00005, within the 0.0001 margin, so this is true,
        // while Equals needs exactly equal components.
        return Math.Abs(x - y) <= 0.0001;
    }
}
