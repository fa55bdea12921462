/*
 * Exercises the game builder through its own controls. Each test opens it with the fixture's
 * OpenBuilder or OpenOlderBuilder, taps, strokes and drags at block coordinates, clicks parts
 * looked up by name, then reads the result from the game's block map, midground, settings and the
 * builder's state. Art and backgrounds come from the guest's library: they are saved with
 * SaveTheGuestsArt and picked from the library overlay's cells once RunUntil sees their titles.
 * Undo and Redo follow most changes, so the tests also fix how many undo steps each gesture makes.
 */
using System.Linq;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Editor2;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.UI;
using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PelvaNix.Tests.Arcade;
using Xunit;
using BloxelsUtilities = PelvaNix.Bloxels.DataStructures.Utilities;

namespace PelvaNix.Tests.Editors
{
    /// <summary>
    /// The game builder's jobs, each through GameEditorController as the editor screen opens it.
    /// </summary>
    public sealed class GameBuilderTests : GameBuilderScene
    {
        /// <summary>
        /// Returns null for an empty cell, which the erase, move and undo checks rely on. It reads
        /// the block map, not the tiles drawn.
        /// </summary>
        private Block At(int x, int y) => Game.Blocks.TryGetValue(new IntPoint2D(x, y), out var block) ? block : null;

        [Fact]
        public void BlocksArePaintedWithEachColourToolAndErased_AGestureIsOneUndoStep()
        {
            OpenBuilder();
            // Each of the eight colour tools is tapped once into consecutive cells: Green at 78
            // through White at 85, all on row 88.
            var colors = new[] { BlockColor.Green, BlockColor.Red, BlockColor.Orange, BlockColor.Yellow, BlockColor.Blue, BlockColor.Purple, BlockColor.Pink, BlockColor.White };
            for (int i = 0; i < colors.Length; i++)
            {
                Click(ColorTool(colors[i]));
                Tap(78 + i, 88);
            }

            // Each cell holds its tool's colour, in the list's order.
            Assert.Equal(colors.Select(c => (byte)c), Enumerable.Range(78, 8).Select(x => At(x, 88).blockColor));
            // The hot bar's tools give the enemy, power-up and story colours their configs.
            Assert.IsType<EnemyPatroller>(At(83, 88).configData);
            // Following the list's order from 78, Purple is at 83, Pink at 84 and White at 85.
            Assert.IsType<PowerupHealth>(At(84, 88).configData);
            Assert.IsType<StoryText>(At(85, 88).configData);
            // Yellow, at 81, is a plain block with no config.
            Assert.Null(At(81, 88).configData);
            // The tile loader keeps one tile per painted cell, and the erase below must remove
            // that tile too.
            var tiles = Part<GameEditorTileLoader>("TileLoader").Tiles;
            Assert.True(tiles.ContainsKey(new IntPoint2D(78, 88)));

            // One stroke of the eraser across the row is one undo step.
            Click(Part<GameEditorEraserTool>("Eraser"));
            // The eraser covers the eight cells from 78 to 85 in one press, drag and release.
            Stroke(78, 88, 85, 88);
            Assert.All(Enumerable.Range(78, 8), x => Assert.Null(At(x, 88)));
            Assert.False(tiles.ContainsKey(new IntPoint2D(78, 88)));

            // The first undo brings the whole erased row back, which shows the stroke was one
            // step.
            Click(Part<SecondaryToolClickSingleUse>("Undo"));
            Assert.All(Enumerable.Range(78, 8), x => Assert.NotNull(At(x, 88)));
            // The second undo takes back only the last paint tap, White at 85, and leaves Pink at
            // 84, so each tap was its own step.
            Click(Part<SecondaryToolClickSingleUse>("Undo"));
            Assert.Null(At(85, 88));
            Assert.NotNull(At(84, 88));
            // Redo puts the White block back.
            Click(Part<SecondaryToolClickSingleUse>("Redo"));
            Assert.Equal((byte)BlockColor.White, At(85, 88).blockColor);
        }

