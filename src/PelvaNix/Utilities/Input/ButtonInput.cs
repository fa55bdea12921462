using UnityEngine;

namespace PelvaNix.Utilities.Input
{
    /// <summary>
    /// The shared state of one button, written by its input source (touch, keyboard, AI) and read
    /// by whoever it drives. The per-frame flags are cleared by the source.
    /// </summary>
    [CreateAssetMenu(menuName = "PelvaNix/Input/Button Input")]
    public sealed class ButtonInput : ScriptableObject
    {
        public bool pressedThisFrame;
        public bool held;
        public bool releasedThisFrame;
    }
}
