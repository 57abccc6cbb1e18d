/*
 * Stands in for the Unity engine's Random: draws from one source with a fixed seed, so that a run
 * repeats itself.
 */
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random source = new System.Random(1);

        /// <summary>From min up to, but not including, max; min when max is not above it.</summary>
        public static int Range(int min, int max)
        {
            return max > min ? source.Next(min, max) : min;
        }

        /// <summary>From min to max, both included.</summary>
        public static float Range(float min, float max)
        {
            return min + (float)source.NextDouble() * (max - min);
        }
    }
}
