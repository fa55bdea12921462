/*
 * Moves a serialized RectTransform between two configured anchored positions. It uses two reusable
 * tweens built in Initialize, one toward the end point and one back to the start, and each can
 * start after a delay. The public events forward to the inner tweens, so Initialize must run
 * before subscribing or moving.
 */
using UnityEngine;

namespace PelvaNix.Utilities.Tweening
{
    public sealed class RectPositionTweenComponent : RecyclableTweenComponent<RectPositionTween>
    {
        [Header("Dependencies")]
        [SerializeField] RectTransform _targetRect;
        public RectTransform TargetRect => _targetRect;

        [Space]
        [Header("Configuration")]
        [SerializeField] Vector2 _startPosition = default;
        [SerializeField] Vector2 _endPosition = default;
        [SerializeField] bool _blockInputWhilePlaying = default;

        RectPositionTween _moveToEndPosition;
        RectPositionTween _moveToStartPosition;

        public event RecyclableTween.HandleStart OnMoveToEndStart
        {
            add => _moveToEndPosition.OnStart += value;
            remove => _moveToEndPosition.OnStart -= value;
        }
        public event RecyclableTween.HandleComplete OnMoveToEndComplete
        {
            add => _moveToEndPosition.OnComplete += value;
            remove => _moveToEndPosition.OnComplete -= value;
        }

        public event RecyclableTween.HandleStart OnMoveBackStart
        {
            add => _moveToStartPosition.OnStart += value;
            remove => _moveToStartPosition.OnStart -= value;
        }
        public event RecyclableTween.HandleComplete OnMoveBackComplete
        {
            add => _moveToStartPosition.OnComplete += value;
            remove => _moveToStartPosition.OnComplete -= value;
        }

        public override void Initialize()
        {
            _moveToEndPosition = new RectPositionTween(_targetRect, _startPosition, _endPosition, _blockInputWhilePlaying);
            // Uses the same two points swapped, so moving back runs from the end position to the
            // start.
            _moveToStartPosition = new RectPositionTween(_targetRect, _endPosition, _startPosition, _blockInputWhilePlaying);
        }

        /// <summary>
        /// ToEndPosition(0.5f, 0.2f) waits 0.2 seconds on RecyclableTween's delay timer and then
        /// moves over 0.5 seconds. A zero delay starts the move at once.
        /// </summary>
        public void ToEndPosition(float transitionDuration, float delay = 0) => _moveToEndPosition.ReplayDelayed(transitionDuration, delay);
        public void ToStartPosition(float transitionDuration, float delay = 0) => _moveToStartPosition.ReplayDelayed(transitionDuration, delay);
    }
}
