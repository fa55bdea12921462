/*
 * Holds a 13-by-13 grid of byte color codes in one flat, row-major array that Unity serializes.
 * Indexers reach a cell by flat index, by (x, y) or by a GridLocation's row and column, and all of
 * them map to the same storage. Equality compares the arrays cell by cell, and the hash reads only
 * the main diagonal, so equal grids always hash alike. ToString prints the rows from the highest y
 * down to y = 0.
 */
using System.Text;

using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
    [System.Serializable]
    public struct RoomWireframe : System.IEquatable<RoomWireframe>
    {
        /// <summary>
        /// Cell (x, y) sits at y * SPAN + x, giving SPAN * SPAN = 169 cells.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private byte[] _blockColors;

        public const byte SPAN = 13;

        internal byte[] blockColors { get => _blockColors; set => _blockColors = value; }

        public byte this[int index]
        {
            get => _blockColors[index];
            set => _blockColors[index] = value;
        }

        public byte this[byte index]
        {
            get => _blockColors[index];
            set => _blockColors[index] = value;
        }

        public byte this[byte x, byte y]
        {
            // Example: x = 2, y = 1 maps to 1 * 13 + 2 = 15.
            get => _blockColors[(y * SPAN) + x];
            set => _blockColors[(y * SPAN) + x] = value;
        }

        public byte this[GridLocation location]       
        {
            // Row r takes the place of y and column c takes the place of x, so r = 1, c = 2 also
            // reaches index 15.
            get => _blockColors[(location.r * SPAN) + location.c];
            set => _blockColors[(location.r * SPAN) + location.c] = value;          
        }

        public override int GetHashCode()
        {   
            // r and c advance together, so both reads land on the main diagonal, one from each
            // end. Each diagonal cell is added twice, giving 17 + 58 times the diagonal's sum.
            int hash = 17;

            byte r = 0;
            byte c = 0;

            while (r < SPAN)
            {
                hash += 29*_blockColors[r * SPAN + c];            
                hash += 29*_blockColors[(SPAN - 1 - r) * SPAN + (SPAN - 1 - c)];
                r++;
                c++;
            }

            return hash;
        }

        // Override the Equals method:
        public override bool Equals(object obj)
        {
            if (!(obj is RoomWireframe)) { return false; }

            return Equals((RoomWireframe)obj);
        }

        // Implementation of the IEquatable interface:
        public bool Equals(RoomWireframe other)
        {
            // True only when both arrays are null or both are non-null.
            bool equal = ((blockColors != null || other.blockColors == null) && (blockColors == null || other.blockColors != null));

            // Stops at the first differing cell, because equal then becomes false.
            for (int i = 0; equal && blockColors != null && i < blockColors.Length; equal &= blockColors[i] == other.blockColors[i], i++) ;

            return equal;
        }

        // Overload the == operator:
        public static bool operator ==(RoomWireframe x, RoomWireframe y) { return x.Equals(y); }
        public static bool operator !=(RoomWireframe x, RoomWireframe y) { return !x.Equals(y); }

        public RoomWireframe(byte span = SPAN)
        {
            // Allocates 169 zeroed cells. A default(RoomWireframe) keeps a null array.
            _blockColors = new byte[SPAN * SPAN];
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();            
            
            stringBuilder.Append("Frame:\n");            
            stringBuilder.Append("blockColors: \n[");
            // Starts at y = 12, so the top row prints first. The closing bracket follows row 0.
            for (int y = SPAN -1; y >= 0; y--)
            {
                for (int x = 0; x < SPAN; x++)
                {
                    stringBuilder.Append(blockColors[y * SPAN + x]);
                    if (x != SPAN - 1) { stringBuilder.Append(", "); }
                }
                if (y == 0) { stringBuilder.Append("]"); }
                stringBuilder.Append("\n");
            }            

            return stringBuilder.ToString();
        }
    }
}
