/// Allows a collider to filter the direction it will respond to collisions.
/// Similar to a pseudo-UniPER/platform effector in that we can ignore collisions
/// from certain directions or layers.
using System;
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Utilities;

namespace PelvaNix.Platformer2D
{
    [CreateAssetMenu(menuName = "PelvaNix/Platformer2D/Physics/CollisionDirectionFilter")]
    public sealed class CollisionDirectionFilter : ScriptableObject
    {
        /// <summary>
        /// Flag values are distinct bits, so a mask can allow any mix of sides and HasFlag tests
        /// each side.
        /// </summary>
        [Flags] public enum Direction : short
        {
            None = 0,
            Top = 1,
            Bottom = 2,
            Left = 4,
            Right = 8,

            //helper(s)
            TopOrBotton = Top | Bottom,
            LeftOrRight = Left | Right,
            All = TopOrBotton | LeftOrRight,
            BottomLeftRight = Bottom | LeftOrRight,
            Cardinal = All
        }

        [Serializable]
        public sealed class LayerToDirectionDictionary : RotaryHeart.Lib.SerializableDictionary.SerializableDictionaryBase<string, Direction> { }

        /// <summary>
        /// Keys are unit axis steps that CheckValidCollision builds from the dominant axis of a
        /// contact normal. Each maps to the side of the collider that normal points out of.
        /// </summary>
        private Dictionary<IntPoint2D, Direction> _lookup = new Dictionary<IntPoint2D, Direction>()
        {
            { new IntPoint2D( -1,  0 ), Direction.Left },
            { new IntPoint2D(  1,  0 ), Direction.Right },
            { new IntPoint2D(  0, -1 ), Direction.Bottom },
            { new IntPoint2D(  0,  1 ), Direction.Top }
        };

        [SerializeField] private LayerToDirectionDictionary _directionsToHandle;

        /// <summary>
        /// Filled in OnEnable from the serialized layer names. Dictionary.Add throws if two names
        /// resolve to the same layer, and NameToLayer returns -1 for every unknown name, so two
        /// unknown names collide as well.
        /// </summary>
        private Dictionary<int, Direction> _layerToDirectionLookup = new Dictionary<int, Direction>( 2 );

        /// <summary>
        /// Runs once per load of the asset, turning layer names into layer indices so each
        /// collision check costs one lookup instead of a name resolve.
        /// </summary>
        private void OnEnable()
        {
            foreach ( var entry in _directionsToHandle )
            {
                _layerToDirectionLookup.Add( LayerMask.NameToLayer( entry.Key ), entry.Value );
            }
        }

