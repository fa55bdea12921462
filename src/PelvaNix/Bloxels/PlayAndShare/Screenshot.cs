/*
 * Holds one reusable texture and sprite for the displayed screenshot and reports clicks to a
 * listener together with the current index. Init builds the texture and a centred sprite from PNG
 * bytes. Later Set calls load new bytes into that same texture, so the sprite is never recreated.
 */
using UnityEngine;
using DG.Tweening;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public class Screenshot : MonoBehaviour
    {
        [SerializeField]
        private UIInteractable _interactable;

        private int _index;

        private Sprite _sprite;

        private IScreenshotListener _controller;

        private Texture2D _texture;

        public int Index
        {
            get { return _index; }
        }

        public Sprite Sprite
        {
            get { return _sprite; }
        }

        public void Init(IScreenshotListener listener, byte[] bytes)
        {
            _controller = listener;

            // The initial square size is the truncated square root of the byte count; for example,
            // 1000 bytes gives 31.
            var side = (int)Mathf.Sqrt(bytes.Length);

            _texture = new Texture2D(side, side, TextureFormat.Alpha8, false);

            // NOTE: Forcing point filter removes nasty artifacts
            _texture.filterMode = FilterMode.Point;
            _texture.wrapMode = TextureWrapMode.Clamp;
            _texture.LoadImage(bytes);

            _texture.Apply();

            _sprite = Sprite.Create(_texture, new Rect(0, 0, _texture.width, _texture.height), 0.5f * Vector2.one);

            // Every Init restarts numbering, so the shared image counts as index 0.
            _index = 0;
        }

        private void OnEnable()
        {
            _interactable.OnClick += HandleScreenshotClicked;
        }

        private void OnDisable()
        {
            _interactable.OnClick -= HandleScreenshotClicked;
        }

        /// <summary>
        /// The index is stored as given, so it can exceed the image count; callers wrap it with
        /// modulo when choosing bytes.
        /// </summary>
        public void Set(byte[] png8, int index)
        {
            _index = index;
            _texture.LoadImage(png8);
            _texture.Apply();
        }

        private void HandleScreenshotClicked()
        {
            _controller.OnScreenshotSelected(_index);
        }
    }
}
