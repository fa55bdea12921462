/*
 * Calls OnHold on the sibling InputReceiver every frame with the latest pointer event data while
 * notification is on. Enter, down and drag events store the event data and turn notification on.
 * Exit stores the data and turns notification off. In the editor the component disables itself
 * whenever the game is not playing.
 */
using UnityEngine;
using PelvaNix;
using UnityEngine.EventSystems;

namespace PelvaNix.UI
{
    public class HoldDetector : MonoBehaviour
    {
        public bool ShouldNotify { get; private set; }
        private InputReceiver _inputReceiver;
        private PointerEventData _currentEventData;

        private void OnValidate()
        {
            if (!Application.isPlaying)
            {
                enabled = false;
            }
        }

        private void Awake()
        {
            _inputReceiver = GetComponent<InputReceiver>();
            // Starts true, so Update calls OnHold from the first frame, passing a null
            // _currentEventData until a pointer event arrives.
            ShouldNotify = true;
        }

        private void OnEnable()
        {
			// Relies on the InputReceiver on this same object, fetched in Awake.
			_inputReceiver.OnPointerEnterEvent += HandleEnterEvent;
            _inputReceiver.OnPointerExitEvent += HandleExitEvent;
            _inputReceiver.OnPointerDownEvent += SetEventData;
            _inputReceiver.OnBeginDragEvent += SetEventData;
            _inputReceiver.OnDragEvent += SetEventData;
            _inputReceiver.OnEndDragEvent += SetEventData;
        }

        private void OnDisable()
        {
            _inputReceiver.OnPointerEnterEvent -= HandleEnterEvent;
            _inputReceiver.OnPointerExitEvent -= HandleExitEvent;
            _inputReceiver.OnPointerDownEvent -= SetEventData;
            _inputReceiver.OnBeginDragEvent -= SetEventData;
            _inputReceiver.OnDragEvent -= SetEventData;
            _inputReceiver.OnEndDragEvent -= SetEventData;
        }

        private void Update()
        {
            if (!ShouldNotify) return;

            _inputReceiver.OnHold(_currentEventData);
        }

        public void SetEventData(PointerEventData eventData) 
        {
            ShouldNotify = true;
            _currentEventData = eventData;
        }

        private void HandleEnterEvent(PointerEventData eventData)
        {
            _currentEventData = eventData;
            ShouldNotify = true;
        }

        private void HandleExitEvent(PointerEventData eventData)
        {
            _currentEventData = eventData;
            ShouldNotify = false;
        }
    }
}
