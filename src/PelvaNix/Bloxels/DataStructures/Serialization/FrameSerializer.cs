namespace PelvaNix.Bloxels.DataStructures.Serialization
{
    /// <summary>
    /// The per-frame layout, which is nested inside the decoration layout.
    /// </summary>
    public static class FrameSerializer
    {
        /// <summary>
        /// Serializes the Frame into a byte[] whose length follows this format:
        /// Integer for length of the serialized frame in bytes.
        /// Integer for width of frame.
        /// Integer for height of frame.
        /// Float for pivot x position of frame.
        /// Float for pivot y position of frame.
        /// Byte[width * height] containing block colors.
        /// Byte[9] containing palette lookup.
        /// </summary>
        /// <param name="frame">the Frame to be serialized.</param>
        /// <returns></returns>
        public static unsafe byte[] Serialize(ref Frame frame)
        {
            // Assumes paletteLookup holds exactly 9 entries. For a 13x13 frame this gives 12 + 8 +
            // 169 + 9 = 198.
            int size = (sizeof(int) * 3) + (sizeof(float) * 2) + frame.blockColors.Length + (sizeof(byte) * 9);
            byte[] allocatedBytes = new byte[size];
            fixed (byte* bytes = allocatedBytes)
            {
                var ptr = bytes;
                *((int*) ptr) = size;
                ptr += sizeof(int);

                *((int*) ptr) = frame.width;
                ptr += sizeof(int);

                *((int*) ptr) = frame.height;
                ptr += sizeof(int);

                *((float*) ptr) = frame.pivotX;
                ptr += sizeof(float);

                *((float*) ptr) = frame.pivotY;
                ptr += sizeof(float);

                fixed (byte* frameColors = frame.blockColors)
                {
                    System.Buffer.MemoryCopy(frameColors, ptr, size, frame.blockColors.Length);
                }

                // MemoryCopy does not move ptr, so it is advanced here by hand.
                ptr += frame.blockColors.Length;

                for (int i = 0; i < frame.paletteLookup.Length; i++)
                {
                    *ptr = frame.paletteLookup[i];
                    ++ptr;
                }
            }

            return allocatedBytes;
        }

        public static unsafe bool Deserialize(byte[] bytes, ref Frame into)
        {
            fixed (byte* bytePtr = bytes)
            {
                int size = bytes.Length;
                return Deserialize(bytePtr, size, ref into);
            }
        }

        /// <summary>
        /// The size is the number of bytes readable from pBytes, and every read stays inside it.
        /// </summary>
        public static unsafe bool Deserialize(byte* pBytes, int size, ref Frame into)
        {
            const int headerSize = (sizeof(int) * 3) + (sizeof(float) * 2);
            const int paletteSize = sizeof(byte) * 9;
            if (size < headerSize)
            {
                return false;
            }

            var startPtr = pBytes;   // make copy of reference for moving forward

            int totalSize = *((int*) startPtr);
            if (size < totalSize)
            {
                return false;
            }

            startPtr += sizeof(int);

            int width = *((int*) startPtr);
            startPtr += sizeof(int);

            int height = *((int*) startPtr);
            startPtr += sizeof(int);

            // Width and height are checked before they are stored, so a rejected frame leaves the
            // dimensions of into untouched. The long keeps the product from overflowing.
            if (width < 0 || height < 0 || headerSize + (long) width * height + paletteSize > size)
            {
                return false;
            }

            into.width = width;
            into.height = height;

            into.pivotX = *((float*) startPtr);
            startPtr += sizeof(float);

            into.pivotY = *((float*) startPtr);
            startPtr += sizeof(float);

            into.blockColors = new byte[into.width * into.height];
            for (int i = 0; i < into.blockColors.Length; i++)
            {
                into.blockColors[i] = *startPtr;
                ++startPtr;
            }

            // The palette is always 9 bytes, to match the fixed size that Serialize adds.
            into.paletteLookup = new byte[9];

            for (int i = 0; i < into.paletteLookup.Length; i++)
            {
                into.paletteLookup[i] = *startPtr;
                ++startPtr;
            }

            return true;
        }
    }
}
