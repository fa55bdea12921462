// Sharing an arcade game from the gameplay pause menu's map: the device's share sheet (the
// NativeShare stand-in, which answers "not shared" at once) gets the game's arcade link, and the
// grey overlay goes.
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.PlayAndShare;
using PelvaNix.Tests.Start;
using UnityEngine;
using Xunit;
using static PelvaNix.Tests.Runtime.GameplayScene;

namespace PelvaNix.Tests.Runtime
{
    public sealed class PauseMapShareTests : GameInitFixture
    {
        [Fact]
        public void AGameSharedFromThePauseMapGivesTheShareSheetItsArcadeLink()
        {
            StartServer();
            Open();
            Assert.True(RunUntilScene(SceneName.Home));
            var meta = new GameMetaData("Flag run", "maker", null, 0, GameMetaData.DEFAULT_STATUS, new GameSettings(), FloorGame());
            var shared = JsonUtility.FromJson<SharedGameMeta>("{\"_id\":\"s1\",\"title\":\"Flag run\",\"author\":\"maker\",\"coordinate\":[12,345]}");

            // As the arcade's play button does: the game is handed over and gameplay loads.
            AppStateManager.Instance.SetGameToPlay(meta, shared);
            BloxelsSceneManager.Instance.GoToGameplay();
            Assert.True(RunUntilScene(SceneName.Gameplay));
            GameplayScene scene = Build();
            scene.SceneController<ArcadeGameplaySceneController>(("_titleScreenController", scene.TitleScreen()), ("_gameplayController", scene.Gameplay),
                ("_deathTransition", scene.Transition("DeathTransition")), ("_gameCompleteTransition", scene.Transition("GameCompleteTransition")),
                ("_gpuCover", new GameObject("GpuCover")));
            Engine.Step(2);
            scene.StartFromTitle();

            Click(scene.PauseButton);
            Engine.Step(30);
            Click(scene.ShareButton);
            Engine.Step(1);

            var share = Assert.Single(NativeShare.shares);
            Assert.Equal("https://arcade.example/12345", share.url);
            Assert.Null(Object.FindObjectOfType<GrayOverlay>());
        }
    }
}
