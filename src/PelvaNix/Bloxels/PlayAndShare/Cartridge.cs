/*
 * Renders a cartridge from a CartridgeOptions value. Initialize picks the cartridge sprite, tints
 * the fill renderer from the palette and draws one character frame. The frame's pixels pass
 * through the shared _buffer: the chosen Frame writes its raw bytes into it, and the same bytes
 * are uploaded into a single-channel texture that is created on first use.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.Variables;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
	public class Cartridge : MonoBehaviour
	{
		[SerializeField]
		private Sprite[] _cartridgeArtOptions;
		[SerializeField]
		private SpriteRenderer _cartridgeRenderer;

		[SerializeField]
		private SpriteRenderer _colorRenderer;

		[SerializeField]
		private SpriteRenderer _characterRenderer;

		[SerializeField]
		private ByteArray _buffer;

		private Texture2D _characterTexture;

		private CartridgeOptions _cartridgeOptions;

		/// <summary>
		/// Alpha8 stores one byte per pixel, so the buffer length is read as a square's area: a
		/// 256-byte buffer gives a 16×16 texture. The sprite wraps this texture, so later uploads
		/// change what is drawn without a new sprite.
		/// </summary>
		private void SetupCharacterSprite()
		{
			int textureSize = (int)Mathf.Sqrt(_buffer.Value.Length);

			_characterTexture = new Texture2D(textureSize, textureSize, TextureFormat.Alpha8, false);
			_characterTexture.filterMode = FilterMode.Point;
			_characterTexture.wrapMode = TextureWrapMode.Clamp;

			Sprite characterSprite = Sprite.Create(_characterTexture, new Rect(0, 0, _characterTexture.width, _characterTexture.height), new Vector2(.5f, .5f));

			_characterRenderer.sprite = characterSprite;
		}

		public void Initialize(CartridgeOptions options)
		{
			_cartridgeOptions = options;

			// Cartridge art is set first, so an invalid art index throws before the fill or pose
			// change.
			SetCartridge(options.cartArt);

			SetFill(options.fill);

			SetPose(options.frames, options.pose);
		}

		private void SetFill(byte option)
		{
			_colorRenderer.color = ColorUtilities.AllPaletteColors[option];
		}

		private void SetPose(List<Frame> frames, byte option)
		{
			// An out-of-range pose is clamped to the last frame: with 5 frames, option 9 becomes
			// 4.
			if (option < 0 || option > frames.Count - 1)
			{
				option = (byte)Mathf.Clamp(option, 0, frames.Count - 1);
			}

			frames[option].GetRawTextureData(_buffer);

			if (_characterTexture == null)
			{
				SetupCharacterSprite();
			}

			_characterTexture.LoadRawTextureData(_buffer);
			_characterTexture.Apply();
		}

		private void SetCartridge(byte option)
		{
			if (option < 0 || option > _cartridgeArtOptions.Length - 1)
			{
				throw new ArgumentException(string.Format("Option {0} must be between 0-{1}", option, _cartridgeArtOptions.Length - 1));
			}

			_cartridgeRenderer.sprite = _cartridgeArtOptions[option];
		}
	}
}
