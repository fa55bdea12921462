using System;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using UnityEngine;
using Xunit;
using static PelvaNix.Tests.SceneKit;
using BloxelsUtilities = PelvaNix.Bloxels.DataStructures.Utilities;

namespace PelvaNix.Tests.Runtime
{
    /// <summary>
    /// The gameplay scene (Runtime/GameplayScene.cs) on its own managers.
    /// </summary>
    public sealed class GameplayRuntimeTests : IDisposable
    {
        private readonly HashSetIFixedUpdate _fixedGroup;

        public GameplayRuntimeTests()
        {
            Engine.Reset();
            _fixedGroup = ScriptableObject.CreateInstance<HashSetIFixedUpdate>();
        }

        public void Dispose()
        {
            Engine.Reset();
        }

        /// <summary>
        /// A game whose hero (one blue frame in every state, default settings, 6 health) starts at
        /// (4, 6) over a floor of three blocks at y = 2, terrain unless another colour is given.
        /// </summary>
        private static Game FloorGame(BlockColor floor = BlockColor.Green)
        {
            var states = new Decoration[Character.NUMBER_POSSIBLE_STATES];
            for (int i = 0; i < states.Length; i++) states[i] = BloxelsUtilities.CreateSolidDecoration((byte)BlockColor.Blue);
            var hero = new Character(ID.Generate(), states, new CharacterConfig());
            var game = new Game(hero, BloxelsUtilities.CreateSolidBackground(0, 0));
            game.playerStartCoordinate = new IntPoint2D(4, 6);
            for (int x = 3; x <= 5; x++)
            {
                game.SetBlockAtLocation(x, 2, new Block((byte)floor, BloxelsUtilities.CreateSolidDecoration((byte)floor), null, null));
            }
            return game;
        }

        [Fact]
        public void PlayLoadsTheGamesBlocksAndThePlayerFallsOntoTheBlockUnderItsStart()
        {
            GameplayScene scene = GameplayScene.Build();

            scene.Gameplay.Play(new GameMetaData("tester", new GameSettings(type: GameSettings.Type.Platformer), FloorGame()));

            Assert.Equal(3, scene.Tiles.Tiles.Count);
            Assert.True(scene.Tiles.Tiles.ContainsKey(new IntPoint2D(4, 2)));
            DynamicEntity player = scene.Gameplay.PlayerEntity;
            Assert.Equal(new Vector2(4.5f, 6.5f), (Vector2)player.transform.localPosition);

            Assert.True(Engine.RunUntil(() => player.Controller.isGrounded, 600));
            Engine.Step(30);
            // It rests on the block's top (y = 3) with the bottom of its collider.
            Assert.True(player.Controller.isGrounded);
            Assert.Equal(3f, player.Controller.BoxCollider.bounds.min.y, 2);
            Assert.Equal(4.5f, player.transform.localPosition.x, 2);
        }

        [Fact]
        public void HoldingRightWalksThePlayerUpToAWallAndNoFurther()
        {
            GameplayScene scene = GameplayScene.Build();
            Game game = FloorGame();
            for (int x = 6; x <= 8; x++)
            {
                game.SetBlockAtLocation(x, 2, new Block((byte)BlockColor.Green, BloxelsUtilities.CreateSolidDecoration((byte)BlockColor.Green), null, null));
            }
            game.SetBlockAtLocation(7, 3, new Block((byte)BlockColor.Green, BloxelsUtilities.CreateSolidDecoration((byte)BlockColor.Green), null, null));
            scene.Gameplay.Play(new GameMetaData("tester", new GameSettings(type: GameSettings.Type.Platformer), game));
            DynamicEntity player = scene.Gameplay.PlayerEntity;
            Assert.True(Engine.RunUntil(() => player.Controller.isGrounded, 600));

            player.directionalInput.right = true;
            Engine.Step(120);

            // Stopped flush against the wall block's left side (x = 7), still on the floor.
            Assert.Equal(7f, player.Controller.BoxCollider.bounds.max.x, 2);
            Assert.True(player.Controller.isGrounded);
        }

