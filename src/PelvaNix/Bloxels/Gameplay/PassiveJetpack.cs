using System;
using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    /// <summary>
    /// Jetpack that belongs to a character whose jump power is the jetpack: jump held in the air
    /// pushes it up while its charge lasts, and the charge refills on the ground. Its effect (none,
    /// smoke, or a ghost trail through the start and end callbacks) runs while it thrusts.
    /// </summary>
    public sealed class PassiveJetpack : MonoBehaviour
    {
        public const float THRUST = 45f;
        public const float MAX_RISE_SPEED = 7f;
        public const float CHARGE_SECONDS = 2f;

        [SerializeField] private ParticleSystem _smoke;
        private Action _onThrustStart;
        private Action _onThrustEnd;
        private DynamicEntity _entity;
        private float _charge = 1f;
        private bool _thrusting;
        private bool _thrustedThisStep;

        public float Charge => _charge;

        private void Awake()
        {
            _entity = GetComponentInParent<DynamicEntity>();
        }

        public void SetEffect(ParticleSystem smoke, Action onThrustStart, Action onThrustEnd)
        {
            _smoke = smoke;
            _onThrustStart = onThrustStart;
            _onThrustEnd = onThrustEnd;
        }

        private void OnEnable()
        {
            _entity.SetJumpHeldAction(Thrust);
            _entity.SetAirJumpPressedAction(Thrust);
        }

        private void OnDisable()
        {
            _entity.ResetJumpHeldAction();
            _entity.ResetAirJumpPressedAction();
            SetThrusting(false);
        }

        public void Enable()
        {
            enabled = true;
        }

        /// <summary>
        /// Stops thrusting and gives the jump back; the caller removes the object.
        /// </summary>
        public void Drop()
        {
            enabled = false;
        }

        /// <summary>
        /// Runs after the entity's step: a step without thrust ends the effect, and the ground
        /// refills the charge.
        /// </summary>
        private void FixedUpdate()
        {
            if (!_thrustedThisStep) SetThrusting(false);
            _thrustedThisStep = false;
            if (_entity.Controller.isGrounded)
            {
                _charge = Mathf.Min(1f, _charge + Time.fixedDeltaTime / CHARGE_SECONDS);
            }
        }

        private void Thrust()
        {
            if (_charge <= 0f || _entity.Controller.isGrounded) return;
            _charge = Mathf.Max(0f, _charge - Time.fixedDeltaTime / CHARGE_SECONDS);
            _entity.ApplyForce(new Vector2(0f, THRUST * Time.fixedDeltaTime), new Vector2(float.MaxValue, MAX_RISE_SPEED));
            _thrustedThisStep = true;
            SetThrusting(true);
        }

        private void SetThrusting(bool thrusting)
        {
            if (_thrusting == thrusting) return;
            _thrusting = thrusting;
            if (thrusting)
            {
                if (_smoke != null) _smoke.Play();
                _onThrustStart?.Invoke();
            }
            else
            {
                if (_smoke != null) _smoke.Stop();
                _onThrustEnd?.Invoke();
            }
        }
    }
}
