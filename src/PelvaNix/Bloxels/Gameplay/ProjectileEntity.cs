/*
 * Base for projectiles: subclasses supply launching, forced removal and how long the object stays
 * after death. On death, collision is turned off and the component is disabled at once, while the
 * GameObject is destroyed only after GetDestroyDelay() seconds.
 */
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public abstract class ProjectileEntity : DynamicEntity
    {
        // Call this method immediately after instantiation
        public abstract void Launch(ProjectileLaunchController handler, Vector2 facingDirection, Vector2 launcherVelocity, float lifetime, int index);

        public abstract void ForceRemove();
        protected abstract float GetDestroyDelay();

        protected override void HandleDeath()
        {
            base.HandleDeath();
            DisableCollision();
            enabled = false;

            Destroy(gameObject, GetDestroyDelay());
        }
    }
}
