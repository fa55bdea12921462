using DG.Tweening;
using UnityEngine;

namespace PelvaNix.Utilities.Tweening
{
    /// <summary>
    /// Shows and hides a RectTransform by tweening its anchored position between a shown and a
    /// hidden position. HideBySize moves it out by its own size in a direction instead. Each move
    /// raises its start and complete events, also when done immediately.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class AnchoredPositionShowable : MonoBehaviour
    {
        public event HandleTweenStart OnShowStart;
        public event HandleTweenComplete OnShowComplete;
        public event HandleTweenStart OnHideStart;
        public event HandleTweenComplete OnHideComplete;

        [SerializeField] private RectTransform _rectTransform;
        [SerializeField] private Vector2 _shownPosition = Vector2.zero;
        [SerializeField] private Vector2 _hiddenPosition = Vector2.zero;
        [SerializeField] private float _transitionDuration = 0.3f;
        [SerializeField] private Ease _showEase = Ease.OutQuad;
        [SerializeField] private Ease _hideEase = Ease.InQuad;

        private Tweener _tween;

        public RectTransform RectTransform
        {
            get
            {
                if (_rectTransform == null)
                    _rectTransform = transform as RectTransform;
                return _rectTransform;
            }
        }

        public void Show() => Move(_shownPosition, true, false);
        public void ShowImmediate() => Move(_shownPosition, true, true);
        public void Hide() => Move(_hiddenPosition, false, false);
        public void HideImmediate() => Move(_hiddenPosition, false, true);

        /// <summary>
        /// Hides by moving from the shown position by the rect's width (left, right) or height
        /// (up, down).
        /// </summary>
        public void HideBySize(Direction direction)
        {
            Vector2 size = RectTransform.rect.size;
            Vector2 offset;
            switch (direction)
            {
                case Direction.Left: offset = new Vector2(-size.x, 0f); break;
                case Direction.Right: offset = new Vector2(size.x, 0f); break;
                case Direction.Up: offset = new Vector2(0f, size.y); break;
                default: offset = new Vector2(0f, -size.y); break;
            }
            Move(_shownPosition + offset, false, false);
        }

        /// <summary>
        /// A move in progress is stopped where it is, without its complete event.
        /// </summary>
        private void Move(Vector2 target, bool isShowing, bool immediate)
        {
            _tween?.Kill();
            _tween = null;

            if (isShowing)
                OnShowStart?.Invoke();
            else
                OnHideStart?.Invoke();

            if (immediate)
            {
                RectTransform.anchoredPosition = target;
                RaiseComplete(isShowing);
                return;
            }

            _tween = RectTransform.DOAnchorPos(target, _transitionDuration)
                .SetEase(isShowing ? _showEase : _hideEase)
                .OnComplete(() =>
                {
                    _tween = null;
                    RaiseComplete(isShowing);
                });
        }

        private void RaiseComplete(bool isShowing)
        {
            if (isShowing)
                OnShowComplete?.Invoke();
            else
                OnHideComplete?.Invoke();
        }
    }
}
