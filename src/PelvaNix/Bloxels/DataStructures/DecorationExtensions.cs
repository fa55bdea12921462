using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.DataStructures
{
    public static class DecorationExtensions
    {
        public static AssetBounds GetBounds(this Decoration decoration)
        {
            AssetBounds bounds = new AssetBounds();
            decoration.GetBounds(out bounds.min, out bounds.max);
            return bounds;
        }

        /// <summary>
        /// The box holding every filled block of every frame. Empty frames give an inverted box,
        /// so they widen nothing; with no filled block at all the box stays inverted.
        /// </summary>
        public static void GetBounds(this Decoration decoration, out IntPoint2D min, out IntPoint2D max)
        {
            min = new IntPoint2D(int.MaxValue, int.MaxValue);
            max = new IntPoint2D(int.MinValue, int.MinValue);

            var frames = decoration.Frames;
            for (int i = 0; i < frames.Length; i++)
            {
                frames[i].GetBounds(out IntPoint2D bottomLeft, out IntPoint2D topRight);
                min = IntPoint2D.Min(min, bottomLeft);
                max = IntPoint2D.Max(max, topRight);
            }
        }

        /// <summary>
        /// Gives every frame the new palette, keeping each block on its nearest old colour.
        /// </summary>
        public static void RemapBlockColorsWithNewPaltte(this Decoration decoration, byte[] updatedPaletteLookup)
        {
            var frames = decoration.Frames;
            for (int i = 0; i < frames.Length; i++)
            {
                frames[i].RemapBlockColorsWithNewPaltte(updatedPaletteLookup);
            }

            decoration.SetDirty();
        }

        public static void GetRawTextureData(this Decoration decoration, int frameIndex, byte[] colorBuffer)
        {
            decoration.Frames[frameIndex].GetRawTextureData(colorBuffer);
        }

        /// <summary>
        /// Keeps the rate within MIN_FPS and MAX_FPS.
        /// </summary>
        public static void SetFrameRate(this Decoration decoration, byte fps)
        {
            decoration.FPS = fps < Decoration.MIN_FPS ? Decoration.MIN_FPS : fps > Decoration.MAX_FPS ? Decoration.MAX_FPS : fps;
            decoration.SetDirty();
        }

        /// <summary>
        /// Puts a copy of the frame at the index in front of it and returns the copy.
        /// </summary>
        public static Frame InsertFrameBeforeIndex(this Decoration decoration, int index)
        {
            return InsertFrameCopy(decoration, index, index);
        }

        /// <summary>
        /// Puts a copy of the frame at the index behind it and returns the copy.
        /// </summary>
        public static Frame InsertFrameAfterIndex(this Decoration decoration, int index)
        {
            return InsertFrameCopy(decoration, index, index + 1);
        }

        private static Frame InsertFrameCopy(Decoration decoration, int sourceIndex, int insertIndex)
        {
            var frames = new System.Collections.Generic.List<Frame>(decoration.Frames);
            Frame copy = frames[sourceIndex].Clone();
            frames.Insert(insertIndex, copy);
            decoration.Frames = frames.ToArray();
            decoration.SetDirty();
            return copy;
        }

        public static void DeleteFrameAtIndex(this Decoration decoration, int index)
        {
            var frames = new System.Collections.Generic.List<Frame>(decoration.Frames);
            frames.RemoveAt(index);
            decoration.Frames = frames.ToArray();
            decoration.SetDirty();
        }

        /// <summary>
        /// Gives every frame the same palette lookup; the blocks keep their slots.
        /// </summary>
        public static void SetPaletteForAllFrames(this Decoration decoration, byte[] paletteLookup)
        {
            var frames = decoration.Frames;
            for (int i = 0; i < frames.Length; i++)
            {
                frames[i].SetPalette(paletteLookup);
            }
            decoration.SetDirty();
        }

        /// <summary>
        /// Copies each decoration (same ids); null entries stay null.
        /// </summary>
        public static Decoration[] Copy(this Decoration[] decorations)
        {
            if (decorations == null) { return null; }

            var copy = new Decoration[decorations.Length];
            for (int i = 0; i < decorations.Length; i++)
            {
                copy[i] = decorations[i] == null ? null : decorations[i].Clone();
            }
            return copy;
        }
    }
}
