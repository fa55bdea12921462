using UnityEngine;
using UnityEngine.UI;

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
    }
}
