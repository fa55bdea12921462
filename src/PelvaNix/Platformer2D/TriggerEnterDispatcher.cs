/// Receives physics trigger event callbacks and forwards them to our collision event controller for processing
using UnityEngine;

namespace PelvaNix.Platformer2D
{
    [DisallowMultipleComponent]
    public sealed class TriggerEnterDispatcher : PhysicsEventDispatcher
    {
        /// <summary>
        /// Forwards to the shared controller. The null-conditional call skips the call when nothing
        /// is subscribed.
        /// </summary>
        private void OnTriggerEnter2D( Collider2D other )
        {
            collisionController.onTriggerEnter2D?.Invoke( other );
        }
    }
}
