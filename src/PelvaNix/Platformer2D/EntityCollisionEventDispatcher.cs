/*
 * Holds delegate fields for 2D trigger and collision callbacks, along with the Entity and
 * DynamicEntity found above this object. Both editor validation and Awake configure the required
 * Rigidbody2D the same way. It is set to kinematic with full kinematic contacts, discrete
 * detection and all constraints frozen, and it stays simulated.
 */
using UnityEngine;

namespace PelvaNix.Platformer2D
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(Rigidbody2D))]
    public class EntityCollisionEventDispatcher : MonoBehaviour
    {
        public delegate void HandleTrigger2D(Collider2D other);
        public delegate void HandleCollision2D(Collision2D collision);
        public HandleTrigger2D onTriggerEnter2D;
        public HandleTrigger2D onTriggerStay2D;
        public HandleTrigger2D onTriggerExit2D;
        public HandleCollision2D onCollisionEnter2D;
        public HandleCollision2D onCollisionStay2D;
        public HandleCollision2D onCollisionExit2D;
        [HideInInspector] public Entity entity;
        [HideInInspector] public DynamicEntity dynamicEntity;

        private Rigidbody2D _rigidbody;

        private Collider2D _collider;
        public Collider2D Collider => _collider;

        private void OnValidate()
        {
            // The editor path only configures the body while no reference is cached. Once it is
            // cached, later validations return here.
            if (_rigidbody != null) return;
            _rigidbody = GetComponent<Rigidbody2D>();
            ConfigureRigidbody();
        }

        private void Awake()
        {
            /* Grab references */
            entity = GetComponentInParent<Entity>();
            _rigidbody = GetComponent<Rigidbody2D>();
            _collider = GetComponent<Collider2D>();
            // Inactive parents are included and the nearest match is taken. If there is none,
            // dynamicEntity stays null.
            var dynamicEntities = GetComponentsInParent<DynamicEntity>(true);
            if (dynamicEntities.Length != 0) dynamicEntity = dynamicEntities[0];
            ConfigureRigidbody();
        }

        private void ConfigureRigidbody()
        {
            _rigidbody.isKinematic = true;
            // Kinematic bodies normally skip contacts with other kinematic and static bodies. This
            // setting reports them too, and FreezeAll keeps physics from moving the object.
            _rigidbody.useFullKinematicContacts = true;
            _rigidbody.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
            _rigidbody.constraints = RigidbodyConstraints2D.FreezeAll;
            _rigidbody.simulated = true;
        }
    }
}
