/*
 * Water block entity whose only setup, in top-down levels, moves its mesh renderer to local z = 2;
 * side-view levels leave it where it is. Uninitializing does nothing.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class WaterEntity : StaticEntity, IBlockEntity, IBloxelsEntity
    {
        [SerializeField] private BlockEntityData _data;

        public BlockEntityData Data => _data;

        public void InitializeEntity(GameplayController controller)
        {
            if (controller.TileLoader.CurrentEngineType == GameSettings.Type.TopDown) {
                Data.entityMeshRenderer.transform.localPosition = new Vector3(0f, 0f, 2f);
            }
        }

        public void UninitializeEntity()
        {
        }
    }
}
