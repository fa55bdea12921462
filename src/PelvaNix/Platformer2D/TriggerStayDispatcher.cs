/// Receives physics trigger event callbacks and forwards them to our collision event controller for processing
using UnityEngine;

namespace PelvaNix.Platformer2D
{
    [DisallowMultipleComponent]
    public sealed class TriggerStayDispatcher : PhysicsEventDispatcher
    {
        /// <summary>
        /// Forwards to the shared controller every physics step while the overlap lasts. It does
        /// nothing when there are no subscribers.
        /// </summary>
        private void OnTriggerStay2D( Collider2D other )
        {
            collisionController.onTriggerStay2D?.Invoke( other );
        }
    }
}
