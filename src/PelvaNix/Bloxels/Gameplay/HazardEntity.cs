/*
 * A static damaging block. SetCanDamage switches its damage component on or off, and
 * ForceInteraction asks that component to try damaging a given collider directly, without waiting
 * for a collision.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
	public sealed class HazardEntity : StaticEntity, IBlockEntity, IBloxelsEntity
	{
		public BlockEntityData Data => _data;

		[SerializeField]
		private BlockEntityData _data;
		[SerializeField]
		private GiveDamageController _giveDamageController;

		public void InitializeEntity(GameplayController controller)
		{
		}

		public void UninitializeEntity()
		{
		}

		public void SetCanDamage(bool canDamage)
		{
			_giveDamageController.enabled = canDamage;
		}

		public void ForceInteraction(Collider2D other)
		{
			_giveDamageController.TryGiveDamage(other);
		}
	}
}
