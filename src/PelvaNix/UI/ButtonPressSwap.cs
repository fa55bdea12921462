/*
 * Swaps an Image to a pressed sprite on pointer down and back to the inactive sprite on pointer up
 * or exit. IsPressed tracks the press, so a release that comes after an exit does not reassign the
 * sprite. The virtual handlers let subclasses wrap extra behaviour around the swap.
 */
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PelvaNix.UI
{
    public class ButtonPressSwap : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        [SerializeField]
        private Image _image;
        [SerializeField]
        private Sprite _inactiveSprite;
        [SerializeField]
        private Sprite _pressedSprite;

        public bool IsPressed { get; private set; }

        /// <summary>
        /// Only stores the sprites; the image keeps its current sprite until the next press or
        /// release.
        /// </summary>
        public void SetSprites(Sprite inActiveSprite, Sprite pressedSprite)
        {
            _inactiveSprite = inActiveSprite;
            _pressedSprite = pressedSprite;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            EnablePressedSprite();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            ReturnToOriginalSprite();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            ReturnToOriginalSprite();
        }

        public virtual void EnablePressedSprite()
        {
            IsPressed = true;
            _image.sprite = _pressedSprite;
        }

        public virtual void ReturnToOriginalSprite()
        {
            if (!IsPressed) return;

            IsPressed = false;
            _image.sprite = _inactiveSprite;
        }
    }
}