        [Fact]
        public void AMarqueeSelectionIsMovedStampedAndDropped_EachChangeOneUndoStep()
        {
            OpenBuilder();
            // With no tool chosen, this stroke paints three blocks at 78 to 80 on row 86, in green
            // as the checks on row 89 show. The same stroke with the marquee on then selects them.
            Stroke(78, 86, 80, 86);
            Click(Part<Button>("MarqueeOn"));
            Stroke(78, 86, 80, 86);
            Assert.Equal(3, Builder.GameState.selectedBlocks.Count);

            // Dragged up three cells, stamped there, dragged on and dropped by a tap elsewhere.
            Press(79, 86);
            DragTo(79, 89);
            Release(dragged: true);
            // Duplicate leaves a copy at 78 to 80 on row 89 while the selection stays held.
            // Dragging the selection four columns right puts it at 82 to 84, and the tap at (75,
            // 80) drops it.
            Click(Part<SecondaryToolClickSingleUse>("Duplicate"));
            Press(79, 89);
            DragTo(83, 89);
            Release(dragged: true);
            Tap(75, 80);

            // Both the stamp and the dropped selection end up on row 89, and row 86 is left empty.
            Assert.Empty(Builder.GameState.selectedBlocks);
            Assert.All(new[] { 78, 79, 80, 82, 83, 84 }, x => Assert.Equal((byte)BlockColor.Green, At(x, 89).blockColor));
            Assert.All(new[] { 78, 79, 80 }, x => Assert.Null(At(x, 86)));

            // The first undo takes back the drop: the selection's blocks return to row 86, where
            // they were lifted, while the stamp at 78 stays.
            Click(Part<SecondaryToolClickSingleUse>("Undo"));
            Assert.All(new[] { 78, 79, 80 }, x => Assert.NotNull(At(x, 86)));
            Assert.Null(At(84, 89));
            Assert.NotNull(At(78, 89));
            // The second undo takes back the stamp.
            Click(Part<SecondaryToolClickSingleUse>("Undo"));
            Assert.Null(At(78, 89));
            Assert.NotNull(At(78, 86));
        }

        [Fact]
        public void TheHerosStartIsMovedByItsHandleAndByARoomClickOnTheMap_WhichShowsTheRooms()
        {
            OpenBuilder();
            // These three blocks at 88 to 90 on row 87 are for the map to show.
            Stroke(88, 87, 90, 87);
            // The press at (84, 84) picks up the hero's start handle, and the drag sets the start
            // to where it is released.
            Press(84, 84);
            DragTo(86, 88);
            Release(dragged: true);
            Assert.Equal(new IntPoint2D(86, 88), Game.playerStartCoordinate);

            // Clicking the minimap opens the full map.
            Click(Part<Minimap>("Minimap"));
            var map = MapContainer.GetComponentInChildren<GameEditorMap>();
            // One pixel a block: the painted blocks show, an empty cell does not.
            Texture2D mapTexture = Part<Image>("EditorMap").sprite.texture;
            // The map texture is 169 pixels wide (13 rooms of 13 cells), so cell (x, y) is pixel y
            // * 169 + x. The painted cell (89, 87) is therefore pixel 87 * 169 + 89.
            Assert.NotEqual(0, mapTexture.GetPixels32()[87 * 169 + 89].a);
            Assert.Equal(0, mapTexture.GetPixels32()[60 * 169 + 60].a);

            // A tap on room (2, 3) of the map's 13 by 13 rooms puts the hero in its centre cell.
            var grid = Part<GridInputReceiver>("EditorMapGrid");
            Rect rect = grid.GridTransform.RectTransformToScreenRect(null);
            // The point lies 2.5 and 3.5 room sizes in from the grid's lower-left corner, which is
            // the centre of room (2, 3). That room spans cells 26 to 38 and 39 to 51, so its
            // centre cell is (26 + 6, 39 + 6) = (32, 45).
            var tap = new PointerEventData(EventSystem.current) { position = rect.min + new Vector2(2.5f, 3.5f) * (rect.size / 13f) };
            // Down, up and click are sent by hand, in the order a real tap arrives.
            grid.OnPointerDown(tap);
            grid.OnPointerUp(tap);
            grid.OnPointerClick(tap);
            Assert.Equal(new IntPoint2D(32, 45), Game.playerStartCoordinate);
            // The camera moves to the centre of that cell, half a cell past its corner.
            Assert.Equal(new Vector2(32.5f, 45.5f), (Vector2)Part<Camera>("BuilderCamera").transform.localPosition);
            Assert.Equal(new Vector2(20f, 30f), Part<RectTransform>("EditorMapHero").anchoredPosition);

            // Tapping the overlay closes the map, and the destroyed map then compares equal to
            // null through Unity's object equality.
            Click(Part<UITapOverlay>("EditorMapOverlay"));
            Assert.True(map == null);
        }

