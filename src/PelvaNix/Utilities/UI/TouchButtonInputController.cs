/*
 * Feeds a shared ButtonInput from two sources: pointer presses on this object and the named button
 * of Unity's legacy Input manager. Pointer events set the press, hold and release flags directly.
 * The component registers itself in the update group while enabled, and ManagedUpdate merges in
 * the Input manager state. The sibling TouchButtonLateFixedUpdateController clears the one-frame
 * flags each FixedUpdate.
 */
using PelvaNix.Utilities.Input;
using UnityEngine;
using UnityEngine.EventSystems;
using PelvaNix.Utilities.Time;

namespace PelvaNix.Utilities.UI
{
    [RequireComponent(typeof(TouchButtonLateFixedUpdateController))]
    public class TouchButtonInputController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IUpdate
    {
        [Header("Dependencies")]
        [SerializeField] private ButtonInput _button;
        [SerializeField] private HashSetIUpdate _updateGroup;

        [Space]
        [SerializeField] private string _buttonName;

        private bool _held;

        public HashSetIUpdate UpdateGroup { get => _updateGroup; }

        public void ManagedUpdate()
        {
            // The OR-assignment keeps a press or release already set by a pointer event until it
            // is cleared. The held flag is rebuilt on each update from the pointer state or the
            // held Input button.
            _button.pressedThisFrame |= UnityEngine.Input.GetButtonDown(_buttonName);
            _button.held = _held || UnityEngine.Input.GetButton(_buttonName);
            _button.releasedThisFrame |= UnityEngine.Input.GetButtonUp(_buttonName);
        }
        void OnEnable()
        {
            _updateGroup.Values.Add(this);
        }

        void OnDisable()
        {
            _updateGroup.Values.Remove(this);
            Clear();
        }

        public void LateFixedUpdate()
        {
            _button.pressedThisFrame = false;
            _button.releasedThisFrame = false;
        }

        /// <summary>
        /// Does nothing outside play mode. Otherwise it drops every flag, so disabling during a
        /// press leaves no held state behind.
        /// </summary>
        public void Clear()
        {
            if (!Application.isPlaying)
                return;

            _button.pressedThisFrame = false;
            _button.releasedThisFrame = false;
            _button.held = false;
            _held = false;
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            _button.pressedThisFrame = true;
            _button.held = true;

            _held = true;
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            _button.releasedThisFrame = true;
            _button.held = false;

            _held = false;
        }
    }
}
