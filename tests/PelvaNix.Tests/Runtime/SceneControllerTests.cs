/*
 * Drives the app through real scene loads to check gameplay jobs end to end: the kiosk cycling its
 * test games, loading a saved game by id, the arcade playing a handed-over game, the onboarding
 * demo and the pause menu. Each test opens the app, waits for Home, builds the gameplay scene with
 * Build and wires a scene controller by setting its fields by name. Time moves only when the test
 * steps the engine a fixed number of frames or runs until a condition holds, with Click and the
 * virtual stick acting as the player. Tests that read server data call StartServer and seed the
 * server before Open.
 */
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.Kiosk;
using PelvaNix.Bloxels.Onboarding;
using PelvaNix.Bloxels.PlayAndShare;
using PelvaNix.Platformer2D;
using PelvaNix.Tests.Start;
using PelvaNix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static PelvaNix.Tests.Runtime.GameplayScene;

namespace PelvaNix.Tests.Runtime
{
    /// <summary>
    /// Play jobs inside the app, opened through the host's GameInit scene: the pause menu, the
    /// kiosk and the onboarding demo, and the gameplay scene controllers, each with the gameplay
    /// scene (GameplayScene) and the scene controller's own objects.
    /// </summary>
    public sealed class SceneControllerTests : GameInitFixture
    {
        [Fact]
        public void TheKioskPlaysItsTestGamesOneAfterAnotherAfterAQuitADeathAndACompletedGame()
        {
            Open();
            // Every scene manager call below comes after Home has loaded, so each test starts from
            // the same opened app.
            Assert.True(RunUntilScene(SceneName.Home));
            BloxelsSceneManager.Instance.GoTo(SceneName.KioskMode);
            Assert.True(RunUntilScene(SceneName.KioskMode));
            GameplayScene scene = Build();
            GameplayDemoTransition death = scene.Transition("DeathTransition"), complete = scene.Transition("GameCompleteTransition");
            var kiosk = scene.SceneController<KioskSceneController>(("_titleScreenController", scene.TitleScreen()), ("_gameplayController", scene.Gameplay),
                ("_deathTransition", death), ("_gameCompleteTransition", complete), ("_captureButton", new GameObject("Capture").AddComponent<UIInteractable>()));
            // Two frames let the kiosk controller start and pick its first game before GameMeta is
            // read.
            Engine.Step(2);
            GameMetaData first = kiosk.GameMeta;
            scene.StartFromTitle();
            // Same, not Equal: the title screen plays the very object the kiosk picked.
            Assert.Same(first, scene.State.CurrentMetaData);

            // Quit from the pause menu: the next test game (the other engine) waits on the title.
            Click(scene.PauseButton);
            // Thirty frames give the pause menu time to come up before its quit button is clicked.
            Engine.Step(30);
            Click(scene.QuitButton);
            Click(scene.QuitOk);
            // Quit then its confirmation; one frame later the kiosk has swapped in its next game.
            Engine.Step(1);
            GameMetaData second = kiosk.GameMeta;
            Assert.NotSame(first, second);
            Assert.NotEqual(first.settings.EngineType, second.settings.EngineType);
            // Compared with == null rather than Assert.Null because Unity's overloaded equality
            // makes a destroyed object equal null while the reference itself is still set.
            Assert.True(scene.Gameplay.PlayerEntity == null);

            // A death (this test game has a hazard beside the start and a hero of one point of
            // health): the death transition brings the next one.
            IntPoint2D start = second.asset.playerStartCoordinate;
            // The asset is changed in place before StartFromTitle builds the level, so the new
            // one-health hero is what spawns.
            second.asset.AssetData.character = HeroAsset(new CharacterConfig { health = 1 });
            // Two tiles right of the player start, on the start row: walking right runs the hero
            // into it.
            second.asset.SetBlockAtLocation(start.x + 2, start.y, Block(BlockColor.Red));
            scene.StartFromTitle();
            scene.Stick.right = true;
            // Up to 180 frames for the walk and the death; the stick is released right after so it
            // does not carry into the next game.
            Assert.True(Engine.RunUntil(() => death.gameObject.activeSelf, 180));
            scene.Stick.right = false;
            // PlayThrough runs the transition to its end, which is when the kiosk moves on and
            // shows the title again.
            PlayThrough(death);
            GameMetaData third = kiosk.GameMeta;
            Assert.NotSame(second, third);
            Assert.True(scene.TitleCanvas.activeSelf);

            // A completed game (an end flag beside the start): after the end screen the completion
            // transition brings the next one.
            third.asset.SetBlockAtLocation(start.x + 2, start.y, Block(BlockColor.White, new StoryEndFlag()));
            scene.StartFromTitle();
            scene.Stick.right = true;
            // The end flag camera switching on is the sign the flag was reached.
            Assert.True(Engine.RunUntil(() => scene.EndFlagCamera.gameObject.activeSelf, 180));
            scene.Stick.right = false;
            // A longer limit of 400 frames covers the end screen shown before the completion
            // transition.
            Assert.True(Engine.RunUntil(() => complete.gameObject.activeSelf, 400));
            PlayThrough(complete);
            // One extra frame after the transition before the kiosk's new game is compared.
            Engine.Step(1);
            Assert.NotSame(third, kiosk.GameMeta);
            Assert.True(scene.TitleCanvas.activeSelf);
            Assert.True(scene.Gameplay.PlayerEntity == null);
        }

