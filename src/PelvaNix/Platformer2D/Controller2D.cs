using UnityEngine;

namespace PelvaNix.Platformer2D
{
    /// <summary>
    /// Controls movement of 2d actors in a platfomer-style game and handles collision and triggering of CollisionEvents.
    /// </summary>
    /// <remarks>
    /// This approach uses a constant raycast template for hit detection and minimum displacement calculations. This is the
    /// simplest approach and can become more complex when dealing with signed distance fields and more complex collision
    /// logic. The raycast approach is shown here for simplicities sake, and does require both manual raycast skin-rework
    /// if over-animating and also removes much of the dynamic control and collision resolution of a full physics solver.
    /// </remarks>
    /// 
    /// 
    /// Movement/Collision uses a minimum displacement velocity raycast template for collision detection as part of the platformer component
    /// This is the simpliest option and provides a great deal of performance as it relies on vector math during physics frames
    /// while sidestepping the large performance hit of velocity > collision area error corrections in a full physics solution.
    /// The combination of evented physics triggers could arguably make a full physics system easier to implement and handle accurate geometry
    /// but the profiling metrics show either element (a controller snap versus late constant traces) is an undue burden on mobile/low-end systems
    /// 
    /// Options to continue with this approach or shift to full physics due to the "generics" this approach has when animating, and the lack
    /// of an out of the box way to enforce a signed distance field without significant rework. Best used in large-scale/arcadey games or games where
    /// animation is pre-cooked.
    /// 
    /// Options to shift to full physics was to simply add dynamic rigidbody2d type and control velocity instead of using transform positioning, I prefer
    /// this jank approach for now.
    public class Controller2D : RaycastController
    {
        /// <summary>
        /// Collision delta vectors relative to our target. e.g. a collision component could use this to morph or "bounce" graphics.
        /// </summary>
        [HideInInspector]
        public CollisionState2D collision;
        /// <summary>
        /// Consumed by the next vertical pass, which resets it to false, so it lasts for one Move
        /// call.
        /// </summary>
        public bool ignoreOneWayPlatformsThisFrame;
        public bool IsTopDown;
        public bool isGrounded { get { return collision.below; } }
        public bool leftGroundThisFrame { get { return collision.wasGroundedLastFrame && !collision.below; } }
        public bool isTouchingCeiling { get { return collision.above; } }
        public bool BecameGroundedThisFrame { get { return collision.becameGroundedThisFrame; } }
        public bool LeftGroundThisFrame { get { return collision.leftGroundThisFrame; } }

        public Vector3 Move( Vector3 deltaMovement, float deltaTime, bool standingOnPlatform = false )
        {
            // This must be saved before Reset clears below, because the grounded transition flags
            // are computed from it.
            collision.wasGroundedLastFrame = collision.below;

            collision.Reset();
            UpdateRaycastOrigins();

            // Horizontal is resolved first. The vertical rays are then offset by the clamped x, so
            // they test where the body will actually be.
            if ( deltaMovement.x != 0.0f )
            {
                HorizontalCollisions( ref deltaMovement );
            }

            if ( deltaMovement.y != 0.0f )
            {
                VerticalCollisions( ref deltaMovement );
            }

            // Both axes are clamped by then, so the move stops a skin width short of any hit.
            transform.Translate( deltaMovement, Space.Self );

            // A moving platform can mark the body as grounded even when no downward ray hit.
            collision.below |= standingOnPlatform;

            collision.becameGroundedThisFrame = !collision.wasGroundedLastFrame && collision.below;
            collision.leftGroundThisFrame = collision.wasGroundedLastFrame && !collision.below;

            // Returns the velocity that was actually applied. deltaTime must be nonzero.
            return deltaMovement / deltaTime;
        }

