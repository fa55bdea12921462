/*
 * Plays a title banner for an editor mode. The banner slides up from below to the center in 0.25
 * s, stays for 1.5 s, then slides off the top in 0.25 s, for about 2 s in all. OnFullVisibility
 * fires when the banner reaches the center, and OnComplete fires once it has left the screen.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using PelvaNix.UI;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.EditorTools;

namespace PelvaNix.Bloxels {
    public sealed class TitleScreenV2 : MonoBehaviour {

        [SerializeField] RectTransform _rect;

        [SerializeField] TextMeshProUGUI _text;
        [SerializeField] Image _background;
        [SerializeField] Image _icon;
        [SerializeField] Vector2 _containerOffScreenPositionTop = new Vector2(0f, 1600f);
        [SerializeField] Vector2 _containerOffScreenPositionBottom = new Vector2(0f, -1600f);
        [SerializeField] Ease containerEaseIn;
        [SerializeField] Ease containerEaseOut;

        const float PANEL_MOVEMENT_DURATION = .25f;
        const float DELAY_OUT = 1.5f;

        public UnityEvent OnComplete;
        public UnityEvent OnFullVisibility;

        public void Show(BuilderSettings settings) {
            gameObject.SetActive(true);
            enabled = true;

            _background.color = settings.color;
            _icon.sprite = settings.icon;
            _text.SetText(settings.title);

            // Each Show restarts the slide from the bottom off-screen position.
            _rect.anchoredPosition = _containerOffScreenPositionBottom;

            // Hide runs only when this tween completes, so the exit animation always follows a
            // finished entrance.
            _rect.DOAnchorPos(Vector2.zero, PANEL_MOVEMENT_DURATION).SetEase(containerEaseIn).OnComplete(Hide);
        }

        private void Hide() {
            // Fires as soon as the banner reaches the center, before the 1.5 s hold begins.
            OnFullVisibility?.Invoke();

            // Animate Off Screen
            _rect.DOAnchorPos(_containerOffScreenPositionTop, PANEL_MOVEMENT_DURATION)
                .SetEase(containerEaseOut).SetDelay(DELAY_OUT).OnComplete(HandleAnimationComplete);
        }

        void HandleAnimationComplete() {
            OnComplete?.Invoke();
        }
    }
}