        /// <summary>A game as the server keeps it once saved; returns its _id.</summary>
        private string SaveOnServer(GameMetaData meta) => Server.Add("game", JsonUtility.ToJson(new ServerGame(meta, meta.asset)));

        [Fact]
        public void GameplaySceneControllerLoadsASavedGameByItsId()
        {
            // The server must run before SaveOnServer, which returns the id the loader is later
            // given.
            StartServer();
            Game game = FloorGame();
            string id = SaveOnServer(new GameMetaData("Saved", "tester", null, 0, GameMetaData.DEFAULT_STATUS, new GameSettings(), game));
            Open();
            Assert.True(RunUntilScene(SceneName.Home));
            GameplayScene scene = Build();
            var loaderObject = new GameObject("ServerGameLoader");
            // Kept inactive so the loader components added next are not woken before their fields
            // are set; Unity defers Awake on an inactive object.
            loaderObject.SetActive(false);
            var input = new GameObject("Id").AddComponent<TMP_InputField>();
            var load = new GameObject("Load").AddComponent<UIInteractable>();
            var loader = SceneKit.Add<UIServerGameLoader>(loaderObject, ("_dropdown", new GameObject("Games").AddComponent<TMP_Dropdown>()),
                ("_loadMore", new GameObject("More").AddComponent<UIInteractable>()), ("_loadGame", load), ("_inputField", input));
            // The UI loader is pointed at the ServerGameLoader found on the same object.
            Engine.SetField(loader, "_loader", loaderObject.GetComponent<ServerGameLoader>());
            scene.SceneController<GameplaySceneController>(("_uiLoader", loader), ("_pause", new GameObject("Pause").AddComponent<UIInteractable>()),
                ("_gameplay", scene.Gameplay), ("_gameplayOrthoSize", 5.5f));

            // It starts with the loader open; the id typed in and Load play that game.
            Engine.Step(2);
            // The controller activates the loader on start, so the id can be typed in.
            Assert.True(loaderObject.activeSelf);
            input.text = id;
            Click(load);
            // Loading goes through the server, so the test waits until the game state has
            // metadata.
            Assert.True(RunUntil(() => scene.State.CurrentMetaData != null));
            Assert.Equal(id, scene.State.CurrentMetaData.serverId);
            // A terrain tile at (4, 2) shows the saved floor, not an empty level, was built.
            Assert.IsType<TerrainEntity>(scene.TileAt(4, 2));
            Assert.False(loaderObject.activeSelf);
            Assert.True(scene.RunUntilGrounded());
        }

