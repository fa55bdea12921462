/*
 * A selectable button in the game settings menu that shows the current hero, background or music
 * choice and reports clicks to whoever listens on OnSelect. Awake picks a one-byte-per-pixel
 * Alpha8 texture and a matching byte buffer by type, and hands the texture to the graphic when it
 * is a RawImage. The Frame and Background overloads of SetGraphic fill that buffer and upload it.
 * The Sprite overload instead swaps the sprite on an Image graphic. Activate and DeActivate only
 * toggle the outline, so the caller tracks which selector is current.
 */
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    /// <summary>
    /// Guarantees that Awake's GetComponent call finds a UIInteractable, since OnEnable subscribes
    /// to it right away.
    /// </summary>
    [RequireComponent(typeof(UIInteractable))]
    public class GameSettingSelector : MonoBehaviour
    {
        public delegate void HandleSelect(GameSettingSelector selector);
        public event HandleSelect OnSelect;

        public enum GameSettingType
        {
            Hero,
            Background,
            Music
        }

        /// <summary>
        /// Must be set before Awake runs, because Awake sizes the texture and buffer from it;
        /// changing it later does not reallocate them.
        /// </summary>
        public GameSettingType type;

        [SerializeField]
        private Image _background = null;
        [SerializeField]
        private Graphic _graphic = null;
        [SerializeField]
        private  Outline _outline = null;
        private Texture2D _texture;
        private byte[] _buffer;
        private UIInteractable _interactable;

        private void Awake()
        {
            _interactable = GetComponent<UIInteractable>();
            if (type == GameSettingType.Hero)
            {
                // A 13x13 Alpha8 texture needs 169 bytes, one per pixel, which is why the buffer
                // is width * height.
                _texture = new Texture2D(13, 13, TextureFormat.Alpha8, false)
                {
                    filterMode = FilterMode.Point,
                    wrapMode = TextureWrapMode.Clamp
                };
                _buffer = new byte[_texture.width * _texture.height];
            }
            else if (type == GameSettingType.Background)
            {
                // 169x169 gives a 28,561-byte buffer, much larger than the 169 bytes used for a
                // hero frame.
                _texture = new Texture2D(169, 169, TextureFormat.Alpha8, false)
                {
                    filterMode = FilterMode.Point,
                    wrapMode = TextureWrapMode.Clamp
                };
                _buffer = new byte[_texture.width * _texture.height];
            }
            else if(type == GameSettingType.Music)
            {
                _texture = new Texture2D(13, 13, TextureFormat.Alpha8, false)
                {
                    filterMode = FilterMode.Point,
                    wrapMode = TextureWrapMode.Clamp
                };
                _buffer = new byte[_texture.width * _texture.height];
            }

            // Only a RawImage shows the generated texture; when the graphic is an Image, the
            // texture stays unassigned and the Sprite overload is the only way to change it.
            if (_graphic is RawImage)
            {
                (_graphic as RawImage).texture = _texture;
            }
        }

        public void SetGraphic(Frame frame)
        {
            // The type check keeps frame data out of a buffer that was sized for another type.
            if (type != GameSettingType.Hero) { throw new System.ArgumentException($"You are trying to set a frame on type {type}"); }
            // The frame writes its pixels into the buffer. LoadRawTextureData then copies them
            // into the texture, and Apply uploads them to the GPU; without Apply the button would
            // keep showing the old pixels.
            frame.GetRawTextureData(_buffer);
            _texture.LoadRawTextureData(_buffer);
            _texture.Apply();
        }
        public void SetGraphic(Background background)
        {
            if (type != GameSettingType.Background) { throw new System.ArgumentException($"You are trying to set a background on type {type}"); }
            // A null background leaves the previous image in place rather than throwing.
            if (background == null) { return; }
            background.GetRawTextureData(_buffer);
            _texture.LoadRawTextureData(_buffer);
            _texture.Apply();
        }

        /// <summary>
        /// This overload has no type check; it works for any type as long as the graphic is an
        /// Image.
        /// </summary>
        public void SetGraphic(Sprite sprite)
        {
            if (_graphic is Image)
            {
                (_graphic as Image).sprite = sprite;
            }
            else
            {
                throw new System.ArgumentException($"In order to set a sprite for type {type}, you must be using an Image");
            }
        }

        /// <summary>
        /// Pairing this with the removal in OnDisable means a disabled selector never raises
        /// OnSelect.
        /// </summary>
        private void OnEnable()
        {
            _interactable.OnClick += HandleClick;
        }

        private void OnDisable()
        {
            _interactable.OnClick -= HandleClick;
        }

        public void Activate()
        {
            _outline.enabled = true;
        }

        public void DeActivate()
        {
            _outline.enabled = false;
        }

        private void HandleClick()
        {
            OnSelect?.Invoke(this);
        }
    }
}
