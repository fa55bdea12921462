/*
 * Extends the press sprite swap for an image that a UISimpleSpriteAnimator also drives. The
 * animator is disabled before the pressed sprite is set, and it is re-enabled when the pointer is
 * released or leaves.
 */
using PelvaNix.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PelvaNix.UI
{
    [RequireComponent(typeof(UISimpleSpriteAnimator))]
    public class ButtonPressSwapAnimated : ButtonPressSwap
    {
        private UISimpleSpriteAnimator _animator;

        private void Awake()
        {
            _animator = GetComponent<UISimpleSpriteAnimator>();
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            _animator.enabled = false;
            base.OnPointerDown(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            _animator.enabled = true;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            _animator.enabled = true;
            base.OnPointerExit(eventData);
        }
    }
}
