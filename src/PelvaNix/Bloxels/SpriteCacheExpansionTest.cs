/*
 * Stress test that, while enabled, spawns batches of blank sprites into a SpriteCache at a fixed
 * interval and logs the running total. The repetition stops at the first exception.
 */
using System;
using UnityEngine;

namespace PelvaNix.Bloxels
{
	public sealed class SpriteCacheExpansionTest : MonoBehaviour
	{
		[Header("Configuration")]
		[Tooltip("Must be set before entering play mode.")]
		[SerializeField] private float _interval = 0.5f;
		[SerializeField] private int _spritesToSpawnPerInterval;
		[SerializeField] private int _spriteWidth;
		[Space]
		[Header("Dependencies")]
		[SerializeField] private SpriteCache _pool;

		private int _spawnedSprites;

		private void OnEnable()
		{
			// The interval is read only here. The method is found by its name string, so renaming
			// SpawnSprites silently stops the repetition.
			InvokeRepeating( "SpawnSprites", 0f, _interval );
		}

		private void OnDisable()
		{
			CancelInvoke( "SpawnSprites" );
		}

		private void SpawnSprites()
		{
			try
			{
				Debug.Log( $"Spawned {_spawnedSprites} so far. Trying to spawn {_spritesToSpawnPerInterval} more..." );

				// A single zero-filled buffer of width × width bytes (64 × 64 = 4096) is reused
				// for every spawn.
				var rawData = new byte[_spriteWidth * _spriteWidth];

				for ( var i = 0; i < _spritesToSpawnPerInterval; i++ )
				{
					_pool.Spawn( rawData );
					_spawnedSprites++;
				}
			}
			catch ( Exception exception )
			{
				Debug.LogError( $"Pool reached memory limit after spawning {_spawnedSprites} sprites.\n{exception}" );
				CancelInvoke( "SpawnSprites" );
			}
		}
	}
}
