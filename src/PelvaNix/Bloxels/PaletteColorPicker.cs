/*
 * Two sliders pick a palette entry. The hue slider selects a column, and that column's shades are
 * painted into an 8x1 texture behind the brightness slider. The brightness slider's range is that
 * column's palette indices, so its value is raised as a byte through OnPaletteIndexChanged.
 * SetPaletteChoice drives both sliders from an existing palette index.
 */
using PelvaNix.Utilities.UI;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace PelvaNix.Bloxels
{
	public sealed class PaletteColorPicker : MonoBehaviour
	{
		public sealed class PaletteIndexChangedEvent : UnityEvent<byte> {};

		public readonly PaletteIndexChangedEvent OnPaletteIndexChanged = new PaletteIndexChangedEvent();

		[SerializeField]
		private SliderSimple _sliderHue = null;

		[SerializeField]
		private SliderSimple _sliderBrightness = null;

		[SerializeField]
		private Image _brightnessBackingImage = null;

		/// <summary>
		/// Holds one color per pixel of the 8x1 brightness strip. Its length must equal the
		/// texture's pixel count, or SetPixels32 will not accept it.
		/// </summary>
		private Color32[] _brightnessColorBuffer = new Color32[8];

		private void Awake()
		{
			const int NUM_COLORS = 8;
			
			// Point filtering and clamping keep each of the 8 shades a hard-edged block when the
			// image is scaled, so neighbouring shades are not blended.
			var texture = new Texture2D(NUM_COLORS, 1, TextureFormat.ARGB32, false);
			texture.filterMode = FilterMode.Point;
			texture.wrapMode = TextureWrapMode.Clamp;
			_brightnessBackingImage.sprite = Sprite.Create(texture, new Rect(0,0,texture.width,texture.height), new Vector2(0.5f, 0.5f));

			// Initialize to the first hue.
			HandleHueChanged(0);
		}

		private void OnEnable()
		{
			_sliderHue.OnValueChanged.AddListener(HandleHueChanged);
			_sliderBrightness.OnValueChanged.AddListener(HandleBrightnessChanged);
		}

		private void OnDisable()
		{
			_sliderHue.OnValueChanged.RemoveListener(HandleHueChanged);
			_sliderBrightness.OnValueChanged.RemoveListener(HandleBrightnessChanged);
		}

		public void SetPaletteChoice(byte paletteChoice)
		{
			// The hue slider is set directly and HandleHueChanged is called by hand; the brightness
			// slider is then set to the column's first index plus the computed shadeIndex.
			ColorUtilities.GetHueAndShadeIndices(paletteChoice, out byte hueIndex, out byte shadeIndex);
			_sliderHue.value = hueIndex;
			HandleHueChanged(hueIndex);
			// HandleHueChanged has just re-initialized the brightness slider with this hue's shade
			// range, so MinValue is read only after that range is in place.
			_sliderBrightness.value = _sliderBrightness.MinValue + shadeIndex;
		}

		/// <summary>Re-renders the second slider image to show the shades of the newly selected hue.</summary>
		private void HandleHueChanged(float value)
		{
			int hueIndex = (int)(byte)value;
			ColorUtilities.GetColumn(hueIndex, _brightnessColorBuffer, out int firstShadeIndex, out int lastShadeIndex);
			
			Texture2D texture = _brightnessBackingImage.sprite.texture;
			texture.SetPixels32(_brightnessColorBuffer);
			texture.Apply();
			
			// Keeps the brightness knob at the same relative position when the hue changes. For
			// example, NormalizedValue 0.25 with shades 8..15 gives RoundToInt(0.25*7+8) =
			// RoundToInt(9.75) = 10.
			int shadeIndex = Mathf.RoundToInt(_sliderBrightness.NormalizedValue * (lastShadeIndex - firstShadeIndex) + firstShadeIndex);
			_sliderBrightness.Initialize(firstShadeIndex, lastShadeIndex, shadeIndex, true, true);
		}

		private void HandleBrightnessChanged(float value)
		{
			// The brightness slider spans the current column's palette indices, so truncating its
			// value gives the palette index directly.
			byte brightnessIndex = (byte)value;
			OnPaletteIndexChanged?.Invoke(brightnessIndex);
		}
	}
}
