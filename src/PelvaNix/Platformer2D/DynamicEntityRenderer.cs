/*
 * Feeds animator parameters each frame from the nearest DynamicEntity above this renderer. In the
 * editor, OnValidate caches that entity. Awake hashes the parameter names once so that Update can
 * pass integer IDs to the base class setters. Update then writes one of two sets of values, chosen
 * by whether the entity's controller is top-down: either the integer movement axes, or the
 * grounded, horizontal-speed and falling values. Initialize sets the falling-state flag separately
 * and does not change it afterwards.
 */
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Platformer2D
{
    public sealed class DynamicEntityRenderer : EntityRenderer
    {
        [SerializeField, HideInInspector] private DynamicEntity _dynamicEntity;

        [SerializeField] private FloatReference _fallVelocityThreshold = new FloatReference(-2.5f);

        private int isGroundedID, horizontalSpeedID, isFallingID, hasFallingStateID, verticalSpeedID, normalizedHorizontalAxisID, normalizedVerticalAxisID;

        protected override void OnValidate()
        {
            if (Application.isPlaying) return;
            base.OnValidate();
            // The search starts on this object, includes inactive objects and walks upward, so
            // index 0 is the closest DynamicEntity. Finding none stops validation with an
            // exception.
            DynamicEntity[] dynamicEntities = GetComponentsInParent<DynamicEntity>(true);
            if (dynamicEntities == null || dynamicEntities.Length == 0) throw new System.NullReferenceException($"{nameof(DynamicEntityRenderer)} must have a component of type {nameof(DynamicEntity)} above it in the hierarchy.");
            _dynamicEntity = dynamicEntities[0];
        }

        private void Awake()
        {
            isGroundedID = Animator.StringToHash("isGrounded");
            horizontalSpeedID = Animator.StringToHash("horizontalSpeed");
            isFallingID = Animator.StringToHash("isFalling");
            hasFallingStateID = Animator.StringToHash("hasFallingState");
            verticalSpeedID = Animator.StringToHash("verticalSpeed");
            normalizedHorizontalAxisID = Animator.StringToHash("horizontalAxis");
            normalizedVerticalAxisID = Animator.StringToHash("verticalAxis");
        }

        public void Initialize(bool hasFallingState)
        {
            SetAnimatorParameter(hasFallingStateID, hasFallingState);
        }

        private void Update()
        {
            if (_dynamicEntity.Controller.IsTopDown)
            {
                SetAnimatorParameterInt(normalizedHorizontalAxisID, _dynamicEntity.HAxis);
                SetAnimatorParameterInt(normalizedVerticalAxisID, _dynamicEntity.VAxis);
            }
            else
            {
                SetAnimatorParameter(isGroundedID, _dynamicEntity.Controller.isGrounded);
                // This value comes from held input, not from velocity, so it stays 1 while pushing
                // against a wall.
                var horizontalSpeed = (_dynamicEntity.directionalInput.left || _dynamicEntity.directionalInput.right) ? 1.0f : 0.0f;
                SetAnimatorParameter(horizontalSpeedID, horizontalSpeed);
                // Velocity is negative when moving down. With the default of -2.5, a vertical
                // speed of -3 counts as falling and -1 does not.
                SetAnimatorParameter(isFallingID, _dynamicEntity.Velocity.y < _fallVelocityThreshold);
            }
        }
    }
}
