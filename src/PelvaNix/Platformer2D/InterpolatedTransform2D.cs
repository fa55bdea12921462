using UnityEngine;

namespace PelvaNix.Platformer2D
{
    /// <summary>
    /// Smooths what is drawn between physics steps: each step (through InterpolatedTransformUpdater2D)
    /// records where this object stands, and each frame places it between the last two recorded
    /// positions by the time elapsed since the last step. The object is put back at its own place
    /// before every step, so physics never sees the drawn position.
    /// </summary>
    public class InterpolatedTransform2D : MonoBehaviour
    {
        private Vector3 _restLocalPosition;
        private Vector2 _previousPosition;
        private Vector2 _latestPosition;
        private bool _interpolated;

        private void OnEnable()
        {
            _restLocalPosition = transform.localPosition;
            ForgetPreviousTransforms();
        }

        /// <summary>
        /// Drops the recorded steps, so a teleport is drawn at once instead of travelled.
        /// </summary>
        public void ForgetPreviousTransforms()
        {
            RestoreRestPosition();
            _previousPosition = _latestPosition = transform.position;
        }

        private void FixedUpdate()
        {
            RestoreRestPosition();
        }

        /// <summary>
        /// Called after the step's movement: the latest position becomes the previous one.
        /// </summary>
        public void LateFixedUpdate()
        {
            RestoreRestPosition();
            _previousPosition = _latestPosition;
            _latestPosition = transform.position;
        }

        private void Update()
        {
            float t = Time.fixedDeltaTime > 0f ? (Time.time - Time.fixedTime) / Time.fixedDeltaTime : 1f;
            Vector2 position = Vector2.Lerp(_previousPosition, _latestPosition, t);
            transform.position = new Vector3(position.x, position.y, transform.position.z);
            _interpolated = true;
        }

        private void RestoreRestPosition()
        {
            if (!_interpolated) return;
            transform.localPosition = _restLocalPosition;
            _interpolated = false;
        }
    }
}