        [Fact]
        public void BlockConfigsAreSetInTheirPopups()
        {
            OpenBuilder();
            // Purple makes an enemy, Pink a power-up, Yellow a collectible and White a story
            // block. The tap at 82 uses White, the last tool chosen, to make a second story block.
            foreach (var (color, x) in new[] { (BlockColor.Purple, 78), (BlockColor.Pink, 79), (BlockColor.Yellow, 80), (BlockColor.White, 81) })
            {
                Click(ColorTool(color));
                Tap(x, 88);
            }
            Tap(82, 88);
            // On the Config tab, a tap on a block opens its popup instead of painting.
            Click(Part<Button>("ConfigTab"));

            // The enemy: speed, size, health (below 1 is raised to 1), death effect and attack.
            Tap(78, 88);
            // Slider values are indices: speed 2 reads as Speed3 and size 1 as Double, as the
            // tuple below checks.
            Part<SliderSimple>("EnemySpeed").value = 2;
            Part<SliderSimple>("EnemySize").value = 1;
            Part<SliderSimple>("EnemyHealth").value = 0;
            Click(Part<CharacterLabRadioButton>("EnemyDeathFX1"));
            Click(Part<CharacterLabRadioButton>("EnemyAttackStyle1"));
            Click(Part<Button>("EnemySave"));
            // The enemy's settings live on its Character asset's Config, not in configData.
            var enemy = ((Character)At(78, 88).Asset).Config;
            Assert.Equal((CharacterConfig.Speed.Speed3, CharacterConfig.Size.Double, (byte)1, CharacterConfig.DeathFX.Magic, CharacterConfig.AttackStyle.Projectile),
                (enemy.speed, enemy.size, enemy.health, enemy.deathFX, enemy.attackStyle));

            // The power-up: health points, then a character swap whose character the lab sets up.
            Tap(79, 88);
            Part<SliderSimple>("PowerupHealth").value = 5;
            // Tapping the overlay closes the popup and keeps its values.
            Click(Part<Button>("PowerupPopupTapOverlay"));
            Assert.Equal(5, ((PowerupHealth)At(79, 88).configData).recoveryPoints);
            Tap(79, 88);
            // PowerupType0 switches the power-up to a character swap, and the swap's character
            // gets its own lab.
            Click(Part<CharacterLabRadioButton>("PowerupType0"));
            Part<SliderSimple>("LabSpeed").value = 2;
            Click(Part<Button>("PowerupPopupTapOverlay"));
            Assert.Equal(CharacterConfig.Speed.Speed3, ((PowerupCharacter)At(79, 88).configData).character.Config.speed);
            // The swap's character is separate from the hero, so setting its speed leaves the
            // hero's speed as it was.
            Assert.NotEqual(CharacterConfig.Speed.Speed3, Game.AssetData.character.Config.speed);

            // The collectible: a coin (no config) made a key, key C.
            Tap(80, 88);
            // Mode 1 turns the coin into a key, and key index 2 picks KeyC, counting from A at 0.
            Click(Part<CharacterLabRadioButton>("CollectibleMode1"));
            Click(Part<CharacterLabRadioButton>("CollectibleKey2"));
            Click(Part<Button>("CollectiblePopupTapOverlay"));
            Engine.Step(10);
            Assert.Equal("KeyC", ((SpecialCollectibleConfig)At(80, 88).configData).ItemID);

            // The story block: a bubble of text and a checkpoint; the other one an end flag.
            Tap(81, 88);
            Click(Part<Button>("StoryAddBubble"));
            Engine.Step(10);
            Part<AdvancedInputFieldPlugin.AdvancedInputField>("StoryInputField").Text = "Hello";
            Click(Part<Button>("StoryPopupTapOverlay"));
            Engine.Step(10);
            Click(Part<Toggle>("StoryCheckpoint"));
            Click(Part<Button>("StoryPopupTapOverlay"));
            Engine.Step(10);
            var story = (StoryText)At(81, 88).configData;
            Assert.Equal(("Hello", StoryText.Checkpoint.ON), (story.text, story.checkpoint));
            // On the second White block, mode 1 makes an end flag and option 2 sets its curtain
            // effect.
            Tap(82, 88);
            Click(Part<CharacterLabRadioButton>("StoryMode1"));
            Click(Part<CharacterLabRadioButton>("StoryEndFlag2"));
            Click(Part<Button>("StoryPopupTapOverlay"));
            Engine.Step(10);
            Assert.Equal(StoryEndFlag.VFX.Curtain, ((StoryEndFlag)At(82, 88).configData).vfx);
        }

