/*
 * Extension methods that convert Assimp color and vector arrays into Unity types, filling a new
 * array of the same length element by element. Colors copy all four channels, while vectors are
 * cut to two components, copied as three, or widened to four.
 */
using Assimp;
using Assimp.Unmanaged;
using UnityEngine;

namespace UcModelLoader
{
    public static class AssImpToUnityExtensions
    {
        /// <summary>
        /// With ignoreAlpha set, the source alpha is dropped and the result is always opaque.
        /// </summary>
        public static Color toColor(this Color4D c, bool ignoreAlpha = false)
        {
            return ignoreAlpha ? new Color(c.R, c.G, c.B, 1.0f) : new Color(c.R, c.G, c.B, c.A);
        }

        public static Color[] toColorsU(this Color4D[] colorsAssimp)
        {
            int Length = colorsAssimp.Length;
            var result = new Color[Length];
            for (int i = 0; i < Length; i++)
            {
                // Uses toColor's default, so each source alpha is kept.
                result[i] = toColor(colorsAssimp[i]);
            }
            return result;
        }

        public static Vector2[] toVector2(this Vector3D[] vecs3d)
        {
            int Length = vecs3d.Length;
            var result = new Vector2[Length];

            for (int i = 0; i < Length; i++)
            {
                // Array elements are structs, so their fields are set in place. Z is dropped, so
                // (0.5, 0.25, 3) becomes (0.5, 0.25).
                result[i].x = vecs3d[i].X;
                result[i].y = vecs3d[i].Y;
            }
            return result;
        }

        public static Vector3[] toVector3(this Vector3D[] vecs3d)
        {
            int Length = vecs3d.Length;
            var result = new Vector3[Length];
            for (int i = 0; i < Length; i++)
            {
                result[i].x = vecs3d[i].X;
                result[i].y = vecs3d[i].Y;
                result[i].z = vecs3d[i].Z;
            }
            return result;
        }

        public static Vector4[] toVector4(this Vector3D[] vecs3d)
        {
            int Length = vecs3d.Length;
            var result = new Vector4[Length];
            for (int i = 0; i < Length; i++)
            {
                result[i].x = vecs3d[i].X;
                result[i].y = vecs3d[i].Y;
                result[i].z = vecs3d[i].Z;
                // w is fixed at 1, so (1, 2, 3) becomes (1, 2, 3, 1).
                result[i].w = 1.0f;
            }
            return result;
        }

    }
}
