/*
 * Runs frame and background editing operations directly on data objects and reads results back as
 * flat row-major arrays of 13 cells per row. The frame test chains mirroring, palette swapping and
 * remapping on one frame, so each step starts from the last. The background test builds a wall,
 * flood fills one side of it, then stamps a frame.
 */
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using Xunit;

namespace PelvaNix.Tests.Data
{
    /// <summary>
    /// Job 6: frames mirrored and their palettes swapped and remapped, backgrounds flood filled and
    /// stamped.
    /// </summary>
    public class EditingJobsTests
    {
        /// <summary>
        /// Starts from a blank frame and writes each colour at index y * width + x. For example,
        /// (2, 11) on the 13-wide frame lands at 11 * 13 + 2 = 145.
        /// </summary>
        private static Frame FrameWithBlocks(params (int x, int y, byte color)[] blocks)
        {
            var frame = Bloxels.DataStructures.Utilities.CreateBlankFrame();
            foreach (var (x, y, color) in blocks) { frame.blockColors[y * frame.width + x] = color; }
            return frame;
        }

        [Fact]
        public void FrameMirrorsAndSwapsAndRemapsItsPalette()
        {
            var frame = FrameWithBlocks((0, 0, 1), (2, 11, 3));

            // The vertical mirror sends column x to 12 - x, so (0,0) moves to index 12 and (2,11)
            // to 11 * 13 + 10.
            frame.MirrorThroughVerticalCenterLine();
            Assert.Equal(1, frame.blockColors[12]);
            Assert.Equal(3, frame.blockColors[11 * 13 + 10]);

            // The horizontal mirror sends row y to 12 - y, so index 12 becomes 12 * 13 + 12 and
            // row 11 becomes row 1.
            frame.MirrorThroughHorizontalCenterLine();
            Assert.Equal(1, frame.blockColors[12 * 13 + 12]);
            Assert.Equal(3, frame.blockColors[1 * 13 + 10]);

            // Swapping returns true when slot 3 changes to 40 and false when it already holds 40.
            Assert.True(frame.SwapPaletteChoice(3, 40));
            Assert.False(frame.SwapPaletteChoice(3, 40));
            Assert.Equal(40, frame.paletteLookup[3]);

            // Each slot is moved to the slot of the new palette nearest in brightness.
            var dark = ColorUtilities.FIRST_HUE_INDEX;           // hue 0, darkest shade
            var light = ColorUtilities.FIRST_HUE_INDEX + 3;      // hue 0, brightest full shade
            byte[] newPalette = { 0, (byte)light, (byte)light, (byte)light, (byte)light, (byte)light, (byte)light, (byte)light, (byte)dark };
            frame.SwapPaletteChoice(1, (byte)dark);
            // Painted slot 1 now holds the dark shade, and slot 8 is the only slot of newPalette
            // holding it, so the block at (12,12) becomes 8. Blank cells stay 0.
            frame.RemapBlockColorsWithNewPaltte(newPalette);
            Assert.Equal(8, frame.blockColors[12 * 13 + 12]);
            Assert.Equal(newPalette, frame.paletteLookup);
            Assert.Equal(0, frame.blockColors[0]);
        }

        [Fact]
        public void BackgroundFloodFillsARegionAndStampsAFrame()
        {
            var background = new Background(13, 13);
            // A one-point brush of colour 2 at column 6 of every row splits the 13 by 13
            // background into a left and a right region.
            for (int y = 0; y < 13; y++) { background.StampBrushAtLocation(new[] { new IntPoint2D(0, 0) }, 2, 6, y); }

            // The fill from (0,0) with 4 stops at the wall, so column 5 is 4, column 6 keeps 2 and
            // column 7 stays 0. Filling again inside the same region changes nothing and returns
            // false.
            Assert.True(background.FloodFill(4, 0, 0));
            Assert.False(background.FloodFill(4, 1, 1));
            var buffer = new byte[169];
            background.GetRawTextureData(buffer);
            Assert.Equal(4, buffer[12 * 13 + 5]);
            Assert.Equal(2, buffer[12 * 13 + 6]);
            Assert.Equal(0, buffer[12 * 13 + 7]);

            // A brush whose only points fall outside the 13-wide grid (x -1 and x 13) paints
            // nothing and returns false. Colour 9 is refused with ArgumentException.
            Assert.False(background.StampBrushAtLocation(new[] { new IntPoint2D(-1, 0), new IntPoint2D(13, 0) }, 3, 0, 0));
            Assert.Throws<System.ArgumentException>(() => background.StampBrushAtLocation(new[] { new IntPoint2D(0, 0) }, 9, 0, 0));

            var stamp = FrameWithBlocks((0, 0, 5), (2, 2, 7));
            // The stamp's block at frame (0,0) ends up at index 6 * 13 + 6. The stamp's blank
            // cells do not overwrite the wall value 2 at 7 * 13 + 6.
            Assert.True(background.StampFrameAtLocation(stamp, 12, 12));
            background.GetRawTextureData(buffer);
            Assert.Equal(5, buffer[6 * 13 + 6]);
            Assert.Equal(2, buffer[7 * 13 + 6]);
        }
    }
}
