using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay;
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
