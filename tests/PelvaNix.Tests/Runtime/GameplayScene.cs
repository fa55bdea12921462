using System;
using Com.LuisPedroFonseca.ProCamera2D;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.Gameplay.FX;
using PelvaNix.Bloxels.Gameplay.Rendering;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities.Input;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Variables;
using TMPro;
using UnityEngine;
using static PelvaNix.Tests.SceneKit;

namespace PelvaNix.Tests.Runtime
{
    /// <summary>
    /// The objects of a scene that plays a game, as its prefabs would hold them, built in code:
    /// GameplayController with its tile loader, camera, HUD and story bubble, a player prefab and
    /// terrain, coin and hazard tile prefabs (the runtime tests' scene and Home's featured game).
    /// </summary>
    internal sealed class GameplayScene
    {
        private readonly HashSetIUpdate _updateGroup = ScriptableObject.CreateInstance<HashSetIUpdate>();
        private readonly HashSetIFixedUpdate _fixedGroup = ScriptableObject.CreateInstance<HashSetIFixedUpdate>();
        private readonly PhysicsEventCache _events = ScriptableObject.CreateInstance<PhysicsEventCache>();
        private readonly int _terrainLayer = LayerMask.NameToLayer("Terrain");
        private readonly int _hazardLayer = LayerMask.NameToLayer("Hazard");
        public readonly IntVariable PlayerHP = ScriptableObject.CreateInstance<IntVariable>();
        /// <summary>The game state asset, GameInit's when it is open.</summary>
        public readonly GameState State;

        public GameplayController Gameplay { get; private set; }
        public GameplayTileLoader Tiles { get; private set; }
        public TextMeshProUGUI CoinsText { get; private set; }

        private GameplayScene()
        {
            State = Resources.Load<GameState>("ScriptableObjects/GameState");
            if (State == null)
            {
                State = ScriptableObject.CreateInstance<GameState>();
                Engine.SetField(State, "_playerTransform", ScriptableObject.CreateInstance<TransformVariable>());
                Resources.Register("ScriptableObjects/GameState", State);
            }
        }

        /// <summary>
        /// The scene's managers, then the gameplay objects; GameplayController is not started until
        /// a scene controller or test calls Play.
        /// </summary>
        public static GameplayScene Build()
        {
            var scene = new GameplayScene();
            scene.BuildManagers();
            scene.BuildGameplay();
            return scene;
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
            var takeDamage = Add<TakeDamageController>(collision, ("startingHP", new IntReference(3)), ("currentHP", new IntReference { UseConstant = false, Variable = PlayerHP }), ("_invincibilityTimer", timer));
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

        /// <summary>
        /// The update, cache and physics-event managers that the entities run on; the app's sound
        /// and services managers come from GameInit when it is open, else the scene holds its own.
        /// </summary>
        private void BuildManagers()
        {
            var managers = new GameObject("Managers");
            managers.SetActive(false);
            Add<UpdateManager>(managers, ("_updateGroups", new[] { _updateGroup }), ("_fixedUpdateGroups", new[] { _fixedGroup }));
            Add<UnityCacheUpdater>(managers, ("_updateGroup", _updateGroup), ("_fixedUpdateGroup", _fixedGroup));
            Add<MeshCache>(managers, ("_fixedUpdateGroup", _fixedGroup), ("_frameByteBuffer", Bytes(169)));
            Add<PhysicsEventManager>(managers, ("_eventCache", _events));
            if (SoundManager.Instance == null)
            {
                Add<SoundManager>(managers, ("musicPlayer", managers.AddComponent<AudioSource>()), ("sfxPlayer", managers.AddComponent<AudioSource>()),
                    ("sfxPlayerBackup1", managers.AddComponent<AudioSource>()), ("sfxPlayerBackup2", managers.AddComponent<AudioSource>()));
            }
            if (ServicesManager.Instance == null)
            {
                Add<ServicesManager>(managers, ("_messageService", managers.AddComponent<MessageService>()));
            }
            managers.SetActive(true);
        }

        /// <summary>
        /// The gameplay objects; the tile prefabs are terrain (green), hazards (red) and coins
        /// (yellow), each with one choice, for platformer and top-down games alike.
        /// </summary>
        private void BuildGameplay()
        {
            var events = _events;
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
            Tiles = Add<GameplayTileLoader>(Child(root, "Tiles"),
                ("loadingTargetTransform", cameraObject.transform), ("tileWrapper", world.transform),
                ("_tilePrefabs", tilePrefabs), ("_topDownPrefabs", tilePrefabs), ("_entityTracker", ScriptableObject.CreateInstance<EntityTracker>()),
                ("_loadBufferSize", 64), ("_unloadBufferSize", 64), ("_tileSpanX", 21), ("_tileSpanY", 15),
                ("_unloadTileSpanX", 31), ("_unloadTileSpanY", 25), ("_tileUnloadFrameInterval", 10));
            GameObject hudObject = Child(root, "HUD");
            CoinsText = Child(hudObject, "Coins").AddComponent<TextMeshProUGUI>();
            var hud = Add<HUD>(hudObject, ("_timer", Add<Timer>(hudObject)), ("_coinsText", CoinsText));
            var bubble = Add<StoryTextDisplay>(Child(root, "Bubble"), ("_textData", ScriptableObject.CreateInstance<StoryTextDisplayData>()));
            var storyController = Add<StoryTextDisplayController>(Child(root, "Story"),
                ("_textData", ScriptableObject.CreateInstance<StoryTextDisplayData>()),
                ("_readButton", ScriptableObject.CreateInstance<ButtonInput>()), ("_readTextInput", ScriptableObject.CreateInstance<ButtonInput>()));
            Gameplay = Add<GameplayController>(root,
                ("_boundsCache", boundsCache), ("_playerPrefab", playerPrefab), ("_topDownPlayerPrefab", playerPrefab),
                ("_tempCameraTarget", Child(root, "CameraTarget").transform), ("_hud", hud),
                ("_endFlagEffectsCamera", Child(root, "EndCamera").AddComponent<Camera>()), ("_endFlagEffectsContainer", Child(root, "EndEffects").transform),
                ("_inventory", inventory), ("_tileLoader", Tiles),
                ("_backgroundConroller", Add<BackgroundRenderer>(Child(root, "Background"), ("_renderers", new SpriteRenderer[0]), ("_pixelBuffer", Bytes(169 * 169)))),
                ("_gameplayCamera", proCamera), ("_worldWrapper", world.transform),
                ("_storyTextBubble", bubble), ("_storyController", storyController),
                ("_aggroSystem", new CharacterEntityAggroSystem { _fixedUpdateGroup = _fixedGroup }));
            root.SetActive(true);
        }
    }
}
