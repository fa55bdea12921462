/*
 * A static block entity for midground tiles that exposes its serialized BlockEntityData; its
 * initialize and uninitialize hooks do nothing.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
	public sealed class MidgroundEntity : StaticEntity, IBlockEntity, IBloxelsEntity
	{
		public BlockEntityData Data => _data;

		[SerializeField]
		private BlockEntityData _data;

		public void InitializeEntity(GameplayController controller)
		{
		}

		public void UninitializeEntity()
		{
		}
	}
}
