/*
 * Moves a camera so it follows a tracked transform with a dead-zone box. While the tracked point
 * stays inside a box centred on the camera, the camera holds still. Once the point leaves the box,
 * the camera eases toward it with SmoothDamp. The pointer handlers move the tracked transform, and
 * pointer-down also adds the mover to its update group so ManagedUpdate runs each frame.
 * ManagedUpdate does nothing until Initialize has supplied a camera provider, and after release it
 * removes itself through the update manager once the camera reaches its target.
 */
using System;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using UnityEngine;
using UnityEngine.Events;

namespace PelvaNix.Bloxels.Editor2
{
    public abstract class BoundingBoxMover : MonoBehaviour, IUpdate
    {
        [SerializeField]
        private float _smoothTime = 0.3f;
        /// <summary>
        /// Fraction of the box half-size beyond which the camera uses _camMoveHighSpeed. With a
        /// width of 15 and 1.5 here, the tracked point must be more than 7.5 × 1.5 = 11.25 units
        /// away on x.
        /// </summary>
        [SerializeField]
        private float _highSpeedThresholdPercentage;

        /// <summary>
        /// Maximum speed passed to SmoothDamp for normal moves; _camMoveHighSpeed replaces it when
        /// the tracked point is far outside the box.
        /// </summary>
        [SerializeField]
        private float _camMoveSpeed;

        [SerializeField]
        private float _camMoveHighSpeed;

        [SerializeField]
        private bool _useAspectRatio = true;

        /// <summary>
        /// Optional rectangle applied to the camera's local x and y after smoothing.
        /// </summary>
        [SerializeField]
        private Config config;

        [SerializeField]
        protected HashSetIUpdate updateGroup;

        [Serializable]
        public struct Bounds
        {
            public float xMin;
            public float xMax;
            public float yMin;
            public float yMax;
        }

        [Serializable]
        public struct Config
        {
            public bool clampCameraPosition;
            public Bounds clampBounds;
        }

        /// <summary>
        /// When set and the pointer is up, the camera keeps gliding until it is centred on the
        /// tracked point, even when that point is inside the box.
        /// </summary>
        [SerializeField]
        private bool _centerOnRelease;

        /// <summary>
        /// True between pointer down and pointer up; while true, ManagedUpdate never removes the
        /// mover from its update group.
        /// </summary>
        private bool _isPressed;

        protected ICameraTransformProvider cameraProvider;

        [SerializeField]
        protected Transform trackedTransform;

        [TooltipAttribute("Snaps to positive odd numbers.")]
        [SerializeField]
        protected float boundingBoxHeight;

        /// <summary>
        /// Derived from the height in OnValidate rather than edited directly.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        protected float boundingBoxWidth;

        /// <summary>
        /// SmoothDamp velocity carried from frame to frame; nothing here resets it, so a new drag
        /// starts with whatever velocity was left.
        /// </summary>
        private Vector2 _cameraVelocity = Vector2.zero;

        public HashSetIUpdate UpdateGroup { get { return updateGroup; } }

        /// <summary>
        /// Derives the width from the height times the screen aspect, floored and bumped to odd.
        /// Height 9 at 16:9 gives floor(16) = 16, which is even, so the width becomes 17. Height 9
        /// at 4:3 gives 12, which becomes 13.
        /// </summary>
        void OnValidate()
        {
            if (_useAspectRatio)
            {
                float aspectRatio = (float)Screen.width / (float)Screen.height;
                boundingBoxWidth = Mathf.FloorToInt(boundingBoxHeight * aspectRatio);
                if (boundingBoxWidth % 2.0f == 0.0f)
                {
                    boundingBoxWidth++;
                }
            }
            else
            {
                boundingBoxWidth = boundingBoxHeight;
            }
        }

        /// <summary>
        /// Puts the tracked transform on the camera's current position, so the first update finds
        /// it inside the box and the camera does not jump.
        /// </summary>
        public virtual void Initialize(ICameraTransformProvider cameraProvider)
        {
            this.cameraProvider = cameraProvider;
            SetTrackedTransformPosition(this.cameraProvider.CameraTransform.localPosition);
        }

        public virtual void DeInitialize()
        {
            cameraProvider = null;
        }

        public void HandleHold(Vector3 localPosition)
        {
            SetTrackedTransformPosition(localPosition);
        }

