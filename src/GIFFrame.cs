using UnityEngine;

/// <summary>
/// One picture of an animated GIF: its pixels, row by row from the bottom as Unity keeps them.
/// </summary>
public sealed class GIFFrame
{
    public int Width { get; private set; }
    public int Height { get; private set; }
    public Color32[] Data { get; private set; }

    /// <summary>
    /// Copies the first width * height colours, so the caller may reuse its buffer.
    /// </summary>
    public GIFFrame(int width, int height, Color32[] colors)
    {
        Width = width;
        Height = height;
        Data = new Color32[width * height];
        System.Array.Copy(colors, Data, Data.Length);
    }

    /// <summary>
    /// Scales the picture up by a whole factor, each pixel becoming a factor x factor square.
    /// </summary>
    public void IncreaseSize(int factor)
    {
        var scaled = new Color32[Width * factor * Height * factor];
        int scaledWidth = Width * factor;
        for (int y = 0; y < Height * factor; y++)
        {
            for (int x = 0; x < scaledWidth; x++)
            {
                scaled[y * scaledWidth + x] = Data[(y / factor) * Width + x / factor];
            }
        }

        Width = scaledWidth;
        Height *= factor;
        Data = scaled;
    }

    /// <summary>
    /// Turns the picture upside down.
    /// </summary>
    public void Flip()
    {
        for (int y = 0; y < Height / 2; y++)
        {
            int top = y * Width, bottom = (Height - 1 - y) * Width;
            for (int x = 0; x < Width; x++)
            {
                var swap = Data[top + x];
                Data[top + x] = Data[bottom + x];
                Data[bottom + x] = swap;
            }
        }
    }
}
