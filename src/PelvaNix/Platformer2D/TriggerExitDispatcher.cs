/// Receives physics trigger event callbacks and forwards them to our collision event controller for processing
using UnityEngine;

namespace PelvaNix.Platformer2D
{
    [DisallowMultipleComponent]
    public sealed class TriggerExitDispatcher : PhysicsEventDispatcher
    {
        /// <summary>
        /// Forwards to the shared controller. The null-conditional call skips the call when nothing
        /// is subscribed.
        /// </summary>
        private void OnTriggerExit2D( Collider2D other )
        {
            collisionController.onTriggerExit2D?.Invoke( other );
        }
    }
}
