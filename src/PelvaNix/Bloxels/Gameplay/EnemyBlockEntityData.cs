/*
 * Enemy block data that, after the base setup, configures the entity as a character from the
 * block's asset; the entity must be a CharacterEntity.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    [System.Serializable]
	public sealed class EnemyBlockEntityData : BlockEntityData
	{
		public override void Initialize(Block block, Entity entity)
		{
			base.Initialize(block, entity);
			(entity as CharacterEntity).Initialize(block.Asset);
		}
	}
}
