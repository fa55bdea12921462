using UnityEngine;
using System;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.DataStructures
{
    // A bounding box capable of describing the bounds of any asset
    [Serializable]
    public struct AssetBounds
    {
        public IntPoint2D min; // Minimum corner (Bottom left in 2D)
        public IntPoint2D max; // Maximum corner (Top right in 2D)

        /// <summary>
        /// Width counts columns inclusively from min.x, but height runs from row 0 to max.y, not
        /// from min.y; values are cut to two decimals.
        /// </summary>
        public Vector2 GetSize(float pixelsPerUnit = 0.07692308f)
        {
            Vector2 size = new Vector2((max.x - min.x + 1) * pixelsPerUnit, (max.y + 1) * pixelsPerUnit);
            // Truncation, not rounding: 0.4999 becomes 0.49.
            size.x = (int)(size.x * 100f) * 0.01f;
            size.y = (int)(size.y * 100f) * 0.01f;
            return size;
        }

        public Vector2 GetSize(float xScale, float yScale, float pixelsPerUnit = 0.07692308f) // In unity units, with an option scale and pixel density factor
        {
            Vector2 size = new Vector2((max.x - min.x + 1) * pixelsPerUnit * xScale, (max.y + 1) * pixelsPerUnit * yScale);
            size.x = (int)(size.x * 100f) * 0.01f;
            size.y = (int)(size.y * 100f) * 0.01f;
            return size;
        }

        /// <summary>
        /// The constant 6.5 is the centre of columns 0 to 12; bounds centred there give zero
        /// offset.
        /// </summary>
        public float GetHorizontalOffset(float pixelsPerUnit = 0.07692308f)
        {
            // The offset to align it with decorations/characters
            return ((max.x + min.x + 1) * 0.5f - 6.5f) * -pixelsPerUnit;
        }

        /// <summary>
        /// Adding 1 uses the centre of the cells, so min = max = 0 gives half a pixel in units.
        /// </summary>
        public Vector3 GetCenterInEntitySpace(Transform entityTransform, float zOffset = 0f, float pixelsPerUnit = 0.07692308f)
        {
            Vector3 localPos = entityTransform.localPosition;

            return new Vector3(
                localPos.x - 0.5f + (max.x + min.x + 1) * 0.5f * pixelsPerUnit, // Assumes the center of one cube is at x = 0
                localPos.y - 0.5f + (max.y + min.y + 1) * 0.5f * pixelsPerUnit, // Assumes the bottom of one cube is at y = 0
                localPos.z + zOffset);
        }
            

        // Displayable contents
        public override string ToString()
        {
            return string.Format("{0}: Min - {1}, Max - {2}", nameof(AssetBounds), min, max);
        }
    }
}
