/*
 * Projectile that gets one force on launch and dies when its lifetime timer ends or when it is
 * forcibly removed. Death stops particle emission and reports the slot index back to the launching
 * controller; the base class destroys the object after the first particle system's duration.
 */
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class ProjectileEntityNormal : ProjectileEntity
    {
        [SerializeField] private FloatReference _launchMagnitudeX = new FloatReference(2f);
        [SerializeField] private FloatReference _launchMagnitudeY = new FloatReference(2f);
        [SerializeField] private AudioClip _launchSfx;
        [SerializeField] private ParticleSystem[] _particleSystems;
        private SimpleManagedFixedUpdateTimer _timer;
        /// <summary>
        /// Makes repeated HandleDeath calls no-ops, so one projectile never reports to the launcher
        /// twice, which would lower its live count twice.
        /// </summary>
        private bool _dead;
        private ProjectileLaunchController _handler;
        private int _bulletIndex;

        protected override void Awake()
        {
            base.Awake();

            // HandleDeath is the timer's callback; Launch starts the timer with the given
            // lifetime.
            _timer = new SimpleManagedFixedUpdateTimer(fixedUpdateGroup, unityTime, null, HandleDeath, false);
        }

        private void OnDestroy()
        {
            _timer?.Dispose();
        }

        protected override void HandleDeath()
        {
            if (_dead) {
                return;
            }
            _dead = true;
            base.HandleDeath();

            foreach (ParticleSystem p in _particleSystems) {
                ParticleSystem.EmissionModule emission = p.emission;
                // Only new emission stops; particles already emitted keep playing during the
                // destroy delay.
                emission.enabled = false;
            }

            _handler?.OnProjectileDied(_bulletIndex);
        }

        protected override float GetDestroyDelay()
        {
            // Needs at least one particle system assigned.
            return _particleSystems[0].main.duration;
        }

        public override void ForceRemove()
        {
            // Stopped first so the timer cannot fire HandleDeath later.
            _timer.Stop();
            HandleDeath();
        }

        public override void Launch(ProjectileLaunchController handler, Vector2 facingDirection, Vector2 launcherVelocity, float lifetime, int index)
        {
            _handler = handler;
            _bulletIndex = index;

            SoundManager.PlayProjectileSound(_launchSfx);
            // Facing (-1, 1) with both magnitudes at 2 gives a force of (-2, 2).
            ApplyForce(new Vector2(_launchMagnitudeX * facingDirection.x, _launchMagnitudeY * facingDirection.y), true, true);
            _timer.Start(lifetime);
        }
    }
}
