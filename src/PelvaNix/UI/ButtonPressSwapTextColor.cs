/*
 * Sets a TextMeshPro label to an active color while the pointer is pressed on this object, and to
 * the inactive color on release or exit. _pressed stops a release after an exit from reapplying
 * the color. The inactive color is written only after a press, so before that the label shows
 * whatever color the scene gave it.
 */
using PelvaNix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PelvaNix.UI
{
    public class ButtonPressSwapTextColor : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        [SerializeField]
        private TextMeshProUGUI _textComponent;
        [SerializeField]
        private Color _activeColor;
        [SerializeField]
        private Color _inactiveColor;

        private bool _pressed;

        public void OnPointerDown(PointerEventData eventData)
        {
            TranslateGraphic();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            ReturnToOriginal();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            ReturnToOriginal();
        }

        public void TranslateGraphic()
        {
            _pressed = true;
            _textComponent.color = _activeColor;
        }

        public void ReturnToOriginal()
        {
            if (!_pressed) return;

            _pressed = false;
            _textComponent.color = _inactiveColor;
        }
    }
}
