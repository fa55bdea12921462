/*
 * Captures a block together with the on-screen rectangle of its grid cell, so a config popup can
 * be placed over that cell. The constructor projects the cell through the block camera once, and
 * GetAnchoredPositionInRectangle later maps the rectangle's center into a UI container's local
 * space.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels.Editor2
{
    public readonly struct ConfigPopupTransitionData
    {
        public readonly Block block;
        public readonly Rect screenRect;

        public ConfigPopupTransitionData(Block block, IntPoint2D location, Camera blockCamera)
        {
            this.block = block;
            screenRect = GetScreenRectForLocation(location, blockCamera);
        }

        private static Rect GetScreenRectForLocation(IntPoint2D location, Camera blockCamera)
        {
            // Projects at the midpoint of the clip range, so for near 0.3 and far 1000 the depth
            // is 500.15, which lies inside the frustum.
            float depth = (blockCamera.nearClipPlane + blockCamera.farClipPlane) * 0.5f;
            Vector3 localPosition = location.ToLocalPosition(0f, 0f, depth);
            Vector3 worldMin = blockCamera.transform.parent.TransformPoint(localPosition);
            // The cell spans one world unit in x and y, so its opposite corner is offset by (1, 1,
            // 0).
            Vector3 worldMax = worldMin + new Vector3(1f, 1f, 0f);
            Vector2 screenMin = blockCamera.WorldToScreenPoint(worldMin);
            Vector2 screenMax = blockCamera.WorldToScreenPoint(worldMax);
            return new Rect(screenMin.x, screenMin.y, screenMax.x - screenMin.x, screenMax.y - screenMin.y);
        }

        public Vector2 GetAnchoredPositionInRectangle(RectTransform container, Camera camera)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(container, screenRect.center, camera, out Vector2 anchoredPosition);
            return anchoredPosition;
        }
    }
}
