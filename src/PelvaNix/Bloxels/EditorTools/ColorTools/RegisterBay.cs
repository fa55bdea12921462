/*
 * Holds one palette slot: its palette index and its Image color. Eraser bays keep the palette
 * index but never change their image color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools.ColorTools {
	public class RegisterBay : MonoBehaviour {

		[SerializeField] Image _image;
		[SerializeField] bool _isEraser;
		[SerializeField] BlockColor _blockColor;

		public bool IsEraser { get { return _isEraser; } }
		public byte BlockColor { get { return (byte)_blockColor; } }
		public RectTransform Rect { get; private set; }
		public byte PaletteIndex { get; set; }

		public void Initialize(Color32 color, byte paletteIndex) {
			// Rect stays null until Initialize runs.
			Rect = transform as RectTransform;
			PaletteIndex = paletteIndex;
			SetImageColor(color);
		}

		public void SetImageColor(Color32 color) {
			// Eraser bays keep their own look whatever color is passed.
			if (_isEraser) return;
			_image.color = color;
		}

		public void SetButtonTexture(Sprite buttonTexture) {
			_image.sprite = buttonTexture;
		}
	}
}