        [Fact]
        public void TheArcadePlaysAHandedOverGameCountsThePlayAndReturnsToTheArcade()
        {
            var server = StartServer();
            // AddUser returns the user's id, used as the game's owner and as gameOwnerId in the
            // shared record.
            string owner = server.AddUser("maker", "maker@example.com", "secret");
            Game game = FloorGame(floorEnd: 8);
            // The end flag at (7, 3) stands on the floor that ends at 8, so walking right reaches
            // it.
            game.SetBlockAtLocation(7, 3, Block(BlockColor.White, new StoryEndFlag()));
            var meta = new GameMetaData("Flag run", owner, null, 0, GameMetaData.DEFAULT_STATUS, new GameSettings(), game);
            // Doubled braces in the interpolated string are literal JSON braces; sharedGame holds
            // the id the saved game got on the server.
            var shared = JsonUtility.FromJson<SharedGameMeta>($"{{\"_id\":\"s1\",\"sharedGame\":\"{SaveOnServer(meta)}\",\"title\":\"Flag run\",\"author\":\"maker\",\"gameOwnerId\":\"{owner}\"}}");
            Open();
            Assert.True(RunUntilScene(SceneName.Home));

            // As the arcade's play button does: the game is handed over and gameplay loads.
            AppStateManager.Instance.SetGameToPlay(meta, shared);
            BloxelsSceneManager.Instance.GoToGameplay();
            Assert.True(RunUntilScene(SceneName.Gameplay));
            GameplayScene scene = Build();
            GameplayDemoTransition death = scene.Transition("DeathTransition"), complete = scene.Transition("GameCompleteTransition");
            var cover = new GameObject("GpuCover");
            scene.SceneController<ArcadeGameplaySceneController>(("_titleScreenController", scene.TitleScreen()), ("_gameplayController", scene.Gameplay),
                ("_deathTransition", death), ("_gameCompleteTransition", complete), ("_gpuCover", cover));
            Engine.Step(2);
            // After two frames the controller has hidden the cover.
            Assert.False(cover.activeSelf);
            scene.StartFromTitle();
            Assert.Same(meta, scene.State.CurrentMetaData);

            // To the end flag: the completed play is counted, and after the end screen the
            // completion transition ends the game; a guest's first play asks to join.
            scene.Stick.right = true;
            Assert.True(RunUntil(() => complete.gameObject.activeSelf));
            scene.Stick.right = false;
            // The completed play is counted as soon as the completion transition shows, before it
            // is played through.
            Assert.Equal(1, PrefsManager.GamePlaysCount);
            PlayThrough(complete);
            Assert.Equal(1, PrefsManager.GamePlaysCountEvenWithoutFinish);
            Assert.True(scene.Gameplay.PlayerEntity == null);
            // The join popup comes up after the game ends; NotNow dismisses it and the app goes
            // back to the arcade scene.
            var popup = Object.FindObjectOfType<PopupJoinToday>();
            Click(popup.transform.Find("NotNow").GetComponent<Button>());
            Assert.True(RunUntilScene(SceneName.PlayAndShare));
        }

