using System;
using Com.LuisPedroFonseca.ProCamera2D;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.Gameplay.FX;
using PelvaNix.Bloxels.Gameplay.Rendering;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Input;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Variables;
using TMPro;
using UnityEngine;
using Xunit;
using static PelvaNix.Tests.SceneKit;
using static PelvaNix.Tests.Runtime.GameplayScene;
using BloxelsUtilities = PelvaNix.Bloxels.DataStructures.Utilities;

namespace PelvaNix.Tests.Runtime
{
    /// <summary>
    /// Play jobs through GameplayController in the gameplay scene (GameplayScene), with the hero's
    /// input given through the HUD's touch buttons and stick.
    /// </summary>
    public sealed class GameplayRuntimeTests : IDisposable
    {
        public GameplayRuntimeTests()
        {
            Engine.Reset();
        }

        public void Dispose()
        {
            Engine.Reset();
        }

        [Fact]
        public void PlayLoadsTheGamesBlocksAndThePlayerFallsOntoTheBlockUnderItsStart()
        {
            GameplayScene scene = GameplayScene.Build();

            scene.Play(GameplayScene.FloorGame());

            Assert.Equal(3, scene.Tiles.Tiles.Count);
            Assert.True(scene.Tiles.Tiles.ContainsKey(new IntPoint2D(4, 2)));
            DynamicEntity player = scene.Hero;
            Assert.Equal(new Vector2(4.5f, 6.5f), (Vector2)player.transform.localPosition);

            Assert.True(Engine.RunUntil(() => player.Controller.isGrounded, 600));
            Engine.Step(30);
            // It rests on the block's top (y = 3) with the bottom of its collider.
            Assert.True(player.Controller.isGrounded);
            Assert.Equal(3f, player.Controller.BoxCollider.bounds.min.y, 2);
            Assert.Equal(4.5f, player.transform.localPosition.x, 2);
        }

        [Fact]
        public void PlayBuildsEachBlockColourAsItsEntityAndFarBlocksOnlyWhenTheHeroComesNear()
        {
            GameplayScene scene = Build();
            Game game = FloorGame(floorEnd: 24);
            game.SetBlockAtLocation(3, 10, Block(BlockColor.Red));
            game.SetBlockAtLocation(4, 10, Block(BlockColor.Orange));
            game.SetBlockAtLocation(5, 10, Block(BlockColor.Yellow));
            game.SetBlockAtLocation(6, 10, Block(BlockColor.Yellow, new SpecialCollectibleConfig(Inventory.ItemID.KeyA.ToString())));
            game.SetBlockAtLocation(7, 10, Block(BlockColor.Blue));
            game.SetBlockAtLocation(8, 10, Block(BlockColor.Purple));
            game.SetBlockAtLocation(9, 10, Block(BlockColor.Pink, new PowerupJetpack()));
            game.SetBlockAtLocation(10, 10, Block(BlockColor.White, new StoryText("Hello")));
            game.SetMidgroundAtLocation(new IntPoint2D(5, 8), new MidgroundTile(BloxelsUtilities.CreateSolidDecoration((byte)BlockColor.Blue)));

            scene.Play(game);

            Assert.IsType<TerrainEntity>(scene.TileAt(4, 2));
            Assert.IsType<HazardEntity>(scene.TileAt(3, 10));
            Assert.IsType<ActionEntity>(scene.TileAt(4, 10));
            Assert.NotNull(scene.TileAt(5, 10).GetComponentInChildren<Coin>());
            // The key's config choice (1) picks the second item prefab.
            Assert.NotNull(scene.TileAt(6, 10).GetComponentInChildren<SpecialCollectible>());
            Assert.IsType<WaterEntity>(scene.TileAt(7, 10));
            Assert.IsType<EnemyEntity>(scene.TileAt(8, 10));
            // The jetpack's choice (2) has no prefab of its own: the first power-up prefab takes it.
            var powerup = Assert.IsType<PowerupEntity>(scene.TileAt(9, 10));
            Assert.IsType<PowerupJetpack>(powerup.Data.block.configData);
            Assert.IsType<StoryEntity>(scene.TileAt(10, 10));
            var midground = Assert.IsType<MidgroundEntity>(scene.Tiles.MidgroundTiles[new IntPoint2D(5, 8)].entity);
            Assert.Equal(1f, midground.transform.localPosition.z);

            // The floor beyond the load span (x > 13 around the camera at x = 4) waits until the hero
            // walks towards it.
            Assert.Null(scene.TileAt(20, 2));
            Assert.True(scene.RunUntilGrounded());
            scene.Stick.right = true;
            Assert.True(Engine.RunUntil(() => scene.Hero.transform.localPosition.x > 12f, 600));
            Assert.IsType<TerrainEntity>(scene.TileAt(20, 2));
        }

