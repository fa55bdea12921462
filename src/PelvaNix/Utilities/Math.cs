using UnityEngine;

namespace PelvaNix.Utilities
{
    /// <summary>
    /// Tolerant comparisons of floats and vectors.
    /// </summary>
    public static class Math
    {
        public const float DEFAULT_PRECISION = 0.0001f;

        /// <summary>
        /// System.Math's Abs and Sign, for the files where this class hides System.Math.
        /// </summary>
        public static float Abs(float value)
        {
            return System.Math.Abs(value);
        }

        public static int Sign(float value)
        {
            return System.Math.Sign(value);
        }

        public static bool ApproximatelyEqual(this float a, float b, float precision = DEFAULT_PRECISION)
        {
            return Mathf.Abs(a - b) <= precision;
        }

        /// <summary>
        /// Each component must be within the precision.
        /// </summary>
        public static bool ApproximatelyEqual(this Vector2 a, Vector2 b, float precision = DEFAULT_PRECISION)
        {
            return a.x.ApproximatelyEqual(b.x, precision) && a.y.ApproximatelyEqual(b.y, precision);
        }

        public static bool ApproximatelyEqual(this Vector3 a, Vector3 b, float precision = DEFAULT_PRECISION)
        {
            return a.x.ApproximatelyEqual(b.x, precision) && a.y.ApproximatelyEqual(b.y, precision) && a.z.ApproximatelyEqual(b.z, precision);
        }
    }
}
