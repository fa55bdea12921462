using System;

namespace PelvaNix.Bloxels.DataStructures
{
    /// <summary>
    /// Art drawn behind the blocks of a game cell. Only the art's id is serialized; the game
    /// links the art from its asset data after loading.
    /// </summary>
    [Serializable]
    public sealed class MidgroundTile : IEquatable<MidgroundTile>, ICloneable<MidgroundTile>, IAssetContainer
    {
        [UnityEngine.SerializeField]
        int _decorationId;

        [NonSerialized]
        Asset _asset;

        public MidgroundTile(Asset asset)
        {
            Asset = asset;
        }

        public int InternalId
        {
            get { return _decorationId; }
        }

        /// <summary>
        /// Keeps the serialized id in step with the art, so value must not be null.
        /// </summary>
        public Asset Asset
        {
            get { return _asset; }
            set
            {
                _decorationId = value.InternalId;
                _asset = value;
            }
        }

        public void SetToDefaultAsset()
        {
            this.Asset = DefaultAssets.Instance.Decorations[(int)BlockColor.Midground];
        }

        /// <summary>
        /// Shares the art, as blocks placed from the same tool do.
        /// </summary>
        public MidgroundTile Clone()
        {
            return new MidgroundTile(_asset) { _decorationId = _decorationId };
        }

        public bool Equals(MidgroundTile other)
        {
            return !ReferenceEquals(other, null) && other._decorationId == _decorationId;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MidgroundTile);
        }

        public override int GetHashCode()
        {
            return _decorationId;
        }
    }
}
