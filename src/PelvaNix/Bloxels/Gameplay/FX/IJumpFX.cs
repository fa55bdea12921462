/*
 * Plays a jump effect on an entity mesh renderer using the character's configuration.
 */
using UnityEngine;

using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay.Rendering;

namespace PelvaNix.Bloxels.Gameplay.FX
{
    public interface IJumpFX
    {
        void Play(EntityMeshRenderer renderer, CharacterConfig config);
    }
}
