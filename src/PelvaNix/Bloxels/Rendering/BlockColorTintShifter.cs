/*
 * Swaps the palette texture used by the editor tile material between five display modes, either
 * instantly or as a tweened blend. The asset is loaded lazily from Resources on first Instance
 * access. That access reads each palette's pixels, writes the normal palette into the material's
 * main texture and builds the mode-to-method table. Each Activate method kills the running tween,
 * ignores a request for the current mode, and otherwise copies or blends from the current mode's
 * colors to the target's. _currentMode changes as soon as a blend starts.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

namespace PelvaNix.Bloxels.Rendering
{
	[CreateAssetMenu( menuName = "PelvaNix/Bloxels/BlockColorTintShifter" )]
	public class BlockColorTintShifter : ScriptableObject
	{
		/// <summary>
		/// Block is the mode that ActivateXRay switches to.
		/// </summary>
		private enum Mode : byte
		{
			Normal,
			Block,
			Config,
			Midground,
			Triggers
		}

		[SerializeField] private Texture2D _normalPaletteTexture;
		[SerializeField] private Texture2D _blockModePaletteTexture;
		[SerializeField] private Texture2D _configModePaletteTexture;
		[SerializeField] private Texture2D _midgroundModePaletteTexture;
		[SerializeField] private Texture2D _triggerModePaletteTexture;
		[SerializeField] private Texture2D _materialMainTexture;
		[SerializeField] private Material _editorTileMaterial;

		private static BlockColorTintShifter _instance;

		public static BlockColorTintShifter Instance
		{
			get
			{
				// Setup order matters. CreateMainTexture fills the color arrays and the mode
				// before any Activate method reads them, and SetupActions fills the table that
				// UpdateFromPreviousMode needs.
				if ( _instance == null )
				{
					_instance = LoadFromResources();
					_instance.CreateMainTexture();
					_instance.SetupActions();
				}

				return _instance;
			}
		}

		private static BlockColorTintShifter LoadFromResources() { return Resources.Load<BlockColorTintShifter>( "ScriptableObjects/BlockColorTintShifter" ); }

		private void SetupActions()
		{
			// Writes through _instance; this method is only called on _instance, so that is the
			// same object.
			_instance._actions = new Dictionary<Mode, Action<float>>
			{
				{ Mode.Block, _instance.ActivateXRay },
				{ Mode.Normal, _instance.ActivateNormal },
				{ Mode.Config, _instance.ActivateConfig },
				{ Mode.Midground, _instance.ActivateMidground },
				{ Mode.Triggers, _instance.ActivateTriggers }
			};
		}

		private Color32[] _normalColors;
		private Color32[] _blockModeColors;
		private Color32[] _configModeColors;
		private Color32[] _midgroundModeColors;
		private Color32[] _triggerModeColors;

		private Color32[] _colorBuffer;
		private Tweener _tween;
		private Mode _previousMode;
		private Mode _currentMode;
		private Dictionary<Mode, Action<float>> _actions;

		private void CreateMainTexture()
		{
			int width = _normalPaletteTexture.width;
			int height = _normalPaletteTexture.height;

			// The normal, block-mode and material textures must agree in width, height and format.
			// The instant switch copies raw bytes straight into the material texture, and those
			// bytes only line up when all three match.
			if ( width != _blockModePaletteTexture.width || width != _materialMainTexture.width || height != _blockModePaletteTexture.height || height != _materialMainTexture.height )
			{
				throw new ArgumentException( "Texture dimensions for each supplied texture must match." );
			}

			var format = _normalPaletteTexture.format;

			if ( format != _blockModePaletteTexture.format || format != _materialMainTexture.format )
			{
				throw new ArgumentException( "Texture format for each supplied texture must match." );
			}

			_normalColors = _normalPaletteTexture.GetPixels32();
			_blockModeColors = _blockModePaletteTexture.GetPixels32();
			_configModeColors = _configModePaletteTexture.GetPixels32();
			_midgroundModeColors = _midgroundModePaletteTexture.GetPixels32();
			_triggerModeColors = _triggerModePaletteTexture.GetPixels32();

			// Sized from the normal palette. Every blend walks this many pixels, so each mode's
			// color array must hold at least as many.
			_colorBuffer = new Color32[_normalColors.Length];

			_materialMainTexture.SetPixels32( _normalColors );
			_materialMainTexture.Apply();

			_editorTileMaterial.mainTexture = _materialMainTexture;

			_currentMode = Mode.Normal;
		}

		/// <summary>
		/// Works with UpdateFromPreviousMode: remember the mode here, switch modes elsewhere, then
		/// call that method to return to it through the action table.
		/// </summary>
		public void SetPreviousMode() { _previousMode = _currentMode; }

		public void UpdateFromPreviousMode( float duration ) { _actions[_previousMode]?.Invoke( duration ); }

		public void ActivateXRay( float transitionDuration )
		{
			if ( _tween != null )
			{
				// Kill(true) completes the tween, so its OnComplete writes the earlier target's
				// exact colors and the texture matches _currentMode before the next change.
				_tween.Kill( true );
				_tween = null;
			}

			// This check comes after the kill, so asking for the current mode still finishes any
			// blend in progress instead of leaving it halfway.
			if ( _currentMode == Mode.Block ) { return; }

			// A zero duration skips tweening and loads the target palette's raw bytes with a
			// single Apply.
			if ( Mathf.Approximately( transitionDuration, 0f ) )
			{
				_materialMainTexture.LoadRawTextureData( _blockModePaletteTexture.GetRawTextureData() );
				_materialMainTexture.Apply();
				_currentMode = Mode.Block;

				return;
			}

			// The palette of the mode being left is the blend's start. Block itself never reaches
			// this point because of the early return.
			var fromColors = _normalColors;

			switch ( _currentMode )
			{
				case Mode.Normal: fromColors = _normalColors; break;
				case Mode.Config: fromColors = _configModeColors; break;
				case Mode.Midground: fromColors = _midgroundModeColors; break;
				case Mode.Triggers: fromColors = _triggerModeColors; break;
				default: break;
			}

			InterpolateColors( fromColors, _blockModeColors, _materialMainTexture, transitionDuration );

			_currentMode = Mode.Block;
		}

		public void ActivateConfig( float transitionDuration )
		{
			if ( _tween != null )
			{
				_tween.Kill( true );
				_tween = null;
			}

			if ( _currentMode == Mode.Config ) { return; }

			if ( Mathf.Approximately( transitionDuration, 0f ) )
			{
				_materialMainTexture.LoadRawTextureData( _configModePaletteTexture.GetRawTextureData() );
				_materialMainTexture.Apply();
				_currentMode = Mode.Config;

				return;
			}

			var fromColors = _normalColors;

			switch ( _currentMode )
			{
				case Mode.Normal: fromColors = _normalColors; break;
				case Mode.Block: fromColors = _blockModeColors; break;
				case Mode.Midground: fromColors = _midgroundModeColors; break;
				case Mode.Triggers: fromColors = _triggerModeColors; break;
				default: break;
			}

			InterpolateColors( fromColors, _configModeColors, _materialMainTexture, transitionDuration );

			_currentMode = Mode.Config;
		}

		public void ActivateNormal( float transitionDuration )
		{
			if ( _tween != null )
			{
				_tween.Kill( true );
				_tween = null;
			}

			if ( _currentMode == Mode.Normal ) { return; }

			if ( Mathf.Approximately( transitionDuration, 0f ) )
			{
				_materialMainTexture.LoadRawTextureData( _normalPaletteTexture.GetRawTextureData() );
				_materialMainTexture.Apply();
				_currentMode = Mode.Normal;

				return;
			}

			var fromColors = _normalColors;

			switch ( _currentMode )
			{
				case Mode.Config: fromColors = _configModeColors; break;
				case Mode.Block: fromColors = _blockModeColors; break;
				case Mode.Midground: fromColors = _midgroundModeColors; break;
				case Mode.Triggers: fromColors = _triggerModeColors; break;
				default: break;
			}

			InterpolateColors( fromColors, _normalColors, _materialMainTexture, transitionDuration );

			_currentMode = Mode.Normal;
		}

		public void ActivateMidground( float transitionDuration )
		{
			if ( _tween != null )
			{
				_tween.Kill( true );
				_tween = null;
			}

			if ( _currentMode == Mode.Midground ) { return; }

			if ( Mathf.Approximately( transitionDuration, 0f ) )
			{
				_materialMainTexture.LoadRawTextureData( _midgroundModePaletteTexture.GetRawTextureData() );
				_materialMainTexture.Apply();
				_currentMode = Mode.Midground;

				return;
			}

			var fromColors = _normalColors;

			switch ( _currentMode )
			{
				case Mode.Normal: fromColors = _normalColors; break;
				case Mode.Block: fromColors = _blockModeColors; break;
				case Mode.Config: fromColors = _configModeColors; break;
				case Mode.Triggers: fromColors = _triggerModeColors; break;
				default: break;
			}

			InterpolateColors( fromColors, _midgroundModeColors, _materialMainTexture, transitionDuration );

			_currentMode = Mode.Midground;
		}

		public void ActivateTriggers( float transitionDuration )
		{
			if ( _tween != null )
			{
				_tween.Kill( true );
				_tween = null;
			}

			if ( _currentMode == Mode.Triggers ) { return; }

			if ( Mathf.Approximately( transitionDuration, 0f ) )
			{
				_materialMainTexture.LoadRawTextureData( _triggerModePaletteTexture.GetRawTextureData() );
				_materialMainTexture.Apply();
				_currentMode = Mode.Triggers;

				return;
			}

			var fromColors = _normalColors;

			switch ( _currentMode )
			{
				case Mode.Normal: fromColors = _normalColors; break;
				case Mode.Block: fromColors = _blockModeColors; break;
				case Mode.Config: fromColors = _configModeColors; break;
				case Mode.Midground: fromColors = _midgroundModeColors; break;
				default: break;
			}

			InterpolateColors( fromColors, _triggerModeColors, _materialMainTexture, transitionDuration );

			_currentMode = Mode.Triggers;
		}

		private void InterpolateColors( Color32[] fromColors, Color32[] toColors, Texture2D toTexture, float transitionDuration )
		{
			// The buffer starts as a copy of the source colors, and each update then overwrites
			// every pixel.
			int colorCount = _colorBuffer.Length;
			Array.Copy( fromColors, _colorBuffer, colorCount );

			float tweenProgress = 0f;

			// Tweens a local progress value from 0 to 1 over transitionDuration. Each update lerps
			// every pixel by that value and uploads the whole texture: at progress 0.25, a channel
			// going from 0 to 200 becomes 50.
			_tween = DOTween.To( () => tweenProgress, x => tweenProgress = x, 1f, transitionDuration )
							 .OnUpdate( () =>
							 {
								 for ( var i = 0; i < colorCount; i++ ) { _colorBuffer[i] = Color32.Lerp( fromColors[i], toColors[i], tweenProgress ); }

								 toTexture.SetPixels32( _colorBuffer );
								 toTexture.Apply();
							 } )
							 .OnComplete( () =>
							 {
								 // On completion toColors is written directly, so the texture ends
								 // on exact target values rather than the last interpolated frame.
								 toTexture.SetPixels32( toColors );
								 toTexture.Apply();
							 } );
		}
	}
}
