/*
 * Routes adjustment actions from its serialized buttons to a tool listener, turning each action
 * type into the matching listener call. Initialize stores the listener and hands this controller
 * to every button in the array, so it must run before any button is clicked. A button left out of
 * the array never gets a listener.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools.AdjustmentTools {
    public sealed class AdjustmentToolController : MonoBehaviour, IAdjustmentActionListener {

        [SerializeField] 
        private AdjustmentActionButton[] _buttons;

        private IAdjustmentToolListener _controller;

        public void Initialize(IAdjustmentToolListener listener) {
            _controller = listener;
            
            // The order of the array does not matter, because each button reports its own type
            // rather than its position.
            foreach (var button in _buttons) {
                button.Initialize(this);
            }
        }

        /// <summary>
        /// Makes exactly one listener call per known action. A value outside the enum, such as one
        /// cast from an int, reaches default and is ignored.
        /// </summary>
        public void OnAdjustment(AdjustmentActionButton.Type type) {
            switch (type) {
                case AdjustmentActionButton.Type.Capture:
                    _controller.OnCapturePressed();
                    break;
                
                case AdjustmentActionButton.Type.Delete:
                    _controller.OnDeletePressed();
                    break;
                
                case AdjustmentActionButton.Type.Copy:
                    _controller.OnCopyPressed();
                    break;
                
                case AdjustmentActionButton.Type.Paste:
                    _controller.OnPastePressed();
                    break;
                
                case AdjustmentActionButton.Type.FlipX:
                    _controller.OnFlipHorizontalPressed();
                    break;
                
                case AdjustmentActionButton.Type.FlipY:
                    _controller.OnFlipVerticalPressed();
                    break;
                
                case AdjustmentActionButton.Type.Undo:
                    _controller.OnUndoPressed();
                    break;
                
                case AdjustmentActionButton.Type.Redo:
                    _controller.OnRedoPressed();
                    break;
                
                // The cases follow the enum by name, not by order: NudgeUp calls OnNudgeUpPressed,
                // NudgeRight calls OnNudgeRightPressed, and so on. Reordering the cases does not
                // change behaviour.
                case AdjustmentActionButton.Type.NudgeUp:
                    _controller.OnNudgeUpPressed();
                    break;
                
                case AdjustmentActionButton.Type.NudgeRight:
                    _controller.OnNudgeRightPressed(); 
                    break;
                
                case AdjustmentActionButton.Type.NudgeDown:
                    _controller.OnNudgeDownPressed();
                    break;
                
                case AdjustmentActionButton.Type.NudgeLeft:
                    _controller.OnNudgeLeftPressed();
                    break;
                
                default:
                    return;
            }
        }
    }
}
