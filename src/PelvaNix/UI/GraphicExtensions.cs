/*
 * Changes only a Graphic's alpha by copying its color, setting a, and assigning the color back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.UI
{
    public static class GraphicExtensions
    {
        public static void SetAlpha(this Graphic graphic, float value)
        {
            Color color = graphic.color;
            color.a = value;
            graphic.color = color;
        }
    }
}
