using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    /// <summary>
    /// Jetpack picked up from a power-up block: while jump is held in the air it pushes the wearer
    /// up, burning a charge that refills on the ground. A hit makes the wearer drop it, and the
    /// game state puts the power-up back into the level.
    /// </summary>
    public sealed class Jetpack : MonoBehaviour
    {
        public const float THRUST = 45f;
        public const float MAX_RISE_SPEED = 7f;
        public const float CHARGE_SECONDS = 1.5f;

        private DynamicEntity _entity;
        private float _charge = 1f;
        private bool _dropped;

        public float Charge => _charge;

        private void Awake()
        {
            _entity = GetComponentInParent<DynamicEntity>();
        }

        private void OnEnable()
        {
            _entity.SetJumpHeldAction(Thrust);
            _entity.SetAirJumpPressedAction(Thrust);
            _entity.OnHit += HandleHit;
        }

        private void OnDisable()
        {
            _entity.ResetJumpHeldAction();
            _entity.ResetAirJumpPressedAction();
            _entity.OnHit -= HandleHit;
        }

        private void FixedUpdate()
        {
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
        }

        private void HandleHit(Entity entity)
        {
            Drop();
        }

        /// <summary>
        /// Drops it once: the game state hears of it and the jetpack object is removed.
        /// </summary>
        public void Drop()
        {
            if (_dropped) return;
            _dropped = true;
            GameState.Instance.NotifyJetpackDropped(_entity);
            Destroy(gameObject);
        }
    }
}
