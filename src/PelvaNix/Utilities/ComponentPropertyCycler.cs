/*
 * On an editor Reset, passes the cycled target field to GetComponentForced by reference.
 */
using UnityEngine;

namespace PelvaNix.Utilities
{
    public abstract class ComponentPropertyCycler<T, TProperty> : PropertyCycler<T, TProperty> where T : Component
    {
        private void Reset()
        {
            this.GetComponentForced(ref target);
        }
    }
}
