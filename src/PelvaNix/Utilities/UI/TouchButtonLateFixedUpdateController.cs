/*
 * Calls the sibling TouchButtonInputController's LateFixedUpdate on every FixedUpdate, which
 * clears its one-frame press and release flags at the physics rate.
 */
using PelvaNix.Utilities.UI;
using UnityEngine;

namespace PelvaNix.Utilities.UI
{
    public class TouchButtonLateFixedUpdateController : MonoBehaviour
    {
        private TouchButtonInputController _inputController;

        void Awake()
        {
            _inputController = GetComponent<TouchButtonInputController>();
        }

        void FixedUpdate()
        {
            _inputController.LateFixedUpdate();
        }
    }
}
