using UnityEngine;
using UnityEngine.UI;
using PelvaNix.UI;

namespace PelvaNix.Utilities
{
    public static class RectUtilities
    {
        /// <summary>
        /// Sets the grid's height to hold itemCount cells (by default its active children): the
        /// rows its column count gives (the fixed column count, else as many cells as fit the
        /// width), with spacing between rows and the vertical padding.
        /// </summary>
        public static void AdjustHeight(this GridLayoutGroup grid, int itemCount = -1)
        {
            var rect = (RectTransform)grid.transform;

            if (itemCount < 0)
            {
                itemCount = 0;
                foreach (Transform child in rect)
                {
                    if (child.gameObject.activeSelf)
                        itemCount++;
                }
            }

            int columns;
            if (grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                columns = grid.constraintCount;
            }
            else
            {
                float innerWidth = rect.rect.width - grid.padding.left - grid.padding.right;
                columns = Mathf.FloorToInt((innerWidth + grid.spacing.x) / (grid.cellSize.x + grid.spacing.x));
            }
            columns = Mathf.Max(1, columns);

            int rows = Mathf.CeilToInt(itemCount / (float)columns);
            float height = grid.padding.top + grid.padding.bottom + rows * grid.cellSize.y + Mathf.Max(0, rows - 1) * grid.spacing.y;
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
        }

        /// <summary>
        /// The widest cell that lets columnCount cells and the spacing between them fit the grid's
        /// width inside its horizontal padding.
        /// </summary>
        public static float GetMaxCellWidthForConstraint(this GridLayoutGroup grid, int columnCount)
        {
            var rect = ((RectTransform)grid.transform).rect;
            float innerWidth = rect.width - grid.padding.left - grid.padding.right;
            return (innerWidth - Mathf.Max(0, columnCount - 1) * grid.spacing.x) / Mathf.Max(1, columnCount);
        }

        /// <summary>
        /// The row of the grid (counted from its top, rows of columnCount children) that the screen
        /// height screenY falls in, seen through camera; false when it is above or below the rows.
        /// </summary>
        public static bool ScreenPointToRowIndex(this GridLayoutGroup grid, Camera camera, float screenY, int columnCount, out int rowIndex)
        {
            var rectTransform = (RectTransform)grid.transform;
            Rect screenRect = rectTransform.RectTransformToScreenRect(camera);
            float localHeight = rectTransform.rect.height;
            float scale = localHeight > 0 ? screenRect.height / localHeight : 1f;
            float offsetFromTop = (screenRect.yMax - screenY) / scale - grid.padding.top;
            rowIndex = Mathf.FloorToInt(offsetFromTop / (grid.cellSize.y + grid.spacing.y));
            int rows = Mathf.CeilToInt(rectTransform.childCount / (float)Mathf.Max(1, columnCount));
            return offsetFromTop >= 0 && rowIndex < rows;
        }
    }
}
