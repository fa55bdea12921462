/*
 * Base component for objects whose reusable tweens are built in Initialize.
 */
using UnityEngine;

namespace PelvaNix.Utilities.Tweening
{
    public abstract class RecyclableTweenComponent<T> : MonoBehaviour where T : RecyclableTween
    {
        public abstract void Initialize();
    }
}
