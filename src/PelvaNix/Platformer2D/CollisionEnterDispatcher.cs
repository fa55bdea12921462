/// Receives collision event callbacks and forwards them to our collision event controller for processing
using UnityEngine;

namespace PelvaNix.Platformer2D
{
    [DisallowMultipleComponent]
    public sealed class CollisionEnterDispatcher : PhysicsEventDispatcher
    {
        /// <summary>
        /// Forwards to the shared controller. The null-conditional call skips the call when nothing
        /// is subscribed.
        /// </summary>
        private void OnCollisionEnter2D( Collision2D collision )
        {
            collisionController.onCollisionEnter2D?.Invoke( collision );
        }
    }
}
