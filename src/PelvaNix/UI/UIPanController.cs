/*
 * Moves a RectTransform's anchored position with one reusable DOTween tween. It raises OnPanStart
 * with the duration when the tween plays and OnPanComplete when the tween finishes.
 * InitializeTweens builds the paused tween once, either on Awake or by a call when _initOnAwake is
 * off, and it must run before Pan. Pan reloads the tween from the current position to the target
 * and plays it, or completes it at once when immediate is set.
 */
using UnityEngine;
using DG.Tweening;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;

namespace PelvaNix.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class UIPanController : MonoBehaviour
    {
        [SerializeField] private Vector2 _defaultAnchoredPosition = Vector2.zero;
        [SerializeField] private FloatReference _transitionDuration;
        [SerializeField] private Ease _tweenEase = Ease.Linear;
        [SerializeField] private bool _initOnAwake = true;

        public delegate void HandlePanStart(float transitionDuration);
        public event HandlePanStart OnPanStart;

        public delegate void HandlePanComplete();
        public event HandlePanComplete OnPanComplete;

        /// <summary>
        /// Filled by Reset in the editor, and Reset throws if the object has no RectTransform.
        /// </summary>
        [HideInInspector] public RectTransform transform;
        private Tweener _panTween;
        private TweenCallback _handlePanStart;
        private TweenCallback _handlePanComplete;

        private bool _tweensInitialized;

        void Reset()
        {
            transform = gameObject.transform as RectTransform;

            if (transform == null)
            {
                throw new System.NullReferenceException();
            }
        }
        void Awake()
        {
            if(_initOnAwake)
                InitializeTweens();
        }

        public void ResetToDefaultPosition()
        {
            transform.anchoredPosition = _defaultAnchoredPosition;
        }

        private void InitializeTweenCallbacks()
        {
            _handlePanStart = new TweenCallback(PanStart);
            _handlePanComplete = new TweenCallback(PanComplete);
        }
        public void InitializeTweens()
        {
            if (_tweensInitialized)
            {
                Debug.LogWarning("Tweens already initialized. No need to call this again.", gameObject);
                return;
            }

            InitializeTweenCallbacks();

            // SetAutoKill(false) keeps the tween alive after it completes so Pan can play it
            // again, and Pause stops it from starting on creation. Pan calls ChangeValues before
            // each play, so the endpoints come from Pan's arguments.
            _panTween = transform.DOAnchorPos(Vector2.zero, _transitionDuration)
                .OnPlay(_handlePanStart)
                .OnComplete(_handlePanComplete)
                .SetAutoKill(false)
                .Pause();

            _tweensInitialized = true;
        }
        private void PanStart()
        {
            OnPanStart?.Invoke(_transitionDuration);
        }

        private void PanComplete()
        {
            OnPanComplete?.Invoke();
        }

        public bool Pan(Vector2 targetAnchoredPosition, bool immediate)
        {
            // The target is already reached within tolerance, so the position snaps to it exactly
            // and false is returned without playing, and no pan events fire.
            if (transform.anchoredPosition.ApproximatelyEqual(targetAnchoredPosition))
            {
                transform.anchoredPosition = targetAnchoredPosition;
                return false;
            }

            _panTween.ChangeValues(transform.anchoredPosition, targetAnchoredPosition, _transitionDuration)
                .SetEase(_tweenEase)
                .Play();

            if (immediate)
            {
                // Complete jumps to the end value and runs OnComplete, so OnPanComplete still
                // fires.
                _panTween.Complete();
            }

            return true;
        }
    }
}
