using System;
using System.Text;

namespace PelvaNix.Bloxels.DataStructures
{
    /// <summary>
    /// One picture of a decoration: width by height block colours, row by row from the bottom, each
    /// a slot 0 to 8 of the 9-entry palette lookup, which names the palette colour of the slot.
    /// FrameSerializer fixes the binary layout of these fields.
    /// </summary>
    [Serializable]
    public sealed class Frame
    {
        public const int PALETTE_LOOKUP_LENGTH = 9;

        public byte[] blockColors;
        public byte[] paletteLookup;
        public int width;
        public int height;
        public float pivotX;
        public float pivotY;

        /// <summary>
        /// Set by the renderer to name this frame in its mesh cache.
        /// </summary>
        [NonSerialized]
        public FrameID globalId;

        [NonSerialized]
        private bool _hasRenderDataHash;
        [NonSerialized]
        private int _renderDataHash;

        /// <summary>
        /// A fresh identity lookup (slot i shows palette colour i) on every call, so a caller may
        /// change its copy.
        /// </summary>
        public static byte[] DefaultPaletteLookup
        {
            get
            {
                var lookup = new byte[PALETTE_LOOKUP_LENGTH];
                for (byte i = 0; i < PALETTE_LOOKUP_LENGTH; i++)
                {
                    lookup[i] = i;
                }
                return lookup;
            }
        }

        public Frame() { }

        public Frame(byte[] blockColors, byte[] paletteLookup, int width, int height, float pivotX, float pivotY)
        {
            if (blockColors == null) { throw new ArgumentNullException(nameof(blockColors)); }
            if (blockColors.Length != width * height) { throw new ArgumentException(string.Format("{0} must hold {1} x {2} = {3} entries. Length: {4}", nameof(blockColors), width, height, width * height, blockColors.Length)); }
            if (paletteLookup == null || paletteLookup.Length != PALETTE_LOOKUP_LENGTH) { throw new ArgumentException(string.Format("Palette lookup must be length of {0}.", PALETTE_LOOKUP_LENGTH)); }

            this.blockColors = blockColors;
            this.paletteLookup = paletteLookup;
            this.width = width;
            this.height = height;
            this.pivotX = pivotX;
            this.pivotY = pivotY;
        }

        /// <summary>
        /// Copies the colours and the lookup; the copy keeps the frame id.
        /// </summary>
        public Frame Clone()
        {
            return new Frame((byte[])blockColors.Clone(), (byte[])paletteLookup.Clone(), width, height, pivotX, pivotY)
            {
                globalId = globalId
            };
        }

        #region render data hash
        /// <summary>
        /// Computes the hash of what the frame shows, once, reading the resolved colours through
        /// the buffer (one byte per block).
        /// </summary>
        public void CacheRenderDataHashIfNeeded(byte[] buffer)
        {
            if (_hasRenderDataHash) { return; }

            this.GetRawTextureData(buffer);
            _renderDataHash = HashRenderData(buffer, buffer.Length);
            _hasRenderDataHash = true;
        }

        public void ClearRenderDataHash()
        {
            _hasRenderDataHash = false;
        }

        private int HashRenderData(byte[] resolved, int count)
        {
            unchecked
            {
                int hash = (17 * 31 + width) * 31 + height;
                for (int i = 0; i < count; i++)
                {
                    hash = hash * 31 + resolved[i];
                }
                return hash;
            }
        }
        #endregion

        #region equality
        /// <summary>
        /// Frames are equal when they show the same picture: same size and the same palette colour
        /// in every block, whichever slots carry it.
        /// </summary>
        public override bool Equals(object obj)
        {
            Frame other = obj as Frame;
            if (ReferenceEquals(other, null)) { return false; }
            if (ReferenceEquals(this, other)) { return true; }

            return width == other.width && height == other.height &&
                blockColors.Length == other.blockColors.Length &&
                this.CompareRawTextureDataUnsafe(other);
        }

        public override int GetHashCode()
        {
            if (_hasRenderDataHash) { return _renderDataHash; }

            var resolved = new byte[blockColors.Length];
            for (int i = 0; i < resolved.Length; i++)
            {
                resolved[i] = paletteLookup[blockColors[i]];
            }
            return HashRenderData(resolved, resolved.Length);
        }

        public static bool operator ==(Frame x, Frame y)
        {
            if (ReferenceEquals(x, null)) { return ReferenceEquals(y, null); }
            return x.Equals(y);
        }

        public static bool operator !=(Frame x, Frame y)
        {
            return !(x == y);
        }
        #endregion

        /// <summary>
        /// Size, pivot, lookup and the blocks with the top row first.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("Frame:\n");
            builder.AppendFormat("width: {0}, height: {1}, pivot: ({2}, {3})\n", width, height, pivotX, pivotY);
            builder.Append("paletteLookup: [");
            builder.Append(string.Join(", ", paletteLookup ?? new byte[0]));
            builder.Append("]\n");
            builder.Append(DebugDump());
            return builder.ToString();
        }

        public string DebugDump()
        {
            var builder = new StringBuilder();
            builder.Append("blockColors: \n[");
            for (int y = height - 1; y >= 0; y--)
            {
                for (int x = 0; x < width; x++)
                {
                    builder.Append(blockColors[y * width + x]);
                    if (x != width - 1) { builder.Append(", "); }
                }
                if (y == 0) { builder.Append("]"); }
                builder.Append("\n");
            }
            return builder.ToString();
        }
    }
}
