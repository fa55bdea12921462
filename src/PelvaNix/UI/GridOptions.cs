/*
 * Serializable bundle of the settings a GridLayoutGroup takes: cell size, padding, spacing, and
 * the constraint type with its count. The constructor only copies its arguments. Padding is a
 * RectOffset reference, so copies of the struct share it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.UI
{
    [System.Serializable]
    public struct GridOptions
    {
        public Vector2 cellSize;
        public RectOffset padding;
        public Vector2 spacing;
        public int constraintCount;
        public GridLayoutGroup.Constraint constraintType;

        public GridOptions(Vector2 cellSize, RectOffset padding, Vector2 spacing, int constraintCount, GridLayoutGroup.Constraint constraintType)
        {
            this.cellSize = cellSize;
            this.padding = padding;
            this.spacing = spacing;
            this.constraintCount = constraintCount;
            this.constraintType = constraintType;
        }
    }
}
