// Stands in for Unity's UnityEngine.Texture, Texture2D, TextureFormat, FilterMode and TextureWrapMode: a CPU pixel
// buffer in the texture's format (rows bottom-up as Unity), with PNG encoding and decoding. Nothing is uploaded to a GPU.
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public partial class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public Vector2 texelSize => new Vector2(1f / m_Width, 1f / m_Height);
        /// <summary>
        /// Gives IntPtr.Zero in this stub; Unity returns the pointer to the texture's native
        /// graphics resource.
        /// </summary>
        public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
    }

    public sealed partial class Texture2D : Texture
    {
        internal byte[] m_Data;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Allocate(width, height, textureFormat);
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
        }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear)
        {
            Allocate(width, height, textureFormat);
            mipmapCount = Math.Max(1, mipCount);
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }
        /// <summary>
        /// Always true here, so Apply with makeNoLongerReadable has no effect; in Unity that call
        /// frees the CPU copy, and isReadable then reports false.
        /// </summary>
        public bool isReadable => true;
        public bool alphaIsTransparency { get; set; }

        /// <summary>
        /// Builds a new 4x4 texture on every access; Unity hands back one shared built-in texture.
        /// </summary>
        public static Texture2D whiteTexture => Solid(new Color32(255, 255, 255, 255));
        public static Texture2D blackTexture => Solid(new Color32(0, 0, 0, 255));

        static Texture2D Solid(Color32 c)
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            for (int i = 0; i < 16; i++) t.Write(i, c);
            return t;
        }

        void Allocate(int w, int h, TextureFormat f)
        {
            if (w < 0 || h < 0) throw new ArgumentException("Texture dimensions must not be negative");
            m_Width = w;
            m_Height = h;
            format = f;
            m_Data = new byte[w * h * BytesPerPixel(f)];
        }

        /// <summary>
        /// DXT1, DXT5 and any other unlisted format get 4 uncompressed bytes per pixel here,
        /// whereas Unity stores DXT formats as compressed 4x4 blocks.
        /// </summary>
        internal static int BytesPerPixel(TextureFormat f) => f switch
        {
            TextureFormat.Alpha8 or TextureFormat.R8 => 1,
            TextureFormat.RGB24 => 3,
            TextureFormat.RGBA32 or TextureFormat.ARGB32 or TextureFormat.BGRA32 => 4,
            TextureFormat.RGB565 or TextureFormat.RGBA4444 or TextureFormat.ARGB4444 or TextureFormat.R16 => 2,
            _ => 4,
        };

        /// <summary>
        /// The 2-byte formats RGB565, RGBA4444, ARGB4444 and R16 are read as the first byte
        /// repeated into grey with full alpha, and Write stores red into each byte; Unity packs and
        /// unpacks the bit fields of these formats.
        /// </summary>
        Color32 Read(int i)
        {
            int bpp = BytesPerPixel(format), o = i * bpp;
            byte[] d = m_Data;
            return format switch
            {
                TextureFormat.Alpha8 => new Color32(255, 255, 255, d[o]),
                TextureFormat.R8 => new Color32(d[o], 0, 0, 255),
                TextureFormat.RGB24 => new Color32(d[o], d[o + 1], d[o + 2], 255),
                TextureFormat.ARGB32 => new Color32(d[o + 1], d[o + 2], d[o + 3], d[o]),
                TextureFormat.BGRA32 => new Color32(d[o + 2], d[o + 1], d[o], d[o + 3]),
                _ when bpp == 4 => new Color32(d[o], d[o + 1], d[o + 2], d[o + 3]),
                _ => new Color32(d[o], d[o], d[o], 255),
            };
        }

        void Write(int i, Color32 c)
        {
            int bpp = BytesPerPixel(format), o = i * bpp;
            byte[] d = m_Data;
            switch (format)
            {
                case TextureFormat.Alpha8: d[o] = c.a; break;
                case TextureFormat.R8: d[o] = c.r; break;
                case TextureFormat.RGB24: d[o] = c.r; d[o + 1] = c.g; d[o + 2] = c.b; break;
                case TextureFormat.ARGB32: d[o] = c.a; d[o + 1] = c.r; d[o + 2] = c.g; d[o + 3] = c.b; break;
                case TextureFormat.BGRA32: d[o] = c.b; d[o + 1] = c.g; d[o + 2] = c.r; d[o + 3] = c.a; break;
                default:
                    if (bpp == 4) { d[o] = c.r; d[o + 1] = c.g; d[o + 2] = c.b; d[o + 3] = c.a; }
                    else for (int k = 0; k < bpp; k++) d[o + k] = c.r;
                    break;
            }
        }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % m_Width) + m_Width) % m_Width;
                y = ((y % m_Height) + m_Height) % m_Height;
            }
            else
            {
                x = Mathf.Clamp(x, 0, m_Width - 1);
                y = Mathf.Clamp(y, 0, m_Height - 1);
            }
            return y * m_Width + x;
        }

        public Color GetPixel(int x, int y) => Read(Index(x, y));
        /// <summary>
        /// The mip level is ignored and level 0 is read; Unity reads the requested mip level.
        /// </summary>
        public Color GetPixel(int x, int y, int mipLevel) => GetPixel(x, y);
        /// <summary>
        /// Samples the single nearest texel without interpolation, unlike Unity, which blends the
        /// four surrounding texels.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) => GetPixel((int)Math.Floor(u * m_Width), (int)Math.Floor(v * m_Height));
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Write(y * m_Width + x, color);
        }
        public void SetPixel(int x, int y, Color color, int mipLevel) => SetPixel(x, y, color);

        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);
        /// <summary>
        /// The mip level is ignored here; Unity returns that level's pixels.
        /// </summary>
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = Read((y + j) * m_Width + x + i);
            return result;
        }
        public Color32[] GetPixels32() => GetPixels32(0);
        public Color32[] GetPixels32(int miplevel)
        {
            var result = new Color32[m_Width * m_Height];
            for (int i = 0; i < result.Length; i++) result[i] = Read(i);
            return result;
        }

        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    Write((y + j) * m_Width + x + i, colors[j * blockWidth + i]);
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) => SetPixels(x, y, blockWidth, blockHeight, colors);
        public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, m_Width, m_Height, colors);
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    Write((y + j) * m_Width + x + i, colors[j * blockWidth + i]);
        }
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel) => SetPixels32(x, y, blockWidth, blockHeight, colors);

        /// <summary>Copies raw bytes in the texture's format (rows bottom-up); too little data is refused as Unity does.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            if (data == null || data.Length < m_Data.Length)
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            Buffer.BlockCopy(data, 0, m_Data, 0, m_Data.Length);
        }
        public void LoadRawTextureData(IntPtr data, int size)
        {
            if (size < m_Data.Length) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            Marshal.Copy(data, m_Data, 0, m_Data.Length);
        }
        public byte[] GetRawTextureData() => (byte[])m_Data.Clone();

        /// <summary>Would copy rendered pixels from RenderTexture.active; nothing is rendered here, so the pixels stay as they are.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

        /// <summary>
        /// Does nothing, because nothing lives on a GPU; Unity uploads the pixels and can rebuild
        /// mipmaps.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        /// <summary>
        /// Leaves the format and pixels unchanged, whereas Unity converts the texture to a
        /// compressed DXT format.
        /// </summary>
        public void Compress(bool highQuality) { }

        public bool Resize(int width, int height) { Allocate(width, height, format); return true; }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { Allocate(width, height, format); return true; }
        public bool Reinitialize(int width, int height) => Resize(width, height);
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) => Resize(width, height, format, hasMipMap);

        internal override Object CloneForInstantiate()
        {
            var copy = (Texture2D)base.CloneForInstantiate();
            copy.m_Data = (byte[])m_Data.Clone();
            return copy;
        }

        // ---------------------------------------------------------------- PNG

        /// <summary>A PNG of the pixels (8-bit RGBA, or RGB for formats without alpha), top row first.</summary>
        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24 && format != TextureFormat.R8 && format != TextureFormat.RGB565;
            int channels = alpha ? 4 : 3;
            var raw = new byte[(m_Width * channels + 1) * m_Height];
            int p = 0;
            for (int y = m_Height - 1; y >= 0; y--)
            {
                raw[p++] = 0;
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = Read(y * m_Width + x);
                    raw[p++] = c.r; raw[p++] = c.g; raw[p++] = c.b;
                    if (alpha) raw[p++] = c.a;
                }
            }
            var ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, m_Width);
            WriteBE(ihdr, 4, m_Height);
            ihdr[8] = 8;
            ihdr[9] = (byte)(alpha ? 6 : 2);
            WriteChunk(ms, "IHDR", ihdr);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            WriteChunk(ms, "IDAT", z.ToArray());
            WriteChunk(ms, "IEND", Array.Empty<byte>());
            return ms.ToArray();
        }

        /// <summary>Decodes a PNG (8- or 16-bit, any colour type, not interlaced) into this texture, resizing it.</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// Only PNG is accepted, so JPG data gives false, unlike Unity, which decodes both;
        /// markNonReadable is ignored, and 16-bit samples keep only their high byte.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71) return false;
            int w = 0, h = 0, depth = 8, colorType = 6, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int len = ReadBE(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                if (body + len > data.Length) return false;
                switch (type)
                {
                    case "IHDR":
                        w = ReadBE(data, body); h = ReadBE(data, body + 4);
                        depth = data[body + 8]; colorType = data[body + 9]; interlace = data[body + 12];
                        break;
                    case "PLTE": palette = new byte[len]; Buffer.BlockCopy(data, body, palette, 0, len); break;
                    case "tRNS": trns = new byte[len]; Buffer.BlockCopy(data, body, trns, 0, len); break;
                    case "IDAT": idat.Write(data, body, len); break;
                }
                if (type == "IEND") break;
                pos = body + len + 4;
            }
            if (w <= 0 || h <= 0 || interlace != 0 || (depth != 8 && depth != 16 && !(colorType == 3 || colorType == 0))) return false;
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0) return false;
            int bitsPerPixel = channels * depth;
            int stride = (w * bitsPerPixel + 7) / 8, bpp = Math.Max(1, bitsPerPixel / 8);
            byte[] raw;
            try
            {
                idat.Position = 0;
                using var zs = new ZLibStream(idat, CompressionMode.Decompress);
                var outMs = new MemoryStream();
                zs.CopyTo(outMs);
                raw = outMs.ToArray();
            }
            catch (InvalidDataException) { return false; }
            if (raw.Length < (stride + 1) * h) return false;
            var prev = new byte[stride];
            var cur = new byte[stride];
            var pixels = new Color32[w * h];
            for (int row = 0; row < h; row++)
            {
                int filter = raw[row * (stride + 1)];
                Buffer.BlockCopy(raw, row * (stride + 1) + 1, cur, 0, stride);
                Unfilter(filter, cur, prev, bpp);
                for (int x = 0; x < w; x++)
                    pixels[(h - 1 - row) * w + x] = DecodePixel(cur, x, colorType, depth, palette, trns);
                (prev, cur) = (cur, prev);
            }
            Allocate(w, h, colorType == 2 || colorType == 0 && trns == null ? TextureFormat.RGB24 : TextureFormat.RGBA32);
            SetPixels32(pixels);
            return true;
        }

        static void Unfilter(int filter, byte[] cur, byte[] prev, int bpp)
        {
            for (int i = 0; i < cur.Length; i++)
            {
                int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                int add = filter switch
                {
                    1 => a,
                    2 => b,
                    3 => (a + b) / 2,
                    4 => Paeth(a, b, c),
                    _ => 0,
                };
                cur[i] = (byte)(cur[i] + add);
            }
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static Color32 DecodePixel(byte[] row, int x, int colorType, int depth, byte[] palette, byte[] trns)
        {
            int Sample(int channel, int channels)
            {
                if (depth == 16) return row[(x * channels + channel) * 2];
                if (depth == 8) return row[x * channels + channel];
                int bitIndex = x * depth, value = (row[bitIndex / 8] >> (8 - depth - bitIndex % 8)) & ((1 << depth) - 1);
                return colorType == 3 ? value : value * 255 / ((1 << depth) - 1);
            }
            switch (colorType)
            {
                case 0: { byte g = (byte)Sample(0, 1); return new Color32(g, g, g, 255); }
                case 2: return new Color32((byte)Sample(0, 3), (byte)Sample(1, 3), (byte)Sample(2, 3), 255);
                case 3:
                {
                    int i = Sample(0, 1);
                    byte alpha = trns != null && i < trns.Length ? trns[i] : (byte)255;
                    return palette != null && i * 3 + 2 < palette.Length ? new Color32(palette[i * 3], palette[i * 3 + 1], palette[i * 3 + 2], alpha) : new Color32(0, 0, 0, alpha);
                }
                case 4: { byte g = (byte)Sample(0, 2); return new Color32(g, g, g, (byte)Sample(1, 2)); }
                default: return new Color32((byte)Sample(0, 4), (byte)Sample(1, 4), (byte)Sample(2, 4), (byte)Sample(3, 4));
            }
        }

        static int ReadBE(byte[] d, int o) => (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
        static void WriteBE(byte[] d, int o, int v) { d[o] = (byte)(v >> 24); d[o + 1] = (byte)(v >> 16); d[o + 2] = (byte)(v >> 8); d[o + 3] = (byte)v; }

        static void WriteChunk(Stream s, string type, byte[] body)
        {
            var len = new byte[4];
            WriteBE(len, 0, body.Length);
            s.Write(len);
            byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes);
            s.Write(body);
            uint crc = Crc(Crc(0xFFFFFFFFu, typeBytes), body) ^ 0xFFFFFFFFu;
            var c = new byte[4];
            WriteBE(c, 0, (int)crc);
            s.Write(c);
        }

        static uint[] s_CrcTable;

        static uint Crc(uint crc, byte[] data)
        {
            if (s_CrcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                s_CrcTable = table;
            }
            foreach (byte b in data) crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        R8 = 63,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3,
    }
}
