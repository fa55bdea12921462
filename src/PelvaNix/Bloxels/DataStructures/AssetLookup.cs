using System.Collections.Generic;

namespace PelvaNix.Bloxels.DataStructures
{
    /// <summary>
    /// The art a game's blocks and midground use, by internal id.
    /// </summary>
    public sealed class AssetLookup
    {
        public Dictionary<int, Asset> Assets { get; private set; }

        public AssetLookup()
        {
            Assets = new Dictionary<int, Asset>();
        }

        /// <summary>
        /// Null for an id that is not held.
        /// </summary>
        public Asset this[int internalId]
        {
            get
            {
                Asset asset;
                return Assets.TryGetValue(internalId, out asset) ? asset : null;
            }
        }

        /// <summary>
        /// Adds or replaces the art under its id.
        /// </summary>
        public void Add(Asset asset)
        {
            Assets[asset.InternalId] = asset;
        }
    }
}
