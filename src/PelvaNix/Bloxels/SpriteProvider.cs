/*
 * Asset-backed singleton that turns game data into sprites through two SpriteCaches: one for
 * frames, and one for backgrounds and game maps. Each Spawn method first writes pixel data into
 * that pool's shared ByteArray buffer and then spawns from it, so the buffer holds only the latest
 * request. A sprite must be despawned through the pool that produced it, which the Spawn and
 * Despawn pairs below keep matched.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.Variables;

namespace PelvaNix.Bloxels
{
	[CreateAssetMenu( menuName = "PelvaNix/Bloxels/SpriteProvider" )]
	public sealed class SpriteProvider : ScriptableObject
	{
		public SpriteCache FrameSpritePool { get { return _frameSpritePool; } }
		public SpriteCache BackgroundSpritePool { get { return _backgroundSpritePool; } }

		public static SpriteProvider Instance
		{
			get
			{
				// Loaded from Resources on first access and cached until the asset is enabled or
				// disabled again.
				if ( _instance == null ) { _instance = Resources.Load<SpriteProvider>( "ScriptableObjects/SpriteProvider" ); }

				return _instance;
			}
		}

		[SerializeField] private ByteArray _frameRawDataBuffer;
		[SerializeField] private ByteArray _backgroundRawDataBuffer;
		[SerializeField] private SpriteCache _frameSpritePool;
		[SerializeField] private SpriteCache _backgroundSpritePool;

		private static SpriteProvider _instance;

		/// <summary>
		/// Both enabling and disabling clear the cached instance, so the next Instance access
		/// reloads the asset from Resources.
		/// </summary>
		private void OnEnable() { Reset(); }

		private void OnDisable() { Reset(); }

		private void Reset() { _instance = null; }

		public void WarmUp() { }

		public void ForceUpdateAllAtlases()
		{
			FrameSpritePool.ForceUpdateAllAtlases();
			BackgroundSpritePool.ForceUpdateAllAtlases();
		}

		#region --- Frame ---

		public Sprite SpawnFrame( Character character, bool fallBackToDefault = false )
		{
			character.GetRawTextureDataForFirstNonemptyFrame( _frameRawDataBuffer, fallBackToDefault );
			return _frameSpritePool.Spawn( _frameRawDataBuffer );
		}

		public Sprite SpawnFrame( Decoration decoration, int frameIndex )
		{
			decoration.GetRawTextureData( frameIndex, _frameRawDataBuffer );
			return _frameSpritePool.Spawn( _frameRawDataBuffer );
		}

		public Sprite SpawnFrame( Frame frame )
		{
			frame.GetRawTextureData( _frameRawDataBuffer );
			return _frameSpritePool.Spawn( _frameRawDataBuffer );
		}

		public Sprite SpawnFrame( byte[] blockColors )
		{
			// Only blockColors.Length bytes are copied, so the array must be no longer than the
			// frame buffer.
			Array.Copy( blockColors, _frameRawDataBuffer, blockColors.Length );
			return _frameSpritePool.Spawn( _frameRawDataBuffer );
		}

		public void DespawnFrame( SpriteRenderer spriteRenderer ) { _frameSpritePool.Despawn( spriteRenderer ); }

		public void DespawnFrame( Sprite sprite ) { _frameSpritePool.Despawn( sprite ); }

		public void DespawnFrame( Image image ) { _frameSpritePool.Despawn( image ); }

		#endregion

		#region --- Backgrounds ---

		/// <summary>
		/// Background frames use the background buffer and pool, not the frame ones, so they are
		/// released with DespawnBackgroundFrame.
		/// </summary>
		public Sprite SpawnBackgroundFrame( Frame backgroundFrame )
		{
			backgroundFrame.GetRawTextureData( _backgroundRawDataBuffer );
			return _backgroundSpritePool.Spawn( _backgroundRawDataBuffer );
		}

		public void DespawnBackgroundFrame( Image image ) { _backgroundSpritePool.Despawn( image ); }

		public Sprite SpawnBackgroundSprite( Background background )
		{
			background.GetRawTextureData( _backgroundRawDataBuffer );
			return _backgroundSpritePool.Spawn( _backgroundRawDataBuffer );
		}

		public void DespawnBackground( SpriteRenderer spriteRenderer ) { _backgroundSpritePool.Despawn( spriteRenderer ); }

		public void DespawnBackground( Image image ) { _backgroundSpritePool.Despawn( image ); }

		#endregion

		#region --- Game Map ---

		/// <summary>
		/// Game map sprites share the background buffer and pool. A map spawn therefore overwrites
		/// any background data in the buffer, and its sprite is released through the background
		/// pool.
		/// </summary>
		public Sprite SpawnGameMapSprite( Game game )
		{
			game.GetRawMapTextureData( _backgroundRawDataBuffer );
			return _backgroundSpritePool.Spawn( _backgroundRawDataBuffer );
		}

		public Sprite SpawnGameMapSpriteObfuscated( Game game )
		{
			game.GetRawMapTextureDataObfuscated( _backgroundRawDataBuffer );
			return _backgroundSpritePool.Spawn( _backgroundRawDataBuffer );
		}

		public void DespawnGameMapSprite( Image image ) { _backgroundSpritePool.Despawn( image ); }

		public void DespawnGameMapSprite( SpriteRenderer spriteRenderer ) { _backgroundSpritePool.Despawn( spriteRenderer ); }

		#endregion
	}
}
