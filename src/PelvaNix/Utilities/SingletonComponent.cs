/*
 * Keeps one instance of T in the static Instance. Awake registers the first T it sees and runs
 * AwakeInit once; subclasses override AwakeInit because Awake is private. A T on a GameObject
 * holding more than one T goes to HandleMultipleInstances, as does any T other than the registered
 * one.
 */
using UnityEngine;

namespace PelvaNix.Utilities
{
    public abstract class SingletonComponent<T> : MonoBehaviour where T : SingletonComponent<T>
    {
        public static T Instance;

        private bool _initComplete;

        private void Awake()
        {
            if (EnforceSingleton() && !_initComplete)
            {
                AwakeInit();
                _initComplete = true;
            }
        }

        protected virtual void AwakeInit()
        {

        }

        private bool EnforceSingleton()
        {
            var components = GetComponents<T>();

            // Check for multiple instances of this component.
            if (components.Length > 1)
            {
                HandleMultipleInstances();
                return false;
            }

            // GetComponents includes this component, so the array has at least one element.
            T component = components[0];

            if (Instance == null)
            {
                Instance = component;
            }
            else
            {
                if (Instance.GetInstanceID().Equals(component.GetInstanceID()))
                {
                    return true;
                }
                HandleMultipleInstances();
                return false;
            }

            return true;
        }

        protected virtual void HandleMultipleInstances()
        {
            // Removes only this component, not its GameObject.
            Destroy(this);
            Debug.LogWarning($"<color=orange>Instance of \"{typeof(T)}\" already exists.</color>");
        }
    }
}
