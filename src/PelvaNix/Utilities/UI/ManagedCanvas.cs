using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Utilities.UI
{
    /// <summary>
    /// Switches a Canvas and its GraphicRaycaster with this component: enabling it shows the
    /// canvas and takes input, disabling it hides the canvas and stops input.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public sealed class ManagedCanvas : MonoBehaviour
    {
        [SerializeField] private Canvas _canvas;
        [SerializeField] private GraphicRaycaster _raycaster;

        public Canvas Canvas
        {
            get
            {
                if (_canvas == null)
                    _canvas = GetComponent<Canvas>();
                return _canvas;
            }
        }

        private GraphicRaycaster Raycaster
        {
            get
            {
                if (_raycaster == null)
                    _raycaster = GetComponent<GraphicRaycaster>();
                return _raycaster;
            }
        }

        private void OnEnable()
        {
            Canvas.enabled = true;
            if (Raycaster != null)
                Raycaster.enabled = true;
        }

        private void OnDisable()
        {
            Canvas.enabled = false;
            DisableRaycaster();
        }

        /// <summary>
        /// Stops input to the canvas while it stays shown.
        /// </summary>
        public void DisableRaycaster()
        {
            if (Raycaster != null)
                Raycaster.enabled = false;
        }
    }
}
