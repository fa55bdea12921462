/*
 * One stamp slot that renders stamp bytes as a sprite from the SpriteProvider and swaps its frame
 * between empty and populated art. LoadStamp replaces the slot's content, handing any earlier
 * sprite back to the provider before asking for a new one. Initialize must run first, since
 * LoadStamp uses the provider.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools {
    public sealed class StampOption : MonoBehaviour {
        [SerializeField] private UIInteractable _interactable = null;
        [SerializeField] private Image _renderer = null;
        [SerializeField] private Image _stampFrameImage = null;
        [SerializeField] private Sprite _stampFrameEmptyTexture = null;
        [SerializeField] private Sprite _stampFramePopulatedTexture = null;

        private StampsPalette _controller = null;
        private int _index = 0;
        private SpriteProvider _spriteProvider = null;
        /// <summary>
        /// Bytes of the stamp now shown; null means the slot is empty.
        /// </summary>
        private byte[] _currentBytes = null;

        public void Initialize(StampsPalette controller, int index, SpriteProvider spriteProvider) {
            _controller = controller;
            _index = index;
            _spriteProvider = spriteProvider;
        }

        private void OnEnable() {
            _interactable.OnClick += OnClicked;
        }

        private void OnDisable() {
            _interactable.OnClick -= OnClicked;
        }

        private void OnClicked() {
            
        }

        public void LoadStamp(byte[] bytes) {
            _currentBytes = bytes;
            // Handing the old sprite back first means the provider gets back each sprite it gave
            // this slot, even when the new bytes are null.
            if (_renderer.sprite != null) {
                _spriteProvider.DespawnFrame(_renderer);
            }
            // Null bytes only switch the frame art to empty; no new sprite is spawned.
            if (_currentBytes == null) {
                _stampFrameImage.sprite = _stampFrameEmptyTexture;
            }
            else {
                _stampFrameImage.sprite = _stampFramePopulatedTexture;
                _renderer.sprite = _spriteProvider.SpawnFrame(_currentBytes);
            }
        }
    }
}