        [Fact]
        public void TheOnboardingDemoOpensATutorialGameReplaysADeathFromTheCheckpointAndReturnsToItsMenu()
        {
            StartServer();
            // A tutorial game on the server's home list: a hero of one point of health between an
            // end flag (left) and a hazard (right).
            Game game = FloorGame(floorEnd: 8, hero: HeroAsset(new CharacterConfig { health = 1 }));
            // Two green blocks at (1, 2) and (2, 2) with the end flag at (2, 3) on one side, and
            // the red block at (7, 3) on the other.
            game.SetBlockAtLocation(1, 2, Block(BlockColor.Green));
            game.SetBlockAtLocation(2, 2, Block(BlockColor.Green));
            game.SetBlockAtLocation(2, 3, Block(BlockColor.White, new StoryEndFlag()));
            game.SetBlockAtLocation(7, 3, Block(BlockColor.Red));
            GameMetaData meta = new GameMetaData("Jump and run", "tester", null, 0, GameMetaData.DEFAULT_STATUS, new GameSettings(), game);
            string gameId = SaveOnServer(meta);
            // The shared record points at the saved game's id and is added to the homegames list;
            // its Tutorial subject is what puts it under the menu's tutorials.
            Server.AddToList("homegames", Server.Add("sharedgame",
                $"{{\"sharedGame\":\"{gameId}\",\"title\":\"Jump and run\",\"author\":\"tester\",\"subject\":\"Tutorial\",\"playCount\":0,\"coordinate\":[100,100]}}"));
            Open();
            Assert.True(RunUntilScene(SceneName.Home));
            BloxelsSceneManager.Instance.GoTo(SceneName.OnboardingGameplay);
            Assert.True(RunUntilScene(SceneName.OnboardingGameplay));

            GameplayScene scene = Build();
            GameplayDemoTransition open = scene.Transition("GameplayTransition"), death = scene.Transition("DeathTransition");
            var demo = scene.SceneController<OnboardingGameplayController>(("_gameplayController", scene.Gameplay), ("_storyTextDisplayController", scene.Story),
                ("_gameplayTransition", open), ("_deathTransition", death));
            // The button prefab gets a child label and a GameDemoButton wired to its Button and
            // that label.
            var menuObject = new GameObject("DemoMenu", typeof(Canvas));
            GameObject buttonPrefab = Engine.CreatePrefab("GameDemoButton");
            var label = new GameObject("Label").AddComponent<TextMeshProUGUI>();
            label.transform.SetParent(buttonPrefab.transform, false);
            SceneKit.Add<GameDemoButton>(buttonPrefab, ("_button", buttonPrefab.AddComponent<Button>()), ("_labelTextComponent", label));
            var tutorials = new GameObject("Tutorials", typeof(RectTransform));
            // The menu is given the demo controller, so its buttons open games through it.
            scene.SceneController<OnboardingDemoMenu>(("_buttonGroup", new GameObject("Games").AddComponent<GridLayoutGroup>()), ("_tutorialContainer", tutorials.transform),
                ("_gameButtonPrefab", buttonPrefab), ("_demoCanvas", menuObject.GetComponent<Canvas>()), ("_endDemoButton", new GameObject("EndDemo").AddComponent<Button>()),
                ("_signUpButton", new GameObject("SignUp").AddComponent<Button>()), ("_gameSubjectText", new GameObject("Subject").AddComponent<TextMeshProUGUI>()),
                ("_gameTitleText", new GameObject("Title").AddComponent<TextMeshProUGUI>()), ("_gameCreatorText", new GameObject("Creator").AddComponent<TextMeshProUGUI>()),
                ("_gameplayController", demo), ("_loadingContainer", new GameObject("Loading")));

            // The menu lists the tutorial; its button opens the game behind the transition.
            Assert.True(RunUntil(() => tutorials.transform.childCount == 1));
            // The one listed tutorial button opens the game.
            Click(tutorials.GetComponentInChildren<Button>());
            Assert.True(RunUntil(() => open.gameObject.activeSelf));
            PlayThrough(open);
            Assert.Equal("Jump and run", scene.State.CurrentMetaData.title);
            // The menu canvas is switched off while the game plays.
            Assert.False(menuObject.GetComponent<Canvas>().enabled);

            // Into the hazard: the death transition replays from the checkpoint, the level start.
            Assert.True(scene.RunUntilGrounded());
            scene.Stick.right = true;
            Assert.True(RunUntil(() => death.gameObject.activeSelf));
            scene.Stick.right = false;
            PlayThrough(death);
            // (4.5, 6.5) is the level start, the checkpoint the death replays from; 0.1 allows for
            // settling.
            Assert.InRange(Vector2.Distance(new Vector2(4.5f, 6.5f), scene.Hero.transform.localPosition), 0f, 0.1f);

            // Over to the end flag: after its effects the demo closes the game and shows its menu.
            Assert.True(scene.RunUntilGrounded());
            // Left this time, toward the end flag.
            scene.Stick.left = true;
            Assert.True(RunUntil(() => scene.EndFlagCamera.gameObject.activeSelf));
            scene.Stick.left = false;
            // The same gameplay transition that opened the game also closes it.
            Assert.True(RunUntil(() => open.gameObject.activeSelf));
            PlayThrough(open);
            Assert.True(menuObject.GetComponent<Canvas>().enabled);
            Assert.True(scene.Gameplay.PlayerEntity == null);
            // The HUD is hidden with the game gone.
            Assert.False(scene.Hud.gameObject.activeSelf);
        }