        [Fact]
        public void TriggersAreSetOnBlocksInTheirPopups_ATapOnAnEmptyCellDoesNothing()
        {
            OpenBuilder();
            // Three plain blocks at 78 to 80 on row 88 carry the three triggers.
            Stroke(78, 88, 80, 88);
            Click(Part<Button>("TriggersTab"));
            Engine.Step(2);

            // The keyed door, the tab's first tool: key B, kept when the door opens, and art of the
            // guest's from the library on it.
            SaveTheGuestsArt((BloxelsUtilities.CreateSolidDecoration((byte)BlockColor.Red), "Gate"));
            Tap(78, 88);
            // Key option 1 gives KeyB, and consumes-key option 1 keeps the key, as the check below
            // expects.
            Click(Part<CharacterLabRadioButton>("DoorKey1"));
            Click(Part<CharacterLabRadioButton>("DoorConsumesKey1"));
            // The cover button opens the library, and picking Gate closes it.
            Click(Part<Button>("DoorCover"));
            Assert.True(RunUntil(() => Library.Titles(AssetType.Decoration).Contains("Gate")));
            Click(Library.Cell("Gate"));
            Assert.True(RunUntil(() => !Library.Shown));
            Click(Part<Button>("KeyedDoorPopupTapOverlay"));
            var door = (KeyedDoorTriggerData)At(78, 88).triggerData;
            Assert.Equal(("KeyB", false), (door.Params.keyItemID, door.Params.consumesKey));
            // The picked art is added to the game's decoration lookup under the id the door
            // stores.
            Assert.True(Game.AssetData.DecorationLookup.Assets.ContainsKey(door.Params.internalId));

            // The music swap: the third track from its library, played once; the game lists it.
            Click(Part<Button>("Editor Tool - ChangeMusic"));
            Tap(79, 88);
            // This picks the track whose choice is 2, the third counting from 0.
            var track = Part<MusicLibrary>("MusicSwapLibrary").GetComponentsInChildren<MusicLibraryItem>().Single(item => item.TrackInfo.choice == 2);
            Click(track.transform.Find("Select"));
            Click(Part<Toggle>("MusicOneTimeUse"));
            Click(Part<Button>("MusicSwapPopupTapOverlay"));
            var music = (ChangeMusicTriggerData)At(79, 88).triggerData;
            Assert.Equal((2, true), (music.Params.musicChoice, music.IsOneTimeUse));
            // The game's music trigger track list now includes track 2.
            Assert.Contains((byte)2, Game.MusicTriggerTrackList);

            // The weather, one undo step.
            Click(Part<Button>("Editor Tool - WeatherFx"));
            Tap(80, 88);
            Click(Part<CharacterLabRadioButton>("Weather2"));
            Click(Part<Button>("WeatherPopupTapOverlay"));
            Assert.Equal(2, ((WeatherFxTriggerData)At(80, 88).triggerData).Params.weatherType);
            // Undo clears the weather trigger but leaves the block.
            Click(Part<SecondaryToolClickSingleUse>("Undo"));
            Assert.Null(At(80, 88).triggerData);

            Engine.Step(10);
            // With the weather tool still active, a tap on an empty cell adds no block and opens
            // no popup.
            Tap(83, 89);
            Assert.Null(At(83, 89));
            Assert.False(Part<TriggerWeatherPopup>("WeatherPopup").gameObject.activeSelf);
        }

