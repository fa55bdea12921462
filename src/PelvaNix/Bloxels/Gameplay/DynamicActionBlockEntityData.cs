/*
 * Block data for a moving action block. It sizes the dynamic entity from the block asset's cached
 * bounds at scale 1, then offsets the mesh by the bounds' horizontal offset and moves the entity
 * by the opposite amount.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    [System.Serializable]
	public sealed class DynamicActionBlockEntityData : BlockEntityData
	{
		[SerializeField]
		private AssetBoundsCache _boundsCache;

		public Collider2D damageCollider;

		public override void Initialize(Block block, Entity entity)
		{
			// Routes to the typed overload through an as-cast, so the entity must be a
			// DynamicActionEntity.
			Initialize(block, entity as DynamicActionEntity);
		}

		public void Initialize(Block block, DynamicActionEntity dynamicEntity)
		{
			base.Initialize(block, dynamicEntity);
			AssetBounds _bounds = _boundsCache.Get(block.Asset);
			Vector2 _boundsSize = _bounds.GetSize(0.07692308f);
			dynamicEntity.AdjustSize(_boundsSize, 1f, 13);
			float _boundsHorzOffset = _bounds.GetHorizontalOffset(0.07692308f);
			entityMeshRenderer.transform.localPosition = new Vector3(_boundsHorzOffset, 0f, 0f);
			attachedEntity.SetPositionDelta(new Vector3(-_boundsHorzOffset, 0f, 0f));
		}
	}
}
