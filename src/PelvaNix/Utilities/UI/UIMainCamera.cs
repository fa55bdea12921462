/*
 * Exposes the UI camera as a single instance. A second copy destroys its whole GameObject, and the
 * implicit conversion lets the instance be passed wherever a Camera is expected.
 */
using UnityEngine;

namespace PelvaNix.Utilities.UI
{
    public sealed class UIMainCamera : SingletonComponent<UIMainCamera>
    {
        [SerializeField] private Camera _camera;

        protected override void HandleMultipleInstances()
        {
            base.HandleMultipleInstances();
            Destroy(gameObject);
        }

        public static implicit operator Camera(UIMainCamera instance) => instance._camera;
    }
}
