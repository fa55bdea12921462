/*
 * Resizes a RectTransform between two sizes. It tweens a 0-to-1 progress value and blends the
 * sizes from it on every update, while start and complete snap to the exact sizes. ChangeValues
 * reuses the tween with new sizes. Each size is applied on both axes relative to the current
 * anchors.
 */
using DG.Tweening;
using UnityEngine;

namespace PelvaNix.Utilities.Tweening
{
    public sealed class RectSizeTween : RecyclableTween
    {
        RectTransform _rectTransform;
        Vector2 _startSize;
        Vector2 _endSize;

        float _currentTweenValue;

        TweenCallback _handleUpdate;

        public RectSizeTween(RectTransform rectTransform, Vector2 startValue, Vector2 endvalue, bool blockInputWhilePlaying) : base(blockInputWhilePlaying)
        {
            _rectTransform = rectTransform;
            _startSize = startValue;
            _endSize = endvalue;

            OnStart += SetSizeToStartValue;
            OnComplete += SetSizeToEndValue;

            _handleUpdate = SetSizeToCurrentValue;

            _currentTweenValue = 0;

            tween = DOTween
                .To(() => _currentTweenValue,
                    x => _currentTweenValue = x,
                    1, 1)
                .OnUpdate(_handleUpdate)
                .Pause();

            FinishTweenInitialization();
        }

        public void ChangeValues(Vector2 startValue, Vector2 endvalue, bool play = false)
        {
            // The rect is first snapped back to the old start size, then the new sizes replace the
            // old ones. Rewinding without auto-kill keeps the tween playable.
            SetSize(_startSize);
            _startSize = startValue;
            _endSize = endvalue;
            _currentTweenValue = 0;
            tween.Rewind(autoKill: false);

            if (play)
                tween.Play();
        }

        void SetSizeToStartValue()
        {
            SetSize(_startSize);
        }

        void SetSizeToEndValue()
        {
            SetSize(_endSize);
        }

        void SetSizeToCurrentValue()
        {
            // Unclamped, so progress outside 0 to 1 extrapolates. At 0.5 from (100, 50) to (200,
            // 150) the size is (150, 100).
            var newSize = Vector2.LerpUnclamped(_startSize, _endSize, _currentTweenValue);
            SetSize(newSize);
        }

        void SetSize(Vector2 size)
        {
            _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
            _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
        }
    }
}
