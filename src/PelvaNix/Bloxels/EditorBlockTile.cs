/*
 * Pairs a spawned editor tile's transform with the data that created it and the block color copied
 * at creation time. Unload destroys the whole spawned GameObject.
 */
using UnityEngine;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EditorTools;

namespace PelvaNix.Bloxels
{
    /// <summary>
    /// A tile to represent block data in the view.
    /// </summary>
    public sealed class EditorBlockTile : ITile<EditorBlockTile>
    {
        private EditorBlockTileData _tileData;
        public ITileData<EditorBlockTile> TileData => _tileData;
        public IntPoint2D CurrentCoordinate => _tileData.LoadedCoordinate;
        public Transform Transform { get; set; }
        public byte blockColor;

        public void Unload()
        {
            Object.Destroy(Transform.gameObject);
        }

        /// <summary>
        /// The tile takes the transform of the given EditorTile, so Unload destroys that
        /// component's GameObject.
        /// </summary>
        public EditorBlockTile(EditorBlockTileData tileData, EditorTile editorTile, byte blockColor)
        {
            _tileData = tileData;
            Transform = editorTile.transform;
            this.blockColor = blockColor;
        }
    }
}
