/*
 * After the base setup, passes the block's config to the entity, which must be a StoryEntity for
 * the cast to work.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using System;

namespace PelvaNix.Bloxels.Gameplay
{
    [Serializable]
    public sealed class StoryBlockEntityData : BlockEntityData
    {
        public override void Initialize(Block block, Entity entity)
        {
            base.Initialize(block, entity);
            (entity as StoryEntity).Initialize(block.configData);
        }
    }
}
