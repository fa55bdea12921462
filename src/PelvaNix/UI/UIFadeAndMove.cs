/*
 * Shows and hides a panel by fading its CanvasGroup while tweening its anchored position between
 * start and end points. AnimateIn snaps to the start position, activates the object, then fades in
 * and moves to the end. AnimateOut fades out and moves back, then after the longer of the two
 * durations deactivates the object through Reset. _isVisible stops repeated calls from restarting
 * either animation.
 */
using PelvaNix.Utilities.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.UI
{
    [RequireComponent(typeof(CanvasGroup),
                      typeof(CanvasGroupFadeTweenComponent),
                      typeof(RectPositionTweenComponent))]
    public class UIFadeAndMove : MonoBehaviour
    {
        [SerializeField]
        private float _fadeDuration = 0.2f;
        [SerializeField]
        private float _moveDuration = 0.2f;
        [SerializeField]
        private CanvasGroupFadeTweenComponent _canvasGroupFader;
        [SerializeField]
        private RectPositionTweenComponent _move;

        private WaitForSeconds _delay;
        private bool _isVisible;

        private void Awake()
        {
            // Example: a fade of 0.2 and a move of 0.3 give a 0.3-second wait, so the object is
            // deactivated only after both tweens have had their full time.
            float delayDuration = _fadeDuration > _moveDuration ? _fadeDuration : _moveDuration;
            _delay = new WaitForSeconds(delayDuration);
        }

        private void OnDisable()
        {
            _isVisible = false;
        }

        public void Initialize()
        {
            _move.Initialize();
            _canvasGroupFader.Initialize();
        }

        private void Reset()
        {
            _move.ToStartPosition(0);
            gameObject.SetActive(false);
        }

        public void AnimateIn()
        {
            if (_isVisible) return;

            Reset();
            gameObject.SetActive(true);

            _isVisible = true;
            _canvasGroupFader.FadeIn(_fadeDuration);
            _move.ToEndPosition(_moveDuration);

        }

        public void AnimateOut()
        {
            if (!_isVisible) return;

            _isVisible = false;
            _canvasGroupFader.FadeOut(_fadeDuration);
            _move.ToStartPosition(_moveDuration);
            StartCoroutine(OnComplete(Reset));
        }

        IEnumerator OnComplete(System.Action callback)
        {
            yield return _delay;

            callback();
        }

    }
}
