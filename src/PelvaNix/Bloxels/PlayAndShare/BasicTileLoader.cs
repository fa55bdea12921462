/*
 * Builds the tile data that the base tile loader renders, from a grid of blocks and a grid of
 * midground tiles. Each block becomes a one-element list of BasicTileData under its coordinate,
 * and the finished dictionary goes to the base class through SetBackingDataReference. Midground
 * tiles map one-to-one into a dictionary that goes to SetMidgroundReference. Both paths get their
 * decoration either straight from a Decoration asset or from a character's first nonempty
 * animation state. UpdateDataAtLocation rebuilds a single coordinate through the same
 * CreateTileData path.
 */
using UnityEngine;
using System.Collections.Generic;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public sealed class BasicTileLoader : TileLoader<BasicTile, BasicTileData>
    {
        [SerializeField]
        private GameObject _tilePrefab;

        public void InitializeBackingData(Dictionary<IntPoint2D, Block> blocks)
        {
            // The capacity is preset to the block count because every entry in blocks produces
            // exactly one key here.
            var blockData = new Dictionary<IntPoint2D, List<BasicTileData>>(blocks.Count);

            foreach (var block in blocks)
            {
                var coordinate = block.Key;
                var data = block.Value;
                var asset = data.Asset;
                // The capacity is 1 because this loader stores a single tile per coordinate, even
                // though the base type allows a list.
                var tiles = new List<BasicTileData>(1);
                tiles.Add(CreateTileData(data.blockColor, asset, coordinate));
                blockData.Add(coordinate, tiles);
            }

            SetBackingDataReference(blockData);
        }

        private BasicTileData CreateTileData(byte blockColor, Asset asset, IntPoint2D coordinate)
        {
            Decoration decoration;

            // A Decoration asset is used as is, and any other asset is cast to Character.
            if (asset is Decoration)
            {
                decoration = asset as Decoration;
            }
            else
            {
                Character.AnimationStates state;
                var character = asset as Character;
                // The block color is passed so the character state is chosen for that color.
                // CreateMidground calls the overload without a color.
                character.GetFirstNonemptyState(out decoration, out state, blockColor);
            }

            return new BasicTileData(_tilePrefab, tileWrapper, blockColor, decoration, coordinate);
        }

        public void UpdateDataAtLocation(byte blockColor, Asset asset, IntPoint2D coordinate)
        {
            UpdateData(coordinate, CreateTileData(blockColor, asset, coordinate));
        }

        public void InitializeMidgroundData(Dictionary<IntPoint2D, MidgroundTile> midground)
        {
            // Any exception while building is logged by its message only. When that happens,
            // SetMidgroundReference is skipped and the previous midground reference stays in
            // place.
            try
            {
                var backingDictionary = new Dictionary<IntPoint2D, BasicTileData>(midground.Count);

                foreach (var pair in midground)
                {
                    var coordinate = pair.Key;
                    var data = pair.Value;
                    backingDictionary.Add(coordinate, CreateMidground(coordinate, data));
                }

                SetMidgroundReference(backingDictionary);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        private BasicTileData CreateMidground(IntPoint2D coordinate, MidgroundTile midGround)
        {
            Decoration decoration;
            var character = midGround.Asset as Character;

            if (character == null)
            {
                decoration = midGround.Asset as Decoration;
            }
            else
            {
                Character.AnimationStates state;
                character.GetFirstNonemptyState(out decoration, out state);
            }

            // Midground tiles always get the fixed color value 4 rather than a per-tile color.
            return new BasicTileData(_tilePrefab, tileWrapper, 4, decoration, coordinate);
        }
    }
}
