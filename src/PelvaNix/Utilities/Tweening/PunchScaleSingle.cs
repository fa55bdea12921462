/*
 * Punches a transform's scale through a private dummy that starts at the target's scale. The
 * dummy's scale is copied onto the target on each update, so the tween drives the dummy and not
 * the target directly.
 */
using DG.Tweening;
using UnityEngine;

namespace PelvaNix.Utilities.Tweening
{
    public sealed class PunchScaleSingle : RecyclableTween
    {
        Transform _transform;
        TweenCallback _handleUpdate;

        Transform _dummy;

        public PunchScaleSingle(Transform tweenTransform, Vector3 punch, float duration = 1, int vibrato = 5, float elasticity = 0) : base(true)
        {
            // The dummy is a new scene GameObject created for each instance and destroyed when its
            // owner kills the tween.
            _dummy = new GameObject().transform;
            _dummy.localScale = tweenTransform.localScale;

            _transform = tweenTransform;

            _handleUpdate = UpdateTransform;

            tween = _dummy
                .DOPunchScale(punch, duration, vibrato, elasticity)
                .OnUpdate(_handleUpdate)
                .OnKill(() => { if (_dummy != null) Object.Destroy(_dummy.gameObject); })
                .Pause();

            FinishTweenInitialization();
        }

        public void Kill() => tween.Kill();

        void UpdateTransform()
        {
            _transform.localScale = _dummy.localScale;
        }
    }
}
