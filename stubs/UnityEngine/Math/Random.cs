// Stand-in for Unity's UnityEngine.Random (engine not available here).
using System;

namespace UnityEngine
{
    // One seedable generator. It starts from a fixed seed (and returns to it on EngineHost reset), so runs repeat.
    public static class Random
    {
        const int DefaultSeed = 0;
        static System.Random generator = new System.Random(DefaultSeed);

        static Random()
        {
            EngineHost.Resetting += () => InitState(DefaultSeed);
        }

        public static void InitState(int seed) { generator = new System.Random(seed); }

        // Inclusive of both 0 and 1, as Unity's.
        public static float value => (float)(generator.Next(0, 16777217) / 16777216.0);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)(minInclusive + (long)(generator.NextDouble() * ((long)maxExclusive - minInclusive)));
            if (minInclusive > maxExclusive) return (int)(minInclusive - (long)(generator.NextDouble() * ((long)minInclusive - maxExclusive)));
            return minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, 2f * Mathf.PI);
                float r = Mathf.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);
    }
}
