/*
 * Passes a click on its UIInteractable to the listener as this button's Inspector-chosen action
 * type, so one component serves every adjustment button. Initialize must run before the first
 * click, because the handler calls the listener without a null check.
 */
using PelvaNix.UI;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools.AdjustmentTools {
    
    public class AdjustmentActionButton : MonoBehaviour {

        public enum Type {
            Capture,
            Undo,
            Redo,
            Copy,
            Paste,
            NudgeRight,
            NudgeDown,
            NudgeLeft,
            NudgeUp,
            FlipX,
            FlipY,
            Delete
        }

        [SerializeField] 
        private UIInteractable _interactable;

        [SerializeField]
        private Type _type;

        private IAdjustmentActionListener _controller;

        public void Initialize(IAdjustmentActionListener listener) {
            _controller = listener;
        }

        /// <summary>
        /// Subscribing only while enabled means a disabled button raises no actions.
        /// </summary>
        private void OnEnable() {
            _interactable.OnClick += HandlePointerClick;
        }

        private void OnDisable() {
            _interactable.OnClick -= HandlePointerClick;
        }

        private void HandlePointerClick() {
            _controller.OnAdjustment(_type);
        }
    }
}
