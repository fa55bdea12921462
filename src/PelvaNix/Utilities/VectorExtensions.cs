/*
 * Splits a Vector2 into two ints by flooring, rounding or ceiling each component; these are plain
 * static methods, not extension methods.
 */
using UnityEngine;

namespace PelvaNix.Utilities
{
    public static class VectorExtensions
    {
        public static void FloorToInt(Vector2 input, out int x, out int y)
        {
            // Floors toward negative infinity, so -0.5 gives -1, not 0.
            x = Mathf.FloorToInt(input.x);
            y = Mathf.FloorToInt(input.y);
        }

        public static void NearestInt(Vector2 input, out int x, out int y)
        {
            // Halves round to even: 2.5 gives 2, 3.5 gives 4.
            x = Mathf.RoundToInt(input.x);
            y = Mathf.RoundToInt(input.y);
        }

        public static void CeilingToInt(Vector2 input, out int x, out int y)
        {
            x = Mathf.CeilToInt(input.x);
            y = Mathf.CeilToInt(input.y);
        }
    }
}
