/*
 * Base for trigger responders, which need an EntityCollisionEventDispatcher on the same object.
 * IsTouchingCorrectCollider passes when the object has no StoryTextSpawner, and otherwise only
 * when the spawner's inner collider overlaps something.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Platformer2D;

using PelvaNix.Utilities.Variables;


namespace PelvaNix.Bloxels.Gameplay
{
    [RequireComponent(typeof(EntityCollisionEventDispatcher))]
    public abstract class Trigger : EntityCollisionEventResponder
    {

        public virtual bool IsTouchingCorrectCollider()
        {
            var storyTextSpawner = GetComponent<StoryTextSpawner>();
            return storyTextSpawner == null || storyTextSpawner.InnerColliderHit();
        }
    }
}
