using System;

namespace PelvaNix.Utilities
{
    /// <summary>
    /// A whole-number grid coordinate, used as a dictionary key for blocks, tiles and chunks.
    /// </summary>
    [Serializable]
    public struct IntPoint2D : IEquatable<IntPoint2D>
    {
        public int x;
        public int y;

        /// <summary>
        /// Marks a coordinate that has not been set; no grid reaches it.
        /// </summary>
        public static readonly IntPoint2D defaultPoint = new IntPoint2D(int.MinValue, int.MinValue);

        public IntPoint2D(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static IntPoint2D operator +(IntPoint2D a, IntPoint2D b)
        {
            return new IntPoint2D(a.x + b.x, a.y + b.y);
        }

        public static IntPoint2D operator -(IntPoint2D a, IntPoint2D b)
        {
            return new IntPoint2D(a.x - b.x, a.y - b.y);
        }

        /// <summary>
        /// Scales both coordinates: (1, -1) times 13 gives (13, -13).
        /// </summary>
        public static IntPoint2D operator *(IntPoint2D a, int factor)
        {
            return new IntPoint2D(a.x * factor, a.y * factor);
        }

        public static bool operator ==(IntPoint2D a, IntPoint2D b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(IntPoint2D a, IntPoint2D b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Component-wise minimum: (1, 5) and (3, 2) give (1, 2).
        /// </summary>
        public static IntPoint2D Min(IntPoint2D a, IntPoint2D b)
        {
            return new IntPoint2D(a.x < b.x ? a.x : b.x, a.y < b.y ? a.y : b.y);
        }

        public static IntPoint2D Max(IntPoint2D a, IntPoint2D b)
        {
            return new IntPoint2D(a.x > b.x ? a.x : b.x, a.y > b.y ? a.y : b.y);
        }

        /// <summary>
        /// Orders by squared distance to the origin; at equal distance the lower row comes first,
        /// then the lower column.
        /// </summary>
        public int CompareDistanceToOriginBottomFirst(IntPoint2D other)
        {
            long mine = (long)x * x + (long)y * y;
            long theirs = (long)other.x * other.x + (long)other.y * other.y;

            if (mine != theirs) { return mine < theirs ? -1 : 1; }
            if (y != other.y) { return y < other.y ? -1 : 1; }
            return x.CompareTo(other.x);
        }

        public bool Equals(IntPoint2D other)
        {
            return x == other.x && y == other.y;
        }

        public override bool Equals(object obj)
        {
            return obj is IntPoint2D && Equals((IntPoint2D)obj);
        }

        public override int GetHashCode()
        {
            return (17 * 31 + x) * 31 + y;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", x, y);
        }
    }
}
