using System;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using UnityEngine;
using UnityEngine.EventSystems;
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
        public void AJumpHeldAsAStoryOpensIsLetGoWhenTheStoryCloses()
        {
            GameplayScene scene = Build();
            Game game = FloorGame();
            game.SetBlockAtLocation(4, 3, Block(BlockColor.White, new StoryText("Hello")));
            scene.Play(game);
            Assert.True(scene.RunUntilGrounded());

            // A finger down on the jump button: the hero hops and lands back in the story block,
            // where the other thumb taps read with the jump still held.
            var finger = new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute<IPointerDownHandler>(scene.Hud.transform.Find("Controls/Jump").gameObject, finger, (handler, _) => handler.OnPointerDown(finger));
            Engine.Step(5);
            Assert.True(scene.RunUntilGrounded());
            Tap(ReadButton);
            Assert.True(scene.Story.IsDisplayed);
            // The finger lifts while the story hides the button, so no pointer up reaches it.
            Tap(NextButton);
            Assert.False(scene.Story.IsDisplayed);
            Engine.Step(2);
            Assert.False(scene.JumpInput.held);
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
        public void AnEnemyPatrolsAndTurnsAtAWallAndAtALedge()
        {
            GameplayScene scene = Build();
            Game game = FloorGame();
            // Below the hero's floor: a floor from x = -3 to 9, a wall at x = 10, the enemy at x = 4.
            for (int x = -3; x <= 10; x++) game.SetBlockAtLocation(x, -1, Block(BlockColor.Green));
            game.SetBlockAtLocation(10, 0, Block(BlockColor.Green));
            game.SetBlockAtLocation(4, 0, Block(BlockColor.Purple));
            scene.Play(game);
            var enemy = Assert.IsType<EnemyEntity>(scene.TileAt(4, 0));
            Bounds Body() => enemy.Controller.BoxCollider.bounds;

            Assert.True(enemy.directionalInput.right);
            Assert.True(Engine.RunUntil(() => enemy.directionalInput.left, 300));
            Assert.Equal(10f, Body().max.x, 2);
            float farthestLeft = float.MaxValue;
            Assert.True(Engine.RunUntil(() =>
            {
                farthestLeft = Mathf.Min(farthestLeft, Body().min.x);
                return enemy.directionalInput.right;
            }, 300));
            // It turned back at the floor's edge (x = -3), its body at most half over it, still
            // standing on it.
            Assert.InRange(farthestLeft, -3.5f, -2f);
            Engine.Step(10);
            Assert.True(enemy.Controller.isGrounded);
            Assert.True(Body().min.x > farthestLeft);
        }

        [Fact]
        public void ATopDownChaserClosesInOnlyOnceTheHeroIsWithinItsReach()
        {
            GameplayScene scene = Build();
            Game game = FloorGame();
            game.playerStartCoordinate = new IntPoint2D(7, 6);
            game.SetBlockAtLocation(12, 6, Block(BlockColor.Purple));
            for (int y = 3; y <= 9; y++) game.SetBlockAtLocation(14, y, Block(BlockColor.Green));
            scene.Play(game, GameSettings.Type.TopDown);
            var enemy = Assert.IsType<EnemyEntity>(scene.TileAt(12, 6));

            // Five blocks away, it wanders off to the right, up to the wall, where it stays until
            // its wander turns (every 2 s).
            Engine.Step(30);
            Assert.True(enemy.transform.localPosition.x > 13f);

            // The hero walks to within three blocks of it and stops: it comes at once and hits the
            // hero.
            scene.Stick.right = true;
            Assert.True(Engine.RunUntil(() => scene.Hero.transform.localPosition.x > 10f, 60));
            scene.Stick.right = false;
            float near = enemy.transform.localPosition.x;
            Engine.Step(20);
            Assert.True(enemy.transform.localPosition.x < near - 0.5f);
            Assert.True(Engine.RunUntil(() => scene.PlayerHP.Value < 6, 60));
        }

        [Fact]
        public void HitsInTheInvincibilityWindowCostNothingAndTheLastHitKillsTheHeroForAReplayFromTheCheckpoint()
        {
            GameplayScene scene = Build();
            scene.Play(FloorGame(BlockColor.Red, hero: HeroAsset(new CharacterConfig { health = 3 })));
            bool died = false;
            scene.Gameplay.OnPlayerDeath += () => died = true;
            void Hop()
            {
                Tap(JumpButton);
                Assert.True(scene.RunUntilGrounded());
                Engine.Step(2);
            }

            Assert.True(scene.RunUntilGrounded());
            Engine.Step(2);
            Assert.Equal(2, scene.PlayerHP.Value);
            // Landing on the hazard again within a second of the hit costs nothing; after it, a point.
            Hop();
            Assert.Equal(2, scene.PlayerHP.Value);
            Engine.Step(60);
            Hop();
            Assert.Equal(1, scene.PlayerHP.Value);
            Engine.Step(60);
            Tap(JumpButton);
            Assert.True(Engine.RunUntil(() => died, 120));
            Engine.Step(1);
            Assert.Equal(0, scene.PlayerHP.Value);
            Assert.True(scene.Gameplay.PlayerEntity == null);

            // The scene's death transition replays from the checkpoint when it covers the screen
            // (the scene controllers' tests play it): here the level start, with full health.
            scene.Gameplay.ReplayFromCheckpoint();
            Assert.Equal(new Vector2(4.5f, 6.5f), (Vector2)scene.Hero.transform.localPosition);
            Assert.Equal(3, scene.PlayerHP.Value);
        }

        [Fact]
        public void AKeyGoesToTheHudAndInventoryAHealthPackHealsAndAJetpackCarriesTheHeroHigher()
        {
            GameplayScene scene = Build();
            Game game = FloorGame(floorEnd: 8);
            game.SetBlockAtLocation(4, 2, Block(BlockColor.Red));
            game.SetBlockAtLocation(4, 4, Block(BlockColor.Yellow, new SpecialCollectibleConfig(Inventory.ItemID.KeyA.ToString())));
            game.SetBlockAtLocation(6, 3, Block(BlockColor.Pink, new PowerupHealth(2)));
            game.SetBlockAtLocation(7, 3, Block(BlockColor.Pink, new PowerupJetpack()));
            scene.Play(game);
            Assert.False(scene.KeyTexts[0].gameObject.activeSelf);

            // Falling through the key onto the hazard: the key is held, one point is lost.
            Assert.True(scene.RunUntilGrounded());
            Engine.Step(2);
            Assert.Equal(1, scene.Inventory.CheckInventory(Inventory.ItemID.KeyA));
            Assert.Equal("1", scene.KeyTexts[0].text);
            Assert.True(scene.KeyTexts[0].gameObject.activeSelf);
            Assert.Null(scene.TileAt(4, 4));
            Assert.Equal(5, scene.PlayerHP.Value);

            // Walking through the health pack (back to the 6 of full health) and the jetpack.
            scene.Stick.right = true;
            Assert.True(Engine.RunUntil(() => scene.Hero.transform.localPosition.x > 7.5f, 120));
            scene.Stick.right = false;
            Engine.Step(30);
            Assert.Equal(6, scene.PlayerHP.Value);
            Assert.NotNull(scene.Hero.GetComponentInChildren<Jetpack>());
            Assert.IsType<PowerupJetpack>(scene.State.CurrentCheckpointData.jetpackBlock.configData);
            Assert.Null(scene.TileAt(6, 3));
            Assert.Null(scene.TileAt(7, 3));

            // A held jump now rises well above the 3 blocks of a plain one.
            float ground = scene.Hero.transform.localPosition.y, peak = ground;
            SetButton(JumpButton, true);
            for (int i = 0; i < 150; i++)
            {
                Engine.Step(1);
                peak = Mathf.Max(peak, scene.Hero.transform.localPosition.y);
            }
            SetButton(JumpButton, false);
            Assert.True(peak - ground > 5f, $"rose {peak - ground}");
        }

        [Fact]
        public void AKeyedDoorOpensOnlyWithItsKeyAndMusicAndWeatherTriggersFireUnderfoot()
        {
            GameplayScene scene = Build();
            Game game = FloorGame(floorEnd: 10);
            game.SetBlockAtLocation(1, 2, Block(BlockColor.Green));
            game.SetBlockAtLocation(2, 2, Block(BlockColor.Green));
            game.SetBlockAtLocation(5, 2, Block(BlockColor.Green, trigger: new ChangeMusicTriggerData(3, isOneTimeUseBool: true)));
            game.SetBlockAtLocation(6, 2, Block(BlockColor.Green, trigger: new WeatherFxTriggerData((byte)WeatherType.Rain)));
            game.SetBlockAtLocation(8, 3, Block(BlockColor.Green, trigger: new KeyedDoorTriggerData(Inventory.ItemID.KeyA.ToString(), true, 0)));
            game.SetBlockAtLocation(2, 3, Block(BlockColor.Yellow, new SpecialCollectibleConfig(Inventory.ItemID.KeyA.ToString())));
            scene.Play(game);
            Assert.True(scene.RunUntilGrounded());
            ParticleSystem rain = scene.Hero.transform.Find("Weather/Rain").GetComponent<ParticleSystem>();
            Assert.False(scene.Sound.musicPlayer.isPlaying);

            // Over the music and weather blocks to the door, which stays shut without the key.
            scene.Stick.right = true;
            Engine.Step(90);
            Assert.True(scene.Sound.musicPlayer.isPlaying);
            Assert.True(rain.isPlaying);
            Assert.Equal(8f, scene.Hero.Controller.BoxCollider.bounds.max.x, 2);
            Assert.True(scene.TileAt(8, 3).gameObject.activeSelf);

            // Back over the music block (used once: the stopped music stays off) to the key.
            scene.Sound.StopMusic();
            scene.Stick.right = false;
            scene.Stick.left = true;
            Assert.True(Engine.RunUntil(() => scene.Inventory.CheckInventory(Inventory.ItemID.KeyA) == 1, 180));
            Assert.False(scene.Sound.musicPlayer.isPlaying);

            // With the key the door opens at a touch, using the key up, and the hero walks on.
            scene.Stick.left = false;
            scene.Stick.right = true;
            Assert.True(Engine.RunUntil(() => scene.Hero.transform.localPosition.x > 9f, 180));
            Assert.False(scene.TileAt(8, 3).gameObject.activeSelf);
            Assert.Equal(0, scene.Inventory.CheckInventory(Inventory.ItemID.KeyA));
            Assert.Equal("0", scene.KeyTexts[0].text);
        }

        [Fact]
        public void AStoryBlockSetsTheCheckpointAndPagesItsTextAndTheEndFlagEndsTheGame()
        {
            GameplayScene scene = Build();
            Game game = FloorGame(floorEnd: 14);
            game.SetBlockAtLocation(7, 3, Block(BlockColor.White, new StoryText("Hello there|Go right", checkpoint: StoryText.Checkpoint.ON)));
            game.SetBlockAtLocation(11, 3, Block(BlockColor.White, new StoryEndFlag(StoryEndFlag.VFX.Balloons)));
            scene.Play(game);
            Assert.True(scene.RunUntilGrounded());

            // Walking into the story block takes its checkpoint; the hero stops there and reads.
            scene.Stick.right = true;
            Assert.True(Engine.RunUntil(() => scene.State.LastCheckpointData.checkpointLocation == new IntPoint2D(7, 3), 120));
            scene.Stick.right = false;
            Engine.Step(10);
            Tap(ReadButton);
            Assert.True(scene.Story.IsDisplayed);
            Assert.True(scene.Bubble.gameObject.activeSelf);
            Assert.Equal("Hello there", scene.BubbleText.text);
            Tap(NextButton);
            Assert.Equal("Go right", scene.BubbleText.text);
            Tap(NextButton);
            Assert.False(scene.Story.IsDisplayed);
            Assert.False(scene.Bubble.gameObject.activeSelf);

            // On to the end flag: its effect (balloons, the second) on the end camera, the HUD
            // hidden, the hero stopped.
            scene.Stick.right = true;
            Assert.True(Engine.RunUntil(() => scene.EndFlagCamera.gameObject.activeSelf, 120));
            Assert.Equal(1, scene.Gameplay.EndFlagEffectsContainer.childCount);
            Assert.False(scene.Hud.gameObject.activeSelf);
            Assert.False(scene.Hero.enabled);
            float stoppedAt = scene.Hero.transform.localPosition.x;
            Engine.Step(30);
            Assert.Equal(stoppedAt, scene.Hero.transform.localPosition.x);
        }

        [Fact]
        public void ReadingAStoryBlockWhileTheCameraZoomsBackOutReturnsItToItsSizeBeforeTheFirstStory()
        {
            GameplayScene scene = Build();
            Game game = FloorGame(floorEnd: 12);
            game.SetBlockAtLocation(7, 3, Block(BlockColor.White, new StoryText("Hello")));
            game.SetBlockAtLocation(9, 3, Block(BlockColor.White, new StoryText("Bye")));
            scene.Play(game);
            Assert.True(scene.RunUntilGrounded());
            Camera camera = GameplayCameraController.Instance.Camera;
            float size = camera.orthographicSize;

            scene.Stick.right = true;
            Assert.True(Engine.RunUntil(() => scene.Hero.Controller.BoxCollider.bounds.max.x > 7.2f, 120));
            scene.Stick.right = false;
            Tap(ReadButton);
            Tap(NextButton);
            Assert.False(scene.Story.IsDisplayed);
            // On to the next block, read while the camera still zooms back out (0.75 s).
            scene.Stick.right = true;
            Assert.True(Engine.RunUntil(() => scene.Hero.Controller.BoxCollider.bounds.max.x > 9.2f, 40));
            scene.Stick.right = false;
            Tap(ReadButton);
            Assert.True(scene.Story.IsDisplayed);
            Tap(NextButton);
            Engine.Step(60);
            Assert.Equal(size, camera.orthographicSize);
        }

        [Fact]
        public void TheHeroCarriesAndThrowsAnActionBlockAndInTopDownPushesOne()
        {
            GameplayScene scene = Build();
            Game game = FloorGame(floorEnd: 16);
            game.SetBlockAtLocation(6, 3, Block(BlockColor.Orange));
            scene.Play(game);
            Assert.True(scene.RunUntilGrounded());

            // Up to the block, then the action button lifts it over the hero's head.
            scene.Stick.right = true;
            Assert.True(Engine.RunUntil(() => scene.Hero.Controller.BoxCollider.bounds.max.x > 5.99f, 120));
            scene.Stick.right = false;
            Engine.Step(5);
            Tap(ActionButton);
            Assert.NotNull(scene.Hero.transform.Find("ActionBlockCarried"));
            Assert.Null(scene.TileAt(6, 3));
            Assert.NotNull(scene.State.CurrentCheckpointData.carryBlock);

            // Walking on, the action button throws it ahead, where it lands and becomes a tile again.
            scene.Stick.right = true;
            Tap(ActionButton);
            scene.Stick.right = false;
            Assert.Null(scene.Hero.transform.Find("ActionBlockCarried"));
            Assert.Null(scene.State.CurrentCheckpointData.carryBlock);
            Assert.True(Engine.RunUntil(() => FindActionTile(scene) != null, 300));
            var (landed, tile) = FindActionTile(scene).Value;
            Assert.Equal(3, landed.y);
            Assert.InRange(landed.x, 8, 16);
            Assert.IsType<ActionEntity>(tile);

            // In a top-down game, the action button pushes the block a tile the way the hero faces,
            // but not into a green block.
            scene.Gameplay.Stop();
            game = FloorGame();
            game.SetBlockAtLocation(6, 6, Block(BlockColor.Orange));
            game.SetBlockAtLocation(8, 6, Block(BlockColor.Green));
            scene.Play(game, GameSettings.Type.TopDown);
            void PushRight()
            {
                scene.Stick.right = true;
                Assert.True(Engine.RunUntil(() => scene.Hero.Controller.collision.right, 120));
                scene.Stick.right = false;
                Tap(ActionButton);
                Engine.Step(40);
            }
            PushRight();
            Assert.Equal(new IntPoint2D(7, 6), FindActionTile(scene).Value.Item1);
            Assert.Null(scene.TileAt(6, 6));
            PushRight();
            Assert.Equal(2, scene.Sound.sfxPlayer.oneShots.FindAll(clip => clip == scene.PushSound).Count);
            Assert.Equal(new IntPoint2D(7, 6), FindActionTile(scene).Value.Item1);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<DynamicActionEntity>());
        }

        private static (IntPoint2D, Entity)? FindActionTile(GameplayScene scene)
        {
            foreach (var pair in scene.Tiles.Tiles)
            {
                foreach (var tile in pair.Value)
                {
                    if (tile.entity is ActionEntity) return (pair.Key, tile.entity);
                }
            }
            return null;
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
