/*
 * Holds what is needed to spawn one editor tile: a prefab, a parent, a grid coordinate and a
 * block. CreateTile instantiates the prefab and initializes its components with that block and
 * coordinate. It returns an EditorBlockTile that points back to this data.
 */
using System;
using UnityEngine;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EditorTools;

namespace PelvaNix.Bloxels
{
    /// <summary>
    /// Contains the data needed to create one game editor tile.
    /// </summary>
    public sealed class EditorBlockTileData : ITileData<EditorBlockTile>, ICoordinate
    {
        private GameObject prefab;
        private Transform parent;
        public Block block;

        public IntPoint2D LoadedCoordinate { get; set; }

        public EditorBlockTileData(GameObject prefab, Transform parent, IntPoint2D coordinate, Block block)
        {
            LoadedCoordinate = coordinate;
            this.prefab = prefab;
            this.parent = parent;
            this.block = block;
        }

        public EditorBlockTile CreateTile(Action<EditorBlockTile, bool> unloadAction, bool isMidground)
        {
            // The instance is spawned at the world origin with identity rotation under the parent;
            // this method sets no position.
            var tileInstance =
                UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity, parent);

            var editorTile = tileInstance.GetComponent<EditorTile>();
            editorTile.Initialize(block, LoadedCoordinate, isMidground);

            // The prefab must carry both EditorTile and TriggerableEditorTile; if either is
            // absent, GetComponent returns null and its Initialize call throws.
            var triggerableTile = tileInstance.GetComponent<TriggerableEditorTile>();
            triggerableTile.Initialize(block, LoadedCoordinate);

            return new EditorBlockTile(this, editorTile, block.blockColor);
        }
    }
}
