using System;
using System.Collections.Generic;
using PelvaNix.Bloxels.DataStructures.Serialization;
using PelvaNix.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
    /// <summary>
    /// A game: a 169 by 169 map (13 by 13 rooms of 13 by 13 cells) of coloured blocks with their
    /// art, configs and triggers, midground art behind them, a player start, and the asset data
    /// that holds the art. JsonGame is its serialized form.
    /// </summary>
    public sealed class Game : Asset, ICopyAsset
    {
        public const int MAP_SPAN = 169;
        public const int ROOM_SPAN = 13;

        public static readonly IntPoint2D CenterCoordinate = new IntPoint2D(MAP_SPAN / 2, MAP_SPAN / 2);
        public static readonly IntPoint2D DefaultPlayerStartCoordinate = CenterCoordinate;

        public IntPoint2D playerStartCoordinate;
        public string builtWithVersion;

        public Dictionary<IntPoint2D, Block> Blocks { get; private set; }
        public Dictionary<IntPoint2D, MidgroundTile> Midground { get; private set; }
        public List<byte> MusicTriggerTrackList { get; private set; }

        private GameAssetData _assetData;

        /// <summary>
        /// Setting the asset data links every block and midground tile to its art by id; a block
        /// whose art is not held gets the default decoration of its colour.
        /// </summary>
        public GameAssetData AssetData
        {
            get { return _assetData; }
            set
            {
                _assetData = value;
                LinkAssets();
            }
        }

        #region constructors
        private Game()
        {
            Blocks = new Dictionary<IntPoint2D, Block>();
            Midground = new Dictionary<IntPoint2D, MidgroundTile>();
            MusicTriggerTrackList = new List<byte>();
            playerStartCoordinate = DefaultPlayerStartCoordinate;
            builtWithVersion = Application.version;
        }

        public Game(Character character, Background background)
            : this()
        {
            this.internalId = ID.Generate();
            this.TimeLastModified = TimeStamp.Generate();
            _assetData = new GameAssetData(character, background);
        }

        /// <summary>
        /// Rebuilds the maps, the configs and triggers of the blocks and the music triggers' track
        /// list. The art is linked when the asset data is set.
        /// </summary>
        public Game(JsonGame jsonGame)
            : this()
        {
            this.internalId = jsonGame.internalId;
            this.TimeLastModified = jsonGame.timeLastModified;
            this.playerStartCoordinate = jsonGame.playerStartCoordinate;

            for (int i = 0; i < jsonGame.blocksPoints.Count && i < jsonGame.blocks.Count; i++)
            {
                Blocks[jsonGame.blocksPoints[i]] = jsonGame.blocks[i];
            }

            for (int n = 0; n < jsonGame.configBlockIndices.Count && n < jsonGame.blobs.Count; n++)
            {
                jsonGame.TryAddConfigData(jsonGame.blocks[jsonGame.configBlockIndices[n]], jsonGame.blobs[n]);
            }

            for (int n = 0; n < jsonGame.triggerBlockIndices.Count && n < jsonGame.triggers.Count; n++)
            {
                var block = jsonGame.blocks[jsonGame.triggerBlockIndices[n]];
                jsonGame.TryAddTriggerData(block, jsonGame.triggers[n]);
                if (block.triggerData is ChangeMusicTriggerData music && !MusicTriggerTrackList.Contains(music.Params.musicChoice))
                {
                    MusicTriggerTrackList.Add(music.Params.musicChoice);
                }
            }

            for (int i = 0; i < jsonGame.midgroundPoints.Count && i < jsonGame.midgroundTiles.Count; i++)
            {
                Midground[jsonGame.midgroundPoints[i]] = jsonGame.midgroundTiles[i];
            }

            _assetData = new GameAssetData(null, null);
        }
        #endregion

        private void LinkAssets()
        {
            if (_assetData == null) { return; }

            var lookup = _assetData.DecorationLookup;
            foreach (var block in Blocks.Values)
            {
                Asset asset = lookup[block.InternalId];
                if (asset != null) { block.Asset = asset; }
                else if (block.Asset == null) { block.SetToDefaultAsset(); }
            }

            foreach (var tile in Midground.Values)
            {
                Asset asset = lookup[tile.InternalId];
                if (asset != null) { tile.Asset = asset; }
                else if (tile.Asset == null) { tile.SetToDefaultAsset(); }
            }
        }

        #region blocks
        public bool SetBlockAtLocation(int x, int y, Block block)
        {
            return SetBlockAtLocation(new IntPoint2D(x, y), block);
        }

        public bool SetBlockAtLocation(IntPoint2D location, Block block)
        {
            return SetBlockAtLocation(location, block, out _);
        }

        /// <summary>
        /// A null block clears the cell. Returns true only when the cell changed; the art of the
        /// new block is kept in the asset data.
        /// </summary>
        public bool SetBlockAtLocation(IntPoint2D location, Block block, out Block oldBlock)
        {
            Blocks.TryGetValue(location, out oldBlock);

            if (block == null)
            {
                return RemoveBlockAtLocation(location);
            }

            if (oldBlock != null && ReferenceEquals(oldBlock.Asset, block.Asset) && oldBlock.DeepEquals(block))
            {
                return false;
            }

            Blocks[location] = block;
            _assetData?.AddAssetReference(block.Asset);
            SetDirty();
            return true;
        }

        public bool RemoveBlockAtLocation(IntPoint2D location)
        {
            if (!Blocks.Remove(location)) { return false; }

            SetDirty();
            return true;
        }

        /// <summary>
        /// Gives the block in the cell new art; false when the cell is empty or already shows it.
        /// </summary>
        public bool SetAssetAtLocation(IntPoint2D location, Asset asset)
        {
            Block block;
            if (asset == null || !Blocks.TryGetValue(location, out block) || ReferenceEquals(block.Asset, asset))
            {
                return false;
            }

            block.Asset = asset;
            _assetData?.AddAssetReference(asset);
            SetDirty();
            return true;
        }

        public bool SetMidgroundAtLocation(IntPoint2D location, MidgroundTile tile)
        {
            if (tile == null) { return RemoveMidgroundAtLocation(location); }

            MidgroundTile oldTile;
            if (Midground.TryGetValue(location, out oldTile) && ReferenceEquals(oldTile.Asset, tile.Asset))
            {
                return false;
            }

            Midground[location] = tile;
            _assetData?.AddAssetReference(tile.Asset);
            SetDirty();
            return true;
        }

        public bool RemoveMidgroundAtLocation(IntPoint2D location)
        {
            if (!Midground.Remove(location)) { return false; }

            SetDirty();
            return true;
        }

        /// <summary>
        /// The story blocks whose config is an end flag, by location.
        /// </summary>
        public Dictionary<IntPoint2D, Block> GetEndFlags()
        {
            var endFlags = new Dictionary<IntPoint2D, Block>();
            foreach (var kvp in Blocks)
            {
                if (kvp.Value.configData is StoryEndFlag)
                {
                    endFlags.Add(kvp.Key, kvp.Value);
                }
            }
            return endFlags;
        }

        /// <summary>
        /// Counts the blocks of a kind; coins are collectible blocks that carry no item other than
        /// a coin.
        /// </summary>
        public int GetBlockCount(BlockType type, Specif specif)
        {
            int count = 0;
            foreach (var block in Blocks.Values)
            {
                if (block.blockColor != (byte)type) { continue; }

                if (specif == Specif.Any)
                {
                    count++;
                }
                else if (specif == Specif.Coin)
                {
                    var item = block.configData as SpecialCollectibleConfig;
                    if (item == null || item.ItemID == SpecialCollectibleConfig.Choice.Coin.ToString()) { count++; }
                }
            }
            return count;
        }
        #endregion

        #region map
        /// <summary>
        /// One palette index per cell of the 169 by 169 map: the block colour where there is a
        /// block, otherwise the background.
        /// </summary>
        public void GetRawMapTextureData(byte[] buffer)
        {
            FillMap(buffer, false);
        }

        /// <summary>
        /// Like GetRawMapTextureData, but every block shows as terrain so that the map gives away
        /// no hazards, items or enemies.
        /// </summary>
        public void GetRawMapTextureDataObfuscated(byte[] buffer)
        {
            FillMap(buffer, true);
        }

        private void FillMap(byte[] buffer, bool obfuscated)
        {
            if (buffer.Length != MAP_SPAN * MAP_SPAN)
            {
                throw new ArgumentException(string.Format("Map buffer must hold {0} bytes. Length: {1}", MAP_SPAN * MAP_SPAN, buffer.Length));
            }

            var background = _assetData != null ? _assetData.background : null;
            if (background != null && background.Width == MAP_SPAN && background.Height == MAP_SPAN)
            {
                background.GetRawTextureData(buffer);
            }
            else
            {
                Array.Clear(buffer, 0, buffer.Length);
            }

            foreach (var kvp in Blocks)
            {
                var p = kvp.Key;
                if (p.x < 0 || p.y < 0 || p.x >= MAP_SPAN || p.y >= MAP_SPAN) { continue; }

                buffer[p.y * MAP_SPAN + p.x] = obfuscated ? (byte)BlockColor.Green : kvp.Value.blockColor;
            }
        }

        public void SetMapTexturePixels(Texture2D texture, byte[] buffer)
        {
            GetRawMapTextureData(buffer);
            texture.LoadRawTextureData(buffer);
            texture.Apply();
        }

        /// <summary>
        /// Draws the whole map at one texture pixel per art pixel (2197 by 2197, palette indices)
        /// into the final texture. frameBuffer holds one 13 by 13 frame and backgroundBuffer the
        /// 169 by 169 background; the frame and background textures receive the last frame drawn
        /// and the background.
        /// </summary>
        public void CreateMapTextureFull(byte[] frameBuffer, byte[] backgroundBuffer, Texture2D frameTexture, Texture2D backgroundTexture, Texture2D finalTexture)
        {
            int side = MAP_SPAN * ROOM_SPAN;
            var map = new byte[side * side];
            RenderRegion(new IntPoint2D(0, 0), MAP_SPAN, MAP_SPAN, frameBuffer, map);

            var background = _assetData != null ? _assetData.background : null;
            if (background != null && background.Width == MAP_SPAN && background.Height == MAP_SPAN)
            {
                background.GetRawTextureData(backgroundBuffer);
                backgroundTexture.LoadRawTextureData(backgroundBuffer);
                backgroundTexture.Apply();
            }

            frameTexture.LoadRawTextureData(frameBuffer);
            frameTexture.Apply();
            finalTexture.LoadRawTextureData(map);
            finalTexture.Apply();
        }

        /// <summary>
        /// Draws cellsX by cellsY cells from firstCell at 13 pixels a cell, as palette indices, rows
        /// from the bottom: the background (one background pixel per cell), then the midground
        /// art, then the blocks' art, each frame's transparent pixels letting what is below show.
        /// frameBuffer is scratch for one 13 by 13 frame.
        /// </summary>
        internal void RenderRegion(IntPoint2D firstCell, int cellsX, int cellsY, byte[] frameBuffer, byte[] pixels)
        {
            int width = cellsX * ROOM_SPAN;
            Array.Clear(pixels, 0, pixels.Length);

            var background = _assetData != null ? _assetData.background : null;
            if (background != null)
            {
                for (int cy = 0; cy < cellsY; cy++)
                {
                    int by = firstCell.y + cy;
                    for (int cx = 0; cx < cellsX; cx++)
                    {
                        int bx = firstCell.x + cx;
                        if (bx < 0 || by < 0 || bx >= background.Width || by >= background.Height) { continue; }

                        byte value = background.PaletteLookup[background.BlockColors[by * background.Width + bx]];
                        for (int y = 0; y < ROOM_SPAN; y++)
                        {
                            int row = (cy * ROOM_SPAN + y) * width + cx * ROOM_SPAN;
                            for (int x = 0; x < ROOM_SPAN; x++) { pixels[row + x] = value; }
                        }
                    }
                }
            }

            foreach (var kvp in Midground)
            {
                DrawCell(pixels, width, kvp.Key - firstCell, cellsX, cellsY, kvp.Value.Asset, frameBuffer);
            }

            foreach (var kvp in Blocks)
            {
                DrawCell(pixels, width, kvp.Key - firstCell, cellsX, cellsY, kvp.Value.Asset, frameBuffer);
            }
        }

        private static void DrawCell(byte[] pixels, int width, IntPoint2D cell, int cellsX, int cellsY, Asset asset, byte[] frameBuffer)
        {
            if (cell.x < 0 || cell.y < 0 || cell.x >= cellsX || cell.y >= cellsY) { return; }

            Frame frame = null;
            if (asset is Decoration decoration && decoration.HasFrameData())
            {
                frame = decoration.Frames[0];
            }
            else if (asset is Character character)
            {
                character.GetFirstNonemptyFrame(out frame);
            }

            if (frame == null || frame.width != ROOM_SPAN || frame.blockColors.Length != frameBuffer.Length) { return; }

            frame.GetRawTextureData(frameBuffer);
            for (int y = 0; y < ROOM_SPAN; y++)
            {
                int row = (cell.y * ROOM_SPAN + y) * width + cell.x * ROOM_SPAN;
                for (int x = 0; x < ROOM_SPAN; x++)
                {
                    byte value = frameBuffer[y * ROOM_SPAN + x];
                    if (value != 0) { pixels[row + x] = value; }
                }
            }
        }
        #endregion

        #region Asset implementation
        public override bool IsEmpty()
        {
            return Blocks.Count == 0 && Midground.Count == 0;
        }

        /// <summary>
        /// Same id; blocks, midground tiles and the asset bundle are copied, the art is shared.
        /// </summary>
        public Game Clone()
        {
            var clone = new Game
            {
                internalId = this.internalId,
                playerStartCoordinate = this.playerStartCoordinate,
                builtWithVersion = this.builtWithVersion,
                _assetData = this._assetData?.Clone()
            };
            clone.TimeLastModified = this.TimeLastModified;

            foreach (var kvp in Blocks)
            {
                var block = kvp.Value;
                clone.Blocks.Add(kvp.Key, new Block(block.blockColor, block.Asset, block.configData?.Clone(), block.triggerData?.Clone()));
            }
            foreach (var kvp in Midground)
            {
                clone.Midground.Add(kvp.Key, kvp.Value.Clone());
            }
            clone.MusicTriggerTrackList.AddRange(MusicTriggerTrackList);

            return clone;
        }

        public override Asset CloneAsset()
        {
            return Clone();
        }

        public Asset CopyWithNewID()
        {
            var copy = Clone();
            copy.internalId = ID.Generate();
            return copy;
        }

        /// <summary>
        /// Same id, player start, blocks (colour, art id, config, trigger) and midground art.
        /// </summary>
        public override bool DeepEquals(Asset other)
        {
            var game = other as Game;
            if (game == null || game.internalId != internalId || game.playerStartCoordinate != playerStartCoordinate ||
                game.Blocks.Count != Blocks.Count || game.Midground.Count != Midground.Count)
            {
                return false;
            }

            foreach (var kvp in Blocks)
            {
                Block theirs;
                if (!game.Blocks.TryGetValue(kvp.Key, out theirs) || !kvp.Value.DeepEquals(theirs)) { return false; }
            }

            foreach (var kvp in Midground)
            {
                MidgroundTile theirs;
                if (!game.Midground.TryGetValue(kvp.Key, out theirs) || !kvp.Value.Equals(theirs)) { return false; }
            }

            return true;
        }
        #endregion
    }
}
