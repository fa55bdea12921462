using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The colours of the board's blocks and the master palette. A frame's 9 slots each name a
/// palette index. Palette indices 0 to 8 are the block colours (0 transparent), so the identity
/// lookup shows a frame in its block colours; after them come 16 hue columns of 8 shades each,
/// dark to light, which the colour pickers show as a wheel and a column.
/// </summary>
public static class ColorUtilities
{
    /// <summary>
    /// Slots of a frame's palette lookup.
    /// </summary>
    public const int paletteLength = 9;

    public const int HUE_COUNT = 16;
    public const int SHADE_COUNT = 8;
    public const int FIRST_HUE_INDEX = paletteLength;

    public static readonly Color blankUnityColor = new Color(1f, 1f, 1f, 0f);

    /// <summary>
    /// Indexed by block colour 0 to 8.
    /// </summary>
    public static readonly Color32[] blockColorArrayRGB32 =
    {
        new Color32(255, 255, 255, 0),
        new Color32(230, 52, 52, 255),
        new Color32(255, 140, 26, 255),
        new Color32(255, 215, 0, 255),
        new Color32(64, 186, 64, 255),
        new Color32(38, 120, 230, 255),
        new Color32(140, 72, 204, 255),
        new Color32(240, 100, 180, 255),
        new Color32(245, 245, 245, 255)
    };

    public static readonly Color[] blockColorArrayRGB = ToColors(blockColorArrayRGB32);

    public static readonly Dictionary<BlockColor, Color32> blockRGB32 = new Dictionary<BlockColor, Color32>
    {
        { BlockColor.Blank, blockColorArrayRGB32[0] },
        { BlockColor.Red, blockColorArrayRGB32[1] },
        { BlockColor.Orange, blockColorArrayRGB32[2] },
        { BlockColor.Yellow, blockColorArrayRGB32[3] },
        { BlockColor.Green, blockColorArrayRGB32[4] },
        { BlockColor.Blue, blockColorArrayRGB32[5] },
        { BlockColor.Purple, blockColorArrayRGB32[6] },
        { BlockColor.Pink, blockColorArrayRGB32[7] },
        { BlockColor.White, blockColorArrayRGB32[8] },
        { BlockColor.Black, new Color32(0, 0, 0, 255) },
        { BlockColor.Ice, new Color32(170, 220, 255, 255) }
    };

    public static readonly Dictionary<BlockColor, Color> blockRGB = ToColors(blockRGB32);

    /// <summary>
    /// Every colour a palette index can name.
    /// </summary>
    public static readonly Color32[] AllPaletteColors = BuildPalette();

    public static Color GetUnityColorFromBlockColor(BlockColor blockColor)
    {
        return blockRGB[blockColor];
    }

    #region palette layout
    /// <summary>
    /// Fills the buffer (8 long) with the shades of one hue column, dark to light.
    /// </summary>
    public static void GetColumn(int column, Color32[] buffer)
    {
        GetColumn(column, buffer, out _, out _);
    }

    /// <summary>
    /// Also gives the palette indices of the column's first and last shade.
    /// </summary>
    public static void GetColumn(int column, Color32[] buffer, out int firstShadeIndex, out int lastShadeIndex)
    {
        column = Mathf.Clamp(column, 0, HUE_COUNT - 1);
        firstShadeIndex = FIRST_HUE_INDEX + column * SHADE_COUNT;
        lastShadeIndex = firstShadeIndex + SHADE_COUNT - 1;

        for (int i = 0; i < SHADE_COUNT && i < buffer.Length; i++)
        {
            buffer[i] = AllPaletteColors[firstShadeIndex + i];
        }
    }

    /// <summary>
    /// The hue column and shade of a palette index. A block colour (index below 9) gets the
    /// column entry nearest to it.
    /// </summary>
    public static void GetHueAndShadeIndices(byte paletteChoice, out byte hueIndex, out byte shadeIndex)
    {
        int index = paletteChoice >= FIRST_HUE_INDEX ? paletteChoice : NearestColumnEntry(AllPaletteColors[paletteChoice]);
        index = Mathf.Clamp(index, FIRST_HUE_INDEX, AllPaletteColors.Length - 1);

        hueIndex = (byte)((index - FIRST_HUE_INDEX) / SHADE_COUNT);
        shadeIndex = (byte)((index - FIRST_HUE_INDEX) % SHADE_COUNT);
    }

