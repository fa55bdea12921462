using UnityEngine;
using UnityEngine.EventSystems;

namespace PelvaNix.Utilities.UI
{
    /// <summary>
    /// One choice of a RadioButtonController group. The controller assigns its index and calls
    /// Initialize; a click asks the controller to select this choice. Subclasses show the selected,
    /// deselected and disabled looks.
    /// </summary>
    public abstract class RadioButton : MonoBehaviour, IPointerClickHandler
    {
        private RadioButtonController _controller;
        private int _index = -1;

        public int Index => _index;

        /// <summary>
        /// Called once by the controller, before any select or deselect.
        /// </summary>
        public abstract void Initialize();

        protected abstract void HandleSelect();
        protected abstract void HandleDeselect();

        public abstract void EnableRadioButton();
        public abstract void DisableRadioButton();

        internal void SetController(RadioButtonController controller, int index)
        {
            _controller = controller;
            _index = index;
        }

        internal void Select() => HandleSelect();
        internal void Deselect() => HandleDeselect();

        /// <summary>
        /// Selects this choice through the controller, which raises its choice event.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (_controller != null)
                _controller.HandleButtonClicked(this);
        }
    }
}
