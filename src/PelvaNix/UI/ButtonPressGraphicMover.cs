/*
 * Shifts a set of UI graphics by a fixed vertical offset while the pointer is held on this object,
 * and puts them back on release or exit. Resting positions are captured in OnEnable, so the offset
 * is always applied from those snapshots and never accumulates. _pressed turns the restore into a
 * no-op when no press is active.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PelvaNix.Utilities.Variables;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Tweening;

namespace PelvaNix.UI
{
    /// <summary>
    /// Moves one or more graphics vertically when this gameobject is pressed
    /// </summary>
    public class ButtonPressGraphicMover : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        [SerializeField]
        private Graphic[] _graphics;

        [SerializeField]
        private FloatReference _graphicTranslationDistance = new FloatReference(-7.2f);

        private Vector2[] _originalPositions;
        private bool _pressed;

        void OnEnable()
        {
            // Indexes match _graphics, so each graphic is paired with its own snapshot.
            _originalPositions = new Vector2[_graphics.Length];
            for (int i = 0; i < _graphics.Length; i++)
            {
                _originalPositions[i] = _graphics[i].rectTransform.anchoredPosition;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            TranslateGraphics();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            ReturnToOriginalPositions();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            ReturnToOriginalPositions();
        }

        public void TranslateGraphics()
        {
            _pressed = true;
            for (int i = 0; i < _graphics.Length; i++)
            {
                Graphic graphic = _graphics[i];
                Vector2 pos = _originalPositions[i];
                // Example: a captured y of 20 becomes 12.8, and repeated presses still give 12.8
                // because the base is the snapshot.
                graphic.rectTransform.anchoredPosition = new Vector2(pos.x, pos.y + _graphicTranslationDistance);
            }
        }

        public void ReturnToOriginalPositions()
        {
            // Keeps an exit that follows an already handled pointer up from rewriting positions.
            if (!_pressed) return;

            _pressed = false;
            for (int i = 0; i < _graphics.Length; i++)
            {
                Graphic graphic = _graphics[i];
                Vector2 pos = _originalPositions[i];
                graphic.rectTransform.anchoredPosition = new Vector2(pos.x, pos.y);
            }
        }
    }
}
