// Stand-in of the Unity engine's Mathf and Random: float maths as Unity defines it, and a random source.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = PI / 180f;
        /// <summary>
        /// Rad2Deg is internal here, while Unity's is public, so code outside this assembly can't
        /// use it.
        /// </summary>
        internal const float Rad2Deg = 180f / PI;

        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Tan(float f) { return (float)Math.Tan(f); }
        public static float Asin(float f) { return (float)Math.Asin(f); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int v) { return Math.Abs(v); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }

        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }

        // Unity rounds halves to even (Math.Round's default)
        public static float Round(float f) { return (float)Math.Round(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static float Ceil(float f) { return (float)Math.Ceiling(f); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
        public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

        public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
        public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
        public static float Clamp01(float v) { return v < 0f ? 0f : v > 1f ? 1f : v; }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();

        // float range: both ends included; int range: max excluded, and with the ends reversed (max < min) the
        // result lies in (max, min], as Unity's
        public static float Range(float min, float max) { lock (rng) return min + (float)rng.NextDouble() * (max - min); }
        public static int Range(int min, int max)
        {
            if (max == min) return min;
            lock (rng) return max > min ? rng.Next(min, max) : rng.Next(max + 1, min + 1);
        }
        public static float value { get { lock (rng) return (float)rng.NextDouble(); } }
        public static Vector3 insideUnitSphere
        {
            get
            {
                double z, a, r;
                lock (rng) { z = rng.NextDouble() * 2 - 1; a = rng.NextDouble() * 2 * Math.PI; r = Math.Pow(rng.NextDouble(), 1.0 / 3.0); }
                double s = Math.Sqrt(1 - z * z);
                return new Vector3((float)(r * s * Math.Cos(a)), (float)(r * s * Math.Sin(a)), (float)(r * z));
            }
        }
    }
}
