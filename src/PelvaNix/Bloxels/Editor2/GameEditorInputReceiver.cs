/*
 * Forwards pointer down, up, hold and click events from the required InputReceiver on the same
 * GameObject to an IGameEditorInputListener. Handlers are attached in OnEnable and detached in
 * OnDisable. Initialize must supply the listener before any event arrives, because each handler
 * calls it directly.
 */
using PelvaNix.UI;
using PelvaNix.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PelvaNix.Bloxels.Editor2
{
    [RequireComponent(typeof(InputReceiver))]
    public class GameEditorInputReceiver : MonoBehaviour
    {
        /// <summary>
        /// Composition not implementation
        /// </summary>
        private IGameEditorInputListener _controller;

        /// <summary>
        /// Hidden in the inspector and filled by Reset, which Unity calls in the editor when the
        /// component is added or reset.
        /// </summary>
        [SerializeField, HideInInspector] private InputReceiver _inputReceiver = default;

        private void Reset()
        {
            this.GetComponentForced(ref _inputReceiver);
        }

        private void OnEnable()
        {
            // These subscriptions mirror OnDisable one to one, so enabling and disabling
            // repeatedly does not stack handlers.
            _inputReceiver.OnPointerDownEvent += GameEditorInputReceiver_HandlePointerDown;
            _inputReceiver.OnPointerUpEvent += GameEditorInputReceiver_HandlePointerUp;
            _inputReceiver.OnHoldEvent += GameEditorInputReceiver_HandleHold;
            _inputReceiver.OnClickEvent += GameEditorInputReceiver_HandleClick;
        }

        private void OnDisable()
        {
            _inputReceiver.OnPointerDownEvent -= GameEditorInputReceiver_HandlePointerDown;
            _inputReceiver.OnPointerUpEvent -= GameEditorInputReceiver_HandlePointerUp;
            _inputReceiver.OnHoldEvent -= GameEditorInputReceiver_HandleHold;
            _inputReceiver.OnClickEvent -= GameEditorInputReceiver_HandleClick;
        }

        public void Initialize(IGameEditorInputListener controller)
        {
            _controller = controller;
        }

        private void GameEditorInputReceiver_HandlePointerDown(PointerEventData eventData)
        {
            _controller.NotifyPointerDown(eventData);
        }

        private void GameEditorInputReceiver_HandlePointerUp(PointerEventData eventData)
        {
            _controller.NotifyPointerUp(eventData);
        }

        private void GameEditorInputReceiver_HandleHold(PointerEventData eventData)
        {
            _controller.NotifyHold(eventData);
        }

        private void GameEditorInputReceiver_HandleClick(PointerEventData eventData)
        {
            _controller.NotifyPointerClick(eventData);
        }
    }
}
