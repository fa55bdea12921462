/*
 * Scrolls a text label sideways without end. Start measures one copy plus a tab and doubles the
 * text. Update slides the rect left and wraps back every copy width, so the second copy takes the
 * place of the first.
 */
using UnityEngine;
using TMPro;

namespace PelvaNix.UI
{
    public class ScrollingText : MonoBehaviour
    {
        [SerializeField] private RectTransform _parentContainer;
        [SerializeField] private RectTransform _rectTransform;
        [SerializeField] private TextMeshProUGUI _uiText;
        [SerializeField] private float _scrollSpeed = 10f;

        private float _width;
        private Vector2 _startPosition;
        private float _scrollPosition;

        void Start()
        {
            _width = _uiText.GetPreferredValues(_uiText.text + "\t").x;
            _startPosition = _rectTransform.anchoredPosition;
            string doubledText = _uiText.text + "\t" + _uiText.text;
            _uiText.SetText(doubledText, true);
        }

        void Update()
        {
            _rectTransform.anchoredPosition = new Vector2(-_scrollPosition % _width, _startPosition.y);
            // Speed is scaled by 20, so the default 10 moves 200 units per second. With width 150
            // and position 400, x is -400 % 150 = -100.
            _scrollPosition += _scrollSpeed * 20f * Time.deltaTime;
        }
    }
}