        [Fact]
        public void TheHeroAndMusicAreSetInTheGlobalSettings_TheTitleCartridgeAndEngineInThePublishingSettings()
        {
            OpenBuilder();

            // The hero in the character lab, headed as the hero's; its speed and health are kept.
            Click(Part<Button>("CharacterSettingsButton"));
            Assert.Equal("Hero Settings", Part<TextMeshProUGUI>("CharacterLabHeader").text);
            // Speed index 1 reads as Speed2, and health 4 is kept as given.
            Part<SliderSimple>("EnemySpeed").value = 1;
            Part<SliderSimple>("EnemyHealth").value = 4;
            Click(Part<Button>("EnemySave"));
            Engine.Step(10);
            Assert.Equal((CharacterConfig.Speed.Speed2, (byte)4), (Game.AssetData.character.Config.speed, Game.AssetData.character.Config.health));
            // Back in the builder, the hero's start handle shows again.
            Assert.True(Part<Transform>("StartHandle").gameObject.activeSelf);

            // The background, from the guest's backgrounds in the library.
            var hills = BloxelsUtilities.CreateSolidBackground((byte)BlockColor.Green, 20);
            // A solid green background is saved to the guest's library as Hills.
            SaveTheGuestsArt((hills, "Hills"));
            Click(Part<Button>("BackgroundSettingsButton"));
            Assert.True(RunUntil(() => Library.Titles(AssetType.Background).Contains("Hills")));
            Click(Library.Cell("Hills"));
            Assert.True(RunUntil(() => Game.AssetData.background.InternalId == hills.InternalId));
            // The builder draws it: one palette index a pixel.
            Assert.Equal(20, Part<BackgroundRenderer>("BuilderBackground").Sprite.texture.GetPixels32()[0].a);

            // The music: the library lists the bucket's tracks and the one chosen is the game's.
            Click(Part<Button>("MusicSettingsButton"));
            var track = Part<MusicLibrary>("BuilderMusicLibrary").GetComponentsInChildren<MusicLibraryItem>().Single(item => item.TrackInfo.choice == 3);
            Click(track.transform.Find("Select"));
            // Choosing a track sets the game's global music to that track's choice.
            Assert.Equal(3, Builder.GameState.gameSettings.GlobalMusic);

            Click(Part<Button>("PublishingSettingsButton"));
            var title = Part<InputField>("TitleInput");
            title.text = "Castle";
            // Setting text in code does not raise onEndEdit, so it is raised by hand, as ending an
            // edit would raise it.
            title.onEndEdit.Invoke(title.text);
            Part<SliderSimple>("HeroPose").value = 1;
            Part<SliderSimple>("CartridgeType").value = 2;
            Part<SliderSimple>("LabelHue").value = 3;
            var shade = Part<SliderSimple>("LabelBrightness");
            // Brightness at its maximum is stored as that maximum in CartridgeFillColor.
            shade.value = shade.MaxValue;
            // The engine toggle switches the game to top-down.
            Click(Part<Toggle>("EngineToggle"));
            Click(Part<Button>("PublishingHide"));
            var settings = Builder.GameState.gameSettings;
            Assert.Equal(("Castle", (byte)1, (byte)2, (byte)shade.MaxValue, GameSettings.Type.TopDown),
                (Builder.GameState.gameTitle, settings.CartridgePose, settings.Cartridge, settings.CartridgeFillColor, settings.EngineType));
            Assert.Equal("Castle", Part<TextMeshProUGUI>("BuilderTitle").text);
            // Under the top-down engine the midground tab is named Floor.
            Assert.Equal("Floor", Part<TextMeshProUGUI>("MidgroundTabText").text);
        }

