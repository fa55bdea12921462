/*
 * Self-referencing generic constraints tie each tile type to its own tile data. CreateTile builds
 * that tile from an unload callback and a midground flag.
 */
using PelvaNix.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels
{
	public interface ICoordinate
	{
		IntPoint2D LoadedCoordinate { get; set; }
	}

	public interface ITile<T> where T : ITile<T>
	{
		ITileData<T> TileData { get; }
		IntPoint2D CurrentCoordinate { get; }
		void Unload();
	}

	public interface ITileData<T> : ICoordinate where T : ITile<T>
	{
		T CreateTile(System.Action<T, bool> unloadAction, bool isMidground);
	}
}
