/*
 * Two-state switch, OFF or ON, for syncing the animation phase.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay.Rendering
{
    public enum SyncAnimationPhase
    {
        OFF,
        ON
    }
}
