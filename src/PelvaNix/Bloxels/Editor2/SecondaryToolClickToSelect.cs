/*
 * Turns a click on a selectable secondary tool into a selection notification for its controller,
 * passing itself so the controller can read Type. Initialize must run before the first click.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class SecondaryToolClickToSelect
        : MonoBehaviour,
          ISecondaryTool<ISecondaryToolClickToSelectListener>,
          IPointerClickHandler
    {
        [SerializeField] SecondaryTool.SelectType _type = default;

        ISecondaryToolClickToSelectListener _controller;
 
        public SecondaryTool.SelectType Type => _type;

        public void Initialize(ISecondaryToolClickToSelectListener controller)
        {
            _controller = controller;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // eventData is ignored here, which lets SecondaryToolContainer.Select call this with
            // null.
            _controller.NotifySecondaryToolSelected(this);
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
