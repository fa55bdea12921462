/*
 * Shrinks the object while it is pressed and grows it back on release, using two reusable scale
 * tweens. The rest scale is captured on enable and restored on disable. Each press event stops the
 * opposite tween before starting its own, so the two never run together.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using PelvaNix.Utilities.Variables;
using PelvaNix.Utilities.Tweening;

namespace PelvaNix.Utilities.UI
{
    public sealed class UIPressScaler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private FloatReference _pressedScalePercent = new FloatReference(0.95f);
        [SerializeField] private FloatReference _transitionDuration = new FloatReference(0.15f);

        private Vector3 _originalScale;
        private Vector3 _targetScale;

        private ScaleTween _pointerDownTween;
        private ScaleTween _pointerUpTween;

        void Awake()
        {
            _pointerDownTween = new ScaleTween(transform, Vector3.one, Vector3.one, false);
            _pointerUpTween = new ScaleTween(transform, Vector3.one, Vector3.one, false);
        }

        void OnEnable()
        {
            // Presses scale relative to this captured value, so a scale change made while enabled
            // is picked up only on the next enable.
            _originalScale = transform.localScale;
        }

        void OnDisable()
        {
            _pointerDownTween.Stop(false);
            _pointerUpTween.Stop(false);

            transform.localScale = _originalScale;
        }

        void OnDestroy()
        {
            _pointerDownTween = null;
            _pointerUpTween = null;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _pointerUpTween.Stop(false);

            // With a rest scale of 1 and the default 0.95, the target is 0.95, and the shrink
            // always starts from the rest scale.
            _targetScale = _originalScale * _pressedScalePercent;
            _pointerDownTween.ChangeValues(_originalScale, _targetScale, false);
            _pointerDownTween.Replay(_transitionDuration);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _pointerDownTween.Stop(false);

            // Starts from the current scale, so releasing partway through a shrink grows back from
            // wherever it stopped.
            _pointerUpTween.ChangeValues(transform.localScale, _originalScale, false);
            _pointerUpTween.Replay(_transitionDuration);
        }
    }
}