        void HorizontalCollisions( ref Vector3 deltaMovement )
        {
            bool movingRight = deltaMovement.x > 0.0f;
            float movementSign = Mathf.Sign( deltaMovement.x );
            // The skin width is added because rays start inside the bounds. Without it a body
            // flush against a wall would miss it.
            float rayLength = Mathf.Abs( deltaMovement.x ) + skinWidth;

            Vector2 rayDirection = movingRight ? Vector2.right : -Vector2.right;
            Vector2 rayOrigin = movingRight ? raycastOrigins.bottomRight : raycastOrigins.bottomLeft;

            for ( int i = 0; i < horizontalRayCount; i++ )
            {
                // One-way platforms are never hit sideways, so the body can pass through them
                // horizontally.
                var hit = Physics2D.Raycast( rayOrigin, rayDirection, rayLength, collisionMask & ~oneWayPlatformMask );

                //don't examine a "zero" result which signifies a start inside the collider and prevent the 'snap' into the collision
                if ( hit && hit.distance != 0.0f )
                {
                    deltaMovement.x = ( hit.distance - skinWidth ) * movementSign; //multiplying movement by the signed direction to prevent a loop back into alignment due to signed mistakes.
                    // Shortening the ray means later rays only record a nearer hit, so the closest
                    // obstacle decides the movement.
                    rayLength = hit.distance;
                    collision.left = !movingRight;
                    collision.right = movingRight;
                }

                rayOrigin.y += verticalRaySpacing;
            }
        }

        void VerticalCollisions( ref Vector3 deltaMovement )
        {
            bool movingUp = deltaMovement.y > 0.0f;

            float rayLength = Mathf.Abs( deltaMovement.y ) + skinWidth;
            int movementSign = movingUp ? 1 : -1;

            Vector2 rayDirection = movingUp ? Vector2.up : -Vector2.up;
            // The rays step rightward from the left corner on the side the body is moving toward.
            Vector2 rayOrigin = movingUp ? raycastOrigins.topLeft : raycastOrigins.bottomLeft;
            rayOrigin.x += deltaMovement.x;

            var collisionMask = this.collisionMask;

            // Moving up, or dropping through on request, ignores one-way platforms so the body can
            // pass through them from below.
            if ( movingUp || ignoreOneWayPlatformsThisFrame )
            {
                collisionMask &= ~oneWayPlatformMask;
            }

            ignoreOneWayPlatformsThisFrame = false;

            for ( int i = 0; i < verticalRayCount; i++ )
            {
                var hit = Physics2D.Raycast( rayOrigin, rayDirection, rayLength, collisionMask );

                //don't examine a "zero" result which signifies a start inside the collider and prevent the 'snap' into the collision
                if ( hit && hit.distance != 0.0f )
                {
                    // With a skin width of 0.015 and a hit at 0.1, the body moves 0.085 and stops
                    // with its skin just touching the hit.
                    deltaMovement.y = ( hit.distance - skinWidth ) * movementSign;
                    rayLength = hit.distance;
                    collision.above = movingUp;
                    collision.below = !movingUp;
                }

                rayOrigin.x += horizontalRaySpacing;
            }
        }

        [System.Serializable]
        public struct CollisionState2D
        {
            public bool above, below, left, right;
            public bool becameGroundedThisFrame;
            public bool wasGroundedLastFrame;
            public bool leftGroundThisFrame;

            /// <summary>
            /// wasGroundedLastFrame is not cleared here, because Move sets it before calling Reset.
            /// </summary>
            public void Reset()
            {
                above = below = left = right = false;
                becameGroundedThisFrame = leftGroundThisFrame = false;
            }

            public override string ToString()
            {
                return string.Format( "[CharacterCollisionState2D] r: {0}, l: {1}, a: {2}, b: {3}, wasGroundedLastFrame: {4}, becameGroundedThisFrame: {5} leftGroundThisFrame: {6}", right, left, above, below, wasGroundedLastFrame, becameGroundedThisFrame, leftGroundThisFrame );
            }
        }
    }
}