        [Fact]
        public void TheGameIsSavedOnLeavingTheBuilderAndLoadsBackWhole()
        {
            OpenBuilder();
            // A plain Red block, a Purple enemy, a Pink power-up and a White story block go at 78
            // to 81, and each must survive the reload with its config.
            foreach (var (color, x) in new[] { (BlockColor.Red, 78), (BlockColor.Purple, 79), (BlockColor.Pink, 80), (BlockColor.White, 81) })
            {
                Click(ColorTool(color));
                Tap(x, 88);
            }
            Click(Part<Button>("TriggersTab"));
            Engine.Step(2);
            Click(Part<Button>("Editor Tool - ChangeMusic"));
            // A music swap of track 2 goes on the Red block; then the global music is set to 1 and
            // the hero's start is moved to (86, 86).
            Tap(78, 88);
            Click(Part<MusicLibrary>("MusicSwapLibrary").GetComponentsInChildren<MusicLibraryItem>().Single(item => item.TrackInfo.choice == 2).transform.Find("Select"));
            Click(Part<Button>("MusicSwapPopupTapOverlay"));
            Click(Part<Button>("MusicSettingsButton"));
            Click(Part<MusicLibrary>("BuilderMusicLibrary").GetComponentsInChildren<MusicLibraryItem>().Single(item => item.TrackInfo.choice == 1).transform.Find("Select"));
            Press(84, 84);
            DragTo(86, 86);
            Release(dragged: true);
            // The id and version are kept to find the saved game and to check that its version
            // moved on.
            string id = Builder.GameState.serverId;
            int syncVersion = Builder.GameState.syncVersion;
            // Unity sends the app's pause when the OS backgrounds it; the stand-in engine does not.
            Builder.OnApplicationPause(true);
            // The pause saves once, raising the sync version by exactly one.
            Assert.Equal(syncVersion + 1, Builder.GameState.syncVersion);

            // Leaving the builder (the editor screen clears its containers) saves the game, which
            // the asset manager hands to the guest's offline data service a second later.
            Master.ClearContainers();
            // Enough frames run to cover 1.5 seconds, past the one-second hand-off; at 1/60 second
            // a frame that is 90 frames.
            Engine.Step(Mathf.CeilToInt(1.5f / Engine.FrameDeltaTime));
            GameMetaData saved = null;
            // The saved game is read back through the asset manager's callback.
            SingletonComponent<AssetManager>.Instance.GetGame(id, meta => saved = meta);
            Assert.True(RunUntil(() => saved != null));
            Assert.True(saved.SyncVersion > syncVersion);

            // Opened again from the library, as the editor screen opens a game.
            Master.InitializeGameMode(saved, false);
            Engine.Step(2);
            // Everything set before leaving comes back: the colours, configs, music trigger and
            // track list, global music and hero's start.
            Assert.Equal(new[] { BlockColor.Red, BlockColor.Purple, BlockColor.Pink, BlockColor.White }.Select(c => (byte)c), Enumerable.Range(78, 4).Select(x => At(x, 88).blockColor));
            Assert.IsType<EnemyPatroller>(At(79, 88).configData);
            Assert.IsType<PowerupHealth>(At(80, 88).configData);
            Assert.IsType<StoryText>(At(81, 88).configData);
            Assert.Equal(2, ((ChangeMusicTriggerData)At(78, 88).triggerData).Params.musicChoice);
            Assert.Contains((byte)2, Game.MusicTriggerTrackList);
            Assert.Equal(1, Builder.GameState.gameSettings.GlobalMusic);
            Assert.Equal(new IntPoint2D(86, 86), Game.playerStartCoordinate);
        }

