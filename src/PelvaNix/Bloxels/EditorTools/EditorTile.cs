/*
 * Shared setup for tiles placed on the editor grid. Initialize places the tile at the center of
 * its grid cell and tints the backing sprite with the block's palette color. It then hands the
 * block color to the mesh material through a property block and gives the block's asset to the
 * decoration mesh renderer. Subclasses override Initialize and call this version first.
 */
using UnityEngine;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay.Rendering;

namespace PelvaNix.Bloxels.EditorTools
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer), typeof(DecorationMeshRenderer))]
    public abstract class EditorTile : MonoBehaviour
    {
        public const float X_POSITION_OFFSET = 0.5f;
        public const float Y_POSITION_OFFSET = 0.5f;
        public const float Z_POSITION_OFFSET = 0.0f;
        /// <summary>
        /// Midground tiles sit 0.1 further along z than foreground tiles.
        /// </summary>
        public const float MG_Z_POSITION_OFFSET = 0.1f;
        private const byte BACKING_TILE_OPACITY = 191; // out of 255
        private const byte MG_BACKING_TILE_OPACITY = 0; // out of 255

        [SerializeField, HideInInspector]
        protected MeshFilter meshFilter;

        [SerializeField, HideInInspector]
        protected MeshRenderer meshRenderer;

        [SerializeField, HideInInspector]
        protected DecorationMeshRenderer decorationMeshRenderer;

        [SerializeField]
        private SpriteRenderer _backingTileRenderer;

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, so the hidden
        /// references are filled without manual wiring. The context menu does the same on demand.
        /// </summary>
        private void Reset()
        {
            GetSerializedComponentReferences();
        }

        [ContextMenu("Get Local Serialized Component References")]
        private void GetSerializedComponentReferences()
        {
            this.GetComponentForced(ref meshFilter);
            this.GetComponentForced(ref meshRenderer);
            this.GetComponentForced(ref decorationMeshRenderer);
        }

        public virtual void Initialize(Block block, IntPoint2D coordinate, bool isMidground)
        {
        	// Coordinate (3,4) lands at (3.5, 4.5, 0), the center of that cell, or at z 0.1 for a
        	// midground tile.
        	transform.localPosition =  new Vector3(coordinate.x + X_POSITION_OFFSET, coordinate.y + Y_POSITION_OFFSET, isMidground ? MG_Z_POSITION_OFFSET : Z_POSITION_OFFSET);

            var backingColor = ColorUtilities.AllPaletteColors[block.blockColor];
            // Midground backing tiles get zero opacity, so only foreground tiles show a visible
            // backing.
            backingColor.a = isMidground ? MG_BACKING_TILE_OPACITY : BACKING_TILE_OPACITY;
            _backingTileRenderer.color = backingColor;

            // Set block color for palette swapping.
            var propertyBlock = new MaterialPropertyBlock();
            // Reading the renderer's current block first keeps its other per-renderer overrides
            // when the color is written back.
            meshRenderer.GetPropertyBlock(propertyBlock);
            propertyBlock.SetInt("_BlockColor", block.blockColor); 
            meshRenderer.SetPropertyBlock(propertyBlock);

            // Set the decoration mesh renderer.
            decorationMeshRenderer.SetAsset(block.Asset, Gameplay.Rendering.SyncAnimationPhase.ON, true);
        }
    }
}
