using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    /// <summary>
    /// Pickup that responds to its tile's trigger and puts what it gives into the player's
    /// inventory.
    /// </summary>
    [RequireComponent(typeof(EntityCollisionEventDispatcher))]
    public abstract class Collectible : EntityCollisionEventResponder
    {
        [SerializeField] protected Inventory _inventory;
    }
}
