/*
 * Acts as a clickable eraser toggle in a UI: a click only reports the requested new state to the
 * listener given in Initialize, which must run first. The visual state changes only through
 * Activate and DeActivate, which swap the sprite, shift the target rect and set IsActive.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PelvaNix.Bloxels.Editor2
{
    public class GameEditorEraserTool : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        Image _image;

        [SerializeField]
        Sprite _inactiveSprite;

        [SerializeField]
        Sprite _pressedSprite;

        [SerializeField]
        RectTransform _targetRect;

        /// <summary>
        /// Added by Activate and subtracted by DeActivate, so the rect returns to its start only if
        /// those calls alternate; two Activate calls move it twice the delta.
        /// </summary>
        [SerializeField]
        Vector2 _anchoredPositionDelta;

        #region state
        public bool IsActive { get; private set; }
        #endregion

        IGameEraserToolListener _controller;

        #region init
        public void Initialize(IGameEraserToolListener listener)
        {
            _controller = listener;
        }
        #endregion

        #region methods
        public void Activate()
        {
            _image.sprite = _pressedSprite;
            _targetRect.anchoredPosition += _anchoredPositionDelta;
            IsActive = true;
        }

        public void DeActivate()
        {
            _image.sprite = _inactiveSprite;
            _targetRect.anchoredPosition -= _anchoredPositionDelta;
            IsActive = false;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }
        #endregion

        #region EventSystems
        /// <summary>
        /// Passes the opposite of IsActive without changing it.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            _controller.NotifyEraserToggle(!IsActive);
        }
        #endregion
    }
}
