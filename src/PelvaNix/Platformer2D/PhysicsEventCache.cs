/// ScriptableObject for managing combining/grouping same-frame "damagables" for batching on the next physics frame update
///
/// There's two routes for this that were considered:
/// 1. Modifying the editor execution order of the monobehaviours taking damage to ensure that the (buffered, but the first one called) collision 
/// contains combined damage for the same frame
/// 2. Using a centralized manager for consolidating and pre-clearing any queued damage to be taken by an entity (such as a Hitpoints component) on the same frame
/// before they even get a chance to handle their buffered collisions & method calls by other systems.
///
/// #1 prevents the need for a required collider event/dispatcher, but it's really limiting in the long term and doesn't dissect events that aren't on the same frame
/// We also can't guarantee that just because a single capsule collider calls the overlapcollider method in that way that it will take less damage than a tilemap
/// collider necessarily always (e.g., what if we have a boss legs that are split colliders and the arms are a capsule currently, how would our ordering satisfy this
/// combine our damage? The whole ordering thing is a hack, especially because it's somewhat engine dependent. 
///
/// #2 While this approach requires more work to setup properly (e.g. firing off damage events, caching and combining damage, etc.) the central manager will yield
/// more flexibility and ensures that we can mix and match collision types between similar enemies but still have predictable behaviour when our main character
/// is attacked and collides via physics against this enemies colliders. This *should* be reliable version, but the ordering issue crops up again.
/// 
/// ----
/// 
/// SO to avoid the brute force of setting up the execution order for everything that mirrors damagable entities, we'll see if we can just hit this with the script execution order
/// This also will cut down on the number of component searches that will get run per frame in bulk, so that's a plus
///
/// ----
/// 
/// In implementation we're actually caching entities damage calls per physics update, allowing us to handle lag spikes in physics that might queue up multiple fixed updates per real update call
/// for the physics manager, but keeping healthpoints (which are batched for this cache request anyway) from being multiple references or continuous states caused by this lag.

using UnityEngine;
using System;
using System.Collections.Generic;

namespace PelvaNix.Platformer2D
{
    /// <summary>
    /// Each asset is one shared queue. Every component that adds damage and the manager that drains
    /// it must point at the same asset.
    /// </summary>
    [CreateAssetMenu(menuName = "PelvaNix/Platformer2D/Physics/PhysicsEventCache")]
    public class PhysicsEventCache : ScriptableObject
    {
        private void OnEnable()
        {
            // ScriptableObject data can outlive a play session in the editor. Clearing here stops
            // stale events from a previous run firing.
            _damageEvents.Clear();
        }

        private void OnDisable()
        {
            _damageEvents.Clear();
        }

        public void AddDamageEvent( TakeDamageController target, int HP, Vector3 contactPoint, GameObject vfxPrefab = null, float xForce = 0f, float yForce = 0f )
        {
            // Events are keyed by instance ID, so all hits on one target within a step merge into
            // one entry. The first hit's contact point, VFX and callback are kept.
            var id = target.GetInstanceID();

            if ( !_damageEvents.TryGetValue( id, out DamageEvent evt ) )
            {
                _damageEvents.Add( id, new DamageEvent( target.TakeDamage, HP, contactPoint, vfxPrefab, xForce, yForce ) );
            }
            else
            {
                // A later hit only changes HP and knockback. Its contact point and VFX prefab are
                // dropped.
                evt.Combine( HP, xForce, yForce );
            }
        }

        public void ProcessEvents()
        {
            if ( _damageEvents.Count == 0 )
            {
                return;
            }

            var enumerator = _damageEvents.GetEnumerator();

            while ( enumerator.MoveNext() )
            {
                // Callbacks run while the dictionary is being enumerated. Adding a damage event
                // from inside TakeDamage would change the collection and throw
                // InvalidOperationException.
                enumerator.Current.Value.Invoke();
            }

            // Clearing after the callbacks means each queued hit is delivered exactly once per
            // ProcessEvents call.
            _damageEvents.Clear();
        }

        /// <summary>
        /// Must match the signature of TakeDamageController.TakeDamage, because DamageEvent stores
        /// that method group.
        /// </summary>
        private delegate void HandleTakeDamage( int HP, Vector3 contactPoint, GameObject vfxPrefab, float xForce, float yForce, bool overrideInvincibility );

        private class DamageEvent
        {
            public HandleTakeDamage action;

            private int _HP;
            private float _xForce;
            private float _yForce;
            private Vector3 _contactPoint;
            private GameObject _vfxPrefab;

            public DamageEvent( HandleTakeDamage action, int HP, Vector3 contactPoint, GameObject vfxPrefab, float xForce, float yForce )
            {
                this.action = action;
                _HP = HP;
                _contactPoint = contactPoint;
                _vfxPrefab = vfxPrefab;
                _xForce = xForce;
                _yForce = yForce;
            }

            /// <summary>
            /// When the same damage occurs to the same damagable game object, we combine the results so they can act as a single hit.
            /// </summary>
            public void Combine( int HP, float xForce, float yForce )
            {
                // HP takes the largest hit, not the sum. Hits of 3 and 5 in one step apply 5.
                if ( HP > _HP )
                {
                    _HP = HP;
                }

                //knockback isn't applicable, so don't attempt calculations
                if ( ( xForce == 0.0f ) && ( yForce == 0.0f ) )
                {
                    return;
                }

                Vector2 a = new Vector2( _xForce, _yForce );
                Vector2 b = new Vector2( xForce, yForce );
                Vector2 result = a + b;

                float maxForceSqr = result.sqrMagnitude;
                float aSqr = a.sqrMagnitude;

                //direction is basically identical so just use the increased direction because that's what it will amount to anyway (popping away, same direction)
                if ( maxForceSqr <= aSqr )
                {
                    _xForce = result.x;
                    _yForce = result.y;
                }
                else
                {
                    // Otherwise the force points along the sum but its length is the larger of the
                    // two. For example, a=(3,0) and b=(0,4) give (0.6,0.8)*4=(2.4,3.2).
                    result.Normalize();
                    float newForce = Mathf.Max( Mathf.Sqrt( aSqr ), b.magnitude );

                    _xForce = result.x * newForce;
                    _yForce = result.y * newForce;
                }
            }

            public void Invoke()
            {
                // Merged hits are always delivered with overrideInvincibility false.
                action( _HP, _contactPoint, _vfxPrefab, _xForce, _yForce, false );
            }
        }

        /// <summary>
        /// Keyed by target instance ID. Holds at most one pending event per target between drains.
        /// </summary>
        Dictionary<int, DamageEvent> _damageEvents = new Dictionary<int, DamageEvent>( 16 );
    }
}
