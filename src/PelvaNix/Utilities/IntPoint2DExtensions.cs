using UnityEngine;

namespace PelvaNix.Utilities
{
    /// <summary>
    /// Conversions between grid coordinates and positions; one grid cell is one unit.
    /// </summary>
    public static class IntPoint2DExtensions
    {
        /// <summary>
        /// The cell's corner plus the offsets: (2, 3) with 0.5, 0.5 gives the cell centre (2.5, 3.5).
        /// </summary>
        public static Vector3 ToLocalPosition(this IntPoint2D point, float xOffset = 0f, float yOffset = 0f, float z = 0f)
        {
            return new Vector3(point.x + xOffset, point.y + yOffset, z);
        }

        /// <summary>
        /// A screen point seen through the camera, in the local space of the transform.
        /// </summary>
        public static Vector3 ToLocalPosition(this Vector2 screenPosition, Camera camera, Transform space)
        {
            Vector3 world = camera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 0f));
            return space.InverseTransformPoint(world);
        }

        /// <summary>
        /// The centre cell of the span-sized grid cell holding the point: 20 with span 13 gives 19.
        /// </summary>
        public static IntPoint2D SnapToGridCenter(this IntPoint2D point, int span)
        {
            IntPoint2D bottomLeft = point.SnapToGridBottomLeft(span);
            return new IntPoint2D(bottomLeft.x + span / 2, bottomLeft.y + span / 2);
        }

        public static IntPoint2D SnapToGridBottomLeft(this IntPoint2D point, int span)
        {
            return point.SnapToGridBottomLeft(span, span);
        }

        /// <summary>
        /// The first cell of the grid cell holding the point: 20 with span 13 gives 13, -1 gives -13.
        /// </summary>
        public static IntPoint2D SnapToGridBottomLeft(this IntPoint2D point, int spanX, int spanY)
        {
            return new IntPoint2D(FloorDiv(point.x, spanX) * spanX, FloorDiv(point.y, spanY) * spanY);
        }

        /// <summary>
        /// Keeps the point inside [min, max), for a grid of max cells.
        /// </summary>
        public static IntPoint2D ClampExclusiveMax(this IntPoint2D point, int minX, int minY, int maxX, int maxY)
        {
            return point.ClampInclusiveMax(minX, minY, maxX - 1, maxY - 1);
        }

        public static IntPoint2D ClampInclusiveMax(this IntPoint2D point, int minX, int minY, int maxX, int maxY)
        {
            return new IntPoint2D(Mathf.Clamp(point.x, minX, maxX), Mathf.Clamp(point.y, minY, maxY));
        }

        /// <summary>
        /// The cell a position lies in: (2.7, -0.2) is cell (2, -1).
        /// </summary>
        public static IntPoint2D FloorToPoint(this Vector3 position)
        {
            return new IntPoint2D(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.y));
        }

        public static IntPoint2D FloorToPoint(this Vector2 position)
        {
            return new IntPoint2D(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.y));
        }

        /// <summary>
        /// Floors the position in place (the caller keeps its own variable) and returns it.
        /// </summary>
        public static Vector3 Floor(this ref Vector3 position)
        {
            position = new Vector3(Mathf.Floor(position.x), Mathf.Floor(position.y), Mathf.Floor(position.z));
            return position;
        }

        public static Vector2 Floor(this Vector2 position)
        {
            return new Vector2(Mathf.Floor(position.x), Mathf.Floor(position.y));
        }

        public static Vector2 Scale(this Vector2 position, float x, float y)
        {
            return new Vector2(position.x * x, position.y * y);
        }

        public static Vector2 XY(this Vector3 position)
        {
            return new Vector2(position.x, position.y);
        }

        public static Vector3 Clamp(this Vector3 position, Vector3 min, Vector3 max)
        {
            return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
        }

        private static int FloorDiv(int value, int divisor)
        {
            int quotient = value / divisor;
            return (value % divisor != 0 && (value < 0) != (divisor < 0)) ? quotient - 1 : quotient;
        }
    }
}
