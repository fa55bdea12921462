/*
 * Singleton component that, once per frame in LateUpdate, rebuilds the atlases of each registered
 * SpriteCache marked dirty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.Bloxels
{
	public sealed class SpriteCacheUpdater : Utilities.SingletonComponent<SpriteCacheUpdater>
	{
		private List<SpriteCache> _caches = new List<SpriteCache>( 2 );

		public static void RegisterCache( SpriteCache cache )
		{
			var caches = Instance._caches;

			// A cache may be registered only once; a second attempt throws.
			if ( caches.Contains( cache ) ) { throw new System.ArgumentException( "SpriteCache is already registered with the updater. Shouldn't be happening twice for the same cache." ); }

			caches.Add( cache );
		}

		/// <summary>
		/// The null-conditional call makes unregistering a no-op when Instance is null.
		/// </summary>
		public static void UnregisterCache( SpriteCache cache ) { Instance?._caches.Remove( cache ); }

		private void LateUpdate()
		{
			int count = _caches.Count;

			for ( var i = 0; i < count; i++ )
			{
				var cache = _caches[i];

				if ( cache.IsDirty ) { cache.UpdateDirtyAtlases(); }
			}
		}
	}
}
