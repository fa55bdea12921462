/*
 * One editor tool button that turns pointer events into calls on its controller, depending on its
 * interaction type. ClickToSelect reports clicks so the controller can make it the current tool.
 * ClickSingleUse lights up while pressed and reports each click as one action. ActiveWhileHolding
 * reports the press, and the release comes from pointer up, the end of a drag or the pointer
 * leaving. Activate and DeActivate recolour the icon and the optional label, and Initialize must
 * supply the controller before pointer events arrive.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class AdjustmentTool : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
                                         IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public AdjustmentTool.InteractionType InteractionMode => _interactionType;
        public bool IsActive => _isActive;

        [SerializeField] private AdjustmentTool.InteractionType _interactionType;

        /// <summary>
        /// The controller files tools under this value, one tool per Type.
        /// </summary>
        public AdjustmentTool.Type type;

        /// <summary>
        /// Optional. Set in Awake only when a child text component exists.
        /// </summary>
        private TextMeshProUGUI _label;
        private bool _isActive;
        [SerializeField] private Image _iconImage;
        [SerializeField] private Color32 _activeColor;
        [SerializeField] private Color32 _inActiveColor;
        private IAdjustmentToolsController _controller;
        /// <summary>
        /// Set on every pointer down and cleared only on the hold path of OnPointerUp.
        /// </summary>
        private bool _pressed;
        private bool _dragging;

        public void Initialize(IAdjustmentToolsController controller)
        {
            _controller = controller;
        }

        private void Awake()
        {
            if (GetComponentInChildren<TextMeshProUGUI>() != null)
            {
                this._label = GetComponentInChildren<TextMeshProUGUI>();
            }
        }

        public void Activate()
        {
            _isActive = true;
            if (_label != null)
            {
                _label.color = _activeColor;
            }

            _iconImage.color = _activeColor;
        }

        public void DeActivate()
        {
            _isActive = false;
            if (_label != null)
            {
                _label.color = _inActiveColor;
            }

            _iconImage.color = _inActiveColor;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _pressed = true;
            switch (_interactionType)
            {
                case InteractionType.ClickToSelect: break;
                // Single-use tools light up only while pressed. OnPointerUp dims them again.
                case InteractionType.ClickSingleUse:
                    if (_label != null)
                    {
                        _label.color = _activeColor;
                    }

                    _iconImage.color = _activeColor;
                    break;
                case InteractionType.ActiveWhileHolding:
                    // Hold tools become active at the moment of pressing.
                    _controller.OnInteractionPressAndHold(this);
                    break;
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _dragging = true;
        }

        public void OnDrag(PointerEventData eventData) { }

        public void OnEndDrag(PointerEventData eventData)
        {
            _dragging = false;
            // A finished drag releases a hold tool, because OnPointerUp skips the release while
            // dragging.
            if (_interactionType != InteractionType.ActiveWhileHolding)
            {
                return;
            }

            this._controller.OnInteractionRelease(this);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            switch (_interactionType)
            {
                case InteractionType.ClickSingleUse:

                    if (_label != null)
                    {
                        _label.color = _inActiveColor;
                    }

                    _iconImage.color = _inActiveColor;

                    break;
                default: break;
            }

            // Pointer up releases only a hold tool that was pressed and not dragged. OnEndDrag
            // handles the dragged case.
            if (_dragging || !_pressed || _interactionType != InteractionType.ActiveWhileHolding)
            {
                return;
            }

            _pressed = false;
            this._controller.OnInteractionRelease(this);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Hold tools ignore clicks. Their press and release arrive through the other handlers.
            switch (_interactionType)
            {
                case AdjustmentTool.InteractionType.ClickSingleUse:
                    _controller.OnInteractionClickSingleUse(this); break;
                case AdjustmentTool.InteractionType.ClickToSelect:
                    _controller.OnInteractionClickToSelect(this); break;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Leaving the button while a hold tool is pressed releases it. _pressed is not cleared
            // here, so a later pointer up can release it again.
            if (!_pressed)
            {
                return;
            }

            if (_interactionType != InteractionType.ActiveWhileHolding)
            {
                return;
            }

            this._controller.OnInteractionRelease(this);
        }

        /// <summary>
        /// Identifies what the tool does. The controller keys its lookup and the eraser check on
        /// it.
        /// </summary>
        public enum Type
        {
            Capture,
            Undo,
            Redo,
            Eraser,
            Copy,
            Paste,
            NudgeRight,
            NudgeDown,
            NudgeLeft,
            NudgeUp,
            FlipX,
            FlipY,
            Pencil,
            Fill,
            SnapToGrid,
            XRay,
            MoveTool,
            ConfigTool,
        }

        /// <summary>
        /// Chooses which pointer events a tool reacts to and which controller calls it makes.
        /// </summary>
        public enum InteractionType
        {
            ClickSingleUse,
            ClickToSelect,
            ActiveWhileHolding,
        }
    }
}
