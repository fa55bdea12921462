/*
 * Edits a byte grid in place, stored row by row in a flat array where cell (x, y) sits at index y
 * * width + x. Shift2D checks the array length, then hands off to a horizontal or a vertical
 * helper. Each helper moves every cell one step and writes 0 into the row or column left empty.
 * FlipHorizontal and FlipVertical mirror the grid by swapping cells, and no method allocates a new
 * array.
 */
using UnityEngine;

public static class ArrayExtensions
{
	/// <summary>
	/// Cells pushed past the edge are lost. The length check protects the index math in the
	/// helpers: for example, width 4 and height 3 need exactly 12 bytes.
	/// </summary>
	public static void Shift2D(this byte[] data, int width, int height, Direction direction)
    {
        if (data.Length != width * height)
        {
            throw new System.ArgumentException(string.Format("{0}'s {1} length must be {2} x {3} = {4}. Length: {5}",
                nameof(Shift2D), nameof(data), width, height, width * height, data.Length));
        }

        switch (direction)
        {
            case Direction.Right:
            case Direction.Left:
                {
                    ShiftHorizontal2D(data, width, height, direction);
                    break;
                }
            case Direction.Up:
            case Direction.Down:
                {
                    ShiftVertical2D(data, width, height, direction);
                    break;
                }
            // Any Direction value other than the four handled above throws here, before the data
            // is touched.
            default:
                {
                    throw new System.NotImplementedException(string.Format("{0} not implemented for direction: {1}", 
                        nameof(Shift2D), direction));
                }
        }
    }

    private static void ShiftVertical2D(byte[] data, int width, int height, Direction direction)
    {
        switch (direction)
        {
            case Direction.Up:
                {
                    // Vertical Shift Up
                    // b b b b   |   0 0 0 0    shift all elements up by width
                    // a a a a   |   b b b b    clear bottom row
                    // 0 0 0 0   |   a a a a
                    //           |
                    // height = 3|   height = 3
                    // width  = 4|   width  = 4

                    for (int y = height - 1; y > 0; --y)
                    {
                        for (int x = 0; x < width; ++x)
                        {
                            int baseIndex = (y * width) + x;
                            // Each cell copies from the row before it. The outer loop runs from
                            // the last row down to row 1, so every source row is read before it is
                            // overwritten. Running upward would copy row 0 into every row.
                            data[baseIndex] = data[baseIndex - width];
                        }
                    }

                    for (int x = 0; x < width; ++x)
                    {
                        data[x] = 0;
                    }

                    break;
                }
            case Direction.Down:
                {
                    // Vertical Shift Down
                    // a a a a   |   b b b b    shift all elements down by width
                    // b b b b   |   c c c c    clear top row
                    // c c c c   |   0 0 0 0
                    //           |
                    // height = 3|   height = 3
                    // width  = 4|   width  = 4

                    int y, x, baseIndex;

                    // This is the mirror of Up: ascending order lets row y read row y + 1 while
                    // that row still holds its old values.
                    for (y = 0; y < height - 1; ++y)
                    {
                        for (x = 0; x < width; ++x)
                        {
                            baseIndex = (y * width) + x;
                            data[baseIndex] = data[baseIndex + width];
                        }
                    }

                    int i = 0;

                    // baseIndex starts at the first cell of the last row, width * (height - 1),
                    // which is 8 for width 4 and height 3. The counter i stops after width cells.
                    for (baseIndex = width * (height - 1); i < width; i++, baseIndex++)
                    {
                        data[baseIndex] = 0;
                    }

                    break;
                }
        }
    }

    private static void ShiftHorizontal2D(byte[] data, int width, int height, Direction direction)
    {
        switch (direction)
        {
            case Direction.Right:
                {
                    // Horizontal Shift Right
                    //           |
                    // 3 6 9     |   0 3 6     shift each element to the right by 1
                    // 2 5 8     |   0 2 5     clear left column
                    // 1 4 7     |   0 1 4
                    //           |
                    // height = 3|   height = 3
                    // width  = 3|   width  = 3

                    for (int y = 0; y < height; ++y)
                    {
                        // x runs right to left, so each cell takes its left neighbour's old value.
                        // After that, the row's first cell at y * width is zeroed.
                        for (int x = width - 1; x > 0; --x)
                        {
                            int baseIndex = (y * width) + x;
                            data[baseIndex] = data[baseIndex - 1];
                        }

                        data[y * width] = 0;
                    }

                    break;
                }
            case Direction.Left:
                {
                    // Horizontal Shift Left
                    //           |
                    // 3 6 9     |   6 9 0     shift each element to the left by 1
                    // 2 5 8     |   5 8 0     clear right column
                    // 1 4 7     |   4 7 0
                    //           |
                    // height = 3|   height = 3
                    // width  = 3|   width  = 3

                    for (int y = 0; y < height; ++y)
                    {
                        // Left to right here, so each cell reads its right neighbour before that
                        // neighbour changes.
                        for (int x = 0; x < width - 1; ++x)
                        {
                            int baseIndex = (y * width) + x;
                            data[baseIndex] = data[baseIndex + 1];
                        }
                        // (y + 1) * width - 1 is the last cell of row y, for example index 5 for y
                        // = 1 and width 3.
                        data[((y + 1) * width) - 1] = 0;
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Reverses each row by swapping cells from both ends toward the middle. With an odd width the
    /// centre cell stays put: width 3 swaps only offsets 0 and 2.
    /// </summary>
    public static void FlipHorizontal(this byte[] bytes, int width, int height)
    {
        for (int i = 0; i < height; i++)
        {
            int startIndex = i * width;
            int endIndex = startIndex + width - 1;
            while (startIndex < endIndex)
            {
                byte temp = bytes[startIndex];
                bytes[startIndex] = bytes[endIndex];
                bytes[endIndex] = temp;
                startIndex++;
                endIndex--;
            }
        }
    }

    /// <summary>
    /// Swaps row r with row height - 1 - r for the first floor(height / 2) rows. For height 5, rows
    /// 0 and 4 swap, then rows 1 and 3, and the middle row 2 stays.
    /// </summary>
    public static void FlipVertical(this byte[] bytes, int width, int height)
    {
        for (int row = 0; row < Mathf.FloorToInt(height * 0.5f); row++)
        {
            int column = 0;

            int topIndex = row * width;
            int bottomIndex = (height - 1 - row) * width;
            for (; column < width; column++)
            {
                byte temp = bytes[topIndex];
                bytes[topIndex] = bytes[bottomIndex];
                bytes[bottomIndex] = temp;

                topIndex++;
                bottomIndex++;
            }
        }
    }
}
