// Stand-in for the Unity engine's Random (engine not rebuilt): the engine's static generator, backed by System.Random
// and reseeded by InitState / seed.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static int s_seed = Environment.TickCount;
        static System.Random s_rng = new System.Random(s_seed);

        public static void InitState(int seed) { s_seed = seed; s_rng = new System.Random(seed); }

        [Obsolete("Use Random.InitState")]
        public static int seed { get => s_seed; set => InitState(value); }

        // Integer range: min inclusive, max exclusive (min itself when the two are equal).
        public static int Range(int min, int max)
        {
            if (min < max) return s_rng.Next(min, max);
            if (min > max) return max + 1 + s_rng.Next(min - max);
            return min;
        }

        // Float range: both ends inclusive.
        public static float Range(float min, float max) => min + (max - min) * (s_rng.Next(0x1000001) / (float)0x1000000);

        [Obsolete("Use Random.Range")]
        public static float RandomRange(float min, float max) => Range(min, max);
    }
}
