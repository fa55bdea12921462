/*
 * Places a UI element over a world position. The target camera projects the point to the screen,
 * the render camera maps it into the element's parent rectangle, and the result is written as the
 * anchored position. Initialize must run first, and it falls back to UIMainCamera when no render
 * camera is set.
 */
using UnityEngine;

namespace PelvaNix.Utilities.UI
{
    [System.Serializable]
    public sealed class UITargetFollower
    {
        private RectTransform _rectTransform;
        private RectTransform _rectParent;

        [SerializeField] private Camera _targetCamera;
        [SerializeField] private Camera _renderCamera;

        public void Initialize(RectTransform rectTransform)
        {
            _rectTransform = rectTransform;
            _rectParent = rectTransform.parent as RectTransform;

            if (_renderCamera == null)
                _renderCamera = UIMainCamera.Instance;
        }

        public void UpdatePosition(Vector3 targetWorldPosition)
        {
            Vector2 screenPoint = _targetCamera.WorldToScreenPoint(targetWorldPosition);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectParent, screenPoint, _renderCamera, out Vector2 localPoint);
            // The local point is measured from the parent's pivot, so the element lines up with
            // the target only when its anchors sit at that pivot.
            _rectTransform.anchoredPosition = localPoint;
        }
    }
}
