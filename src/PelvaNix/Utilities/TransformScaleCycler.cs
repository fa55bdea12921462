/*
 * Writes each cycled Vector3 into the target Transform's local scale, either directly or blended
 * from the current value toward the next.
 */
using UnityEngine;

namespace PelvaNix.Utilities
{
    public sealed class TransformScaleCycler : ComponentPropertyCycler<Transform, Vector3>
    {
        protected override void InterpolateValues()
        {
            target.localScale = Vector3.Lerp(CurrentValue, NextValue, StepProgress);
        }

        protected override void SetProperty(Vector3 value)
        {
            target.localScale = value;
        }
    }
}
