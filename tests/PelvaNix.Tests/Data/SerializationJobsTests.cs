/*
 * Saves assets, games and asset bundles through the converters into a temp folder and loads them
 * back. Each result is compared with DeepEquals and then by single fields that carry config
 * values, trigger parameters and asset types. The binary decoration converter must also refuse a
 * file whose header is corrupted. The last test loads a game's JSON and its asset bundle
 * separately, then joins them by assigning AssetData, so that blocks find their art.
 */
using System.IO;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.DataStructures.Serialization;
using PelvaNix.Utilities;
using Xunit;

namespace PelvaNix.Tests.Data
{
    /// <summary>
    /// Jobs 1 to 4: assets and games saved to a folder and loaded back through the converters.
    /// </summary>
    public class SerializationJobsTests
    {
        [Fact]
        public void DecorationSavedAsCustomBinaryLoadsBackAndBadHeaderIsRefused()
        {
            using var folder = new TempFolder();
            var converter = new DecorationCustomBinaryConverter(folder.Path);
            var decoration = Bloxels.DataStructures.Utilities.CreateRandomDecoration(13, 13, 3, 8);
            decoration.SetDirty();

            // The file is saved under the name "tree" and read back through the same converter;
            // BuildFilePath gives that file's location for the corruption step below.
            converter.SerializeToFileSystem(decoration, "tree");
            var loaded = converter.DeserializeFromFileSystem("tree");

            Assert.True(decoration.DeepEquals(loaded, true));
            Assert.Equal(decoration.Frames[2].blockColors, loaded.Frames[2].blockColors);

            var bytes = File.ReadAllBytes(converter.BuildFilePath("tree"));
            // Read as a little-endian Int32, the first four bytes become 65535. The result is
            // saved as "bad", which must load as null.
            bytes[0] = 0xFF; bytes[1] = 0xFF; bytes[2] = 0; bytes[3] = 0; // total size past the data
            File.WriteAllBytes(converter.BuildFilePath("bad"), bytes);
            Assert.Null(converter.DeserializeFromFileSystem("bad"));
        }

        [Fact]
        public void AssetsSavedAsJsonLoadBack()
        {
            using var folder = new TempFolder();

            // Each asset type gets its own JsonConverter, named by its own subfolder inside the
            // same temp folder.
            var decorations = new JsonConverter<Decoration>(folder.Path, "Decorations");
            var decoration = Bloxels.DataStructures.Utilities.CreateRandomDecoration(13, 13, 2, 4);
            decorations.SerializeToFileSystem(decoration, "d");
            Assert.True(decoration.DeepEquals(decorations.DeserializeFromFileSystem("d"), true));

            var characters = new JsonConverter<Character>(folder.Path, "Characters");
            var character = Bloxels.DataStructures.Utilities.CreateRandomCharacter(13, 13, 2, 5);
            characters.SerializeToFileSystem(character, "c");
            var loadedCharacter = characters.DeserializeFromFileSystem("c");
            Assert.True(character.DeepEquals(loadedCharacter, true));
            // attackFX is checked on its own beside DeepEquals, as a single config field that must
            // survive the round trip.
            Assert.Equal(character.Config.attackFX, loadedCharacter.Config.attackFX);

            var backgrounds = new JsonConverter<Background>(folder.Path, "Backgrounds");
            var background = Bloxels.DataStructures.Utilities.CreateRandomBackground();
            // The quick art holds a decoration at slot 2 and a character at slot 5. After loading,
            // slot 5 must still be a Character, so the saved form keeps each slot's asset type.
            background.quickArt.AddAssetAtPosition(decoration, 2);
            background.quickArt.AddAssetAtPosition(character, 5);
            backgrounds.SerializeToFileSystem(background, "b");
            var loadedBackground = backgrounds.DeserializeFromFileSystem("b");
            Assert.True(background.DeepEquals(loadedBackground, true));
            Assert.IsType<Character>(loadedBackground.quickArt.Assets[5]);
        }

