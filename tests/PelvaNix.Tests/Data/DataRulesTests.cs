/*
 * Pins down data rules that the save and edit paths depend on, each test working on objects in
 * memory. The rules covered are the decoration binary size and its refusal of short, negative or
 * oversized data, and which triggers JsonGame copies. They also cover which config class
 * ConfigData.Create picks for each block colour, and when Game.SetBlockAtLocation reports a
 * change.
 */
using System;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.DataStructures.Serialization;
using PelvaNix.Utilities;
using Xunit;

namespace PelvaNix.Tests.Data
{
    /// <summary>
    /// The rules the save and edit jobs rest on: the binary layout and its refusals, which triggers
    /// a saved game keeps, which block colours carry which config, and how a game's cells change.
    /// </summary>
    public class DataRulesTests
    {
        [Fact]
        public void BinaryLayoutIsFixedAndShortOrNegativeDataIsRefused()
        {
            var decoration = Bloxels.DataStructures.Utilities.CreateRandomDecoration(13, 13, 1, 6);
            byte[] bytes = DecorationSerializer.Serialize(ref decoration);
            // The expected length is the sum the test spells out, 20 + 198 + 1 = 219, and the
            // Int32 read at byte 16 must equal the 198 part of it.
            Assert.Equal(20 + 198 + 1, bytes.Length);
            Assert.Equal(198, BitConverter.ToInt32(bytes, 16));

            using var folder = new TempFolder();
            var converter = new DecorationCustomBinaryConverter(folder.Path);
            // Cutting the array to 200 bytes, 19 short of 219, must make Deserialize return null
            // instead of an object.
            Assert.Null(converter.Deserialize(bytes[..200]));

            var negative = (byte[])bytes.Clone();
            // Writing -1 as the Int32 at byte 12 of a copy must also be refused with null.
            BitConverter.GetBytes(-1).CopyTo(negative, 12);
            Assert.Null(converter.Deserialize(negative));

            var frame = new Frame();
            var hugeFrame = FrameSerializerBytes(decoration.Frames[0]);
            // Writes 100000 as the Int32 at byte 4 of one serialized frame.
            // FrameSerializer.Deserialize must then return false and leave the target frame's
            // width at 0.
            BitConverter.GetBytes(100000).CopyTo(hugeFrame, 4);
            Assert.False(FrameSerializer.Deserialize(hugeFrame, ref frame));
            Assert.Equal(0, frame.width);
        }

        /// <summary>
        /// Lets a frame be passed by value to FrameSerializer.Serialize, whose parameter is ref, so
        /// the ref points at this method's own parameter.
        /// </summary>
        private static byte[] FrameSerializerBytes(Frame frame)
        {
            return FrameSerializer.Serialize(ref frame);
        }

        [Fact]
        public void SavedGameSkipsTriggerlessTypesAndRefusesUnknownTriggers()
        {
            var art = Bloxels.DataStructures.Utilities.CreateRandomDecoration();
            var game = new Game(DefaultAssets.Instance.DefaultCharacter, new Background());
            // The block is set with a trigger whose triggerType is None, and JsonGame must leave
            // it out of its triggers list.
            var silent = new WeatherFxTriggerData(1) { triggerType = TriggerData.TriggerType.None };
            game.SetBlockAtLocation(0, 0, new Block((byte)BlockColor.Green, art, null, silent));

            var json = new JsonGame(game);
            Assert.Empty(json.triggers);

            var block = new Block((byte)BlockColor.Green, art, null, null);
            // Assert.Throws needs the exact type, so TryAddTriggerData must throw a plain
            // Exception for the reference built with 42 and an empty JSON object.
            Assert.Throws<Exception>(() => json.TryAddTriggerData(block, new TriggerReference(new IntPoint2D(0, 0), 42, "{}")));
        }

        [Fact]
        public void ConfigFollowsTheBlockColour()
        {
            Assert.IsType<PowerupHealth>(ConfigData.Create(BlockColor.Pink, ConfigData.Type.Health));
            var swap = Assert.IsType<PowerupCharacter>(ConfigData.Create(BlockColor.Pink, ConfigData.Type.CharacterSwap));
            Assert.Same(DefaultAssets.Instance.DefaultCharacter, swap.character);
            Assert.IsType<EnemyPatroller>(ConfigData.Create(BlockColor.Purple, ConfigData.Type.Patroller));
            // Purple gives an enemy config even for the Health type, so here the colour decides
            // the family before the type is looked at.
            Assert.IsType<EnemyFlyer>(ConfigData.Create(BlockColor.Purple, ConfigData.Type.Health));
            Assert.IsType<StoryEndFlag>(ConfigData.Create(BlockColor.White, ConfigData.Type.EndFlag));
            Assert.IsType<StoryText>(ConfigData.Create(BlockColor.White, ConfigData.Type.StoryBlock));
            Assert.IsType<SpecialCollectibleConfig>(ConfigData.Create(BlockColor.Yellow, ConfigData.Type.SpecialCollectible));
            // Yellow with a type that is not a collectible, and Green with Health, give no config
            // at all.
            Assert.Null(ConfigData.Create(BlockColor.Yellow, ConfigData.Type.Health));
            Assert.Null(ConfigData.Create(BlockColor.Green, ConfigData.Type.Health));

            // Each of these four colours, paired with the default decoration at the colour's
            // numeric value, makes a configurable block.
            foreach (BlockColor color in new[] { BlockColor.Yellow, BlockColor.Purple, BlockColor.Pink, BlockColor.White })
            {
                Assert.True(new Block((byte)color, DefaultAssets.Instance.Decorations[(int)color], null, null).IsConfigurable);
            }
        }

        [Fact]
        public void GameCellsChangeOnlyWhenTheBlockDiffers()
        {
            var game = new Game(DefaultAssets.Instance.DefaultCharacter, new Background());
            var at = new IntPoint2D(5, 6);
            var block = new Block((byte)BlockColor.White, DefaultAssets.Instance.Decorations[8], new StoryEndFlag(), null);

            Assert.True(game.SetBlockAtLocation(at, block));
            // A block with the same colour, the same asset and a fresh StoryEndFlag counts as
            // unchanged: the call returns false and the end flags still number one.
            Assert.False(game.SetBlockAtLocation(at, new Block((byte)BlockColor.White, block.Asset, new StoryEndFlag(), null)));
            Assert.Single(game.GetEndFlags());
            // Setting null clears the cell, returns true and hands back the replaced block through
            // old.
            Assert.True(game.SetBlockAtLocation(at, null, out var old));
            Assert.Same(block, old);
            // Removing from the now empty cell reports false.
            Assert.False(game.RemoveBlockAtLocation(at));
            Assert.Empty(game.GetEndFlags());
        }
    }
}
