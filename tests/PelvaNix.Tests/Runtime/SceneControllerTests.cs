using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.Kiosk;
using PelvaNix.Bloxels.Onboarding;
using PelvaNix.Utilities;
using PelvaNix.Tests.Start;
using UnityEngine;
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
            Assert.True(RunUntilScene(SceneName.Home));
            BloxelsSceneManager.Instance.GoTo(SceneName.KioskMode);
            Assert.True(RunUntilScene(SceneName.KioskMode));
            GameplayScene scene = Build();
            GameplayDemoTransition death = scene.Transition("DeathTransition"), complete = scene.Transition("GameCompleteTransition");
            var kiosk = scene.SceneController<KioskSceneController>(("_titleScreenController", scene.TitleScreen()), ("_gameplayController", scene.Gameplay),
                ("_deathTransition", death), ("_gameCompleteTransition", complete), ("_captureButton", new GameObject("Capture").AddComponent<UIInteractable>()));
            Engine.Step(2);
            GameMetaData first = kiosk.GameMeta;
            scene.StartFromTitle();
            Assert.Same(first, scene.State.CurrentMetaData);

            // Quit from the pause menu: the next test game (the other engine) waits on the title.
            Click(scene.PauseButton);
            Engine.Step(30);
            Click(scene.QuitButton);
            Click(scene.QuitOk);
            Engine.Step(1);
            GameMetaData second = kiosk.GameMeta;
            Assert.NotSame(first, second);
            Assert.NotEqual(first.settings.EngineType, second.settings.EngineType);
            Assert.True(scene.Gameplay.PlayerEntity == null);

            // A death (this test game has a hazard beside the start and a hero of one point of
            // health): the death transition brings the next one.
            IntPoint2D start = second.asset.playerStartCoordinate;
            second.asset.AssetData.character = HeroAsset(new CharacterConfig { health = 1 });
            second.asset.SetBlockAtLocation(start.x + 2, start.y, Block(BlockColor.Red));
            scene.StartFromTitle();
            scene.Stick.right = true;
            Assert.True(Engine.RunUntil(() => death.gameObject.activeSelf, 180));
            scene.Stick.right = false;
            PlayThrough(death);
            GameMetaData third = kiosk.GameMeta;
            Assert.NotSame(second, third);
            Assert.True(scene.TitleCanvas.activeSelf);

            // A completed game (an end flag beside the start): after the end screen the completion
            // transition brings the next one.
            third.asset.SetBlockAtLocation(start.x + 2, start.y, Block(BlockColor.White, new StoryEndFlag()));
            scene.StartFromTitle();
            scene.Stick.right = true;
            Assert.True(Engine.RunUntil(() => scene.EndFlagCamera.gameObject.activeSelf, 180));
            scene.Stick.right = false;
            Assert.True(Engine.RunUntil(() => complete.gameObject.activeSelf, 400));
            PlayThrough(complete);
            Engine.Step(1);
            Assert.NotSame(third, kiosk.GameMeta);
            Assert.True(scene.TitleCanvas.activeSelf);
            Assert.True(scene.Gameplay.PlayerEntity == null);
        }

        [Fact]
        public void ThePauseMenuPausesAndResumesAndStartingOverBringsTheCoinsAndTilesBack()
        {
            Open();
            Assert.True(RunUntilScene(SceneName.Home));
            GameplayScene scene = Build();
            Game game = FloorGame();
            game.SetBlockAtLocation(4, 4, Block(BlockColor.Yellow));
            scene.Play(game);
            Assert.True(scene.RunUntilGrounded());
            Assert.Equal("1/1", scene.CoinsText.text);

            // Paused, the stick moves nothing and the clock stands still.
            Click(scene.PauseButton);
            Engine.Step(30);
            Vector3 at = scene.Hero.transform.localPosition;
            float time = Timer.CurrentSeconds;
            scene.Stick.right = true;
            Engine.Step(30);
            Assert.Equal(at, scene.Hero.transform.localPosition);
            Assert.Equal(time, Timer.CurrentSeconds);

            Click(scene.ResumeButton);
            Engine.Step(30);
            Assert.True(scene.Hero.transform.localPosition.x > at.x + 0.5f);
            Assert.True(Timer.CurrentSeconds > time);
            scene.Stick.right = false;

            // Start over: the coin and its tile are back and the hero is at the start again.
            Click(scene.PauseButton);
            Engine.Step(30);
            Click(scene.StartOverButton);
            Click(scene.StartOverOk);
            PlayThrough(scene.RestartTransition);
            Assert.Equal("0/1", scene.CoinsText.text);
            Assert.NotNull(scene.TileAt(4, 4));
            Assert.InRange(Vector2.Distance(new Vector2(4.5f, 6.5f), scene.Hero.transform.localPosition), 0f, 0.1f);
            Assert.True(scene.RunUntilGrounded());
            Assert.Equal("1/1", scene.CoinsText.text);
        }
    }
}
