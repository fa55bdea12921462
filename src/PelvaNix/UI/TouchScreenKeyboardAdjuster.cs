/*
 * Each frame, moves the target RectTransform to a fixed anchored position while the on-screen
 * keyboard is visible, and back to the position captured in Awake once it is hidden.
 */
using PelvaNix.Utilities;
using UnityEngine;

namespace PelvaNix.UI
{
    public class TouchScreenKeyboardAdjuster : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _transformToReposition;
        [SerializeField]
        private Vector2 _adjustedPosition;

        private Vector2 _initialPosition;

        private void Awake()
        {
            _initialPosition = _transformToReposition.anchoredPosition;
        }

        private void Update()
        {
            if (TouchScreenKeyboard.visible)
            {
                _transformToReposition.anchoredPosition = _adjustedPosition;
            }
            else
            {
                _transformToReposition.anchoredPosition = _initialPosition;
            }
        }
    }
}
