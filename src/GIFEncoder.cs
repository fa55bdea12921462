using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Writes frames as an animated GIF (89a, LZW-compressed). The frames are kept until Finish,
/// which writes the whole file to the stream given to Start, so a global colour table can hold
/// the colours of every frame (up to 256).
/// </summary>
public sealed class GIFEncoder
{
    public bool useGlobalColorTable;
    /// <summary>
    /// Times the animation repeats; 0 loops forever, a negative count writes no loop block.
    /// </summary>
    public int repeat = -1;
    public float FPS = 10f;
    /// <summary>
    /// Pixels of this colour are written as transparent.
    /// </summary>
    public Color32? transparent;
    /// <summary>
    /// GIF disposal method of each frame (1: leave the frame in place).
    /// </summary>
    public int dispose;

    private Stream _stream;
    private readonly List<GIFFrame> _frames = new List<GIFFrame>();

    public void Start(Stream stream)
    {
        _stream = stream;
        _frames.Clear();
    }

    public void AddFrame(GIFFrame frame)
    {
        _frames.Add(frame);
    }

    public void Finish()
    {
        if (_frames.Count == 0) { return; }

        var writer = new BinaryWriter(_stream);
        writer.Write(new[] { (byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a' });
        writer.Write((ushort)_frames[0].Width);
        writer.Write((ushort)_frames[0].Height);

        List<Color32> globalTable = useGlobalColorTable ? BuildColorTable(_frames) : null;
        int globalBits = globalTable != null ? TableBits(globalTable.Count) : 0;
        writer.Write((byte)(globalTable != null ? 0xF0 | (globalBits - 1) : 0x70));
        writer.Write((byte)0);
        writer.Write((byte)0);
        if (globalTable != null) { WriteColorTable(writer, globalTable, globalBits); }

        if (repeat >= 0)
        {
            writer.Write(new byte[] { 0x21, 0xFF, 11 });
            writer.Write(System.Text.Encoding.ASCII.GetBytes("NETSCAPE2.0"));
            writer.Write(new byte[] { 3, 1 });
            writer.Write((ushort)repeat);
            writer.Write((byte)0);
        }

        ushort delay = (ushort)Mathf.RoundToInt(100f / Mathf.Max(FPS, 0.01f));
        foreach (var frame in _frames)
        {
            List<Color32> table = globalTable ?? BuildColorTable(new List<GIFFrame> { frame });
            int bits = TableBits(table.Count);
            int transparentIndex = transparent.HasValue ? IndexOf(table, transparent.Value) : -1;

            writer.Write(new byte[] { 0x21, 0xF9, 4 });
            writer.Write((byte)(((dispose & 7) << 2) | (transparentIndex >= 0 ? 1 : 0)));
            writer.Write(delay);
            writer.Write((byte)(transparentIndex >= 0 ? transparentIndex : 0));
            writer.Write((byte)0);

            writer.Write((byte)0x2C);
            writer.Write((ushort)0);
            writer.Write((ushort)0);
            writer.Write((ushort)frame.Width);
            writer.Write((ushort)frame.Height);
            writer.Write((byte)(globalTable != null ? 0 : 0x80 | (bits - 1)));
            if (globalTable == null) { WriteColorTable(writer, table, bits); }

            // GIF rows run from the top; the frame's rows run from the bottom.
            var indices = new byte[frame.Width * frame.Height];
            for (int y = 0; y < frame.Height; y++)
            {
                for (int x = 0; x < frame.Width; x++)
                {
                    indices[y * frame.Width + x] = (byte)IndexOf(table, frame.Data[(frame.Height - 1 - y) * frame.Width + x]);
                }
            }
            WriteLzw(writer, indices, bits);
        }

        writer.Write((byte)0x3B);
        writer.Flush();
    }

    /// <summary>
    /// The distinct opaque-or-not colours of the frames, at most 256; a colour past that is
    /// drawn with the nearest one kept.
    /// </summary>
    private static List<Color32> BuildColorTable(List<GIFFrame> frames)
    {
        var table = new List<Color32>();
        foreach (var frame in frames)
        {
            foreach (var color in frame.Data)
            {
                if (table.Count < 256 && IndexOfExact(table, color) < 0) { table.Add(color); }
            }
        }
        return table;
    }

    private static int TableBits(int count)
    {
        int bits = 1;
        while ((1 << bits) < count) { bits++; }
        return bits;
    }

    private static void WriteColorTable(BinaryWriter writer, List<Color32> table, int bits)
    {
        for (int i = 0; i < 1 << bits; i++)
        {
            var color = i < table.Count ? table[i] : new Color32(0, 0, 0, 255);
            writer.Write(color.r);
            writer.Write(color.g);
            writer.Write(color.b);
        }
    }

    private static int IndexOfExact(List<Color32> table, Color32 color)
    {
        for (int i = 0; i < table.Count; i++)
        {
            if (table[i].r == color.r && table[i].g == color.g && table[i].b == color.b && table[i].a == color.a) { return i; }
        }
        return -1;
    }

    private static int IndexOf(List<Color32> table, Color32 color)
    {
        int exact = IndexOfExact(table, color);
        if (exact >= 0) { return exact; }

        int best = 0, bestDistance = int.MaxValue;
        for (int i = 0; i < table.Count; i++)
        {
            int dr = table[i].r - color.r, dg = table[i].g - color.g, db = table[i].b - color.b;
            int distance = dr * dr + dg * dg + db * db;
            if (distance < bestDistance) { bestDistance = distance; best = i; }
        }
        return best;
    }

    /// <summary>
    /// LZW as GIF uses it: variable-width codes from minimum size + 1 up to 12 bits, a clear code
    /// when the 4096-entry table is full, packed least significant bit first into sub-blocks.
    /// </summary>
    private static void WriteLzw(BinaryWriter writer, byte[] indices, int colorBits)
    {
        int minCodeSize = Mathf.Max(2, colorBits);
        int clearCode = 1 << minCodeSize, endCode = clearCode + 1;
        int codeSize = minCodeSize + 1, nextCode = endCode + 1;
        var table = new Dictionary<int, int>();
        var bytes = new List<byte>();
        int bitBuffer = 0, bitCount = 0;

        void Emit(int code)
        {
            bitBuffer |= code << bitCount;
            bitCount += codeSize;
            while (bitCount >= 8)
            {
                bytes.Add((byte)bitBuffer);
                bitBuffer >>= 8;
                bitCount -= 8;
            }
            if (nextCode >= 1 << codeSize && codeSize < 12) { codeSize++; }
        }

        Emit(clearCode);
        int prefix = indices[0];
        for (int i = 1; i < indices.Length; i++)
        {
            int key = (prefix << 8) | indices[i];
            if (table.TryGetValue(key, out int code))
            {
                prefix = code;
                continue;
            }

            Emit(prefix);
            if (nextCode < 4096)
            {
                table[key] = nextCode++;
            }
            else
            {
                Emit(clearCode);
                table.Clear();
                codeSize = minCodeSize + 1;
                nextCode = endCode + 1;
            }
            prefix = indices[i];
        }
        Emit(prefix);
        Emit(endCode);
        if (bitCount > 0) { bytes.Add((byte)bitBuffer); }

        writer.Write((byte)minCodeSize);
        for (int start = 0; start < bytes.Count; start += 255)
        {
            int length = Mathf.Min(255, bytes.Count - start);
            writer.Write((byte)length);
            for (int i = 0; i < length; i++) { writer.Write(bytes[start + i]); }
        }
        writer.Write((byte)0);
    }
}
