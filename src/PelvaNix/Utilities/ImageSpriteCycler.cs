/*
 * Cycles sprites on a UI Image; SetProperty writes each non-null sprite to the image and leaves
 * the current one in place for null.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Utilities
{
    public sealed class ImageSpriteCycler : ComponentPropertyCycler<Image, Sprite>
    {
        protected override void InterpolateValues()
        {
            Debug.LogError("Not Implemented");
        }

        protected override void SetProperty(Sprite value)
        {
            if(value != null)
                target.sprite = value;
        }
    }
}
