using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PelvaNix.Utilities.UI
{
    /// <summary>
    /// Blocks UI input while any requester holds a block: each object registers once (registering
    /// again adds nothing) and input comes back when the last block is unregistered. The current
    /// EventSystem is switched off while blocked. The manager makes itself on first use and lives
    /// across scenes.
    /// </summary>
    public sealed class InputBlockingManager : MonoBehaviour
    {
        private static InputBlockingManager _instance;

        public static InputBlockingManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var managerObject = new GameObject(nameof(InputBlockingManager));
                    DontDestroyOnLoad(managerObject);
                    _instance = managerObject.AddComponent<InputBlockingManager>();
                }
                return _instance;
            }
        }

        private readonly HashSet<object> _blocks = new HashSet<object>();
        private EventSystem _blockedEventSystem;

        public bool IsBlocking => _blocks.Count > 0;

        public void RegisterBlock(object requester)
        {
            if (_blocks.Add(requester))
                RefreshBlocking();
        }

        public void UnregisterBlock(object requester)
        {
            if (_blocks.Remove(requester))
                RefreshBlocking();
        }

        public void UnregisterAll()
        {
            _blocks.Clear();
            RefreshBlocking();
        }

        /// <summary>
        /// Lifts every block at once, for a requester that must reach the screen whoever holds one.
        /// </summary>
        public void ManualUnBlockingOverride(object requester)
        {
            Debug.Log($"Input blocks lifted by {requester}.");
            UnregisterAll();
        }

        private void RefreshBlocking()
        {
            if (IsBlocking)
            {
                if (_blockedEventSystem == null && EventSystem.current != null)
                {
                    _blockedEventSystem = EventSystem.current;
                    _blockedEventSystem.enabled = false;
                }
            }
            else if (_blockedEventSystem != null)
            {
                _blockedEventSystem.enabled = true;
                _blockedEventSystem = null;
            }
        }
    }
}
