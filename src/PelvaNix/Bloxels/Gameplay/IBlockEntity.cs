/*
 * Exposes the block entity data held by an implementing object.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public interface IBlockEntity
    {
        BlockEntityData Data { get; }

    }
}
