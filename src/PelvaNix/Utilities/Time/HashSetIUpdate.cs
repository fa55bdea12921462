/*
 * Asset type holding a set of update listeners, created from the asset menu.
 */
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Utilities.Time
{
    [CreateAssetMenu(menuName = "PelvaNix/Collections/HashSetIUpdate")]
    public class HashSetIUpdate : HashSetReference<IUpdate>
    {

    }
}
