using UnityEngine;
using System.Runtime.CompilerServices;
using Unity.IL2CPP.CompilerServices;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.DataStructures
{
	public static class FrameExtensions
	{
		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		public static void GetBounds(this Frame frame, out IntPoint2D bottomLeft, out IntPoint2D topRight)
		{
			var blocks = frame.blockColors;
			var width = frame.width;
			var height = frame.height;

			bool allBlocksAreEmpty = true;

			byte val = (byte)0;

			// Rows are scanned bottom-up until a non-zero block shows; yMin is the row where the
			// scan stopped.
			var yMin = height;
			int i;
			int j;
			int k = 0;
			int m = 0;
			for (i = 0; i < height && val == 0; i++)
			{
				for (j = 0; j < width && val == 0; j++)
				{
					val = blocks[k];
					k++;

				}
				yMin = i;
			}

			allBlocksAreEmpty &= val == 0;

			val = (byte)0;

			i = 0;
			var xMin = width;
			// Columns are scanned from yMin upward, since nothing sits below that row.
			for (i = 0; i < width && val == 0; i++)
			{
				j = yMin;
				var blockIndex = yMin * width + i;
				while (j < height && val == 0)
				{
					val = blocks[blockIndex];
					j++;
					blockIndex += width;
				}

				xMin = i;
			}

			allBlocksAreEmpty &= val == 0;

			bottomLeft = new IntPoint2D(xMin, yMin);

			//Search sidewalls (in from top), now that you have yMin, measured from bottom. So there could be a value at x=12, y=9,
			//and yMin = 2, for example. Search from the top to y=3-yMax to determine topX.
			val = (byte)0;

			i = 0;
			var yMax = 0;
			// Stops above yMin; if no block is found in the upper rows, yMax falls back to yMin,
			// which covers a one-row shape.
			for (i = height - 1; i > yMin && val == 0; i--)
			{
				j = xMin;
				m = i * width;
				var blockIndex = m + xMin;
				while (j < width && val == 0)
				{
					val = blocks[blockIndex];
					j++;
					blockIndex++;
				}

				yMax = i;
			}

			allBlocksAreEmpty &= val == 0;

			if (val == 0)
			{
				yMax = yMin;
			}

			//Search floor (in from right), now that you have xMin, measured from left wall. Now search to find xMax.
			val = (byte)0;

			i = 0;
			var xMax = 0;
			// Stops past xMin; if no block is found to the right, xMax falls back to xMin.
			for (i = width - 1; i > xMin && val == 0; i--)
			{
				j = 0;
				var blockIndex = i;
				while (j < height && val == 0)
				{
					val = blocks[blockIndex];
					j++;
					blockIndex += width;
				}

				xMax = i;
			}

			allBlocksAreEmpty &= val == 0;

			if (val == 0)
			{
				xMax = xMin;
			}

			topRight = new IntPoint2D(xMax, yMax);

			// An empty frame returns an inverted box (bottomLeft at the far corner, topRight at
			// the origin), so callers merging bounds with Min and Max are not widened by it.
			if (allBlocksAreEmpty)
			{
				bottomLeft = new IntPoint2D((width - 1), (height - 1));
				topRight = new IntPoint2D(0, 0);
			}
		}


		/// <summary>
		/// Swaps in another palette choice  to one of the 9 block colors in the selected frame.
		/// Note: This method does not modify the block color array. It only changes the color
		/// to which a palette choice index points.
		/// <param name="blockColorIndex">A byte value between 0-8 that corresponds to one
		/// of the nine possible block color slots.</param>
		/// <param name="newPaletteChoice">A byte representing the
		/// new color to which the user wants to point this block color slot.</param>
		/// <returns>A boolean value that is true if the palette has been swapped in.</returns>
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		public static bool SwapPaletteChoice(this Frame frame, byte blockColorIndex, byte newPaletteChoice)
		{
			// The byte is never below zero, so only the upper bound can fail.
			if (blockColorIndex < 0 || blockColorIndex >= ColorUtilities.paletteLength)
				throw new System.ArgumentException($"Block color index of \"{blockColorIndex}\"is invalid. Must be in range 0-{ColorUtilities.paletteLength - 1}.");

			int oldPaletteChoice = frame.paletteLookup[blockColorIndex];
			frame.paletteLookup[blockColorIndex] = newPaletteChoice;

			// True only when the slot now points to a different colour.
			return newPaletteChoice == oldPaletteChoice ? false : true;
		}

		/// <summary>
		/// Compares the block colors in one array with another while translating for its palette choices.
		/// </summary>
		/// <param name="other">Other Frame to be compared against.</param>
		/// <returns>True if all the block colors and their palette choices are the same.</returns>
		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		public static bool CompareRawTextureDataUnsafe(this Frame frame, Frame other)
		{
			var result = true;
			for (int colorBufferIndex = 0, count = frame.width * frame.height; result && colorBufferIndex < count; colorBufferIndex++)
			{
				// Compares the resolved palette colours rather than raw indices, so two frames
				// that draw the same picture through different slot layouts count as equal; stops
				// at the first mismatch.
				result &= frame.paletteLookup[frame.blockColors[colorBufferIndex]] == other.paletteLookup[other.blockColors[colorBufferIndex]];
			}

			return result;
		}

		/// <summary>
		/// Fills a color32 array.
		/// Does not do a null check so that this can be invoked in realtime,
		/// with the assumption that a valid array has already been generated.
		/// Throws an exception if the buffer and the color32 array differ in length.
		/// </summary>
		/// <param name="colorBuffer">A preinitialized color32 array.</param>
		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		internal static void GetColors32(this Frame frame, byte[] colorBuffer, Color32[] colors32)
		{
			var length = colorBuffer.Length;
			var colorLength = colors32.Length;
			if (length != colorLength)
				throw new System.ArgumentOutOfRangeException($"Buffer size mismatch. Buffer length is {length}, but Color32[] has {colorLength} pixels.");

			for (int colorBufferIndex = 0; colorBufferIndex < length; colorBufferIndex++)
			{
				var actualPaletteChoice = frame.paletteLookup[frame.blockColors[colorBufferIndex]];
				colors32[colorBufferIndex] = ColorUtilities.AllPaletteColors[actualPaletteChoice];

				// Palette choice 0 becomes transparent white whatever entry 0 of AllPaletteColors
				// holds.
				if (actualPaletteChoice == 0)
				{
					colors32[colorBufferIndex] = new Color32(255, 255, 255, 0);
				}
				else
				{
					colors32[colorBufferIndex] = ColorUtilities.AllPaletteColors[actualPaletteChoice];
				}
			}
		}

		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		internal static void GetRawTextureData(this Frame frame, byte[] colorBuffer)
		{
			var length = colorBuffer.Length;
			if (frame.blockColors.Length != length)
				throw new System.Exception($"Buffer size mismatch. Buffer length is {length}, but frame has {frame.blockColors.Length} pixels.");


			for (int colorBufferIndex = 0; colorBufferIndex < length; colorBufferIndex++)
			{
				colorBuffer[colorBufferIndex] = frame.paletteLookup[frame.blockColors[colorBufferIndex]];
			}
		}

		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		internal static void GetRawTextureDataAdditive(this Frame frame, byte[] colorBuffer)
		{
			var length = colorBuffer.Length;
			if (frame.blockColors.Length != length)
				throw new System.Exception($"Buffer size mismatch. Buffer length is {length}, but frame has {frame.blockColors.Length} pixels.");


			for (int colorBufferIndex = 0; colorBufferIndex < length; colorBufferIndex++)
			{
				var val = frame.paletteLookup[frame.blockColors[colorBufferIndex]];
				// Resolved zero counts as transparent and leaves the existing buffer byte, so
				// frames can be layered onto one buffer.
				if (val != default(byte))
				{
					colorBuffer[colorBufferIndex] = val;
				}
			}
		}

		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		internal static void Clear(this Frame frame)
		{
			//For a 13 x 13 frame, we have to iterate 169 times to reset the array.
			System.Array.Clear(frame.blockColors, 0, frame.blockColors.Length);

			//Clear is fast, but it's all or nothing. So we still have to clear the palette choices.
			var paletteArray = frame.paletteLookup;
			// Each slot is restored to point at its own index, the identity mapping.
			for (byte i = 0; i < ColorUtilities.paletteLength; i++)
			{
				paletteArray[i] = i;
			}
		}

		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		internal static void SetBlockColorAtLocation(this Frame frame, byte color, int x, int y)
		{
			//This is as fast as it's going to get. 2 mults, 2 adds
			frame.SetBlockColorAtLocation(color, y * frame.width + x);
		}

		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		internal static void SetBlockColorAtLocation(this Frame frame, byte color, int pixelIndex)
		{
			//Guard against bad indices
			if (pixelIndex < 0 || pixelIndex >= frame.blockColors.Length)
				throw new System.IndexOutOfRangeException($"Frame pixel index out of range. Index: {pixelIndex}");

			//Guard against bad ColorPallette value
			if (color >= ColorUtilities.paletteLength)
				throw new System.ArgumentException($"Can't set a value in block color array greater than {ColorUtilities.paletteLength}. Attempted: {color}.");

			// The value stored is a slot index into paletteLookup, not a palette colour.
			frame.blockColors[pixelIndex] = color;
		}

		internal static void SetPaletteChoiceForBlockColor(this Frame frame, byte blockColor, byte paletteChoice)
		{
			frame.paletteLookup[blockColor] = paletteChoice;
		}

		internal static void UpdateBlocksAndPalette(this Frame frame, byte[] blockColors, byte[] palette)
		{
			palette.CopyTo(frame.paletteLookup, 0);
			blockColors.CopyTo(frame.blockColors, 0);
		}

		internal static void SetBlocks(this Frame frame, byte[] blockColors)
		{
			blockColors.CopyTo(frame.blockColors, 0);
		}

		internal static void SetPalette(this Frame frame, byte[] palette)
		{
			palette.CopyTo(frame.paletteLookup, 0);
		}

		#region Image Editor Methods
		public static void MirrorThroughHorizontalCenterLine(this Frame frame)
		{
			// Runs through the middle row inclusive; for a 13-high frame, j goes 0 to 6 and the
			// middle row swaps with itself.
			for (int j = 0; j <= Mathf.FloorToInt(frame.height * 0.5f); j++)
			{
				int i = 0;
				int k = j * frame.width;
				int l = (frame.height - 1 - j) * frame.width;
				for (; i < frame.width; i++)
				{
					var swap = frame.blockColors[k];
					frame.blockColors[k] = frame.blockColors[l];
					frame.blockColors[l] = swap;

					k += 1;
					l += 1;
				}
			}
		}

		public static void MirrorThroughVerticalCenterLine(this Frame frame)
		{
			for (byte j = 0; j < frame.height; j++)
			{
				// Offsets are byte arithmetic and wrap past 255; a 13 x 13 frame ends at 168 and
				// stays in range.
				byte start = (byte)(j * frame.width);
				byte end = (byte)(start + frame.width - 1);

				// The loop ends when start equals end, which needs an odd width; with width 13 it
				// runs 6 swaps per row.
				for (; start != end; start++, end--)
				{
					var swap = frame.blockColors[start];
					frame.blockColors[start] = frame.blockColors[end];
					frame.blockColors[end] = swap;
				}
			}
		}

		public static void ResetPaletteChoicesToDefault(this Frame frame)
		{
			for (byte i = 0; i < frame.paletteLookup.Length; i++)
			{
				frame.paletteLookup[i] = i;
			}
		}

		public static Frame[] Copy(this Frame[] frames)
		{
			if (frames == null) return null;

			var frameCopy = new Frame[frames.Length];

			// A byte counter wraps at 256, so the loop assumes fewer frames than that.
			for (byte i = 0; i < frames.Length; i++)
			{ 
				frameCopy[i] = frames[i].Clone();
			}

			return frameCopy;
		}

		/// <summary>
		/// Find the nearest palette/brightness match between new/old palettes 
		/// for the purposes of preserving the structure during a palette change.
		/// </summary>
		public static void RemapBlockColorsWithNewPaltte(this Frame frame, byte[] updatedPaletteLookup)
		{
			//1. Determine closest color matches (based on HSV V-value)
			//2. Update colorIndex array to use these lookups
			//3. Save the palette
			var paletteArray = frame.paletteLookup;
			var translationArray = new byte[ColorUtilities.paletteLength];
	
			//Loop through the number of real colors (skipping transparent).
			for (int i = 1; i < ColorUtilities.paletteLength; i++)
			{
				//We want to indicate that each index in the translation lookup array.
				//	Should point to the index from the updated palette, which is the most
				//	closely matched color.
				translationArray[i] = ColorUtilities.IndexOfNearestColorInPalette(paletteArray[i], updatedPaletteLookup);
			}

			//Lookup values can run 0-8.
			//So if saved palette is [ 0, 3, ... ], and inDex is 1, then we're indicating
			//that anything pointing at 3 from our palette choice, should point to inDex 1
			//in the new palette.
			int colorCount = frame.width * frame.height;
			for (int colorBufferIndex = 0; colorBufferIndex < colorCount; colorBufferIndex++)
			{
				// Blocks are rewritten through the translation before the new palette is copied
				// in, so each block still maps to its nearest old colour.
				frame.blockColors[colorBufferIndex] = translationArray[frame.blockColors[colorBufferIndex]];
			}

			updatedPaletteLookup.CopyTo(paletteArray, 0);
		}

		/// <summary>
		/// Calculate a histogram containing each block color across the current frame.
		/// </summary>
		public static byte[] CalculateHistogram(this Frame frame, out byte blockTotal)
		{
			uint k = 0u;
			// Nine bins, one per block colour slot; each byte bin wraps after 255 hits.
			var histogramArray = new byte[9];
			var blocks = frame.blockColors;

			int blockCount = frame.width * frame.height;
			for (int i = 0; i < blockCount; i++)
			{
				byte blockColor = blocks[i];
				histogramArray[blockColor]++;
				var x = (uint)blockColor;
				// Adds 1 for any non-zero block without branching: for a non-zero x, x or its
				// negation has the top bit set, and for 0 neither does. A 13 x 13 frame gives at
				// most 169, which fits the byte total.
				k = k + (((x | (~x + 1u)) >> 31) & 1u);
			}

			blockTotal = (byte)k;

			return histogramArray;
		}

		public static bool IsEmpty(this Frame frame)
		{
			var empty = true;
			var blocks = frame.blockColors;
			int blockCount = blocks.Length;

			for (int i = 0; i < blockCount && empty; i++)
			{
				empty &= blocks[i] == 0;
			}

			return empty;
		}

		#endregion
	}
}
