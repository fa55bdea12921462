/*
 * Moves a RectTransform's anchored position from a start point to an end point. It tweens a
 * position value and applies it on every update, while the start and complete events snap it to
 * the exact endpoints.
 */
using DG.Tweening;
using UnityEngine;

namespace PelvaNix.Utilities.Tweening
{
    public sealed class RectPositionTween : RecyclableTween
    {
        Vector2 _currentAnchorPosition;
        RectTransform _rect;

        Vector2 _startPosition;
        Vector2 _endPosition;

        TweenCallback _handleUpdate;

        public RectPositionTween(RectTransform rect, Vector2 startPosition, Vector2 endPosition, bool blockInput) : base(blockInput)
        {
            _rect = rect;
            _startPosition = startPosition;
            _endPosition = endPosition;

            OnStart += SetPositionToStartPosition;
            OnComplete += SetPositionToEndPosition;

            _currentAnchorPosition = startPosition;
            _handleUpdate = SetPositionToCurrentPosition;

            // The tween lasts one unit of time. RecyclableTween sets its time scale from the
            // wanted duration, so a 0.5 second move plays at speed 2.
            tween = DOTween
                .To
                (
                    () => _currentAnchorPosition,
                    x => _currentAnchorPosition = x,
                    endPosition,
                    1
                )
                .OnUpdate(_handleUpdate)
                .Pause();

            FinishTweenInitialization();
        }

        void SetPositionToStartPosition() => _rect.anchoredPosition = _startPosition;
        void SetPositionToEndPosition() => _rect.anchoredPosition = _endPosition;
        void SetPositionToCurrentPosition() => _rect.anchoredPosition = _currentAnchorPosition;
    }
}
