using DG.Tweening;
using UnityEngine;

namespace PelvaNix.Utilities.UI
{
    /// <summary>
    /// Two sides that share a width through their anchors: the left side's right anchor and the
    /// right side's left anchor sit on one divider. Expanding a side tweens the divider so that
    /// side takes the room it is given.
    /// </summary>
    public sealed class AnchorAccordionHorizontal : MonoBehaviour
    {
        [SerializeField] private RectTransform _leftSide;
        [SerializeField] private RectTransform _rightSide;

        [Tooltip("Divider position (0..1) while the left side is expanded.")]
        [SerializeField] private float _leftExpandedDivider = 1f;
        [Tooltip("Divider position (0..1) while the right side is expanded.")]
        [SerializeField] private float _rightExpandedDivider;
        [SerializeField] private Ease _ease = Ease.OutQuad;

        private Tweener _dividerTween;

        public void ExpandLeftSide(float transitionDuration) => MoveDivider(_leftExpandedDivider, transitionDuration);

        public void ExpandRightSide(float transitionDuration) => MoveDivider(_rightExpandedDivider, transitionDuration);

        private void MoveDivider(float divider, float transitionDuration)
        {
            _dividerTween?.Kill();
            _dividerTween = DOTween.To(() => _leftSide.anchorMax.x, SetDivider, divider, transitionDuration).SetEase(_ease);
        }

        private void SetDivider(float divider)
        {
            _leftSide.anchorMax = new Vector2(divider, _leftSide.anchorMax.y);
            _rightSide.anchorMin = new Vector2(divider, _rightSide.anchorMin.y);
        }
    }
}
