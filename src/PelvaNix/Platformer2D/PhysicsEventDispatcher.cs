/// Acts a base dispatcher type for collision events and component caching

using UnityEngine;

namespace PelvaNix.Platformer2D
{
    /// <summary>
    /// Every dispatcher needs the entity dispatcher on the same GameObject, and Unity adds it when
    /// the component is added.
    /// </summary>
    [RequireComponent( typeof( EntityCollisionEventDispatcher ) )]
    public abstract class PhysicsEventDispatcher : MonoBehaviour
    {
        protected EntityCollisionEventDispatcher collisionController;

        /// <summary>
        /// The reference is cached once in Awake, so subclasses do no component lookup per event.
        /// </summary>
        private void Awake()
        {
            collisionController = GetComponent<EntityCollisionEventDispatcher>();
        }
    }
}
