/// <summary>
/// Helpers for the flat block arrays of frames: row-major, the bottom row first, so the block at
/// column x of row y is at y * width + x. Without a width the board's 13 is meant.
/// </summary>
public static class ArrayUtilities
{
    public const int BOARD_SPAN = 13;

    public static int GetOneDimensionalIndex(int x, int y, int width = BOARD_SPAN)
    {
        return y * width + x;
    }

    /// <summary>
    /// A [column, row] grid, as the capture reads the board, to a flat array.
    /// </summary>
    public static byte[] CreateFlatArrayFromBlockColors(BlockColor[,] blockColors)
    {
        int width = blockColors.GetLength(0);
        int height = blockColors.GetLength(1);
        var flat = new byte[width * height];

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                flat[GetOneDimensionalIndex(x, y, width)] = (byte)blockColors[x, y];
            }
        }

        return flat;
    }

    public static BlockColor[,] CreateBlockColorArrayFromBytes(byte[] bytes, int width, int height)
    {
        var blockColors = new BlockColor[width, height];

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                blockColors[x, y] = (BlockColor)bytes[GetOneDimensionalIndex(x, y, width)];
            }
        }

        return blockColors;
    }

    /// <summary>
    /// Turns a square board upside down in place.
    /// </summary>
    public static void FlipBlocksVertical(byte[] blocks)
    {
        int span = Span(blocks);
        blocks.FlipVertical(span, span);
    }

    /// <summary>
    /// Mirrors a square board left to right in place.
    /// </summary>
    public static void FlipBlocksHorizontal(byte[] blocks)
    {
        int span = Span(blocks);
        blocks.FlipHorizontal(span, span);
    }

    /// <summary>
    /// Same length and the same bytes; two nulls match.
    /// </summary>
    public static bool Matches(byte[] a, byte[] b)
    {
        if (a == null || b == null) { return a == b; }
        if (a.Length != b.Length) { return false; }

        for (int i = 0; i < a.Length; i++)
        {
            if (a[i] != b[i]) { return false; }
        }

        return true;
    }

    public static byte[] Copy(this byte[] bytes)
    {
        return bytes == null ? null : (byte[])bytes.Clone();
    }

    private static int Span(byte[] blocks)
    {
        int span = (int)System.Math.Round(System.Math.Sqrt(blocks.Length));
        if (span * span != blocks.Length)
        {
            throw new System.ArgumentException(string.Format("A square board was expected. Length: {0}", blocks.Length));
        }
        return span;
    }
}
