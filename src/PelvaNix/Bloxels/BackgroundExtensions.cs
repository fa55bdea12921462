/*
 * Extension methods edit and read a Background's flat block-color array, stored row by row with
 * index y * Width + x, along with its palette lookup table. The painting methods (flood fill,
 * brush stamp, frame stamp) each return whether any block actually changed. The brush and frame
 * stamps send every write through SetBlockColorAtLocation, which checks the index and the 0–8
 * color range. FloodFill instead works on a cached 2D scratch copy and writes it back in one pass.
 * The read methods turn block colors into palette choices, either as Color32 values or as raw
 * palette-index bytes for the whole background or for one rectangular cell.
 */
using UnityEngine;
using System;
using PelvaNix.Bloxels.DataStructures;
using System.Collections.Generic;
using PelvaNix.Utilities;
using Unity.IL2CPP.CompilerServices;

namespace PelvaNix.Bloxels
{
    public static class BackgroundExtensions
    {
        /// <summary>
        /// Scratch stack of seed points shared by every FloodFill call. It is cleared at the start
        /// of each fill, and 512 is only its initial capacity, so it grows when a fill needs more.
        /// </summary>
        private static readonly Stack<IntPoint2D> intPointStack = 
            new Stack<IntPoint2D>(512);

        /// <summary>
        /// Scratch buffers keyed by (width, height) and indexed [x, y]. A buffer is created once
        /// for each distinct size and reused by every later fill of that size, which overwrites its
        /// old contents before use.
        /// </summary>
        private static readonly Dictionary<IntPoint2D, byte[,]> colorBuffers =
            new Dictionary<IntPoint2D, byte[,]>();

        static BackgroundExtensions()
        {
            // Preallocates the 169 × 169 buffer, so a fill at that size finds it without
            // allocating.
            colorBuffers.Add(new IntPoint2D(169, 169), new byte[169, 169]);
        }

        private static byte[,] GetColorBuffer2D(int width, int height)
        {
            IntPoint2D size = new IntPoint2D(width, height);

            byte[,] colorBuffer;
            // Looks up an existing buffer of this exact size. On a miss it allocates one and keeps
            // it for later calls, so memory grows with the number of distinct sizes seen.
            if (colorBuffers.TryGetValue(size, out colorBuffer) == false)
            {
                colorBuffer = new byte[width, height];
                colorBuffers.Add(size, colorBuffer);
            }

            return colorBuffer;
        }

