/*
 * Caches AssetBounds per asset as a ScriptableObject, computing them on the first request and
 * reusing them after that. Get(Asset) sends each asset to the Character or Decoration overload,
 * and each overload checks the dictionary before calling the matching GetBounds helper. The cache
 * is emptied whenever the object is enabled or disabled, and when Reset is called.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace PelvaNix.Bloxels.DataStructures
{
    [CreateAssetMenu(menuName = "PelvaNix/Bloxels/Bounds Cache")]
    public class AssetBoundsCache : ScriptableObject
    {
        /// <summary>
        /// Characters and decorations share this one dictionary, keyed only by InternalId, so a
        /// character and a decoration with the same id get the same entry.
        /// </summary>
        private readonly Dictionary<int, AssetBounds> _cache = new Dictionary<int, AssetBounds>(64);

        /// <summary>
        /// Clearing on both enable and disable keeps cached bounds from lasting between play
        /// sessions.
        /// </summary>
        private void OnEnable()
        {
            Reset();
        }

        private void OnDisable()
        {
            Reset();
        }

        public void Reset()
        {
            _cache.Clear();
        }

        /// <summary>
        /// Any asset that is neither a Decoration nor a Character throws NotImplementedException,
        /// with its type in the message.
        /// </summary>
        public AssetBounds Get(Asset asset)
        {
            if (asset is Decoration)
                return Get(asset as Decoration);
            if (asset is Character)
                return Get(asset as Character);

            throw new NotImplementedException($"{asset.GetType()}");
        }

        public AssetBounds Get(Character asset)
        {
            AssetBounds assetBounds;
            // A cached entry is never recomputed, so an asset edited after its first lookup keeps
            // its old bounds until Reset.
            if (_cache.TryGetValue(asset.InternalId, out assetBounds))
            {
                return assetBounds;
            }

            assetBounds = CharacterExtensions.GetBounds(asset);

            // Don't worry about replacing existing values assuming an instance id is never reused
            _cache.Add(asset.InternalId, assetBounds);

            return assetBounds;
        }

        public AssetBounds Get(Decoration asset)
        {
            AssetBounds assetBounds;
            if (_cache.TryGetValue(asset.InternalId, out assetBounds))
            {
                return assetBounds;
            }

            assetBounds = DecorationExtensions.GetBounds(asset);

            // Don't worry about replacing existing values assuming an instance id is never reused
            _cache.Add(asset.InternalId, assetBounds);

            return assetBounds;
        }
    }
}
