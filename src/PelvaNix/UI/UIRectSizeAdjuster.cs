using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.UI
{
    /// <summary>
    /// Sizes its RectTransform's height to hold its layout children stacked from the top: top
    /// padding, each active child's height with spacing between, then bottom padding. Children
    /// register themselves (UILayoutChild); the height is worked out again every frame.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class UIRectSizeAdjuster : MonoBehaviour
    {
        public List<UILayoutChild> children = new List<UILayoutChild>();

        public float topPadding;
        public float bottomPadding;
        public float spacing;

        public void SetSizing(float topPadding, float bottomPadding, float spacing)
        {
            this.topPadding = topPadding;
            this.bottomPadding = bottomPadding;
            this.spacing = spacing;
            Adjust();
        }

        private void LateUpdate()
        {
            Adjust();
        }

        public void Adjust()
        {
            float height = topPadding + bottomPadding;
            int counted = 0;
            foreach (UILayoutChild child in children)
            {
                if (child == null || !child.gameObject.activeSelf)
                    continue;
                height += child.size.y;
                counted++;
            }
            if (counted > 1)
                height += spacing * (counted - 1);

            var rect = (RectTransform)transform;
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
        }
    }
}