        [Fact]
        public void ArtFromTheHotBarIsPutOnBlocks_MidgroundArtIsPaintedAndErased()
        {
            OpenBuilder();
            // A blue decoration titled Sky is saved for the library.
            SaveTheGuestsArt((BloxelsUtilities.CreateSolidDecoration((byte)BlockColor.Blue), "Sky"));
            var art = Part<HotBarController>("HotBar").ArtTools;

            // An empty slot opens the library; the art picked there fills it and is the one in use.
            Click(Part<Button>("ArtTab"));
            PickFromTheLibrary(art.GetByIndex(0), "Sky");
            // Quick-art slot 0 holds the picked art, and its first frame's first block is blue.
            Assert.Equal((byte)BlockColor.Blue, ((Decoration)Game.AssetData.quickArt.Assets[0]).Frames[0].blockColors[0]);

            // Art goes only on blocks.
            Stroke(80, 83, 82, 83);
            Tap(80, 86);
            Assert.All(new[] { 80, 81, 82 }, x => Assert.Same(art.GetByIndex(0).Asset, At(x, 83).Asset));
            Assert.Null(At(80, 86));

            Click(Part<Button>("MidgroundTab"));
            PickFromTheLibrary(art.GetByIndex(0), "Sky");
            Stroke(80, 87, 82, 87);
            // Midground art is kept per cell in Game.Midground, apart from the block map.
            Assert.All(new[] { 80, 81, 82 }, x => Assert.Same(art.GetByIndex(0).Asset, Game.Midground[new IntPoint2D(x, 87)].Asset));
            Click(Part<GameEditorEraserTool>("Eraser"));
            // Erasing one midground cell is one undo step, as the undo and redo below show.
            Tap(81, 87);
            Assert.False(Game.Midground.ContainsKey(new IntPoint2D(81, 87)));
            Click(Part<SecondaryToolClickSingleUse>("Undo"));
            Assert.True(Game.Midground.ContainsKey(new IntPoint2D(81, 87)));
            Click(Part<SecondaryToolClickSingleUse>("Redo"));
            Assert.False(Game.Midground.ContainsKey(new IntPoint2D(81, 87)));
        }

        /// <summary>A tap on an empty art slot, the art of that title tapped in the library, the library closed.</summary>
        private void PickFromTheLibrary(ArtTool slot, string title)
        {
            // Clicking an empty slot opens the library.
            Click(slot);
            Assert.True(RunUntil(() => Library.Titles(AssetType.Decoration).Contains(title)));
            Click(Library.Cell(title));
            Assert.True(RunUntil(() => slot.Asset != null));
            // The library is closed with its dismiss button and given 20 frames.
            Click(Part<Button>("Dismiss"));
            Engine.Step(20);
        }

        [Fact]
        public void TheOlderBuilderPlacesAndMovesBlocksAndCopiesARoomShiftedOnAndPastedThere()
        {
            // The older builder keeps its game in EditorState and has its own navigation.
            OpenOlderBuilder();
            var game = EditorState.CurrentGame;
            Click(Part<Button>("OlderZoomToggle"));
            Engine.Step(10);
            Assert.True(OlderNavigation.ZoomedIn);

            // The register's fourth bay is green (block colour 4).
            TapGrid(Part<GridInputReceiver>("OlderRegister"), 0, 3);
            // With the green bay chosen, the drag paints 80 to 82 on row 86.
            DragGrid(OlderMap, (80, 86), (82, 86));
            Assert.All(new[] { 80, 81, 82 }, x => Assert.Equal((byte)BlockColor.Green, game.Blocks[new IntPoint2D(x, 86)].blockColor));

            // The room in view copied, the view shifted a room right, the copy pasted there.
            Click(Part<AdjustmentTool>("OlderCopy"));
            Click(Part<Button>("OlderShiftRight"));
            Engine.Step(10);
            Assert.Equal(new IntPoint2D(97, 84), OlderNavigation.CurrentViewCenterCoordinate);
            // Paste puts the room 13 columns on, so 80 to 82 become 93 to 95. The whole room comes
            // across, not just the painted row: (91, 83) holds a block as well.
            Click(Part<AdjustmentTool>("OlderPaste"));
            Assert.All(new[] { 93, 94, 95 }, x => Assert.Equal((byte)BlockColor.Green, game.Blocks[new IntPoint2D(x, 86)].blockColor));
            Assert.True(game.Blocks.ContainsKey(new IntPoint2D(91, 83)));

            // The move tool: a block picked up and dropped on an empty cell.
            Click(Part<AdjustmentTool>("OlderMoveTool"));
            DragGrid(OlderMap, (93, 86), (95, 89));
            Assert.False(game.Blocks.ContainsKey(new IntPoint2D(93, 86)));
            Assert.Equal((byte)BlockColor.Green, game.Blocks[new IntPoint2D(95, 89)].blockColor);

            // An immediate zoom out, as the editor's navigation reset makes one, ends once.
            int zoomedOut = 0;
            // The GoToCoordinate call below is that zoom out, and the counter must end at exactly
            // one.
            OlderNavigation.OnZoomOutComplete += () => zoomedOut++;
            OlderNavigation.GoToCoordinate(new IntPoint2D(84, 84), OlderNavigation.ViewSpanFar, true, true);
            Assert.Equal(1, zoomedOut);
        }

