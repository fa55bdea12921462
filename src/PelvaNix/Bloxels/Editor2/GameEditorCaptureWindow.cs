/*
 * Shows the live capture video feed and relays capture results. Initialize stores the listener,
 * hooks the cancel button and the global classification-complete event, then raises OnInit. A
 * finished classification or a cancel press is forwarded to the listener. Dismiss unhooks both
 * handlers before destroying the window.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using PelvaNix.Bloxels.Capture.Bloxels2;
using PelvaNix.Bloxels.Capture.Events;
using PelvaNix.Bloxels.EditorTools;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class GameEditorCaptureWindow : MonoBehaviour, ICaptureWindow
    {
        /// <summary>
        /// The flag records whether the handlers are attached, which lets subscribe and unsubscribe
        /// be called any number of times.
        /// </summary>
        private struct State
        {
            public bool eventsSubscribed;
        }

        public Bloxels2CaptureController CaptureController { get; set; }

        [SerializeField] private Button _cancelCaptureButton;

        [SerializeField] private RawImage _videoFeedRenderer;

        private ICaptureListener _controller;
        private State _state;

        public void Initialize(ICaptureListener controller)
        {
            _controller = controller;

            // Unsubscribing first means calling Initialize again leaves exactly one registration
            // of each handler instead of duplicates.
            UnsubscribeEvents();
            SubscribeEvents();

            OnInit?.Invoke();
        }


        public void InitializeRenderer()
        {
            // The texture comes from the capture manager singleton; a white tint leaves its colors
            // unchanged, since RawImage multiplies the texture by this color.
            _videoFeedRenderer.texture = Bloxels2CaptureManager.instance.displayTexture;
            _videoFeedRenderer.color = Color.white;
        }

        public void SetRendererScale(Vector3 localScale) => _videoFeedRenderer.rectTransform.localScale = localScale;
        private void SubscribeEvents()
        {
            // The early return keeps a second call from adding the same handlers twice.
            if (_state.eventsSubscribed) return;
            _state.eventsSubscribed = true;

            _cancelCaptureButton.onClick.AddListener(GameEditorCaptureController_HandleCaptureCancelled);
            UnityCaptureEventManager.instance.StartListening(CaptureEvent.ClassificationComplete, GameEditorCaptureController_HandleCaptureComplete);
        }
        private void UnsubscribeEvents()
        {
            if (!_state.eventsSubscribed) return;
            _state.eventsSubscribed = false;

            _cancelCaptureButton.onClick.RemoveListener(GameEditorCaptureController_HandleCaptureCancelled);
            UnityCaptureEventManager.instance.StopListening(CaptureEvent.ClassificationComplete, GameEditorCaptureController_HandleCaptureComplete);
        }


        /// <summary>
        /// Events are detached first so the global event manager stops calling into this window
        /// once it is destroyed.
        /// </summary>
        public void Dismiss()
        {
            UnsubscribeEvents();
            Destroy(gameObject);
        }


        private void GameEditorCaptureController_HandleCaptureComplete() => _controller.NotifyCaptureComplete();
        private void GameEditorCaptureController_HandleCaptureCancelled() => _controller.NotifyCaptureCancelled();

        public UnityEvent OnDismiss { get; private set; } = new UnityEvent();
        public UnityEvent OnInit { get; private set; } = new UnityEvent();

        /// <summary>
        /// DestroyImmediate removes the object at once, unlike Dismiss, whose Destroy takes effect
        /// at the end of the frame.
        /// </summary>
        public void Destroy() => DestroyImmediate(this.gameObject);

        public void Init(IHandleCaptureStation listener)
        {
            Debug.LogError("Not Implemented");
        }
    }
}
