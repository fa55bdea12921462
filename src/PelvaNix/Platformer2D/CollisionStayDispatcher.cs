/// Receives collision event callbacks and forwards them to our collision event controller for processing
using UnityEngine;

namespace PelvaNix.Platformer2D
{
    [DisallowMultipleComponent]
    public sealed class CollisionStayDispatcher : PhysicsEventDispatcher
    {
        /// <summary>
        /// Forwards to the shared controller every physics step while contact lasts. It does
        /// nothing when there are no subscribers.
        /// </summary>
        private void OnCollisionStay2D( Collision2D collision )
        {
            collisionController.onCollisionStay2D?.Invoke( collision );
        }
    }
}
