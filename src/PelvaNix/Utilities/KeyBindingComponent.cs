/*
 * Each frame, invokes the action last given to Init if its key went down that frame; nothing fires
 * until Init receives a non-null action.
 */
using UnityEngine;

namespace PelvaNix.Utilities
{
    public class KeyBindingComponent : MonoBehaviour
    {
        [SerializeField] private KeyCode _key;

        private System.Action _action;

        private void Update()
        {
            if (_action == null) return;

            if (UnityEngine.Input.GetKeyDown(_key))
            {
                _action.Invoke();
            }
        }

        public void Init(System.Action action)
        {
            _action = action;
        }
    }
}
