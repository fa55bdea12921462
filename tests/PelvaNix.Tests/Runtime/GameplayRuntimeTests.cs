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
using BloxelsUtilities = PelvaNix.Bloxels.DataStructures.Utilities;

namespace PelvaNix.Tests.Runtime
{
    /// <summary>
    /// The gameplay scene as its prefabs would hold it, built in code: GameplayController with its
    /// tile loader, camera, HUD and story bubble, a player prefab and terrain and coin tile prefabs.
    /// </summary>
    public sealed class GameplayRuntimeTests : IDisposable
    {
        private readonly HashSetIUpdate _updateGroup;
        private readonly HashSetIFixedUpdate _fixedGroup;
        private readonly int _terrainLayer;
        private readonly int _hazardLayer;
        private readonly IntVariable _playerHP;

        public GameplayRuntimeTests()
        {
            Engine.Reset();
            _updateGroup = ScriptableObject.CreateInstance<HashSetIUpdate>();
            _fixedGroup = ScriptableObject.CreateInstance<HashSetIFixedUpdate>();
            _terrainLayer = LayerMask.NameToLayer("Terrain");
            _hazardLayer = LayerMask.NameToLayer("Hazard");
            _playerHP = ScriptableObject.CreateInstance<IntVariable>();
        }

        public void Dispose()
        {
            Engine.Reset();
        }

