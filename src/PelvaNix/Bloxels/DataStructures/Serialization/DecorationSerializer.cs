/*
 * Packs a Decoration into one flat byte array and reads it back. The layout is five native-order
 * ints (total size, TimeLastModified, InternalId, frame count, per-frame buffer size), then each
 * frame's FrameSerializer bytes back to back, then one FPS byte. Deserialize checks each length
 * against the array before reading.
 */
namespace PelvaNix.Bloxels.DataStructures.Serialization
{
    public static class DecorationSerializer
    {
        public static unsafe byte[] Serialize(ref Decoration decoration)
        {
            byte[][] frameBuffers = new byte[decoration.Frames.Length][];

            for (int i = 0; i < decoration.Frames.Length; i++)
            {
                var frame = decoration.Frames[i];
                frameBuffers[i] = FrameSerializer.Serialize(ref frame);
            }

            // Serialize needs at least one frame, because frame 0 sets the per-frame stride, and
            // every frame must serialize to that same length.
            int frameBufferSize = frameBuffers[0].Length;
            
            // For one 13x13 frame with a nine-byte palette lookup, the frame buffer is 12 + 8 +
            // 169 + 9 = 198 bytes, so size is 20 + 198 + 1 = 219.
            int size = (sizeof(int) * 5) + (frameBufferSize * decoration.Frames.Length) + sizeof(byte);
            byte[] allocatedBytes = new byte[size];
            fixed (byte* bytes = allocatedBytes)
            {
                var ptr = bytes;
                *((int*) ptr) = size;
                ptr += sizeof(int);

                *((int*) ptr) = decoration.TimeLastModified;
                ptr += sizeof(int);
                
                *((int*) ptr) = decoration.InternalId;
                ptr += sizeof(int);
                
                *((int*) ptr) = decoration.Frames.Length;
                ptr += sizeof(int);
                
                *((int*) ptr) = frameBufferSize;
                ptr += sizeof(int);

                for (int i = 0; i < frameBuffers.GetLength(0);i++)
                {
                    var buffer = frameBuffers[i];
                    for (int j = 0; j < buffer.Length; j++)
                    {
                        *ptr = buffer[j];
                        ++ptr;
                    }
                }

                *ptr = decoration.FPS;
                ++ptr;
            }

            return allocatedBytes;
        }

        public static unsafe bool Deserialize(byte[] bytes, ref Decoration into)
        {
            fixed (byte* byteArrPtr = bytes)
            {
                int size = bytes.Length;
                const int headerSize = sizeof(int) * 5;
                // Anything shorter than the 20-byte header is refused before any field is read.
                if (size < headerSize)
                {
                    return false;
                }

                var pBytes = byteArrPtr;   // make copy of reference for moving forward

                int totalSize = *((int*) pBytes);
                // Extra bytes past the stored size are accepted; only a shorter array is refused.
                if (size < totalSize)
                {
                    return false;
                }

                pBytes += sizeof(int);

                // Fields are written into the target as they are read, so a false return can leave
                // it partly filled.
                into.TimeLastModified = *((int*)pBytes);
                pBytes += sizeof(int);
                
                into.InternalId = *((int*) pBytes);
                pBytes += sizeof(int);

                int frameCount = *((int*) pBytes);
                pBytes += sizeof(int);

                int frameBufferSize = *((int*) pBytes);
                pBytes += sizeof(int);

                // The product is taken as long so a large count times buffer size cannot wrap
                // around and slip past the length check; 20 + 1 * 198 + 1 = 219 passes for a
                // 219-byte array.
                if (frameCount < 0 || frameBufferSize < 0 ||
                    headerSize + (long) frameCount * frameBufferSize + sizeof(byte) > size)
                {
                    return false;
                }

                into.Frames = new Frame[frameCount];
                
                for (int i = 0; i < frameCount; ++i)
                {
                    Frame newFrame = new Frame();
                    // Each frame gets only frameBufferSize bytes, so a frame whose stored size is
                    // larger than its slot is refused.
                    if (!FrameSerializer.Deserialize(pBytes, frameBufferSize, ref newFrame))
                    {
                        return false;
                    }
                    pBytes += frameBufferSize;
                    into.Frames[i] = newFrame;
                }

                into.FPS = *pBytes;
                ++pBytes;
            }

            return true;
        }
    }
}
