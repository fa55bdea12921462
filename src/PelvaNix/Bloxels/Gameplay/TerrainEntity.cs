/*
 * Static terrain block entity that exposes its serialized block data and needs no setup or
 * teardown.
 */
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class TerrainEntity : StaticEntity, IBlockEntity
    {
        [SerializeField] private BlockEntityData _data;

        public BlockEntityData Data => _data;

        public void InitializeEntity(GameplayController controller)
        {
        }

        public void UninitializeEntity()
        {
        }
    }
}
