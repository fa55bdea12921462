/*
 * Reports press and release of a hold-type secondary tool to its controller. A pointer leaving the
 * tool counts as a release, and the _pressed flag makes sure each press sends at most one release
 * notification, whichever of up or exit arrives first. Initialize must supply the controller
 * before any pointer event.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class SecondaryToolActiveHold
        : MonoBehaviour,
          ISecondaryTool<ISecondaryToolActiveHoldListener>,
          IPointerDownHandler,
          IPointerUpHandler,
          IPointerExitHandler
    {
        [SerializeField] SecondaryTool.ActiveHoldType _type = default;

        ISecondaryToolActiveHoldListener _controller;
 
        /// <summary>
        /// True between a pointer down and the first following up or exit.
        /// </summary>
        bool _pressed;

        public SecondaryTool.ActiveHoldType Type => _type;

        public void Initialize(ISecondaryToolActiveHoldListener controller)
        {
            _controller = controller;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Set on every down, even one that arrives while already pressed, so each down
            // notifies again.
            _pressed = true;

            _controller
                .NotifySecondaryToolPointerDown(this);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Without this guard an exit after an up, or an exit with no prior press, would send a
            // second release.
            if(!_pressed)
            {
                return;
            }

            _pressed = false;

            _controller
                .NotifySecondaryToolPointerUp(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Dragging off the tool ends the hold the same way lifting the pointer does.
            OnPointerUp(eventData);
        }

        public void SetDisplayActive()
        {
            TODO.Log("implement display activation"); 
        }
        
        public void SetDisplayInactive()
        {
            TODO.Log("implement display deactivation");
        }        
    }
}
