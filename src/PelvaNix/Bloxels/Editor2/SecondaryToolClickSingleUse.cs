/*
 * Turns a click on a one-shot secondary tool into a notification to its controller, passing itself
 * so the controller can read Type. The controller must be set with Initialize before the first
 * click.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class SecondaryToolClickSingleUse
        : MonoBehaviour,
          ISecondaryTool<ISecondaryTooClickSingleUseListener>,
          IPointerClickHandler
    {
        [SerializeField] SecondaryTool.SingleUseType _type = default;

        ISecondaryTooClickSingleUseListener _controller;
 
        public SecondaryTool.SingleUseType Type => _type;

        public void Initialize(ISecondaryTooClickSingleUseListener controller)
        {
            _controller = controller;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The event data is not used, so the notification depends only on which tool was
            // clicked.
            _controller.NotifySecondaryToolClickSingleUse(this);
        }

        public void HandleUse()
        {
            TODO.Log("implement vfx etc when single use tool is used (handle use should be called from controller)");
        }        
    }
}
