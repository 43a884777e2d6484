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

        public static Quaternion rotation {
            get {
                Quaternion q = new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                return q.normalized;
            }
        }
    }
}
