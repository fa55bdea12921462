/*
 * Moves this transform's local position with one reusable DOTween tweener. InitializeTweens, run
 * on Awake when _initOnAwake is set, builds the tweener paused and not auto-killed. Each Pan call
 * can then retarget it from the current position and replay it, so Pan needs the tweener to exist
 * first. OnPanStart and OnPanComplete are raised from the tween's play and complete callbacks.
 */
using UnityEngine;
using DG.Tweening;
using PelvaNix.Utilities.Variables;

namespace PelvaNix.Utilities
{
    public class PanController : MonoBehaviour
    {
        public delegate void HandlePanStart(float transitionDuration);
        public event HandlePanStart OnPanStart;
        public delegate void HandlePanComplete();
        public event HandlePanComplete OnPanComplete;

        [SerializeField] private FloatReference _transitionDuration;
        /// <summary>
        /// Because this is a Vector2, ResetToDefaultPosition always sets local z to 0.
        /// </summary>
        [SerializeField] private Vector2 _defaultLocalPosition = Vector3.zero;

        [SerializeField] private Ease _tweenEase = Ease.Linear;

        private Tweener _panTween;

        private TweenCallback _handlePanStart;
        private TweenCallback _handlePanComplete;

        [SerializeField] private bool _initOnAwake = true;

        /// <summary>
        /// Hides Component.transform; it is filled by Reset in the editor.
        /// </summary>
        [HideInInspector]
        public Transform transform;

        private bool _tweensInitialized;

        private void Reset()
        {
            transform = gameObject.transform;
        }

        private void Awake()
        {
            if (_initOnAwake)
            {
                InitializeTweens();
            }
        }

        public void ResetToDefaultPosition()
        {
            transform.localPosition = _defaultLocalPosition;
        }

        public void InitializeTweens()
        {
            if (_tweensInitialized)
            {
                Debug.LogWarning("Tweens already initialized. No need to call this again.", gameObject);
                return;
            }
            InitializeTweenCallbacks();
            // Vector3.zero is only a placeholder end value, since Pan replaces start, end and
            // duration through ChangeValues.
            _panTween = transform.DOLocalMove(Vector3.zero, _transitionDuration).OnPlay(_handlePanStart).OnComplete(_handlePanComplete).SetAutoKill(false).Pause();
            _tweensInitialized = true;
        }

        private void InitializeTweenCallbacks()
        {
            _handlePanStart = PanStart;
            _handlePanComplete = PanComplete;
        }

        private void PanStart()
        {
            OnPanStart?.Invoke(_transitionDuration);
        }

        private void PanComplete()
        {
            OnPanComplete?.Invoke();
        }

        public bool Pan(Vector3 targetAnchoredPosition, bool immediate)
        {
            // Already at the target: snap exactly, skip the tween and its events, and return
            // false.
            if (transform.localPosition.ApproximatelyEqual(targetAnchoredPosition))
            {
                transform.localPosition = targetAnchoredPosition;
                return false;
            }

            _panTween.ChangeValues(transform.localPosition, targetAnchoredPosition, _transitionDuration).SetEase(_tweenEase).Play();

            if (immediate)
            {
                // Complete jumps the tween to its end value within this same call.
                _panTween.Complete();
            }
            return true;
        }
    }
}
