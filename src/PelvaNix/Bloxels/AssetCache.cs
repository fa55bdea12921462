/*
 * Loads assets by integer id on demand through a converter that deserializes them from the file
 * system. Each loaded instance is kept in a dictionary, so later lookups of the same id return
 * that same object. Update and Remove find entries by the asset's InternalId, and Clear empties
 * the cache so the next GetById reads from disk again.
 */
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.DataStructures.Serialization;

namespace PelvaNix.Bloxels
{
    public sealed class AssetCache<T> where T : class, IUniqueLocalId
    {
        /// <summary>
        /// Entries are added under the id passed to GetById but updated and removed by InternalId,
        /// so these must match for Update and Remove to hit a loaded entry.
        /// </summary>
        private readonly Dictionary<int, T> _loadedLocalAssets;

        private readonly IConverter<T, string> _converter;

        #region Public API

        public AssetCache(IConverter<T, string> converter)
        {
            _loadedLocalAssets = new Dictionary<int, T>();
            _converter = converter;
        }
        
        public T GetById(int id)
        {
            T game;

            if (_loadedLocalAssets.TryGetValue(id, out game))
            {
                return game;
            }

            // On a miss the id's decimal string is what the converter is given, e.g. id 42 reads
            // "42".
            game = _converter.DeserializeFromFileSystem(id.ToString());
            _loadedLocalAssets.Add(id, game);

            return game;
        }

        /// <summary>
        /// Returns a copy holding only assets already loaded, not everything on disk; changing the
        /// list does not change the cache.
        /// </summary>
        public List<T> GetAll()
        {
            return new List<T>(_loadedLocalAssets.Values);
        }

        public void Update(T asset)
        {
            _loadedLocalAssets[asset.InternalId] = asset;
        }

        public void Remove(T asset)
        {
            if (!_loadedLocalAssets.Remove(asset.InternalId))
            {
                Debug.LogWarning($"Can't remove asset {asset.InternalId}");
            }
        }

        public void Clear()
        {
            _loadedLocalAssets.Clear();
        }

        #endregion Public API
    }
}
