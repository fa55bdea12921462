/// Receives collision event callbacks and forwards them to our collision event controller for processing
using UnityEngine;

namespace PelvaNix.Platformer2D
{
    [DisallowMultipleComponent]
    public sealed class CollisionExitDispatcher : PhysicsEventDispatcher
    {
        /// <summary>
        /// Forwards to the shared controller. The null-conditional call skips the call when nothing
        /// is subscribed.
        /// </summary>
        private void OnCollisionExit2D( Collision2D collision )
        {
            collisionController.onCollisionExit2D?.Invoke( collision );
        }
    }
}