        /// <summary>
        /// A byte buffer asset of the size its users expect (one byte a block).
        /// </summary>
        private static ByteArray Bytes(int length)
        {
            var bytes = ScriptableObject.CreateInstance<ByteArray>();
            bytes.Value = new byte[length];
            return bytes;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private EntityMeshRenderer MeshRenderer(GameObject parent)
        {
            GameObject mesh = Child(parent, "Mesh");
            mesh.AddComponent<UnityEngine.MeshRenderer>();
            var states = new DecorationMeshRenderer[4];
            for (int i = 0; i < 4; i++)
            {
                GameObject state = Child(mesh, "State" + i);
                state.AddComponent<MeshFilter>();
                state.AddComponent<UnityEngine.MeshRenderer>();
                states[i] = Add<DecorationMeshRenderer>(state, ("_fixedUpdateGroup", _fixedGroup), ("_meshFilter", state.GetComponent<MeshFilter>()));
                states[i].enabled = false;
            }
            return Add<EntityMeshRenderer>(mesh, ("_stateRenderers", states));
        }

        private GameObject TerrainPrefab()
        {
            GameObject prefab = Engine.CreatePrefab("Terrain");
            prefab.layer = _terrainLayer;
            GameObject collision = Child(prefab, "Collision");
            collision.layer = _terrainLayer;
            collision.AddComponent<BoxCollider2D>();
            GameObject renderer = Child(prefab, "Renderer");
            renderer.AddComponent<Animator>();
            Add<EntityRenderer>(renderer);
            var data = new BlockEntityData { entityMeshRenderer = MeshRenderer(renderer) };
            Add<TerrainEntity>(prefab, ("_data", data));
            Engine.RunEditorValidation(prefab);
            return prefab;
        }

        private GameObject PlayerPrefab(CharacterConfigAssets configAssets, AssetBoundsCache boundsCache)
        {
            GameObject prefab = Engine.CreatePrefab("Player");
            prefab.layer = LayerMask.NameToLayer("Player");
            prefab.tag = "Player";
            var controller = Add<Controller2D>(prefab);
            controller.collisionMask = (1 << _terrainLayer) | (1 << _hazardLayer);

            GameObject collision = Child(prefab, "Collision");
            collision.layer = prefab.layer;
            collision.tag = "Player";
            collision.AddComponent<BoxCollider2D>();
            collision.AddComponent<Rigidbody2D>();
            collision.AddComponent<EntityCollisionEventDispatcher>();
            var timer = Add<FixedUpdateTimer>(collision, ("_duration", new FloatReference(1f)));
            timer.enabled = false;
            var takeDamage = Add<TakeDamageController>(collision, ("startingHP", new IntReference(3)), ("currentHP", new IntReference { UseConstant = false, Variable = _playerHP }), ("_invincibilityTimer", timer));
            var giveDamage = Add<GiveDamageController>(collision);

            GameObject renderer = Child(prefab, "Renderer");
            renderer.AddComponent<Animator>();
            Add<DynamicEntityRenderer>(renderer, ("_animatorComponent", renderer.GetComponent<Animator>()));
            renderer.AddComponent<InterpolatedTransform2D>();
            renderer.AddComponent<InterpolatedTransformUpdater2D>();
            MeshRenderer(renderer);

            var clips = new AudioClip[3];
            var movement = ScriptableObject.CreateInstance<MovementConfig>();
            movement.terminalFallingVelocity = -20f;
            var trail = new MeshTrail();
            Engine.SetField(trail, "_updateGroup", _updateGroup);
            var launcher = Add<ProjectileLaunchController>(prefab, ("_fixedUpdateGroup", _fixedGroup));
            launcher.enabled = false;
            Add<PlayerEntity>(prefab,
                ("updateGroup", _updateGroup), ("fixedUpdateGroup", _fixedGroup),
                ("movement", movement),
                ("_configAssets", configAssets), ("_giveDamageController", giveDamage), ("_takeDamageController", takeDamage),
                ("_projectileLaunchController", launcher), ("_meshTrail", trail), ("_renderer", renderer.transform),
                ("_boundsCache", boundsCache), ("_heroJumpSfx", clips), ("_enemyJumpSfx", clips), ("_heroLandSfx", clips), ("_enemyLandSfx", clips),
                ("_weather", Weather(prefab)));
            Engine.RunEditorValidation(prefab);
            return prefab;
        }

        private static WeatherFX Weather(GameObject parent)
        {
            GameObject weather = Child(parent, "Weather");
            GameObject rain = Child(weather, "Rain"), snow = Child(weather, "Snow");
            return Add<WeatherFX>(weather,
                ("_rainParticles", rain.AddComponent<ParticleSystem>()), ("_rainRenderer", rain.AddComponent<ParticleSystemRenderer>()),
                ("_snowParticles", snow.AddComponent<ParticleSystem>()), ("_snowRenderer", snow.AddComponent<ParticleSystemRenderer>()));
        }

        /// <summary>
        /// The character settings asset with a scale of 1 for every speed and 1 damage for every
        /// attack style, its dictionaries set before it loads as Unity deserializes them.
        /// </summary>
        private static CharacterConfigAssets ConfigAssets()
        {
            const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            var configAssets = ScriptableObject.CreateInstance<CharacterConfigAssets>();
            var speeds = new CharacterConfigAssets.SpeedToScalarDictionary();
            for (var speed = CharacterConfig.Speed.Speed1; speed < CharacterConfig.Speed.NumOptions; speed++)
                speeds[speed] = new CharacterConfigAssets.SpeedScalarGroup { runSpeedScale = 1f, groundDampingScale = 1f, airDampingScale = 1f };
            var damage = new CharacterConfigAssets.AttackDamageConfigDictionary();
            for (var style = CharacterConfig.AttackStyle.Stomp; style < CharacterConfig.AttackStyle.NumOptions; style++)
                damage[style] = new CharacterConfigAssets.AttackDamageConfigGroup { damage = 1 };
            Engine.SetField(configAssets, "_speedScalars", speeds);
            Engine.SetField(configAssets, "_attackDamageConfigs", damage);
            foreach (string name in new[] { "_deathFX", "_jumpFX", "_projectiles", "_projectileConfigs", "_damageFX" })
                Engine.SetField(configAssets, name, Activator.CreateInstance(typeof(CharacterConfigAssets).GetField(name, Private).FieldType));
            // As the asset loads: its read-only views wrap the dictionaries set above.
            typeof(CharacterConfigAssets).GetMethod("OnEnable", Private).Invoke(configAssets, null);
            return configAssets;
        }

        private GameObject CoinPrefab(Inventory inventory)
        {
            GameObject prefab = Engine.CreatePrefab("Coin");
            int layer = LayerMask.NameToLayer("Collectible");
            prefab.layer = layer;
            GameObject collision = Child(prefab, "Collision");
            collision.layer = layer;
            collision.AddComponent<BoxCollider2D>().isTrigger = true;
            collision.AddComponent<Rigidbody2D>();
            collision.AddComponent<EntityCollisionEventDispatcher>();
            GameObject sparkle = Engine.CreatePrefab("Sparkle");
            Add<Coin>(collision, ("_triggerEnter", true), ("_inventory", inventory),
                ("_particles", sparkle.AddComponent<ParticleSystem>()), ("_frameByteBuffer", Bytes(169)));
            GameObject renderer = Child(prefab, "Renderer");
            renderer.AddComponent<Animator>();
            Add<EntityRenderer>(renderer);
            var data = new BlockEntityData { entityMeshRenderer = MeshRenderer(renderer) };
            Add<CollectibleEntity>(prefab, ("_data", data));
            Engine.RunEditorValidation(prefab);
            return prefab;
        }

        /// <summary>
        /// A solid block that hurts whatever on the Player layer touches it, from any side, by one
        /// point and without knockback.
        /// </summary>
        private GameObject HazardPrefab(PhysicsEventCache events)
        {
            GameObject prefab = Engine.CreatePrefab("Hazard");
            prefab.layer = _hazardLayer;
            GameObject collision = Child(prefab, "Collision");
            collision.layer = _hazardLayer;
            collision.AddComponent<BoxCollider2D>();
            collision.AddComponent<Rigidbody2D>();
            collision.AddComponent<EntityCollisionEventDispatcher>();
            var filter = ScriptableObject.CreateInstance<CollisionDirectionFilter>();
            var directions = new CollisionDirectionFilter.LayerToDirectionDictionary { { "Player", CollisionDirectionFilter.Direction.All } };
            Engine.SetField(filter, "_directionsToHandle", directions);
            typeof(CollisionDirectionFilter).GetMethod("OnEnable", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(filter, null);
            var give = Add<GiveDamageController>(collision, ("_collisionEnter", true), ("_triggerEnter", true), ("_eventCache", events),
                ("_collisionDirectionFilter", filter), ("_knockBackMagnitude", new FloatReference(0f)), ("_recoilDampeningFactor", new FloatReference(0f)),
                ("_excludedLayers", ScriptableObject.CreateInstance<LayerMaskVariable>()));
            GameObject renderer = Child(prefab, "Renderer");
            renderer.AddComponent<Animator>();
            Add<EntityRenderer>(renderer);
            var data = new BlockEntityData { entityMeshRenderer = MeshRenderer(renderer) };
            give.attachedEntity = Add<HazardEntity>(prefab, ("_data", data), ("_giveDamageController", give));
            Engine.RunEditorValidation(prefab);
            return prefab;
        }

        private sealed class Scene
        {
            public GameplayController gameplay;
            public GameplayTileLoader tiles;
            public TextMeshProUGUI coinsText;
            public GameState state;
        }

        /// <summary>
        /// The managers and the gameplay scene; the tile prefabs are terrain (green), hazards (red)
        /// and coins (yellow), each with one choice.
        /// </summary>
        private Scene BuildScene()
        {
            var managers = new GameObject("Managers");
            managers.SetActive(false);
            Add<UpdateManager>(managers, ("_updateGroups", new[] { _updateGroup }), ("_fixedUpdateGroups", new[] { _fixedGroup }));
            Add<UnityCacheUpdater>(managers, ("_updateGroup", _updateGroup), ("_fixedUpdateGroup", _fixedGroup));
            Add<MeshCache>(managers, ("_fixedUpdateGroup", _fixedGroup), ("_frameByteBuffer", Bytes(169)));
            Add<SoundManager>(managers, ("musicPlayer", managers.AddComponent<AudioSource>()), ("sfxPlayer", managers.AddComponent<AudioSource>()),
                ("sfxPlayerBackup1", managers.AddComponent<AudioSource>()), ("sfxPlayerBackup2", managers.AddComponent<AudioSource>()));
            var events = ScriptableObject.CreateInstance<PhysicsEventCache>();
            Add<PhysicsEventManager>(managers, ("_eventCache", events));
            var messages = managers.AddComponent<MessageService>();
            Add<ServicesManager>(managers, ("_messageService", messages));
            managers.SetActive(true);

            var scene = new Scene { state = ScriptableObject.CreateInstance<GameState>() };
            Engine.SetField(scene.state, "_playerTransform", ScriptableObject.CreateInstance<TransformVariable>());
            Resources.Register("ScriptableObjects/GameState", scene.state);

            var boundsCache = ScriptableObject.CreateInstance<AssetBoundsCache>();
            var inventory = ScriptableObject.CreateInstance<Inventory>();
            GameObject playerPrefab = PlayerPrefab(ConfigAssets(), boundsCache);
            var tilePrefabs = ScriptableObject.CreateInstance<GameplayTileConfigPrefabs>();
            tilePrefabs.terrainGameplayTilePrefabs = new[] { TerrainPrefab() };
            tilePrefabs.coinGameplayTilePrefabs = new[] { CoinPrefab(inventory) };
            tilePrefabs.hazardGameplayTilePrefabs = new[] { HazardPrefab(events) };
            tilePrefabs.OnAfterDeserialize();

            var root = new GameObject("Gameplay");
            root.SetActive(false);
            GameObject world = Child(root, "World");
            GameObject cameraObject = Child(root, "Camera");
            cameraObject.AddComponent<Camera>();
            var proCamera = cameraObject.AddComponent<ProCamera2D>();
            scene.tiles = Add<GameplayTileLoader>(Child(root, "Tiles"),
                ("loadingTargetTransform", cameraObject.transform), ("tileWrapper", world.transform),
                ("_tilePrefabs", tilePrefabs), ("_entityTracker", ScriptableObject.CreateInstance<EntityTracker>()),
                ("_loadBufferSize", 64), ("_unloadBufferSize", 64), ("_tileSpanX", 21), ("_tileSpanY", 15),
                ("_unloadTileSpanX", 31), ("_unloadTileSpanY", 25), ("_tileUnloadFrameInterval", 10));
            GameObject hudObject = Child(root, "HUD");
            scene.coinsText = Child(hudObject, "Coins").AddComponent<TextMeshProUGUI>();
            var hud = Add<HUD>(hudObject, ("_timer", Add<Timer>(hudObject)), ("_coinsText", scene.coinsText));
            var bubble = Add<StoryTextDisplay>(Child(root, "Bubble"), ("_textData", ScriptableObject.CreateInstance<StoryTextDisplayData>()));
            var storyController = Add<StoryTextDisplayController>(Child(root, "Story"),
                ("_textData", ScriptableObject.CreateInstance<StoryTextDisplayData>()),
                ("_readButton", ScriptableObject.CreateInstance<ButtonInput>()), ("_readTextInput", ScriptableObject.CreateInstance<ButtonInput>()));
            scene.gameplay = Add<GameplayController>(root,
                ("_boundsCache", boundsCache), ("_playerPrefab", playerPrefab), ("_topDownPlayerPrefab", playerPrefab),
                ("_tempCameraTarget", Child(root, "CameraTarget").transform), ("_hud", hud),
                ("_endFlagEffectsCamera", Child(root, "EndCamera").AddComponent<Camera>()), ("_endFlagEffectsContainer", Child(root, "EndEffects").transform),
                ("_inventory", inventory), ("_tileLoader", scene.tiles),
                ("_backgroundConroller", Add<BackgroundRenderer>(Child(root, "Background"), ("_renderers", new SpriteRenderer[0]), ("_pixelBuffer", Bytes(169 * 169)))),
                ("_gameplayCamera", proCamera), ("_worldWrapper", world.transform),
                ("_storyTextBubble", bubble), ("_storyController", storyController),
                ("_aggroSystem", new CharacterEntityAggroSystem { _fixedUpdateGroup = _fixedGroup }));
            root.SetActive(true);
            return scene;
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
            Scene scene = BuildScene();

            scene.gameplay.Play(new GameMetaData("tester", new GameSettings(type: GameSettings.Type.Platformer), FloorGame()));

            Assert.Equal(3, scene.tiles.Tiles.Count);
            Assert.True(scene.tiles.Tiles.ContainsKey(new IntPoint2D(4, 2)));
            DynamicEntity player = scene.gameplay.PlayerEntity;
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
            Scene scene = BuildScene();
            Game game = FloorGame();
            for (int x = 6; x <= 8; x++)
            {
                game.SetBlockAtLocation(x, 2, new Block((byte)BlockColor.Green, BloxelsUtilities.CreateSolidDecoration((byte)BlockColor.Green), null, null));
            }
            game.SetBlockAtLocation(7, 3, new Block((byte)BlockColor.Green, BloxelsUtilities.CreateSolidDecoration((byte)BlockColor.Green), null, null));
            scene.gameplay.Play(new GameMetaData("tester", new GameSettings(type: GameSettings.Type.Platformer), game));
            DynamicEntity player = scene.gameplay.PlayerEntity;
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
            Scene scene = BuildScene();
            Game game = FloorGame();
            game.SetBlockAtLocation(4, 4, new Block((byte)BlockColor.Yellow, BloxelsUtilities.CreateSolidDecoration((byte)BlockColor.Yellow), null, null));

            scene.gameplay.Play(new GameMetaData("tester", new GameSettings(type: GameSettings.Type.Platformer), game));
            Assert.Equal("0/1", scene.coinsText.text);

            DynamicEntity player = scene.gameplay.PlayerEntity;
            Assert.True(Engine.RunUntil(() => player.Controller.isGrounded, 600));
            Engine.Step(30);

            // The coin's trigger counted it, the HUD shows it, the checkpoint keeps where it was and
            // its tile is gone.
            Assert.Equal("1/1", scene.coinsText.text);
            Assert.Equal(new[] { new IntPoint2D(4, 4) }, scene.state.CurrentCheckpointData.collectedCoins);
            Assert.False(scene.tiles.Tiles.ContainsKey(new IntPoint2D(4, 4)));
        }

        [Fact]
        public void RespawningAtTheCheckpointBringsBackTheCoinsCollectedAfterIt()
        {
            Scene scene = BuildScene();
            Game game = FloorGame();
            game.SetBlockAtLocation(4, 4, new Block((byte)BlockColor.Yellow, BloxelsUtilities.CreateSolidDecoration((byte)BlockColor.Yellow), null, null));
            scene.gameplay.Play(new GameMetaData("tester", new GameSettings(type: GameSettings.Type.Platformer), game));
            Assert.True(Engine.RunUntil(() => scene.gameplay.PlayerEntity.Controller.isGrounded, 600));
            Assert.Equal("1/1", scene.coinsText.text);

            // The level start is the only checkpoint, taken before the coin.
            scene.gameplay.ReplayFromCheckpoint();

            Assert.Equal("0/1", scene.coinsText.text);
            Assert.Empty(scene.state.CurrentCheckpointData.collectedCoins);
            Assert.True(scene.tiles.Tiles.ContainsKey(new IntPoint2D(4, 4)));
            Assert.Equal(new Vector2(4.5f, 6.5f), (Vector2)scene.gameplay.PlayerEntity.transform.localPosition);
        }

        [Fact]
        public void LandingOnAHazardCostsOnePointOfHealth()
        {
            Scene scene = BuildScene();

            scene.gameplay.Play(new GameMetaData("tester", new GameSettings(type: GameSettings.Type.Platformer), FloorGame(BlockColor.Red)));
            Assert.Equal(6, _playerHP.Value);

            DynamicEntity player = scene.gameplay.PlayerEntity;
            Assert.True(Engine.RunUntil(() => player.Controller.isGrounded, 600));
            Engine.Step(30);

            // The hazard is solid (the player stands on it) and its touch is one hit, not one a frame.
            Assert.True(player.Controller.isGrounded);
            Assert.Equal(5, _playerHP.Value);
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