        /// <summary>
        /// Starts tracking: pointer-down is the only place here that adds the mover to the update
        /// group.
        /// </summary>
        public void HandlePointerDown(Vector3 localPosition)
        {
            _isPressed = true;
            SetTrackedTransformPosition(localPosition);
            updateGroup.Values.Add(this);
        }

        public void HandlePointerUp(Vector3 localPosition)
        {
            _isPressed = false;
            SetTrackedTransformPosition(localPosition);
        }

        public void ShowHandle()
        {
            trackedTransform.gameObject.SetActive(true);
        }

        public void HideHandle()
        {
            trackedTransform.gameObject.SetActive(false);
        }

        /// <summary>
        /// Keeps the tracked transform's own z, so only x and y follow the input.
        /// </summary>
        public void SetTrackedTransformPosition(Vector3 localPosition)
        {
            trackedTransform.localPosition = new Vector3(localPosition.x, localPosition.y, trackedTransform.localPosition.z);
        }

        public void ManagedUpdate()
        {
            // Before Initialize or after DeInitialize there is no camera to move.
            if (cameraProvider == null)
            {
                return;
            }

            Transform camTransform = cameraProvider.CameraTransform;
            Vector2 camPos = camTransform.localPosition;
            Vector2 destPos = trackedTransform.localPosition.XY();
            bool fastMove = false;

            // The box is centred on the camera and spans half the width on each side; a point
            // exactly on the edge counts as inside.
            bool xOutside = destPos.x < camPos.x - boundingBoxWidth * 0.5f || destPos.x > camPos.x + boundingBoxWidth * 0.5f;

            if (xOutside)
            {
                // Switches to the high speed cap only when the point is outside the box on this
                // axis and also beyond the threshold distance.
                fastMove |= Mathf.Abs(camPos.x - destPos.x) > (boundingBoxWidth * 0.5f * _highSpeedThresholdPercentage);
            }

            bool yOutside = destPos.y < camPos.y - boundingBoxHeight * 0.5f || destPos.y > camPos.y + boundingBoxHeight * 0.5f;

            if (yOutside)
            {
                fastMove |= Mathf.Abs(camPos.y - destPos.y) > (boundingBoxHeight * 0.5f * _highSpeedThresholdPercentage);
            }

            // Inside the box the target becomes the camera itself, so the camera stops. The
            // exception is a released pointer with _centerOnRelease set, where the target stays on
            // the tracked point.
            if (!xOutside && !yOutside)
            {
                if (!_centerOnRelease || _isPressed)
                {
                    destPos = camPos;
                }
            }

            // With only one axis outside, the other axis is held at the camera's value, so the
            // camera slides along a single axis. With both axes outside, it moves diagonally.
            if (xOutside && !yOutside)
            {
                destPos.y = camPos.y;
            }
            else if (!xOutside && yOutside)
            {
                destPos.x = camPos.x;
            }

            // SmoothDamp advances the camera by this frame's deltaTime and caps its speed at the
            // chosen value.
            Vector2 newCamPos = Vector2.SmoothDamp(camPos, destPos, ref _cameraVelocity, _smoothTime, fastMove
                                                                                                    ? _camMoveHighSpeed
                                                                                                    : _camMoveSpeed, Time.deltaTime);

            // The clamp is applied after smoothing, so the next frame starts from the clamped
            // position.
            if (config.clampCameraPosition)
            {
                newCamPos.x = Mathf.Clamp(newCamPos.x, config.clampBounds.xMin, config.clampBounds.xMax);
                newCamPos.y = Mathf.Clamp(newCamPos.y, config.clampBounds.yMin, config.clampBounds.yMax);
            }

            camTransform.localPosition = new Vector3(newCamPos.x, newCamPos.y, camTransform.localPosition.z);

            // While pressed, the mover stays registered even when settled; after release it leaves
            // once the clamped camera position approximately equals the target.
            if (!_isPressed)
            {
                if (newCamPos.ApproximatelyEqual(destPos))
                {
                    SingletonComponent<UpdateManager>.Instance.RemoveListenerDelayed(updateGroup, this);
                }
            }
        }

        /// <summary>
        /// Ends tracking at once, whatever the press state or camera position.
        /// </summary>
        public void StopTracking()
        {
            SingletonComponent<UpdateManager>.Instance.RemoveListenerDelayed(updateGroup, this);
        }
    }

}
