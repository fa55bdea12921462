/*
 * Asset type holding a set of fixed-update listeners, created from the asset menu.
 */
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Utilities.Time
{
    [CreateAssetMenu(menuName = "PelvaNix/Collections/HashSetIFixedUpdate")]
    public class HashSetIFixedUpdate : HashSetReference<IFixedUpdate>
    {

    }
}
