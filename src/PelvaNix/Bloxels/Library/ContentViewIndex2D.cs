/*
 * A value pair that locates a cell within a container, equal and hashed field by field so it works
 * as a dictionary key, and sorted by container first, then by cell.
 */
using System;

namespace PelvaNix.Bloxels.Library
{
    public struct ContentViewIndex2D : IComparable<ContentViewIndex2D>, IEquatable<ContentViewIndex2D>
    {
        public int containerIndex;
        public int cellIndex;

        public ContentViewIndex2D(int containerIndex, int cellIndex){ 
            this.containerIndex = containerIndex;
            this.cellIndex = cellIndex;
        }
        public override int GetHashCode()
        {
            // The 17/23 multiply-add mixes both fields, so (0,1) hashes to ((391+0)*23)+1 = 8994.
            return (((17 * 23) + containerIndex.GetHashCode()) * 23) + cellIndex.GetHashCode();
        }
        public override bool Equals(System.Object obj)
        {
            if (!(obj is ContentViewIndex2D))
                return false;

            return Equals((ContentViewIndex2D)obj);
        }
        public bool Equals(ContentViewIndex2D loc)
        {
            return containerIndex == loc.containerIndex && cellIndex == loc.cellIndex;
        }

        public int CompareTo(ContentViewIndex2D other)
        {
            // The cell index only breaks ties, so (1,9) sorts before (2,0).
            return containerIndex.CompareTo(other.containerIndex) != 0
                ? containerIndex.CompareTo(other.containerIndex)
                : cellIndex.CompareTo(other.cellIndex);
                
        }

        /// <summary>
        /// (-1,-1) sorts before any index pair whose container index is zero or more.
        /// </summary>
        public static ContentViewIndex2D Invalid = new ContentViewIndex2D(-1, -1);
    }
}
