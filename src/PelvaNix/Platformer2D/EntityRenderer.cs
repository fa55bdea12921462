/*
 * Wraps the Animator on this object and the MeshRenderers on its first two children, so entity
 * code can play states, set parameters and layer weights, and move, scale or hide the meshes
 * without reaching those components itself. OnValidate runs in the editor outside play mode. It
 * finds and serializes those references and throws when the Animator or the first child's
 * MeshRenderer is missing. The second child's MeshRenderer is an optional overlay. Position and
 * scale changes to the main mesh are repeated on the overlay when one exists.
 */
using System;
using UnityEngine;

namespace PelvaNix.Platformer2D
{
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(MeshRenderer))]
    public class EntityRenderer : MonoBehaviour
    {
        /// <summary>
        /// Multiplier applied to the entity scale in SetMeshScale. An entity scale of 2 gives 2 ×
        /// 0.07692308 = 0.15384616 on every axis.
        /// </summary>
        public const float DEFAULT_MESH_SCALE = 0.07692308f;
        /// <summary>
        /// Animator layer indices, which must match the layer order in the controller.
        /// PlayAnimation uses BASE_LAYER when no layer is given.
        /// </summary>
        public const int BASE_LAYER = 0;
        public const int EFFECTS_LAYER = 1;
        public const int DAMAGE_FX_LAYER = 2;
        public const int SQUISH_LAYER = 3;

        #region Animation Names
        /// <summary>
        /// State names meant for PlayAnimation, which hashes them with Animator.StringToHash on
        /// each call.
        /// </summary>
        public const string SHAKE_STATE_NAME = "Shake";
        public const string BLINK_STATE_NAME = "BlinkZPosition";
        public const string SQUISH_BOUNCE_STATE_NAME = "SquishAndBounce";
        public const string PUNCH_SCALE_STATE_NAME = "PunchScale";

        #endregion

        #region Members
            #region Internal  Fields
            /// <summary>
            /// Hidden but serialized, so references found by OnValidate in the editor carry into
            /// play mode and builds, where OnValidate returns early.
            /// </summary>
            [HideInInspector] 
            [SerializeField] private Animator _animatorComponent;

            [HideInInspector]
            [SerializeField] private MeshRenderer _meshRenderer;

            [HideInInspector]
            [SerializeField] private MeshRenderer _overlayMeshRenderer;
            #endregion
        #endregion

        public Animator AnimatorComponent { get { return _animatorComponent; } }

        public void SetHorizontalOffset(float offset)
        {
            // Only x changes; the main mesh keeps its own y and z.
            var pos = _meshRenderer.transform.localPosition;
            _meshRenderer.transform.localPosition = new Vector3(offset, pos.y, pos.z);

            if (_overlayMeshRenderer)
            {
                // The overlay takes the main mesh's y and z rather than its own, with z 0.1 lower,
                // so its depth stays fixed relative to the main mesh.
                _overlayMeshRenderer.transform.localPosition = new Vector3(offset, pos.y, pos.z - 0.1f);
            }
        }

        public void SetMeshScale(float entityScale, float meshScale = DEFAULT_MESH_SCALE)
        {
            // The same uniform scale goes to both meshes. For example, 1 × 0.07692308 gives
            // 0.07692308 on each axis.
            var scale = entityScale * meshScale;
            _meshRenderer.transform.localScale = new Vector3(scale, scale, scale);

            if (_overlayMeshRenderer)
            {
                _overlayMeshRenderer.transform.localScale = new Vector3(scale, scale, scale);
            }
        }

        protected virtual void OnValidate()
        {
            // In play mode the serialized references are used as they are, and nothing is searched
            // for or thrown.
            if (Application.isPlaying) { return; }

            // Cleared before each lookup so a failed search leaves null and the check below
            // throws, instead of keeping an old reference.
            _animatorComponent = null;
            this.GetComponentForced(ref _animatorComponent);

            if (_animatorComponent == null)
            {
                throw new NullReferenceException("EntityRenderer must have a component of type Animator");
            }

            // Checked before GetChild(0) so a missing child gets the same message as a missing
            // MeshRenderer.
            if (transform.childCount == 0)
            {
                throw new NullReferenceException("EntityRenderer must have a component of type MeshRenderer on the first child.");
            }

            _meshRenderer = null;
            var childTransform = transform.GetChild(0);
            if (childTransform != null)
            {
                childTransform.GetComponentForced(ref _meshRenderer);
            }

            if (_meshRenderer == null)
            {
                throw new NullReferenceException("EntityRenderer must have a component of type MeshRenderer on the first child.");
            }

            // The overlay is optional. Clearing it first means that removing the second child also
            // drops the reference.
            _overlayMeshRenderer = null;
            if (transform.childCount > 1)
            {
                var overlayTransform = transform.GetChild(1);
                if (overlayTransform != null)
                {
                    overlayTransform.GetComponentForced(ref _overlayMeshRenderer);
                }
            }
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            _animatorComponent.SetLayerWeight(layerIndex, weight);
        }

        /// <summary>
        /// The layer name is looked up on every call. The int overload avoids that lookup when the
        /// index is known.
        /// </summary>
        public void SetLayerWeight(string layerName, float weight)
        {
            var layerIndex = _animatorComponent.GetLayerIndex(layerName);
            _animatorComponent.SetLayerWeight(layerIndex, weight);
        }

        public void PlayAnimation(string clipName, int layerIndex = BASE_LAYER)
        {
            // Restarts the state from normalized time 0 on the given layer, even if it is already
            // playing.
            _animatorComponent.Play(Animator.StringToHash(clipName), layerIndex, 0f);
        }

        /// <summary>
        /// The int overloads take ids already produced by Animator.StringToHash. The string
        /// overloads hash the name on each call.
        /// </summary>
        public void SetAnimatorParameter(int id, float value)
        {
            _animatorComponent.SetFloat(id, value);
        }

        public void SetAnimatorParameter(string name, float value)
        {
            _animatorComponent.SetFloat(Animator.StringToHash(name), value);
        }

        public void SetAnimatorParameter(int id, bool value)
        {
            _animatorComponent.SetBool(id, value);
        }

        public void SetAnimatorParameter(string name, bool value)
        {
            _animatorComponent.SetBool(Animator.StringToHash(name), value);
        }

        public void SetAnimatorParameterInt(int id, int value)
        {
            _animatorComponent.SetInteger(id, value);
        }

        /// <summary>
        /// Affects only the main mesh; the overlay has its own methods.
        /// </summary>
        public void SetVisible()
        {
            _meshRenderer.enabled = true;
        }

        public void SetInvisible()
        {
            _meshRenderer.enabled = false;
        }

        public void SetOverlayVisible()
        {
            if (_overlayMeshRenderer)
            {
                _overlayMeshRenderer.enabled = true;
            }
        }

        public void SetOverlayInvisible()
        {
            if (_overlayMeshRenderer)
            {
                _overlayMeshRenderer.enabled = false;
            }
        }
    }
}
