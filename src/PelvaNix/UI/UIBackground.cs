/*
 * Shows a background on a RawImage through a lazily created 169 by 169 texture with point
 * filtering. Initialize has the Background write its pixels into the shared byte buffer, then
 * loads that buffer into the texture and applies it.
 */
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.UI
{
    public class UIBackground : MonoBehaviour
    {
        [SerializeField] private ByteArray _pixelDataBuffer;
        [SerializeField] private RawImage _renderer;

        private Texture2D _texture;
        private Texture2D Texture
        {
            get
            {
                if (_texture == null)
                {
                    _texture = new Texture2D(169, 169, TextureFormat.Alpha8, false);
                    _texture.filterMode = FilterMode.Point;
                    _texture.wrapMode = TextureWrapMode.Clamp;
                }

                return _texture;
            }
        }

        void Awake()
        {
            _renderer.texture = Texture;
        }

        public void Initialize(Background background)
        {
            background.GetRawTextureData(_pixelDataBuffer);
            // Alpha8 uses one byte per pixel, so the buffer must cover 169 × 169 = 28,561 bytes.
            Texture.LoadRawTextureData(_pixelDataBuffer);
            Texture.Apply();
        }
    }
}
