using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    // Used by action blocks to notify any EntityPickup listeners that they've moved
    [CreateAssetMenu(menuName = "PelvaNix/Bloxels/Gameplay/EntityTracker")]
    public sealed class EntityTracker : ScriptableObject
    {
        /// <summary>
        /// Listeners subscribe here to be told when an action block moves.
        /// </summary>
        public delegate void HandleActionBlockMoved(ActionEntity entity);
        public HandleActionBlockMoved OnActionBlockMoved;

        private void OnEnable()
        {
            // Clearing on enable and disable keeps subscribers from a previous session from
            // lingering on this asset.
            Reset();
        }

        private void OnDisable()
        {
            Reset();
        }

        private void Reset()
        {
            OnActionBlockMoved = null;
        }
    }
}