        /// <summary>
        /// Performs a flood fill operation on the Background's block colors with 
        /// the specified color from the provided position.
        /// </summary>
        /// <param name="x">x-coordinate in [0, background.Width]</param>
        /// <param name="y">y-coordinate in [0, background.Height]</param>
        /// <returns>Returns <c>true</c> if the Background is modified. Otherwise, <c>false</c>.</returns>
        [Il2CppSetOption(Option.NullChecks, false)]
        [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
        public static bool FloodFill(this Background background, byte color, int x, int y)
        {
            // Scanline flood fill over columns. The colors are copied into the [x, y] scratch
            // buffer, the fill runs there, and the result is copied back while changes are noted.
            // Example: with width 4, the start (1, 2) reads index 2 * 4 + 1 = 9 to get the target
            // color.
            byte[] blockColors = background.BlockColors;
            int width = background.Width;
            int height = background.Height;
            byte[,] colorBuffer = GetColorBuffer2D(width, height);
            byte fillTarget = blockColors[y * width + x];

            // Filling with the color already under the start point would change nothing. Returning
            // here also matters because the fill loop relies on painted cells no longer matching
            // fillTarget so it stops revisiting them.
            if (fillTarget == color)
            {
                return false;
            }

            {
                // Copies the row-major array into the buffer transposed to [column, row]; idx
                // walks the flat array in step with (j, i).
                int i = 0;
                int idx = 0;

                for(; i < height; i++)
                {
                    int j = 0;
                    while(j < width)
                    {
                        colorBuffer[j, i] = blockColors[idx];
                        j++;
                        idx++;
                    }
                }
            }
            
            IntPoint2D start = new IntPoint2D(x, y);

            // Each popped point is a seed inside a vertical run of fillTarget cells. The loop
            // paints that whole run and pushes seeds for the neighbouring columns.
            var pointStack = intPointStack;
            pointStack.Clear();
            pointStack.Push(start);

            while (pointStack.Count > 0)
            {
                IntPoint2D intPoint = pointStack.Pop();

                int row = intPoint.y;

                // go to top of "column" 
                for (; row >= 0 && colorBuffer[intPoint.x, row] == fillTarget; row--) {
                   
                }

                // The upward scan stops one row above the run's top (or at -1), so stepping back
                // lands on the run's first matching row.
                ++row;

                // These flags keep one seed for each contiguous run of matching cells in the left
                // and right columns, rather than one seed per row.
                bool leftSpanQueued = false;
                bool rightSpanQueued = false;

                // Paints downward until the run ends at the bottom edge or at a non-matching cell.
                for (; row < height && colorBuffer[intPoint.x, row] == fillTarget; ++row)
                {
                    colorBuffer[intPoint.x, row] = color;

                    // Pushes a left seed at the first matching row of a new run in the column to
                    // the left; when x is 0 there is no left column to check.
                    if (leftSpanQueued == false && intPoint.x > 0 && colorBuffer[intPoint.x - 1, row] == fillTarget) {
                        pointStack.Push(new IntPoint2D(intPoint.x - 1, row));
                        leftSpanQueued = true;
                    }
                    else if (leftSpanQueued) {
                        // Clears the flag when the left neighbour stops matching, so a later
                        // matching run further down gets its own seed. The flag also clears
                        // whenever the left column is column 0.
                        if (intPoint.x - 1 == 0 || colorBuffer[intPoint.x - 1, row] != fillTarget) {
                            leftSpanQueued = false;
                        }
                    }

                    // Same seeding for the column to the right, bounded by width - 1; this flag
                    // clears when that neighbour stops matching.
                    if (rightSpanQueued == false && intPoint.x < width - 1 && colorBuffer[intPoint.x + 1, row] == fillTarget) {
                        pointStack.Push(new IntPoint2D(intPoint.x + 1, row));
                        rightSpanQueued = true;
                    }
                    else if (rightSpanQueued && intPoint.x < width - 1 && colorBuffer[intPoint.x + 1, row] != fillTarget) {
                        rightSpanQueued = false;
                    }
                }
            }

            // Copies the buffer back and ORs every difference. Past the early return, the start
            // cell is always repainted, so this ends up true.
            bool modifiedBackground = false;
            {
                int i = 0;
                int idx = 0;

                for (; i < height; i++)
                {
                    int j = 0;
                    while (j < width)
                    {
                        byte oldColor = blockColors[idx];
                        byte newColor = colorBuffer[j, i];

                        modifiedBackground |= (oldColor != newColor);
                        blockColors[idx] = newColor;
                        j++;
                        idx++;
                    }
                }
            }

            return modifiedBackground;
        }

        /// <summary>
        /// Sets the specified block color at each brush offset around the provided position.
        /// </summary>
        /// <param name="x">x-coordinate in [0, background.Width]</param>
        /// <param name="y">y-coordinate in [0, background.Height]</param>
        /// <returns>Returns <c>true</c> if the Background is modified. Otherwise, <c>false</c>.</returns>
        [Il2CppSetOption(Option.NullChecks, false)]
        [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
        public static bool StampBrushAtLocation(this Background background, IntPoint2D[] offsets, byte blockColor, int x, int y)
        {
            int width = background.Width;
            int height = background.Height;

            // Adds each offset to (x, y) and writes only positions inside the background, so a
            // brush that hangs off an edge paints just its in-bounds part. Example: offset (-1, 0)
            // at x = 0 gives nx = -1 and is skipped.
            bool isModified = false;
            for(int i = 0, length = offsets.Length; i < length; i++)
            {
                IntPoint2D offset = offsets[i];
                int nx = offset.x + x;
                int ny = offset.y + y;

                if(nx >= 0 && ny >= 0 && nx < width && ny < height)
                {
                    isModified |= background.SetBlockColorAtLocation(blockColor, nx, ny);
                }
            }

            return isModified;
        }

        /// <summary>
        /// Stamps a stamp Frame into this Background at the desired (x, y) position.
        /// </summary>
        [Il2CppSetOption(Option.NullChecks, false)]
        [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
        public static bool StampFrameAtLocation(this Background background, Frame stamp, int x, int y)
        {
            int width = background.Width;
            int height = background.Height;
            // Centres the stamp on (x, y) using the floor of half its size. Example: a 5-wide
            // stamp at x = 0 has half width 2, so startX = -2.
            int stampHalfWidth = Mathf.FloorToInt(stamp.width * 0.5f);
            int stampHalfHeight = Mathf.FloorToInt(stamp.height * 0.5f);
            int startX = x - stampHalfWidth;
            int startY = y - stampHalfHeight;
            int endX = startX + stamp.width;
            int endY = startY + stamp.height;
            // Clips the stamp's own column and row range to the left and top edges. With startX =
            // -2, startI = 2 skips the two stamp columns that fall left of column 0.
            int startI = (startX < 0) ? -startX : 0;
            int startJ = (startY < 0) ? -startY : 0;
            // Clips to the right and bottom edges. Width 10 and startX = 7 give endX = 12, so endI
            // = 3 and stamp columns 0–2 land on background columns 7–9.
            int endI = (endX >= width) ? width - startX : stamp.width;
            int endJ = (endY >= height) ? height - startY : stamp.height;
            
            bool stamped = false;
            int j = startJ;
            // backgroundI and backgroundJ advance in step with i and j, so they always equal
            // startX + i and startY + j.
            int backgroundJ = startY + startJ;

            while (j < endJ) {
                int i = startI;
                int backgroundI = startX + startI;
                
                while (i < endI) {
                    int stampIndex = j * stamp.width + i;
                    byte blockColor = stamp.blockColors[stampIndex];

                    // Stamp color 0 is not written, so those blocks keep the background's existing
                    // color.
                    if (blockColor != 0) {
                        stamped |= background.SetBlockColorAtLocation(blockColor, backgroundI, backgroundJ);
                    }

                    i++;
                    backgroundI++;
                }

                j++;
                backgroundJ++;
            }

            return stamped;
        }

        /// <summary>
        /// Set the color of the block at the given (x, y) position.
        /// </summary>
        /// <param name="x">x-coordinate in [0, background.Width].</param>
        /// <param name="y">y-coordinate in [0, background.Height].</param>
        /// <returns>Returns <c>true</c> if the Background is modified. Otherwise, <c>false</c>..</returns>
        [Il2CppSetOption(Option.NullChecks, false)]
        [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
        internal static bool SetBlockColorAtLocation(this Background background, byte color, int x, int y)
        {
            // Converts (x, y) to the row-major flat index; the overload below range-checks only
            // that combined index.
            return background.SetBlockColorAtLocation(color, y * background.Width + x);
        }

        /// <summary>
        /// Sets the color of the block at the given pixel index.
        /// </summary>
        /// <param name="blockColor">The color-index to set. Must be in range [0, 9).</param>
        /// <param name="pixelIndex">
        /// Pixel index in the range
        /// [0, sizeof(background.BlockColors)/sizeof(background.BlockColors[0]).</param>
        /// <returns>Returns <c>true</c> if the Background is modified. Otherwise, <c>false</c>.</returns>
        [Il2CppSetOption(Option.NullChecks, false)]
        [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
        internal static bool SetBlockColorAtLocation(this Background background, byte blockColor, int pixelIndex)
        {
            // Rejects indices outside the flat array with IndexOutOfRangeException before any
            // write.
            if (pixelIndex < 0 || pixelIndex >= background.BlockColors.Length)
            {
                throw new IndexOutOfRangeException(string.Format("Background pixel index out of range. Index: {0}", pixelIndex));
            }

            // Accepts only colors 0 through 8, the same range SwapPaletteChoice enforces for
            // palette slots.
            if (blockColor < 0 || blockColor >= 9)
            {
                throw new ArgumentException(string.Format("Block color \"{0}\" is invalid. Must be in range 0-{1}.", blockColor, 8));
            }

            byte oldColor = background.BlockColors[pixelIndex];
            background.BlockColors[pixelIndex] = blockColor;

            // The write always happens, but a change is reported only when the value differs.
            return oldColor != blockColor;
        }

        /// <summary>
        /// Points one block-color slot at a different palette choice, which recolors every block
        /// that uses that slot without touching BlockColors. Returns true only if the choice
        /// differs; slots outside 0–8 throw ArgumentException.
        /// </summary>
        [Il2CppSetOption(Option.NullChecks, false)]
        [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
        public static bool SwapPaletteChoice(this Background background, byte blockColorIndex, byte newPaletteChoice)
        {
            if (blockColorIndex < 0 || blockColorIndex >= 9)
            {
                throw new ArgumentException(string.Format("Block color index of \"{0}\"is invalid. Must be in range 0-{1}.", blockColorIndex, 8));
            }

            int oldPaletteChoice = background.PaletteLookup[blockColorIndex];
            background.PaletteLookup[blockColorIndex] = newPaletteChoice;

            return (newPaletteChoice != oldPaletteChoice);
        }

        /// <summary>
        /// Fills colors32 with one Color32 per block by mapping block color to PaletteLookup and
        /// then to ColorUtilities.AllPaletteColors. Both arrays must have equal length, and that
        /// length also sets how many BlockColors entries are read; colorBuffer is used only for its
        /// length.
        /// </summary>
        [Il2CppSetOption(Option.NullChecks, false)]
        [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
        internal static void GetColors32(this Background background, byte[] colorBuffer, Color32[] colors32)
        {
            int paletteColorCount = colorBuffer.Length;
            int color32Count = colors32.Length;
            
            if(paletteColorCount != color32Count) 
            {
                throw new ArgumentOutOfRangeException(
                    string.Format("Buffer size mismatch. Buffer length is {0}, but Color32[] has {1} pixels.",
                    paletteColorCount, color32Count));
            }

            for (int i = 0; i < paletteColorCount; i++) {
                byte blockColor = background.BlockColors[i];
                byte paletteColor = background.PaletteLookup[blockColor];
                colors32[i] = ColorUtilities.AllPaletteColors[paletteColor];
            }
        }
        
        /// <summary>
        /// Writes one palette-choice byte per block into colorBuffer, in the same row-major order
        /// as BlockColors. The buffer must be exactly as long as BlockColors, or a plain Exception
        /// is thrown.
        /// </summary>
        [Il2CppSetOption(Option.NullChecks, false)]
        [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
        public static void GetRawTextureData(
            this Background background,
            byte[] colorBuffer)
        {
            int paletteColorCount = colorBuffer.Length;
            byte[] blockColors = background.BlockColors;
            byte[] paletteLookup = background.PaletteLookup;

            if (blockColors.Length != paletteColorCount)
            {
                throw new Exception(string.Format(
                    "Buffer size mismatch. Buffer length is {0}, but frame has {1} pixels.",
                    paletteColorCount, blockColors.Length));
            }

            for (int i = 0; i < paletteColorCount; i++)
            {
                byte blockColor = blockColors[i];
                byte paletteColor = paletteLookup[blockColor];
                colorBuffer[i] = paletteColor;
            }
        }

        /// <summary>
        /// Does the same conversion for one rectangular cell of the background, where cellX and
        /// cellY count cells, not blocks.
        /// </summary>
        [Il2CppSetOption(Option.NullChecks, false)]
        [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
        public static void GetRawTextureDataForCell(
            this Background background, int cellX, int cellY,
            IntPoint2D cellSize, byte[] colorBuffer)
        {
            int paletteColorCount = colorBuffer.Length;
            byte[] blockColors = background.BlockColors;
            byte[] paletteLookup = background.PaletteLookup;

            if (paletteColorCount != cellSize.x * cellSize.y)
            {
                throw new Exception(string.Format(
                    "Buffer size mismatch. Buffer length is {0}, but frame has {1} pixels.",
                    paletteColorCount, cellSize.x * cellSize.y));
            }

            int backgroundWidth = background.Width;

            // Example: cellSize (13, 13) and cell (2, 1) start at block (26, 13) and cover columns
            // 26–38 and rows 13–25.
            int startX = cellX * cellSize.x;
            int startY = cellY * cellSize.y;
            
            int j = startY;
            int bufIdx = 0;
            while (j < startY + cellSize.y) {
                int i = startX;
                while (i < startX + cellSize.x) {
                    // Reads the background row-major while writing the buffer in sequence, so the
                    // buffer holds the cell row by row, cellSize.x bytes per row.
                    int backgroundIdx = j * backgroundWidth + i;
                    
                    byte blockColor = blockColors[backgroundIdx];
                    byte paletteColor = paletteLookup[blockColor];
                    colorBuffer[bufIdx] = paletteColor;

                    i++;
                    bufIdx++;
                }

                j++;
            }
        }
    }
}
