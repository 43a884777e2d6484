// Stand-in for UnityEngine.Random: seeded pseudo-random numbers with Unity's ranges (int max exclusive, float max inclusive).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static int s_Seed = Environment.TickCount;
        static System.Random s_Rnd = new System.Random(s_Seed);

        public static void InitState(int seed) { s_Seed = seed; s_Rnd = new System.Random(seed); }
        public static int seed { get { return s_Seed; } set { InitState(value); } }

        public static float value { get { return (float)s_Rnd.NextDouble(); } }
        public static float Range(float min, float max) { return min + (max - min) * value; }
        public static int Range(int min, int max) { return max <= min ? min : s_Rnd.Next(min, max); }

        public static Vector3 onUnitSphere {
            get {
                float z = Range(-1f, 1f), t = Range(0f, 2f * Mathf.PI), r = (float)Math.Sqrt(1f - z * z);
                return new Vector3(r * (float)Math.Cos(t), r * (float)Math.Sin(t), z);
            }
        }
        public static Vector3 insideUnitSphere { get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); } }
        public static Vector2 insideUnitCircle {
            get {
                float t = Range(0f, 2f * Mathf.PI), r = (float)Math.Sqrt(value);
                return new Vector2(r * (float)Math.Cos(t), r * (float)Math.Sin(t));
            }
        }
        public static Quaternion rotation {
            get {
                Quaternion q = new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                return q.normalized;
            }
        }
    }
}
