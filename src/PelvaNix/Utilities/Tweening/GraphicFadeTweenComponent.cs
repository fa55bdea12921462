/*
 * Fades a serialized Graphic in and out with two reusable fade tweens built in Initialize, one
 * from the faded-out to the faded-in alpha and one the reverse. The graphic is enabled when a
 * fade-in starts and disabled when a fade-out completes. Optionally it takes raycasts only after a
 * fade-in finishes. The public events forward straight to the inner tweens, so Initialize must run
 * before any subscription or fade call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Utilities.Tweening
{
    public sealed class GraphicFadeTweenComponent : RecyclableTweenComponent<GraphicFadeTween>
    {
        [Header("Dependencies")]
        [SerializeField] Graphic _targetGraphic;
        public Graphic TargetGraphic => _targetGraphic;

        [Space]
        [Header("Configuration")]
        [SerializeField] float fadedInAlpha;
        [SerializeField] float fadedOutAlpha;

        [SerializeField] bool blockRaycastsWhenFadedIn;
        [SerializeField] bool _blockInputWhilePlaying;

        public event RecyclableTween.HandleStart OnFadeInStart
        {
            add => _fadeInTween.OnStart += value;
            remove => _fadeInTween.OnStart -= value;
        }
        public event RecyclableTween.HandleComplete OnFadeInComplete
        {
            add => _fadeInTween.OnComplete += value;
            remove => _fadeInTween.OnComplete -= value;
        }
        public event RecyclableTween.HandleStart OnFadeOutStart
        {
            add => _fadeOutTween.OnStart += value;
            remove => _fadeOutTween.OnStart -= value;
        }
        public event RecyclableTween.HandleComplete OnFadeOutComplete
        {
            add => _fadeOutTween.OnComplete += value;
            remove => _fadeOutTween.OnComplete -= value;
        }

        GraphicFadeTween _fadeInTween;
        GraphicFadeTween _fadeOutTween;

        public override void Initialize()
        {
            _fadeInTween = new GraphicFadeTween(_targetGraphic, fadedOutAlpha, fadedInAlpha, _blockInputWhilePlaying);
            // Added after the tween's own start handler, so the alpha is first set to the
            // faded-out value and only then is the graphic switched back on.
            _fadeInTween.OnStart += HandleFadeInStart;

            _fadeOutTween = new GraphicFadeTween(_targetGraphic, fadedInAlpha, fadedOutAlpha, _blockInputWhilePlaying);
            _fadeOutTween.OnComplete += HandleFadeOutComplete;

            // Raycasts turn on only when a fade-in completes and turn off as soon as a fade-out
            // starts.
            if (blockRaycastsWhenFadedIn)
            {
                _fadeInTween.OnComplete += BlockRaycasts;
                _fadeOutTween.OnStart += IngoreRaycasts;
            }
        }

        void HandleFadeInStart()
        {
            if (!_targetGraphic.enabled)
                _targetGraphic.enabled = true;
        }

        void BlockRaycasts() => _targetGraphic.raycastTarget = true;
        void IngoreRaycasts() => _targetGraphic.raycastTarget = false;
        void HandleFadeOutComplete()
        {
            if (_targetGraphic.enabled)
                _targetGraphic.enabled = false;
        }

        /// <summary>
        /// A zero duration makes Replay apply the end alpha at once and raise both start and
        /// complete.
        /// </summary>
        public void FadeIn(float transitionDuration) => _fadeInTween.Replay(transitionDuration);
        public void FadeOut(float transitionDuration) => _fadeOutTween.Replay(transitionDuration);
    }
}
