// Stands in for Unity's UnityEngine.Graphics (CopyTexture between CPU pixel buffers; nothing is drawn),
// Hash128, AssetBundle (plain: holds only objects put in by a stand-in), TouchScreenKeyboard (never shown)
// and MissingReferenceException.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public partial class Graphics
    {
        /// <summary>Copies all pixels; the two textures must be the same size.</summary>
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src.width != dst.width || src.height != dst.height)
                throw new ArgumentException("Graphics.CopyTexture called with mismatching texture sizes");
            CopyTexture(src, 0, 0, 0, 0, src.width, src.height, dst, 0, 0, 0, 0);
        }

        /// <summary>Copies a region of pixels (the same bytes where the formats match, else through Color32).</summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
            Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            // Only Texture2D pairs are copied, and the element and mip arguments are ignored.
            // Unity also copies other texture kinds, array slices and mip levels.
            if (!(src is Texture2D s) || !(dst is Texture2D d)) return;
            if (srcX < 0 || srcY < 0 || srcX + srcWidth > s.width || srcY + srcHeight > s.height || dstX < 0 || dstY < 0
                || dstX + srcWidth > d.width || dstY + srcHeight > d.height)
                throw new ArgumentException("Graphics.CopyTexture called with region out of bounds");
            // Unity needs compatible formats, while this stub converts differing ones through
            // Color32.
            if (s.format == d.format)
            {
                int bpp = Texture2D.BytesPerPixel(s.format);
                for (int row = 0; row < srcHeight; row++)
                    Buffer.BlockCopy(s.m_Data, ((srcY + row) * s.width + srcX) * bpp, d.m_Data, ((dstY + row) * d.width + dstX) * bpp, srcWidth * bpp);
                return;
            }
            Color32[] block = new Color32[srcWidth * srcHeight];
            Color32[] all = s.GetPixels32();
            for (int row = 0; row < srcHeight; row++)
                Array.Copy(all, (srcY + row) * s.width + srcX, block, row * srcWidth, srcWidth);
            d.SetPixels32(dstX, dstY, srcWidth, srcHeight, block);
        }
    }

    [Serializable]
    public partial struct Hash128 : IEquatable<Hash128>
    {
        [SerializeField] ulong u64_0;
        [SerializeField] ulong u64_1;

        public Hash128(ulong u64_0, ulong u64_1) { this.u64_0 = u64_0; this.u64_1 = u64_1; }

        public bool isValid => u64_0 != 0 || u64_1 != 0;

        /// <summary>Parses up to 32 hex digits (as ToString writes them); anything else gives the invalid hash.</summary>
        public static Hash128 Parse(string hashString)
        {
            if (string.IsNullOrEmpty(hashString) || hashString.Length > 32) return new Hash128();
            string hex = hashString.PadRight(32, '0');
            if (!ulong.TryParse(hex.Substring(0, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong a)
                || !ulong.TryParse(hex.Substring(16, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong b))
                return new Hash128();
            return new Hash128(a, b);
        }

        public override string ToString() => u64_0.ToString("x16") + u64_1.ToString("x16");
        public bool Equals(Hash128 other) => u64_0 == other.u64_0 && u64_1 == other.u64_1;
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(u64_0, u64_1);
        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
    }

    public partial class AssetBundle : Object
    {
        readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>();

        /// <summary>Stand-in call: puts an object into the bundle under a name.</summary>
        public void Add(string name, Object asset) => m_Assets[name] = asset;

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public Object LoadAsset(string name, Type type) =>
            m_Assets.TryGetValue(name, out Object o) && o && type.IsInstanceOfType(o) ? o : null;
        public string[] GetAllAssetNames() => new List<string>(m_Assets.Keys).ToArray();
        public void Unload(bool unloadAllLoadedObjects) => m_Assets.Clear();
    }

    public partial class TouchScreenKeyboard
    {
        /// <summary>
        /// Both are fixed at false here. In Unity they depend on the platform.
        /// </summary>
        public static bool visible => false;
        public static bool isSupported => false;
    }

    public partial class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
        public MissingReferenceException(string message, Exception innerException) : base(message, innerException) { }
    }
}
