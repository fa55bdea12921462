/*
 * Wraps one spawned tile. It reads its coordinate from the BasicTileData it was built from, and
 * Unload destroys the whole game object behind its Transform.
 */
using PelvaNix.Utilities;

using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
	public sealed class BasicTile : ITile<BasicTile>
	{
		private BasicTileData _tileData;

		public ITileData<BasicTile> TileData => _tileData;

		public IntPoint2D CurrentCoordinate => _tileData.LoadedCoordinate;

		public Transform Transform { get; set; }

		public BasicTile(BasicTileData tileData, Transform transform)
		{
			_tileData = tileData;
			Transform = transform;
		}

		public void Unload()
		{
			Object.Destroy(Transform.gameObject);
		}
	}
}