        [Fact]
        public void ThePauseMenuPausesAndResumesAndStartingOverBringsTheCoinsAndTilesBack()
        {
            Open();
            Assert.True(RunUntilScene(SceneName.Home));
            GameplayScene scene = Build();
            Game game = FloorGame();
            // A coin at (4, 4) and a key collectible at (8, 4); the coin counter reads "x/1", so
            // the key is not counted as a coin.
            game.SetBlockAtLocation(4, 4, Block(BlockColor.Yellow));
            game.SetBlockAtLocation(8, 4, Block(BlockColor.Yellow, new SpecialCollectibleConfig(Inventory.ItemID.KeyA.ToString())));
            // Play starts the game straight from the scene, without a scene controller.
            scene.Play(game);
            Assert.True(scene.RunUntilGrounded());
            // The hero, dropping from the start at (4.5, 6.5), passes the coin at (4, 4) before
            // landing, so it is already collected.
            Assert.Equal("1/1", scene.CoinsText.text);

            // Paused, the stick moves nothing and the clock stands still.
            Click(scene.PauseButton);
            Engine.Step(30);
            Vector3 at = scene.Hero.transform.localPosition;
            float time = Timer.CurrentSeconds;
            scene.Stick.right = true;
            Engine.Step(30);
            Assert.Equal(at, scene.Hero.transform.localPosition);
            // Position and Timer.CurrentSeconds must be exactly unchanged after 30 paused frames
            // with the stick held.
            Assert.Equal(time, Timer.CurrentSeconds);

            Click(scene.ResumeButton);
            Engine.Step(30);
            // The stick was held through the pause, so on resume the hero walks right straight
            // away.
            Assert.True(scene.Hero.transform.localPosition.x > at.x + 0.5f);
            Assert.True(Timer.CurrentSeconds > time);
            scene.Stick.right = false;

            // Start over: the coin and its tile are back and the hero is at the start again.
            Click(scene.PauseButton);
            Engine.Step(30);
            Click(scene.StartOverButton);
            // Start over and its confirmation; PlayThrough then runs the restart transition to its
            // end.
            Click(scene.StartOverOk);
            PlayThrough(scene.RestartTransition);
            // Right after the restart the coin is uncollected again.
            Assert.Equal("0/1", scene.CoinsText.text);
            Assert.NotNull(scene.TileAt(4, 4));
            // The key's tile at (8, 4) is back only after two more frames.
            Engine.Step(2);
            Assert.NotNull(scene.TileAt(8, 4));
            // The restart also empties the key from the inventory.
            Assert.Equal(0, scene.Inventory.CheckInventory(Inventory.ItemID.KeyA));
            Assert.InRange(Vector2.Distance(new Vector2(4.5f, 6.5f), scene.Hero.transform.localPosition), 0f, 0.1f);
            Assert.True(scene.RunUntilGrounded());
            // Falling from the start again picks up the restored coin.
            Assert.Equal("1/1", scene.CoinsText.text);
        }
    }
}
