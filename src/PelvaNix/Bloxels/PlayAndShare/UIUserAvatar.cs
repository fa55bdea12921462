/*
 * Shows the header avatar. Init builds a 13 by 13 one-channel texture with a sprite over it. When
 * a user is signed in with an active session, it loads that user's avatar pixels into the texture
 * and shows it with the color-replacement material; otherwise it shows the default sprite. Clicks
 * go to the header listener.
 */
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities.Variables;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.PlayAndShare
{
    [RequireComponent(typeof(UIInteractable))]
    public class UIUserAvatar : MonoBehaviour
    {
        public Sprite Sprite { get { return _sprite; } }

        [SerializeField] private UIInteractable _interactable;
        [SerializeField] private Image _uiImage;
        [SerializeField] private Sprite _defaultSprite;
        [SerializeField] private Material _colorReplacementMaterial;
        /// <summary>
        /// Buffer the active user's avatar pixels are written into before being loaded into the
        /// texture.
        /// </summary>
        [SerializeField] private ByteArray _bytes;

        private IHeaderListener _controller;
        private Texture2D _spriteTexture;
        private Sprite _sprite;

        void OnEnable()
        {
            _interactable.OnClick += HandleClick;
        }

        void OnDisable()
        {
            _interactable.OnClick -= HandleClick;
        }

        public void Init(IHeaderListener listener)
        {
            _controller = listener;
            // The sprite must exist before SetupForActiveUser, which assigns it and fills its
            // texture; each Init makes a new texture and sprite.
            CreateSprite();
            if (!SetupForActiveUser())
            {
                SetupDefault();
            }
        }

        private bool SetupForActiveUser()
        {
            if (UserSessionPrefs.ActiveUser != null && UserSessionPrefs.HasActiveSession())
            {
                _uiImage.sprite = _sprite;
                _uiImage.material = _colorReplacementMaterial;
                UserSessionPrefs.ActiveUser.avatar.GetRawTextureData(_bytes);
                _spriteTexture.LoadRawTextureData(_bytes);
                // Apply uploads the loaded bytes to the GPU, so the image shows them.
                _spriteTexture.Apply();
                return true;
            }
            return false;
        }

        public void SetupDefault()
        {
            // Clearing the material stops a color-replacement material left from a signed-in state
            // from staying on the default sprite.
            _uiImage.material = null;
            _uiImage.sprite = _defaultSprite;
        }

        private void CreateSprite()
        {
            // Alpha8 stores one byte per pixel, so the raw data for this texture is 13 × 13 = 169
            // bytes; point filtering keeps the pixels sharp when scaled up.
            _spriteTexture = new Texture2D(13, 13, TextureFormat.Alpha8, false);
            _spriteTexture.filterMode = FilterMode.Point;
            _spriteTexture.wrapMode = TextureWrapMode.Clamp;
            // The rect covers the whole texture, with the pivot at the centre (0.5, 0.5).
            _sprite = Sprite.Create(_spriteTexture, new Rect(0, 0, _spriteTexture.width, _spriteTexture.height), Vector2.one * 0.5f);
        }

        public void UpdateSpriteFromTexture(Texture texture)
        {
            // Graphics.CopyTexture needs a source of the same 13 by 13 size in a compatible
            // format.
            Graphics.CopyTexture(texture, _spriteTexture);
            _spriteTexture.Apply();
        }

        private void HandleClick()
        {
            _controller.OnAvatarClicked();
        }
    }
}