        [Fact]
        public void APlayerFallingThroughACoinCollectsItOnce()
        {
            GameplayScene scene = GameplayScene.Build();
            Game game = FloorGame();
            game.SetBlockAtLocation(4, 4, new Block((byte)BlockColor.Yellow, BloxelsUtilities.CreateSolidDecoration((byte)BlockColor.Yellow), null, null));

            scene.Gameplay.Play(new GameMetaData("tester", new GameSettings(type: GameSettings.Type.Platformer), game));
            Assert.Equal("0/1", scene.CoinsText.text);

            DynamicEntity player = scene.Gameplay.PlayerEntity;
            Assert.True(Engine.RunUntil(() => player.Controller.isGrounded, 600));
            Engine.Step(30);

            // The coin's trigger counted it, the HUD shows it, the checkpoint keeps where it was and
            // its tile is gone.
            Assert.Equal("1/1", scene.CoinsText.text);
            Assert.Equal(new[] { new IntPoint2D(4, 4) }, scene.State.CurrentCheckpointData.collectedCoins);
            Assert.False(scene.Tiles.Tiles.ContainsKey(new IntPoint2D(4, 4)));
        }

        [Fact]
        public void RespawningAtTheCheckpointBringsBackTheCoinsCollectedAfterIt()
        {
            GameplayScene scene = GameplayScene.Build();
            Game game = FloorGame();
            game.SetBlockAtLocation(4, 4, new Block((byte)BlockColor.Yellow, BloxelsUtilities.CreateSolidDecoration((byte)BlockColor.Yellow), null, null));
            scene.Gameplay.Play(new GameMetaData("tester", new GameSettings(type: GameSettings.Type.Platformer), game));
            Assert.True(Engine.RunUntil(() => scene.Gameplay.PlayerEntity.Controller.isGrounded, 600));
            Assert.Equal("1/1", scene.CoinsText.text);

            // The level start is the only checkpoint, taken before the coin.
            scene.Gameplay.ReplayFromCheckpoint();

            Assert.Equal("0/1", scene.CoinsText.text);
            Assert.Empty(scene.State.CurrentCheckpointData.collectedCoins);
            Assert.True(scene.Tiles.Tiles.ContainsKey(new IntPoint2D(4, 4)));
            Assert.Equal(new Vector2(4.5f, 6.5f), (Vector2)scene.Gameplay.PlayerEntity.transform.localPosition);
        }

        [Fact]
        public void LandingOnAHazardCostsOnePointOfHealth()
        {
            GameplayScene scene = GameplayScene.Build();

            scene.Gameplay.Play(new GameMetaData("tester", new GameSettings(type: GameSettings.Type.Platformer), FloorGame(BlockColor.Red)));
            Assert.Equal(6, scene.PlayerHP.Value);

            DynamicEntity player = scene.Gameplay.PlayerEntity;
            Assert.True(Engine.RunUntil(() => player.Controller.isGrounded, 600));
            Engine.Step(30);

            // The hazard is solid (the player stands on it) and its touch is one hit, not one a frame.
            Assert.True(player.Controller.isGrounded);
            Assert.Equal(5, scene.PlayerHP.Value);
        }

        [Fact]
        public void AScriptEnabledAndDisabledInOneFrameStaysOutOfItsUpdateGroup()
        {
            var managers = new GameObject("Managers");
            managers.SetActive(false);
            Add<UpdateManager>(managers, ("_fixedUpdateGroups", new[] { _fixedGroup }));
            managers.SetActive(true);
            var holder = new GameObject("Launcher");
            holder.SetActive(false);
            var launcher = Add<ProjectileLaunchController>(holder, ("_fixedUpdateGroup", _fixedGroup));
            holder.SetActive(true);
            Engine.Step(2);
            Assert.Contains(launcher, _fixedGroup.Values);

            // A character without a projectile attack turns the launcher off right after it came on.
            launcher.Disable();
            launcher.Enable();
            launcher.Disable();
            Engine.Step(2);

            Assert.DoesNotContain(launcher, _fixedGroup.Values);
        }
}
}
