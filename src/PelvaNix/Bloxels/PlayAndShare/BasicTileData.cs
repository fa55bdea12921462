/*
 * Read-only description of one tile to spawn: its prefab, parent, block color, decoration and grid
 * coordinate. CreateTile instantiates the prefab at the cell under the parent. It then tells the
 * instance's BasicTileComponent which decoration to show and returns a BasicTile that points back
 * to this data.
 */
using System;

using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;

using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
	public sealed class BasicTileData : ITileData<BasicTile>, ICoordinate
	{
        public readonly GameObject prefab;
        public readonly Transform parent;
        public readonly byte blockColor;
        public readonly Decoration displayDecoration;
        private readonly IntPoint2D _loadedCoordinate;

        public IntPoint2D LoadedCoordinate { get => _loadedCoordinate; set => Debug.LogError("Not Implemented"); }

		public BasicTileData(GameObject prefab, Transform parent, byte blockColor, Decoration displayDecoration, IntPoint2D coordinate)
		{
            this.prefab = prefab;
            this.parent = parent;
            this.blockColor = blockColor;
            this.displayDecoration = displayDecoration;
            _loadedCoordinate = coordinate;
		}

		public BasicTile CreateTile(Action<BasicTile, bool> unloadAction, bool isMidground)
		{
			// The 0.5 offsets match SnapToNearestCell's cell centering. Midground tiles get z 0.1
			// instead of 0, which separates the two layers in depth.
			GameObject tileGameObject = GameObject.Instantiate(prefab, _loadedCoordinate.ToLocalPosition(0.5f, 0.5f, isMidground ? 0.1f: 0), Quaternion.identity, parent);
            BasicTileComponent basicTileComponent = tileGameObject.GetComponent<BasicTileComponent>();
            basicTileComponent.UpdateDisplay(displayDecoration);
			
			return new BasicTile(this, tileGameObject.transform);
		}
	}
}