        [Fact]
        public void GameSavedAsJsonKeepsBlocksMidgroundConfigsAndTriggers()
        {
            using var folder = new TempFolder();
            var converter = new GameJsonConverter(folder.Path, "Games");
            var art = Bloxels.DataStructures.Utilities.CreateRandomDecoration();
            var game = new Game(DefaultAssets.Instance.DefaultCharacter, new Background());
            game.playerStartCoordinate = new IntPoint2D(40, 41);
            // Covers one block per config or trigger kind: plain Green, Pink with health and a
            // music trigger, White with story text and a weather trigger, Yellow with a
            // collectible and a keyed door trigger, and Purple with a patroller.
            game.SetBlockAtLocation(1, 1, new Block((byte)BlockColor.Green, art, null, null));
            game.SetBlockAtLocation(2, 1, new Block((byte)BlockColor.Pink, art, new PowerupHealth(5), new ChangeMusicTriggerData(3, true)));
            game.SetBlockAtLocation(3, 1, new Block((byte)BlockColor.White, art, new StoryText("hello|there", 2, StoryText.Checkpoint.ON), new WeatherFxTriggerData(2)));
            game.SetBlockAtLocation(4, 1, new Block((byte)BlockColor.Yellow, art, new SpecialCollectibleConfig("Key"), new KeyedDoorTriggerData("Key", true, art.InternalId)));
            game.SetBlockAtLocation(5, 1, new Block((byte)BlockColor.Purple, art, new EnemyPatroller(), null));
            // A midground tile is stored apart from the blocks, so loaded.Blocks still counts only
            // the five blocks.
            game.SetMidgroundAtLocation(new IntPoint2D(7, 8), new MidgroundTile(art));

            converter.SerializeToFileSystem(game, "level");
            var loaded = converter.DeserializeFromFileSystem("level");

            Assert.Equal(new IntPoint2D(40, 41), loaded.playerStartCoordinate);
            Assert.Equal(5, loaded.Blocks.Count);
            Assert.True(game.DeepEquals(loaded));
            Assert.Equal(art.InternalId, loaded.Midground[new IntPoint2D(7, 8)].InternalId);
            Assert.Equal(5, ((PowerupHealth)loaded.Blocks[new IntPoint2D(2, 1)].configData).recoveryPoints);
            var story = (StoryText)loaded.Blocks[new IntPoint2D(3, 1)].configData;
            // The pipe inside the story text must come back as it was written, together with the
            // checkpoint flag.
            Assert.Equal(("hello|there", StoryText.Checkpoint.ON), (story.text, story.checkpoint));
            Assert.Equal("Key", ((SpecialCollectibleConfig)loaded.Blocks[new IntPoint2D(4, 1)].configData).ItemID);
            Assert.True(((ChangeMusicTriggerData)loaded.Blocks[new IntPoint2D(2, 1)].triggerData).IsOneTimeUse);
            Assert.Equal(2, ((WeatherFxTriggerData)loaded.Blocks[new IntPoint2D(3, 1)].triggerData).Params.weatherType);
            Assert.True(((KeyedDoorTriggerData)loaded.Blocks[new IntPoint2D(4, 1)].triggerData).Params.consumesKey);
        }

        [Fact]
        public void GameAssetBundleSavedAsJsonLoadsBackAndLinksTheBlocks()
        {
            using var folder = new TempFolder();
            var converter = new GameAssetJsonConverter(folder.Path, "Assets");
            var art = Bloxels.DataStructures.Utilities.CreateRandomDecoration();
            var enemy = Bloxels.DataStructures.Utilities.CreateRandomCharacter();
            var game = new Game(Bloxels.DataStructures.Utilities.CreateRandomCharacter(), Bloxels.DataStructures.Utilities.CreateRandomBackground());
            game.SetBlockAtLocation(1, 1, new Block((byte)BlockColor.Green, art, null, null));
            game.SetBlockAtLocation(2, 1, new Block((byte)BlockColor.Purple, enemy, new EnemyFlyer(), null));
            game.SetBlockAtLocation(3, 1, new Block((byte)BlockColor.Red, DefaultAssets.Instance.Decorations[1], null, null));
            game.AssetData.quickArt.AddAssetAtPosition(art, 0);

            converter.SerializeToFileSystem(game.AssetData, "bundle");
            var loaded = converter.DeserializeFromFileSystem("bundle");

            Assert.True(game.AssetData.character.DeepEquals(loaded.character, true));
            Assert.True(game.AssetData.background.DeepEquals(loaded.background, true));
            Assert.True(game.AssetData.quickArt.DeepEquals(loaded.quickArt));
            // The blocks and the quick art reference three distinct assets, yet the decoration
            // lookup holds two.
            Assert.Equal(2, loaded.DecorationLookup.Assets.Count);

            // The game goes to JSON and back in memory through a converter built without a folder.
            // Assigning the loaded bundle as AssetData then lets the blocks resolve their Asset:
            // the enemy matches by content, and the default decoration is the very DefaultAssets
            // instance.
            var gameJson = new GameJsonConverter().Serialize(game);
            var reloaded = new GameJsonConverter().Deserialize(gameJson);
            reloaded.AssetData = loaded;
            Assert.True(enemy.DeepEquals(reloaded.Blocks[new IntPoint2D(2, 1)].Asset));
            Assert.Same(DefaultAssets.Instance.Decorations[1], reloaded.Blocks[new IntPoint2D(3, 1)].Asset);
        }
    }
}
