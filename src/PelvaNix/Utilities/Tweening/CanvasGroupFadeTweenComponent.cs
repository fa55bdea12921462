using UnityEngine;

namespace PelvaNix.Utilities.Tweening
{
    /// <summary>
    /// Pairs a fade-in and a fade-out tween on one CanvasGroup. Initialize must run before any
    /// event is subscribed, because the event accessors reach into tweens created there.
    /// </summary>
    public sealed class CanvasGroupFadeTweenComponent : RecyclableTweenComponent<CanvasGroupAlphaTween>
    {
        [Header("Dependencies")]
        [SerializeField] CanvasGroup _targetCanvasGroup;
        public CanvasGroup TargetCanvasGroup => _targetCanvasGroup;

        [Space]
        [Header("Configuration")]
        [SerializeField] float fadedInAlpha = 1f;
        [SerializeField] float fadedOutAlpha;

        [SerializeField] bool blockRaycastsWhenFadedIn;
        [SerializeField] bool _blockInputWhilePlaying;

        /// <summary>
        /// Forwards to the fade-in tween, which is null before Initialize, so subscribing earlier
        /// throws.
        /// </summary>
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

        CanvasGroupAlphaTween _fadeInTween;
        CanvasGroupAlphaTween _fadeOutTween;

        public override void Initialize()
        {
            if (_targetCanvasGroup == null)
                _targetCanvasGroup = GetComponent<CanvasGroup>();

            _fadeInTween = new CanvasGroupAlphaTween(_targetCanvasGroup, fadedOutAlpha, fadedInAlpha, _blockInputWhilePlaying);
            _fadeOutTween = new CanvasGroupAlphaTween(_targetCanvasGroup, fadedInAlpha, fadedOutAlpha, _blockInputWhilePlaying);

            // Raycasts turn on only once the fade-in has fully finished, and turn off as soon as a
            // fade-out starts, so a group partway through a fade never catches input.
            if (blockRaycastsWhenFadedIn)
            {
                _fadeInTween.OnComplete += BlockRaycasts;
                _fadeOutTween.OnStart += IgnoreRaycasts;
            }
        }

        void BlockRaycasts() => _targetCanvasGroup.blocksRaycasts = true;
        void IgnoreRaycasts() => _targetCanvasGroup.blocksRaycasts = false;

        /// <summary>
        /// A delay of about zero starts at once; otherwise the fade begins once the delay has
        /// elapsed.
        /// </summary>
        public void FadeIn(float transitionDuration, float delay = 0) => _fadeInTween.ReplayDelayed(transitionDuration, delay);
        public void FadeOut(float transitionDuration, float delay = 0) => _fadeOutTween.ReplayDelayed(transitionDuration, delay);
    }
}