        /// <summary>
        /// Given two colliders, determines if the collision should be treated as valid. e.g., do nothing because it collided against a 
        /// collider that's layer it should ignore in the context of the collider in question or vice versa
        /// </summary>
        public bool CheckValidCollision( Collider2D collider, Collider2D dynamicCollider )
        {
            //determine which layer the dynamic collider is on, is it something we care to handle?
            if ( !_layerToDirectionLookup.TryGetValue( dynamicCollider.gameObject.layer, out Direction allowedDirectionMask ) )
            {
                // Layers with no entry are never handled, so the collision is rejected.
                return false;
            }

            //if we get a valid lookup then, we want to know if we can pass through this collider from specific directions
            //so, use a raycast to determine that
            if ( allowedDirectionMask == Direction.None )
            {
                return false;
            }

            // When every side is allowed, the result cannot depend on direction, so the raycast is
            // skipped.
            if ( allowedDirectionMask == Direction.All )
            {
                return true;
            }

            bool usingEdge = collider is EdgeCollider2D;

            // An edge collider only counts hits from above. If Top is not allowed, no raycast
            // could pass it.
            if ( usingEdge && !allowedDirectionMask.HasFlag( Direction.Top ) )
            {
                return false;
            }

            //get the center of the indirect collider (player, damageable object, etc.)
            //we'll use this to cast a ray to and make a direction determination.
            var colliderBounds = dynamicCollider.bounds;
            // The ray runs from the moving collider's center toward the filtering collider's
            // center. Only x and y matter to the 2D raycast.
            var rayOrigin = colliderBounds.center; //2D math for the win is what we care about here!
            var rayTarget = collider.bounds.center;

            if ( usingEdge )
            {
                //we adjust the ray position by a skin width to move it away from the ground so that our ray cast for the collision
                //won't accidently resolve to the ground underneath the collider.
                rayOrigin.y = colliderBounds.min.y + 0.015f; //skin width
            }

            // Scaling by 1.5 makes the ray reach past the target center, so it still meets the
            // surface when the centers are close. The same vector gives both direction and length.
            Vector2 rayDirection = ( rayTarget - rayOrigin ) * 1.5f; //1.5 scale is used similar to vector normals used for rays in a controller raycast

            //what layer did we hit and what was the normal of that collider at the point of contact? (e.g. direction of impact)
            var contactResult = Physics2D.Raycast( rayOrigin, rayDirection, rayDirection.magnitude, 1 << collider.gameObject.layer );

            // If nothing on the collider's layer is hit, no side can be determined, so the
            // collision is rejected.
            if ( !contactResult )
            {
                return false;
            }

            //work out the lookup from the contact normal.
            Direction directionFromContact;
            var normalizedLookup = new IntPoint2D( 0, 0 );
            //determine which component is larger so we know what axis the normal is relative to (i.e., the cross section of the contact surface)
            Vector2 normalCrossSection = new Vector2( Mathf.Abs( contactResult.normal.x ), Mathf.Abs( contactResult.normal.y ) );

            // When both components are equal, as with a 45 degree normal, the y axis wins, so
            // corners count as Top or Bottom.
            if ( normalCrossSection.x > normalCrossSection.y )
            {
                normalizedLookup.x = contactResult.normal.x < 0 ? -1 : 1;
            }
            else //y component larger than x component
            {
                normalizedLookup.y = contactResult.normal.y < 0 ? -1 : 1;
            }

            // The collision passes only if the contact side is one of the allowed flags.
            return _lookup.TryGetValue( normalizedLookup, out directionFromContact ) && allowedDirectionMask.HasFlag( directionFromContact );
        }

        /// <summary>
        /// Calls to this method are removed at compile time unless DEBUG_COLLISION_FILTER is
        /// defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_COLLISION_FILTER")]
        public void DrawDebugLine( bool filterPass, Vector2 rayOrigin, Vector2 rayDirection )
        {
            Color debugColor = filterPass ? Color.green : Color.red;
            Debug.DrawLine( rayOrigin, rayOrigin + rayDirection, debugColor, 1 );
            DrawArrowEnd(rayOrigin, rayDirection, debugColor);
        }

        private static void DrawArrowEnd( Vector3 pos, Vector3 direction, Color color, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20.0f )
        {
            // LookRotation cannot build a rotation from a zero vector, so no arrow head is drawn
            // for it.
            if ( direction == Vector3.zero )
            {
                return;
            }

            // Four rays, tilted by the head angle around two axes, fan back from the tip to form
            // the arrow head.
            var right = Quaternion.LookRotation( direction ) * Quaternion.Euler( arrowHeadAngle, 0, 0 ) * Vector3.back;
            var left = Quaternion.LookRotation( direction ) * Quaternion.Euler( -arrowHeadAngle, 0, 0 ) * Vector3.back;
            var up = Quaternion.LookRotation( direction ) * Quaternion.Euler( 0, arrowHeadAngle, 0 ) * Vector3.back;
            var down = Quaternion.LookRotation( direction ) * Quaternion.Euler( 0, -arrowHeadAngle, 0 ) * Vector3.back;

            Debug.DrawRay( pos + direction, right * arrowHeadLength, color, 1 );
            Debug.DrawRay( pos + direction, left * arrowHeadLength, color, 1 );
            Debug.DrawRay( pos + direction, up * arrowHeadLength, color, 1 );
            Debug.DrawRay( pos + direction, down * arrowHeadLength, color, 1 );
        }
    }
}
