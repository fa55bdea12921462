/*
 * Holds tunable movement values as an editor-created asset. CopyTo writes all eight fields into
 * another instance, which MovementFilterSet uses to build a filtered copy without changing the
 * source.
 */
using UnityEngine;

namespace PelvaNix.Platformer2D
{
    [CreateAssetMenu(menuName="PelvaNix/Platformer2D/MovementConfig")]
    public class MovementConfig : ScriptableObject
    {
        [Header("Configuration")]
        public float gravity = -15.0f;
        public float jumpGravity = -25.0f;
        public float shortJumpGravity = -90.0f;
        public float runSpeed = 5.0f;
        public float groundDamping = 20.0f; // how fast do we change direction on ground?
        public float inAirDamping = 5.0f; 
        public float jumpHeight = 3.0f;

        /// <summary>
        /// Has no initializer, so it is 0 unless set in the asset. MovementFilter never scales it.
        /// </summary>
        public float terminalFallingVelocity;

        public void CopyTo(MovementConfig other)
        {
            other.gravity = gravity;
            other.jumpGravity = jumpGravity;
            other.shortJumpGravity = shortJumpGravity;
            other.runSpeed = runSpeed;
            other.groundDamping = groundDamping;
            other.inAirDamping = inAirDamping;
            other.jumpHeight = jumpHeight;
            other.terminalFallingVelocity = terminalFallingVelocity;
        }
    }
}