        [Fact]
        public void ACharacterPutOnACharacterSwapPowerUpIsTheCharacterItSwapsTo()
        {
            // The game is built before opening: quick-art slot 0 holds a blue decoration and slot
            // 1 a clone of the default character.
            var game = BloxelsUtilities.CreateDefaultGame();
            game.AssetData.quickArt.AddAssetAtPosition(BloxelsUtilities.CreateSolidDecoration((byte)BlockColor.Blue), 0);
            game.AssetData.quickArt.AddAssetAtPosition(DefaultAssets.Instance.DefaultCharacter.Clone(), 1);
            OpenBuilder(game);
            Click(Part<Button>("ColorTab"));
            // A pink block is made a character-swap power-up in its popup.
            Click(ColorTool(BlockColor.Pink));
            Tap(80, 86);
            Click(Part<Button>("ConfigTab"));
            Tap(80, 86);
            Click(Part<CharacterLabRadioButton>("PowerupType0"));
            Click(Part<Button>("PowerupPopupTapOverlay"));

            Click(Part<Button>("ArtTab"));
            // Art slot 1, the character, is then put on that block.
            Click(Part<HotBarController>("HotBar").ArtTools.GetByIndex(1));
            Tap(80, 86);

            Assert.IsType<Character>(At(80, 86).Asset);
            // The block's asset and the power-up's swap character are the same object, not two
            // copies.
            Assert.Same(At(80, 86).Asset, ((PowerupCharacter)At(80, 86).configData).character);
        }

        [Fact]
        public void TheGameIsTestPlayedFromTheBuilderAndTheEditorComesBackWhereTheHeroStopped()
        {
            OpenBuilder();
            // Test play runs the game inside the builder.
            Click(Part<Button>("TestGameplayButton"));

            // The editor's canvas and tiles give way to the game, played from the camera's cell.
            Assert.True(Builder.IsTesting);
            Assert.False(Part<GameEditorTileLoader>("TileLoader").gameObject.activeSelf);
            Assert.False(Part<RectTransform>("_headerContainer").gameObject.activeSelf);
            // The hero must land before it is steered.
            Assert.True(Gameplay.RunUntilGrounded());
            Gameplay.Stick.right = true;
            // Right is held until the hero passes x = 87, for at most 600 frames, then released;
            // 30 more frames let it come to rest.
            Assert.True(Engine.RunUntil(() => Gameplay.Hero.transform.localPosition.x > 87f, 600));
            Gameplay.Stick.right = false;
            Engine.Step(30);
            // The cell the hero stands in, taken by flooring its position.
            var stopped = ((Vector2)Gameplay.Hero.transform.localPosition).FloorToPoint();

            // The end-test button in the game's HUD: the editor is back, its hero's start where the
            // hero stood.
            Click(Part<UIInteractable>("EndTest(Clone)"));
            Assert.False(Builder.IsTesting);
            Assert.True(Part<GameEditorTileLoader>("TileLoader").gameObject.activeSelf);
            Assert.True(Part<RectTransform>("_headerContainer").gameObject.activeSelf);
            Assert.False(Gameplay.Root.activeSelf);
            // Ending the test moves the hero's start to the cell where the hero stopped.
            Assert.Equal(stopped, Game.playerStartCoordinate);
        }
    }
}
