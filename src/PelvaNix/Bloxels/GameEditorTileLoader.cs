/*
 * Turns a game's block and midground dictionaries into editor tile data for the streaming base
 * loader. Block tiles pick their prefab from the block's color, while midground tiles always use
 * the Ice prefab with a Block wrapped around the midground asset. Single-cell updates pass null
 * data when the block or tile is null. Leaving Game mode disables the loading camera and clears
 * loaded tiles.
 */
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EditorTools;

namespace PelvaNix.Bloxels
{
    public sealed class GameEditorTileLoader : TileLoader<EditorBlockTile, EditorBlockTileData>
    {
        [SerializeField] private GameToolConfigOptions _configOptions;

        protected override void OnEnable()
        {
            base.OnEnable();

            // Subscribed only while enabled, so disabling streaming through DisableStreaming also
            // stops reacting to editor mode changes.
            EditorState.Instance.OnEditorSelected += TileLoaderEditorModeChange;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EditorState.Instance.OnEditorSelected -= TileLoaderEditorModeChange;
        }

        private void TileLoaderEditorModeChange()
        {
            // Any mode other than Game disables the camera and clears tiles. Switching into Game
            // does nothing here.
            if (EditorState.Instance.CurrentMode != EditorState.Mode.Game)
            {
                DisableCamera();
                Clear();
            }
        }

        private EditorBlockTileData CreateTileDataFromBlock(IntPoint2D coordinate, Block block)
        {
            // The prefab is looked up by casting the block's byte color to BlockColor.
            return new EditorBlockTileData(
                _configOptions.EditorTilePrefabs[(BlockColor) block.blockColor],
                tileWrapper,
                coordinate,
                block
            );
        }

        private EditorBlockTileData CreateTileDataFromMidgroundTile(IntPoint2D coordinate, MidgroundTile tile)
        {
            // Every midground tile uses the Ice prefab. Its Block carries the tile's asset with a
            // first argument of 0 and null for the rest.
            return new EditorBlockTileData(
                _configOptions.EditorTilePrefabs[BlockColor.Ice],
                tileWrapper,
                coordinate,
                new Block(0, tile.Asset, null, null)
            );
        }

        public void InitializeBackingData(Dictionary<IntPoint2D, Block> blocks)
        {
            // Each coordinate gets a list holding exactly one tile data entry.
            var tileData = new Dictionary<IntPoint2D, List<EditorBlockTileData>>(blocks.Count);

            foreach (var kvp in blocks)
            {
                var coordinate = kvp.Key;
                var block = kvp.Value;

                var tileDataList = new List<EditorBlockTileData>(1);

                tileDataList.Add(CreateTileDataFromBlock(coordinate, block));

                tileData.Add(coordinate, tileDataList);
            }

            SetBackingDataReference(tileData);
        }

        public void InitializeMidgroundData(Dictionary<IntPoint2D, MidgroundTile> midground)
        {
            var tileData = new Dictionary<IntPoint2D, EditorBlockTileData>(midground.Count);

            foreach (var kvp in midground)
            {
                var coordinate = kvp.Key;
                var tile = kvp.Value;

                tileData.Add(coordinate, CreateTileDataFromMidgroundTile(coordinate, tile));
            }

            SetMidgroundReference(tileData);
        }

        public void UpdateTileDataAtLocation(IntPoint2D coordinate, Block block)
        {
            // Remove tile if there's no block.

            var tileData = block != null ? CreateTileDataFromBlock(coordinate, block) : null;

            // A null block yields null data for this coordinate.
            UpdateData(coordinate, tileData);
        }

        public void UpdateMidgroundTileDataAtLocation(IntPoint2D coordinate, MidgroundTile tile)
        {
            // A null tile yields null midground data for this coordinate.
            var tileData = tile != null ? CreateTileDataFromMidgroundTile(coordinate, tile) : null;

            UpdateMidgroundData(coordinate, tileData);
        }

        public void EnableStreaming()
        {
            // Toggling enabled runs OnEnable or OnDisable, which also adds or removes the editor
            // mode subscription.
            enabled = true;
        }

        public void DisableStreaming()
        {
            enabled = false;
        }

        public void EnableCamera()
        {
            loadingTargetTransform.gameObject.SetActive(true);
        }

        public void DisableCamera()
        {
            loadingTargetTransform.gameObject.SetActive(false);
        }

        /// <summary>
        /// Blocks are loaded before midground, and each call hands the base loader a newly built
        /// dictionary.
        /// </summary>
        public void SetGame(Game game)
        {
            InitializeBackingData(game.Blocks);
            InitializeMidgroundData(game.Midground);
        }
    }
}
