/*
 * Keeps a tiled grid display following the camera. While enabled, the component sits in a shared
 * update group, and each ManagedUpdate passes the camera's current position to the
 * TiledCameraChaser.
 */
using PelvaNix.Utilities.Time;
using UnityEngine;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.Editor2
{
    [RequireComponent(typeof(Camera))]
    public sealed class GameEditorTileCamera : MonoBehaviour, IUpdate
    {
        #region SERIALZED

        [SerializeField] private TiledCameraChaser _gridDisplay = default;
        /// <summary>
        /// Hidden in the inspector and filled by Reset from the Camera that RequireComponent
        /// guarantees.
        /// </summary>
        [SerializeField, HideInInspector] private Camera _camera = default;
        [SerializeField] private HashSetIUpdate _updateGroup = default;

        #endregion

        #region LIFECYCLE METHODS

        public HashSetIUpdate UpdateGroup { get { return _updateGroup; } }

        private void Reset()
        {
            this.GetComponentForced(ref _camera);
        }

        private void OnEnable()
        {
            // Membership follows the enabled state, so a disabled camera gets no managed updates
            // from this group.
            _updateGroup.Values.Add(this);
        }

        private void OnDisable()
        {
            _updateGroup.Values.Remove(this);
        }

        #endregion

        #region IUPDATE METHODS

        public void ManagedUpdate()
        {
            // update the position in the camera grid as the camera moves
            _gridDisplay.UpdatePosition(_camera.transform.position);
        }
        #endregion
    }
}