        [Fact]
        public void AHeldJumpRisesHigherThanATapAndAJumpJustOffALedgeStillJumps()
        {
            GameplayScene scene = Build();
            Game game = FloorGame(hero: HeroAsset(new CharacterConfig { jumpPower = CharacterConfig.JumpPower.Single }));
            for (int x = 0; x <= 12; x++) game.SetBlockAtLocation(x, -4, Block(BlockColor.Green));
            scene.Play(game);
            Assert.True(scene.RunUntilGrounded());

            float Peak(int holdFrames)
            {
                float start = scene.Hero.Controller.BoxCollider.bounds.min.y, peak = start;
                SetButton(JumpButton, true);
                for (int i = 0; i < 120; i++)
                {
                    if (i == holdFrames) SetButton(JumpButton, false);
                    Engine.Step(1);
                    peak = Mathf.Max(peak, scene.Hero.Controller.BoxCollider.bounds.min.y);
                }
                SetButton(JumpButton, false);
                return peak - start;
            }
            float held = Peak(120), tap = Peak(3);
            // Held: the jump height of the movement settings (3); released early, the short-jump
            // gravity cuts it.
            Assert.InRange(held, 2.8f, 3.05f);
            Assert.InRange(tap, 0.1f, 1.5f);

            // Walking off the ledge (x = 6), a press in the first steps of the fall still jumps.
            scene.Stick.right = true;
            Assert.True(Engine.RunUntil(() => !scene.Hero.Controller.isGrounded, 120));
            SetButton(JumpButton, true);
            Assert.True(Engine.RunUntil(() => scene.Hero.Velocity.y > 0f, 3));
            SetButton(JumpButton, false);
            // Later in the fall, with one jump only, a press does nothing.
            Assert.True(Engine.RunUntil(() => scene.Hero.Velocity.y < -5f, 120));
            SetButton(JumpButton, true);
            Engine.Step(5);
            Assert.True(scene.Hero.Velocity.y < -5f);
        }

        [Fact]
        public void InTopDownTheStickMovesTheHeroInEightDirectionsAtOneSpeed()
        {
            GameplayScene scene = Build();
            scene.Play(FloorGame(), GameSettings.Type.TopDown);
            DynamicEntity hero = scene.Hero;
            Vector3 start = hero.transform.localPosition;

            scene.Stick.up = scene.Stick.right = true;
            Engine.Step(60);
            Vector3 diagonal = hero.transform.localPosition - start;
            Assert.Equal(Direction.UpRight, hero.CurrentFacingDirection);
            Assert.Equal(diagonal.x, diagonal.y, 3);
            // No gravity: it stays where the stick leaves it.
            scene.Stick.up = scene.Stick.right = false;
            Engine.Step(30);
            Vector3 stopped = hero.transform.localPosition;
            Engine.Step(30);
            Assert.Equal(stopped, hero.transform.localPosition);

            scene.Stick.left = true;
            Engine.Step(60);
            Vector3 straight = hero.transform.localPosition - stopped;
            Assert.Equal(Direction.Left, hero.CurrentFacingDirection);
            Assert.Equal(0f, straight.y, 3);
            // A diagonal is as fast as a straight move (run speed 5).
            Assert.InRange(straight.magnitude - diagonal.magnitude, -0.05f, 0.05f);
        }

        [Fact]
        public void HoldingRightWalksThePlayerUpToAWallAndNoFurther()
        {
            GameplayScene scene = GameplayScene.Build();
            Game game = GameplayScene.FloorGame();
            for (int x = 6; x <= 8; x++)
            {
                game.SetBlockAtLocation(x, 2, GameplayScene.Block(BlockColor.Green));
            }
            game.SetBlockAtLocation(7, 3, GameplayScene.Block(BlockColor.Green));
            scene.Play(game);
            DynamicEntity player = scene.Hero;
            Assert.True(Engine.RunUntil(() => player.Controller.isGrounded, 600));

            scene.Stick.right = true;
            Engine.Step(120);

            // Stopped flush against the wall block's left side (x = 7), still on the floor.
            Assert.Equal(7f, player.Controller.BoxCollider.bounds.max.x, 2);
            Assert.True(player.Controller.isGrounded);
        }

        [Fact]
        public void APlayerFallingThroughACoinCollectsItOnce()
        {
            GameplayScene scene = GameplayScene.Build();
            Game game = GameplayScene.FloorGame();
            game.SetBlockAtLocation(4, 4, GameplayScene.Block(BlockColor.Yellow));

            scene.Play(game);
            Assert.Equal("0/1", scene.CoinsText.text);

            DynamicEntity player = scene.Hero;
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
            Game game = GameplayScene.FloorGame();
            game.SetBlockAtLocation(4, 4, GameplayScene.Block(BlockColor.Yellow));
            scene.Play(game);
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

            scene.Play(GameplayScene.FloorGame(BlockColor.Red));
            Assert.Equal(6, scene.PlayerHP.Value);

            DynamicEntity player = scene.Hero;
            Assert.True(Engine.RunUntil(() => player.Controller.isGrounded, 600));
            Engine.Step(30);

            // The hazard is solid (the player stands on it) and its touch is one hit, not one a frame.
            Assert.True(player.Controller.isGrounded);
            Assert.Equal(5, scene.PlayerHP.Value);
        }

        [Fact]
        public void AScriptEnabledAndDisabledInOneFrameStaysOutOfItsUpdateGroup()
        {
            var fixedGroup = ScriptableObject.CreateInstance<HashSetIFixedUpdate>();
            var managers = new GameObject("Managers");
            managers.SetActive(false);
            Add<UpdateManager>(managers, ("_fixedUpdateGroups", new[] { fixedGroup }));
            managers.SetActive(true);
            var holder = new GameObject("Launcher");
            holder.SetActive(false);
            var launcher = Add<ProjectileLaunchController>(holder, ("_fixedUpdateGroup", fixedGroup));
            holder.SetActive(true);
            Engine.Step(2);
            Assert.Contains(launcher, fixedGroup.Values);

            // A character without a projectile attack turns the launcher off right after it came on.
            launcher.Disable();
            launcher.Enable();
            launcher.Disable();
            Engine.Step(2);

            Assert.DoesNotContain(launcher, fixedGroup.Values);
        }
}
}
