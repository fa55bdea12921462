using UnityEngine;

namespace PelvaNix.Utilities.Input
{
    /// <summary>
    /// The shared state of a four-way directional input, written by its input source and read by
    /// the entity it drives.
    /// </summary>
    [CreateAssetMenu(menuName = "PelvaNix/Input/Directional Input")]
    public sealed class DirectionalInput : ScriptableObject
    {
        public bool left;
        public bool right;
        public bool up;
        public bool down;
    }
}
