/// Represents a shared unity contact (collision context processing/filters) that can have custom arrays of colliders that results
/// get placed into.
using UnityEngine;

namespace PelvaNix.Platformer2D
{
    [CreateAssetMenu( menuName = "PelvaNix/Platformer2D/ContactFilter" )]
    public sealed class ContactFilterReference : ScriptableObject
    {
        [SerializeField] private ContactFilter2D _contactFilter;
        /// <summary>
        /// One four-slot buffer is shared by every user of this asset and overwritten on each call.
        /// Results beyond four are dropped.
        /// </summary>
        public Collider2D[] CollisionResults { get; } = new Collider2D[ 4 ];

        /// <summary>
        /// The return value is the number of valid entries in CollisionResults, at most 4.
        /// </summary>
        public int OverlapCollider( Collider2D collider )
        {
            //max overlap
            return Physics2D.OverlapCollider( collider, _contactFilter, CollisionResults );
        }

        public bool ContainsLayer( GameObject g )
        {
            int mask = _contactFilter.layerMask.value;
            // True only when the object's layer bit is already set in the filter's mask.
            return mask == ( mask | ( 1 << g.layer ) );
        }

        // implicit cast overload so we can use this reference anywhere we can use a ContactFilter2D
        public static implicit operator ContactFilter2D( ContactFilterReference reference ) => reference._contactFilter;
    }
}
