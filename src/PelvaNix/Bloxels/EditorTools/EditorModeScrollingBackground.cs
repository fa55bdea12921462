/*
 * Serializable helper, held by another component, that swaps one sprite renderer between per-mode
 * background sprites. The splash lookup must hold every mode that is shown. The editor lookup is
 * optional and falls back to that mode's splash sprite. The Show calls activate the container when
 * needed, Disable turns it off, and Fade tweens the sprite's alpha.
 */
using DG.Tweening;
using RotaryHeart.Lib.SerializableDictionary;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    [System.Serializable]
    public sealed class EditorModeScrollingBackground
    {
        [System.Serializable]
        public class EditorModeSpriteDictionary : SerializableDictionaryBase<EditorState.Mode, Sprite> { }

        [SerializeField]
        private EditorModeSpriteDictionary _splashSpriteLookup;
        [SerializeField]
        private EditorModeSpriteDictionary _editorSpriteLookup;
        [SerializeField]
        private GameObject _container;
        [SerializeField]
        private SpriteRenderer _displayRenderer;

        public void Disable()
        {
            _container.SetActive(false);
        }

        public void ShowForSplashPanel(EditorState.Mode mode)
        {
            if (!_container.activeSelf)
            {
                _container.SetActive(true);
            }
            _displayRenderer.sprite = _splashSpriteLookup[mode];
        }

        public void ShowForEditor(EditorState.Mode mode)
        {
            if (!_container.activeSelf)
            {
                _container.SetActive(true);
            }
            Sprite sprite;
            // TryGetValue avoids a missing-key failure for modes that have no separate editor
            // sprite.
            if (_editorSpriteLookup.TryGetValue(mode, out sprite))
            {
                _displayRenderer.sprite = sprite;
            }
            else
            {
                _displayRenderer.sprite = _splashSpriteLookup[mode];
            }
        }

        public void Fade(Switch mode, float fadeDuration)
        {
            // Any switch value other than OFF fades the sprite to full opacity.
            if (mode == Switch.OFF)
            {
                _displayRenderer.DOFade(0.0f, fadeDuration);
            }
            else
            {
                _displayRenderer.DOFade(1.0f, fadeDuration);
            }
        }
    }
}
