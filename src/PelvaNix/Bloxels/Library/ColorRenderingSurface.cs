/*
 * Keeps a small Alpha8 texture, shown through a RawImage with the color-replacement material, that
 * holds one byte per pixel in its alpha channel. SetColorAtLocation and SetImage write straight to
 * the texture. Fill and ApplyFromColorBuffer go through a Color32 buffer that SetImage does not
 * update, so a later ApplyFromColorBuffer overwrites what SetImage loaded. Initialize must run
 * before any other call.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace PelvaNix.Bloxels.Library {
	public class ColorRenderingSurface : MonoBehaviour {
		[SerializeField] private RawImage _uiRenderer = null;
		[SerializeField] private Material _colorReplacementMaterial = null;

        private GridSize _dimensions;
        private Texture2D _texture = null;
        private Color32[] _colorBuffer = null;


        public Material ColorReplacementMaterial { get { return _colorReplacementMaterial; } }
        public Color32[] ColorBuffer { get { return _colorBuffer; } }


        public void Initialize(int w, int h) {
            // The material is assigned only when it differs.
            if (_uiRenderer.material != _colorReplacementMaterial) { _uiRenderer.material = _colorReplacementMaterial; }

            _dimensions.x = w;
            _dimensions.y = h;

            // Alpha8 stores one byte per pixel with no mipmaps. Point filtering keeps each block
            // sharp, and clamping stops edge pixels from sampling the opposite side.
            _texture = new Texture2D(_dimensions.x, _dimensions.y, TextureFormat.Alpha8, false);
            _texture.wrapMode = TextureWrapMode.Clamp;
            _texture.filterMode = FilterMode.Point;

            // The buffer starts all zero and is applied below, so every pixel begins as 0.
            _colorBuffer = new Color32[_texture.width * _texture.height];
            for (int i = 0; i < _colorBuffer.Length; i++) {
                _colorBuffer[i] = new Color32(0, 0, 0, 0);
            }

            _uiRenderer.texture = _texture;
            ApplyFromColorBuffer();
        }

        public void SetColorAtLocation(int x, int y, byte paletteIndex) {
            // Alpha8 keeps only the alpha, which carries paletteIndex. Apply uploads the whole
            // texture on each call.
            _texture.SetPixel(x, y, new Color32(0, 0, 0, paletteIndex));
            _texture.Apply();
        }

        public void SetImage(byte[] colors) {
            // colors needs one byte per pixel (w × h), in row-major order starting from the bottom
            // row.
            _texture.LoadRawTextureData(colors);
            _texture.Apply();
        }

        public void Fill(Color32 color) {
            // Only the alpha of color survives in Alpha8.
            for (int i = 0; i < _colorBuffer.Length; ++i) {
                _colorBuffer[i] = color;
            }
            ApplyFromColorBuffer();
        }

        public void ApplyFromColorBuffer() {
            _texture.SetPixels32(_colorBuffer);
            _texture.Apply();
        }

        public void SetScale(float scale) {
            // z stays 1 so only the flat width and height scale.
            _uiRenderer.gameObject.transform.localScale = new Vector3(scale, scale, 1);
        }
    }
}
