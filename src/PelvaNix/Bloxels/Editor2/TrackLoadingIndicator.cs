/*
 * Slides a download banner, labelled with a track title and cover sprite, between two anchored
 * positions. Initialize must be called first because it stores the RectTransform that Show and
 * Hide move; it returns the instance so calls can be chained.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using PelvaNix.Bloxels.Editor2;

namespace PelvaNix.Bloxels.Editor2
{
    public class TrackLoadingIndicator : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _textField;
        [SerializeField] private Image _iconImage;

        [Header("Positioning"), Space]
        [SerializeField] private Vector2 _hiddenPosition;
        [SerializeField] private Vector2 _visiblePosition;

        private RectTransform _rect;
        private Tweener _tweener;
        private GameEditorController _controller;

        public TrackLoadingIndicator Initialize(GameEditorController controller, string title, Sprite cover)
        {
            _controller = controller;
            _rect = transform as RectTransform;
            _textField.SetText("Downloading " + title + "...");
            _iconImage.sprite = cover;

            return this;
        }

        public void Show(bool shouldAnimate)
        {
            Debug.Log("Show");
            if (!shouldAnimate)
            {
                _rect.anchoredPosition = _visiblePosition;
                return;
            }

            // The running tween is killed first, so a Show and a Hide never animate the banner in
            // opposite directions at once; each slide takes 0.2 seconds with an OutQuad ease.
            if (_tweener != null)
            {
                _tweener.Kill();
            }
            _tweener = _rect.DOAnchorPos(_visiblePosition, 0.2f).SetEase(Ease.OutQuad);
        }

        public void Hide(bool shouldAnimate)
        {
            Debug.Log("Hide");
            if (!shouldAnimate)
            {
                _rect.anchoredPosition = _hiddenPosition;
                return;
            }

            if (_tweener != null)
            {
                _tweener.Kill();
            }
            _tweener = _rect.DOAnchorPos(_hiddenPosition, 0.2f).SetEase(Ease.OutQuad);
        }
    }
}
