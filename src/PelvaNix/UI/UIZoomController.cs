/*
 * Zooms a Transform by uniform scale with one reusable DOTween tween, turning a requested view
 * span into a scale. InitializeTweens builds the paused tween once, either on Awake or by a call,
 * and it must run before Zoom. Zoom reloads the tween from the current scale to the target, picks
 * an ease by direction and plays it. The tween callbacks raise the start and complete events.
 */
using UnityEngine;
using DG.Tweening;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;

namespace PelvaNix.UI
{
    public class UIZoomController : MonoBehaviour
    {
        /// <summary>
        /// Filled with this GameObject's transform by Reset in the editor.
        /// </summary>
        [HideInInspector]
        [SerializeField] public Transform transform;

        [SerializeField] private Ease _zoomInEase = Ease.InExpo;
        [SerializeField] private Ease _zoomOutEase = Ease.OutExpo;

        [Header("Configuration")]
        [SerializeField] private FloatReference _transitionDuration;
        [SerializeField] private IntReference _unitSpanAtUnitScale;

        [SerializeField] private bool _initOnAwake = true;

        public delegate void HandleZoomStart(float transitionDuration);
        public event HandleZoomStart OnZoomStart;

        public delegate void HandleZoomComplete();
        public event HandleZoomComplete OnZoomComplete;

        private Tweener _zoomTween;
        private TweenCallback _handleZoomStart;
        private TweenCallback _handleZoomComplete;

        private bool _tweensInitialized;

        void Reset()
        {
            transform = gameObject.transform;
        }

        void Awake()
        {
            if(_initOnAwake)
                InitializeTweens();
        }

        /// <summary>
        /// Scale one is the scale at which the view spans exactly _unitSpanAtUnitScale units.
        /// </summary>
        public void ResetToMinimumScale()
        {
            transform.localScale = Vector3.one;
        }

        public void InitializeTweens()
        {
            if (_tweensInitialized)
            {
                Debug.LogWarning("Tweens already initialized. No need to call this again.", gameObject);
                return;
            }

            InitializeTweenCallbacks();

            _zoomTween = transform.DOScale(Vector3.one, _transitionDuration)
                .OnPlay(_handleZoomStart)
                .OnComplete(_handleZoomComplete)
                .SetAutoKill(false)
                .Pause();

            _tweensInitialized = true;
        }
        private void InitializeTweenCallbacks()
        {
            _handleZoomStart = new TweenCallback(ZoomStart);
            _handleZoomComplete = new TweenCallback(ZoomComplete);
        }
        private void ZoomStart()
        {
            OnZoomStart?.Invoke(_transitionDuration);
        }

        private void ZoomComplete()
        {
            OnZoomComplete?.Invoke();
        }

        public void Zoom(int targetViewSpan, bool immediate)
        {
            // The scale is the span at unit scale divided by the requested span, so 16 and 8 give
            // 2 and 16 and 32 give 0.5. The float cast means 16 and 5 give 3.2 rather than 3.
            float targetScale = ((float)(int)_unitSpanAtUnitScale / targetViewSpan);
            Vector3 targetVectorScale = new Vector3(targetScale, targetScale, targetScale);

            // The target is already reached within tolerance, so the scale snaps to it and nothing
            // plays, and no zoom events fire.
            if (transform.localScale.ApproximatelyEqual(targetVectorScale))
            {
                transform.localScale = targetVectorScale;
                return;
            }

            // Growing the scale uses _zoomInEase, and shrinking it uses _zoomOutEase.
            _zoomTween.ChangeValues(transform.localScale, new Vector3(targetScale, targetScale, targetScale), _transitionDuration)
                .SetEase(transform.localScale.x < targetScale ? _zoomInEase : _zoomOutEase)
                .Play();

            if (immediate)
            {
                // Complete jumps to the target scale and runs the completion callback.
                _zoomTween.Complete();
            }
        }
    }
}