    /// <summary>
    /// Fills the buffer with the column of the colour; positionIndex is the column (the slice of
    /// the wheel) and columnIndex the shade inside it.
    /// </summary>
    public static void GetColorSetWithPosition(byte colorIndex, Color32[] buffer, out byte columnIndex, out byte positionIndex)
    {
        GetHueAndShadeIndices(colorIndex, out positionIndex, out columnIndex);
        GetColumn(positionIndex, buffer);
    }

    /// <summary>
    /// One palette index per division, the middle shade of the hue under it.
    /// </summary>
    public static byte[] SubdividePaletteIntoHues(int divisions)
    {
        var result = new byte[divisions];
        for (int i = 0; i < divisions; i++)
        {
            int hue = i * HUE_COUNT / divisions;
            result[i] = (byte)(FIRST_HUE_INDEX + hue * SHADE_COUNT + SHADE_COUNT / 2 - 1);
        }
        return result;
    }

    /// <summary>
    /// The slot (1 to 8) of the lookup whose colour is nearest in brightness (HSV value) to the
    /// palette colour; slot 0, the transparent one, is never chosen.
    /// </summary>
    public static byte IndexOfNearestColorInPalette(byte paletteChoice, byte[] paletteLookup)
    {
        float target = Value(AllPaletteColors[paletteChoice]);
        byte best = 1;
        float bestDistance = float.MaxValue;

        for (byte slot = 1; slot < paletteLength && slot < paletteLookup.Length; slot++)
        {
            float distance = Mathf.Abs(Value(AllPaletteColors[paletteLookup[slot]]) - target);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = slot;
            }
        }

        return best;
    }
    #endregion

    #region helpers
    private static float Value(Color32 color)
    {
        return Mathf.Max(color.r, Mathf.Max(color.g, color.b)) / 255f;
    }

    private static int NearestColumnEntry(Color32 color)
    {
        int best = FIRST_HUE_INDEX;
        int bestDistance = int.MaxValue;
        for (int i = FIRST_HUE_INDEX; i < AllPaletteColors.Length; i++)
        {
            var other = AllPaletteColors[i];
            int dr = other.r - color.r, dg = other.g - color.g, db = other.b - color.b;
            int distance = dr * dr + dg * dg + db * db;
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = i;
            }
        }
        return best;
    }

    /// <summary>
    /// The block colours, then per hue four shades rising in value at full saturation and four
    /// growing paler at full value.
    /// </summary>
    private static Color32[] BuildPalette()
    {
        var palette = new Color32[FIRST_HUE_INDEX + HUE_COUNT * SHADE_COUNT];
        System.Array.Copy(blockColorArrayRGB32, palette, paletteLength);

        for (int hue = 0; hue < HUE_COUNT; hue++)
        {
            for (int shade = 0; shade < SHADE_COUNT; shade++)
            {
                float saturation = shade < 4 ? 1f : 1f - (shade - 3) * 0.18f;
                float value = shade < 4 ? 0.3f + shade * 0.2f : 1f;
                palette[FIRST_HUE_INDEX + hue * SHADE_COUNT + shade] = FromHsv((float)hue / HUE_COUNT, saturation, value);
            }
        }

        return palette;
    }

    private static Color32 FromHsv(float h, float s, float v)
    {
        float sector = h * 6f;
        int i = Mathf.FloorToInt(sector) % 6;
        float f = sector - Mathf.Floor(sector);
        float p = v * (1f - s), q = v * (1f - f * s), t = v * (1f - (1f - f) * s);
        float r, g, b;
        switch (i)
        {
            case 0: r = v; g = t; b = p; break;
            case 1: r = q; g = v; b = p; break;
            case 2: r = p; g = v; b = t; break;
            case 3: r = p; g = q; b = v; break;
            case 4: r = t; g = p; b = v; break;
            default: r = v; g = p; b = q; break;
        }
        return new Color32((byte)Mathf.RoundToInt(r * 255f), (byte)Mathf.RoundToInt(g * 255f), (byte)Mathf.RoundToInt(b * 255f), 255);
    }

    private static Color[] ToColors(Color32[] colors)
    {
        var result = new Color[colors.Length];
        for (int i = 0; i < colors.Length; i++) { result[i] = colors[i]; }
        return result;
    }

    private static Dictionary<BlockColor, Color> ToColors(Dictionary<BlockColor, Color32> colors)
    {
        var result = new Dictionary<BlockColor, Color>();
        foreach (var kvp in colors) { result.Add(kvp.Key, kvp.Value); }
        return result;
    }
    #endregion

    /// <summary>
    /// The same colour with the given alpha.
    /// </summary>
    public static Color AlphaOverride(this Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }
}
