using System;
using Com.LuisPedroFonseca.ProCamera2D;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.Gameplay.Collision;
using PelvaNix.Bloxels.Gameplay.FX;
using PelvaNix.Bloxels.Gameplay.Rendering;
using PelvaNix.Bloxels.Onboarding;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Anim;
using PelvaNix.Utilities.Input;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities.Variables;
using PelvaNix.Bloxels.PlayAndShare;
using UIGameCart = PelvaNix.Bloxels.Editor2.UIGameCart;
using PelvaNix.UI;
using PelvaNix.Utilities.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static PelvaNix.Tests.SceneKit;
using BloxelsUtilities = PelvaNix.Bloxels.DataStructures.Utilities;

namespace PelvaNix.Tests.Runtime
{
    /// <summary>
    /// The objects of a scene that plays a game (the gameplay scene's, and Home's featured game),
    /// as its prefabs would hold them, built in code: GameplayController with its
    /// tile loader, camera, HUD (touch buttons, coin and key counters, timer), story bubble and
    /// the tile prefabs of every block colour for both engines, the hero's prefabs and the
    /// managers the scene's scripts use. The app's managers (SoundManager, ServicesManager) come
    /// from GameInit when it is open, else the scene holds its own. The hero's input is the
    /// game's own: the touch buttons read Unity's Input buttons named below, and the on-screen
    /// stick writes the shared DirectionalInput asset.
    /// </summary>
    public sealed class GameplayScene
    {
        public const string JumpButton = "Jump", ActionButton = "Action", ReadButton = "Read", NextButton = "Next";

        public readonly HashSetIUpdate UpdateGroup = ScriptableObject.CreateInstance<HashSetIUpdate>();
        public readonly HashSetIUpdate UiGroup = ScriptableObject.CreateInstance<HashSetIUpdate>();
        public readonly HashSetIFixedUpdate FixedGroup = ScriptableObject.CreateInstance<HashSetIFixedUpdate>();
        /// <summary>The hero's stick, as the on-screen control sets it.</summary>
        public readonly DirectionalInput Stick = ScriptableObject.CreateInstance<DirectionalInput>();
        public readonly ButtonInput JumpInput = ScriptableObject.CreateInstance<ButtonInput>();
        public readonly ButtonInput ActionInput = ScriptableObject.CreateInstance<ButtonInput>();
        public readonly ButtonInput ReadInput = ScriptableObject.CreateInstance<ButtonInput>();
        public readonly ButtonInput NextInput = ScriptableObject.CreateInstance<ButtonInput>();
        public readonly IntVariable PlayerHP = ScriptableObject.CreateInstance<IntVariable>();
        public readonly Inventory Inventory = ScriptableObject.CreateInstance<Inventory>();
        public readonly PhysicsEventCache Events = ScriptableObject.CreateInstance<PhysicsEventCache>();
        public readonly AssetBoundsCache BoundsCache = ScriptableObject.CreateInstance<AssetBoundsCache>();
        public readonly EntityTracker EntityTracker = ScriptableObject.CreateInstance<EntityTracker>();
        public readonly StoryTextDisplayData StoryText = ScriptableObject.CreateInstance<StoryTextDisplayData>();
        /// <summary>The game state asset, GameInit's when it is open.</summary>
        public readonly GameState State;
        /// <summary>The sound of a push, played as the push is tried.</summary>
        public readonly AudioClip PushSound = AudioClip.Create("Push", 4410, 1, 44100, false);

        public GameObject Root { get; private set; }
        public GameplayController Gameplay { get; private set; }
        public GameplayTileLoader Tiles { get; private set; }
        public HUD Hud { get; private set; }
        public TextMeshProUGUI CoinsText { get; private set; }
        /// <summary>The key counters, KeyA to KeyD.</summary>
        public TextMeshProUGUI[] KeyTexts { get; private set; }
        public StoryTextDisplay Bubble { get; private set; }
        public TextMeshProUGUI BubbleText { get; private set; }
        public StoryTextDisplayController Story { get; private set; }
        public SoundManager Sound => SoundManager.Instance;
        public Camera EndFlagCamera { get; private set; }
        /// <summary>The HUD's pause button; its click opens the pause menu.</summary>
        public Button PauseButton { get; private set; }
        public PauseMenu PauseMenu { get; private set; }
        public UIInteractable ResumeButton { get; private set; }
        public UIInteractable CheckpointButton { get; private set; }
        public UIInteractable StartOverButton { get; private set; }
        public UIInteractable QuitButton { get; private set; }
        /// <summary>The OK buttons of the checkpoint, start-over and quit confirmations.</summary>
        public Button CheckpointOk { get; private set; }
        public Button StartOverOk { get; private set; }
        public Button QuitOk { get; private set; }
        public GameplayDemoTransition RestartTransition { get; private set; }
        /// <summary>The title screen's canvas and its tap panel (see TitleScreen).</summary>
        public GameObject TitleCanvas { get; private set; }
        public Button TitleTapPanel { get; private set; }
        public MapMenu MapMenu { get; private set; }
        /// <summary>The map menu's share button.</summary>
        public UIInteractable ShareButton { get; private set; }

        private readonly int _player = LayerMask.NameToLayer("Player");
        private readonly int _terrain = LayerMask.NameToLayer("Terrain");
        private readonly int _hazard = LayerMask.NameToLayer("Hazard");
        private readonly int _enemy = LayerMask.NameToLayer("Enemy");
        private readonly int _collectible = LayerMask.NameToLayer("Collectible");
        private readonly int _water = LayerMask.NameToLayer("Water");
        private readonly int _story = LayerMask.NameToLayer("Story");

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
        /// The scene's managers, then the gameplay objects; GameplayController is not started
        /// until a scene controller or test calls Play.
        /// </summary>
        public static GameplayScene Build()
        {
            var scene = new GameplayScene();
            scene.BuildManagers();
            scene.BuildGameplay();
            return scene;
        }

        /// <summary>
        /// Presses or releases a touch button through Unity's Input, as a finger on it does; the
        /// button passes it on at the next frame.
        /// </summary>
        public static void SetButton(string button, bool down) => Input.SetButton(button, down);

        /// <summary>A click on a UI element: pointer down, up, then click, as the event system sends them.</summary>
        public static void Click(Component element) => SceneKit.Tap(element);

        /// <summary>
        /// Plays a transition through: the Animator stand-in runs no clips, so its clip's events
        /// (start, cover, complete) are made here, as the clip calls them.
        /// </summary>
        public static void PlayThrough(GameplayDemoTransition transition)
        {
            Assert.True(transition.gameObject.activeSelf, transition.name + " was not played");
            transition.AnimatorNotifyTransitionStart();
            transition.AnimatorNotifyCover();
            transition.AnimatorNotifyTransitionComplete();
            Engine.Step(1);
        }

        /// <summary>Taps a touch button: down for one frame, then up.</summary>
        public static void Tap(string button)
        {
            Input.SetButton(button, true);
            Engine.Step(2);
            Input.SetButton(button, false);
            Engine.Step(1);
        }

        public void Play(Game game, GameSettings.Type engine = GameSettings.Type.Platformer) =>
            Gameplay.Play(new GameMetaData("tester", new GameSettings(type: engine), game));

        public DynamicEntity Hero => Gameplay.PlayerEntity;

        /// <summary>The entity of the block loaded at a coordinate, or null.</summary>
        public Entity TileAt(int x, int y) =>
            Tiles.Tiles.TryGetValue(new IntPoint2D(x, y), out var list) && list.Count > 0 ? list[0].entity : null;

        public bool RunUntilGrounded() => Engine.RunUntil(() => Hero.Controller.isGrounded, 600);

        // ------------------------------------------------------------------ games

        /// <summary>A block of a colour drawn as a solid decoration of that colour.</summary>
        public static Block Block(BlockColor color, ConfigData config = null, TriggerData trigger = null) =>
            new Block((byte)color, BloxelsUtilities.CreateSolidDecoration((byte)color), config, trigger);

        /// <summary>
        /// A hero of one blue frame in every state, with the given settings (default: 6 health,
        /// double jump, stomp).
        /// </summary>
        public static Character HeroAsset(CharacterConfig config = null)
        {
            var states = new Decoration[Character.NUMBER_POSSIBLE_STATES];
            for (int i = 0; i < states.Length; i++) states[i] = BloxelsUtilities.CreateSolidDecoration((byte)BlockColor.Blue);
            return new Character(ID.Generate(), states, config ?? new CharacterConfig());
        }

        /// <summary>
        /// A game whose hero starts at (4, 6) over a floor of green blocks at y = 2 from x = 3 to
        /// x = <paramref name="floorEnd"/> (terrain unless another colour is given).
        /// </summary>
        public static Game FloorGame(BlockColor floor = BlockColor.Green, int floorEnd = 5, Character hero = null)
        {
            var game = new Game(hero ?? HeroAsset(), BloxelsUtilities.CreateSolidBackground(0, 0));
            game.playerStartCoordinate = new IntPoint2D(4, 6);
            for (int x = 3; x <= floorEnd; x++)
            {
                game.SetBlockAtLocation(x, 2, Block(floor));
            }
            return game;
        }

        // ------------------------------------------------------------------ scene

        private void BuildManagers()
        {
            var managers = new GameObject("Managers");
            managers.SetActive(false);
            // Built first, the managers update before the scene's scripts, as the project's
            // Script Execution Order has them.
            Add<UpdateManager>(managers, ("_updateGroups", new[] { UpdateGroup, UiGroup }), ("_fixedUpdateGroups", new[] { FixedGroup }),
                ("_gameplayUpdateGroups", new[] { UpdateGroup }), ("_gameplayFixedUpdateGroups", new[] { FixedGroup }),
                ("_storyTextUpdateGroups", new[] { UpdateGroup }), ("_storyTextFixedUpdateGroups", new[] { FixedGroup }));
            Add<UnityCacheUpdater>(managers, ("_updateGroup", UpdateGroup), ("_fixedUpdateGroup", FixedGroup));
            Add<MeshCache>(managers, ("_fixedUpdateGroup", FixedGroup), ("_frameByteBuffer", Bytes(169)));
            Add<PhysicsEventManager>(managers, ("_eventCache", Events));
            if (SoundManager.Instance == null)
            {
                // Without GameInit no music bucket is loaded: every music choice plays the default track.
                Add<SoundManager>(managers, ("musicPlayer", managers.AddComponent<AudioSource>()), ("sfxPlayer", managers.AddComponent<AudioSource>()),
                    ("sfxPlayerBackup1", managers.AddComponent<AudioSource>()), ("sfxPlayerBackup2", managers.AddComponent<AudioSource>()),
                    ("sfxPlayerProjectiles", managers.AddComponent<AudioSource>()), ("progressBarPlayer", managers.AddComponent<AudioSource>()),
                    ("loopingSFXPlayer", managers.AddComponent<AudioSource>()),
                    ("DefaultGameplayMusic", AudioClip.Create("Gameplay", 44100 * 600, 1, 44100, false)));
            }
            if (ServicesManager.Instance == null)
            {
                Add<ServicesManager>(managers, ("_messageService", managers.AddComponent<MessageService>()));
            }
            managers.SetActive(true);
        }

        private void BuildGameplay()
        {
            Root = new GameObject("Gameplay");
            Root.SetActive(false);
            GameObject world = Child(Root, "World");
            GameObject cameraObject = Child(Root, "Camera");
            cameraObject.AddComponent<Camera>().orthographicSize = GameplayController.DEFAULT_ORTHO_SIZE;
            var proCamera = cameraObject.AddComponent<ProCamera2D>();
            cameraObject.AddComponent<GameplayCameraController>();

            var platformer = TilePrefabs(false);
            var topDown = TilePrefabs(true);
            Tiles = Add<GameplayTileLoader>(Child(Root, "Tiles"),
                ("loadingTargetTransform", cameraObject.transform), ("tileWrapper", world.transform),
                ("_tilePrefabs", platformer), ("_topDownPrefabs", topDown), ("_entityTracker", EntityTracker),
                ("_loadBufferSize", 64), ("_unloadBufferSize", 64), ("_tileSpanX", 21), ("_tileSpanY", 15),
                ("_unloadTileSpanX", 31), ("_unloadTileSpanY", 25), ("_tileUnloadFrameInterval", 10));

            var bubble = Child(Root, "Bubble");
            BubbleText = Child(bubble, "Text").AddComponent<TextMeshProUGUI>();
            Bubble = Add<StoryTextDisplay>(bubble, ("_textData", StoryText), ("_text", BubbleText));
            BuildHud();
            RestartTransition = Transition("RestartTransition");
            GameObject endCamera = Child(Root, "EndCamera");
            endCamera.SetActive(false);
            EndFlagCamera = endCamera.AddComponent<Camera>();
            Gameplay = Add<GameplayController>(Root,
                ("_boundsCache", BoundsCache), ("_playerPrefab", PlayerPrefab(false)), ("_topDownPlayerPrefab", PlayerPrefab(true)),
                ("_tempCameraTarget", Child(Root, "CameraTarget").transform), ("_hud", Hud),
                ("_endFlagEffectsCamera", EndFlagCamera), ("_endFlagEffectsContainer", Child(Root, "EndEffects").transform),
                ("_endFlagEffectsPrefabs", Array.ConvertAll(new int[6], _ => EndFlagEffectPrefab())),
                ("_inventory", Inventory), ("_tileLoader", Tiles),
                ("_backgroundConroller", Add<BackgroundRenderer>(Child(Root, "Background"), ("_renderers", new SpriteRenderer[0]), ("_pixelBuffer", Bytes(169 * 169)))),
                ("_gameplayCamera", proCamera), ("_worldWrapper", world.transform),
                ("_storyTextBubble", Bubble), ("_storyController", Story),
                ("_aggroSystem", new CharacterEntityAggroSystem { _fixedUpdateGroup = FixedGroup }));
            BuildPauseMenu();
            Engine.SetField(Gameplay, "_pauseMenu", PauseMenu);
            // The pause button's click is a persistent listener of the scene.
            PauseButton.onClick.AddListener(Gameplay.ShowPauseMenu);
            // The touch buttons come last: their companions clear the presses in FixedUpdate after
            // every other script has read them, as the project's Script Execution Order has it.
            foreach (var (button, input) in _touchButtons)
            {
                // The companion that clears the presses comes with it (RequireComponent).
                Add<TouchButtonInputController>(button, ("_button", input), ("_updateGroup", UiGroup), ("_buttonName", button.name));
            }
            Root.SetActive(true);
        }

        /// <summary>
        /// The HUD: the jump, action and story-read buttons in the controls container, the
        /// next-page button in the story container, the pause button, the coin and key counters
        /// and the timer.
        /// </summary>
        private void BuildHud()
        {
            GameObject hudObject = Child(Root, "HUD");
            GameObject controls = Child(hudObject, "Controls");
            GameObject storyButtons = Child(hudObject, "StoryButtons");
            storyButtons.SetActive(false);
            var jump = TouchButton(controls, JumpButton, JumpInput);
            var action = TouchButton(controls, ActionButton, ActionInput);
            TouchButton(controls, ReadButton, ReadInput);
            var next = TouchButton(storyButtons, NextButton, NextInput);
            PauseButton = Child(hudObject, "Pause").AddComponent<Button>();
            CoinsText = Child(hudObject, "Coins").AddComponent<TextMeshProUGUI>();
            KeyTexts = new TextMeshProUGUI[4];
            for (int i = 0; i < KeyTexts.Length; i++) KeyTexts[i] = Child(hudObject, "Key" + i).AddComponent<TextMeshProUGUI>();
            var elements = new[]
            {
                new HUD.Element { type = HUD.ElementType.JumpButton, gameObject = jump },
                new HUD.Element { type = HUD.ElementType.ActionButton, gameObject = action },
                new HUD.Element { type = HUD.ElementType.PauseButton, gameObject = PauseButton.gameObject },
                new HUD.Element { type = HUD.ElementType.Coins, gameObject = CoinsText.gameObject },
            };
            Hud = Add<HUD>(hudObject, ("_elements", elements), ("_timer", Add<Timer>(hudObject)), ("_coinsText", CoinsText), ("_itemCountTexts", KeyTexts));
            Story = Add<StoryTextDisplayController>(Child(Root, "Story"),
                ("_textData", StoryText), ("_readButton", ReadInput), ("_readTextInput", NextInput), ("_bubbleDisplay", Bubble),
                ("_buttonNext", next.AddComponent<RectTransform>()), ("_controllerButtonsContainer", controls), ("_storyTextButtonsContainer", storyButtons));
        }

        private readonly System.Collections.Generic.List<(GameObject, ButtonInput)> _touchButtons = new System.Collections.Generic.List<(GameObject, ButtonInput)>();

        private GameObject TouchButton(GameObject parent, string name, ButtonInput input)
        {
            GameObject button = Child(parent, name);
            _touchButtons.Add((button, input));
            return button;
        }

        private static GameObject UiChild(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }

        private static T Ui<T>(GameObject parent, string name) where T : Component => UiChild(parent, name).AddComponent<T>();

        private static Sprite BlankSprite() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));

        /// <summary>
        /// A full-screen transition: its canvas shows while its clip plays (see PlayThrough).
        /// </summary>
        public GameplayDemoTransition Transition(string name)
        {
            GameObject transition = Child(Root, name);
            transition.SetActive(false);
            GameObject canvas = Child(transition, "Canvas");
            canvas.SetActive(false);
            return Add<GameplayDemoTransition>(transition, ("_canvas", canvas.AddComponent<Canvas>()), ("_animator", transition.GetComponent<Animator>() ?? transition.AddComponent<Animator>()),
                ("_startingClipName", "Transition"));
        }

        /// <summary>
        /// The title screen the scene controllers show before a game: the title, the creator, the
        /// hero and the blinking start text on a panel that a tap starts the game from; the
        /// start text's sound sets how long the intro lasts.
        /// </summary>
        public TitleScreenTransitionController TitleScreen()
        {
            TitleCanvas = UiChild(Root, "TitleCanvas", typeof(Canvas), typeof(GraphicRaycaster));
            TitleCanvas.SetActive(false);
            var canvas = TitleCanvas.AddComponent<ManagedCanvas>();
            GameObject panelObject = UiChild(TitleCanvas, "Panel");
            GameObject main = UiChild(panelObject, "Main");
            ((RectTransform)main.transform).sizeDelta = new Vector2(800f, 600f);
            GameObject hero = UiChild(main, "Hero", typeof(Image));
            ((RectTransform)hero.transform).sizeDelta = new Vector2(100f, 100f);
            GameObject title = UiChild(main, "Title");
            GameObject start = UiChild(main, "StartText");
            var blink = Add<TransformScaleCycler>(start, ("target", start.transform), ("values", new[] { Vector3.one, Vector3.one * 1.1f }));
            var timer = start.AddComponent<UpdateTimer>();
            timer.enabled = false;
            TitleTapPanel = Ui<Button>(panelObject, "TapPanel");
            var panel = Add<TitleScreenPanel>(panelObject, ("_rectTransform", (RectTransform)panelObject.transform),
                ("_mainContainer", Add<AnchoredPositionShowable>(main, ("_rectTransform", (RectTransform)main.transform))),
                ("_titleTextComponent", Add<TitleText>(title, ("_text", Ui<TextMeshProUGUI>(title, "Text")), ("_underlayText", Ui<TextMeshProUGUI>(title, "Underlay")))),
                ("_startText", Add<StartText>(start, ("_textComponent", Ui<TextMeshProUGUI>(start, "Text")), ("_blinkCycler", blink), ("_timer", timer),
                    ("_blinkCount", 3), ("_soundEffect", AudioClip.Create("Start", 44100 * 3 / 2, 1, 44100, false)))),
                ("_characterAnimator", Add<UISimpleSpriteAnimator>(hero, ("_image", hero.GetComponent<Image>()))),
                ("_frameBuffer", Bytes(169)), ("_developerTextComponent", Ui<TextMeshProUGUI>(main, "Developer")), ("_buttonTapPanel", TitleTapPanel));
            GameObject holder = Child(Root, "TitleScreen");
            holder.SetActive(false);
            var titleScreen = Add<TitleScreenTransitionController>(holder, ("_controller", Gameplay), ("_titleScreenCanvas", canvas),
                ("_panel", panel), ("_entityFixedUpdateGroups", new[] { FixedGroup }), ("_musicClip", AudioClip.Create("Title", 44100 * 60, 1, 44100, false)));
            holder.SetActive(true);
            return titleScreen;
        }

        /// <summary>
        /// A scene controller of the gameplay scene, its fields set before it wakes.
        /// </summary>
        public T SceneController<T>(params (string field, object value)[] fields) where T : MonoBehaviour
        {
            var holder = new GameObject(typeof(T).Name);
            holder.SetActive(false);
            T controller = Add<T>(holder, fields);
            holder.SetActive(true);
            return controller;
        }

        /// <summary>Taps the title screen and waits until it has given way to the game.</summary>
        public void StartFromTitle()
        {
            Assert.True(Engine.RunUntil(() => TitleCanvas.activeSelf, 60));
            Click(TitleTapPanel);
            Assert.True(Engine.RunUntil(() => !TitleCanvas.activeSelf, 600));
        }

        /// <summary>
        /// The pause menu: the overlay that fades in and pauses, the panel with resume, controls,
        /// checkpoint, start-over and quit (each but resume opens its confirmation), the
        /// cartridge and the map with its hero, end-flag and share buttons.
        /// </summary>
        private void BuildPauseMenu()
        {
            GameObject canvas = UiChild(Root, "PauseCanvas");
            GameObject container = UiChild(canvas, "Container");
            container.SetActive(false);
            GameObject overlay = UiChild(container, "Overlay", typeof(Image));
            var tapOverlay = overlay.AddComponent<UITapOverlay>();
            var fader = Add<GraphicFadeTweenComponent>(overlay, ("_targetGraphic", overlay.GetComponent<Image>()), ("fadedInAlpha", 0.6f));
            GameObject panel = UiChild(container, "Panel");
            ResumeButton = Ui<UIInteractable>(panel, "Resume");
            var controlsButton = Ui<UIInteractable>(panel, "Controls");
            CheckpointButton = Ui<UIInteractable>(panel, "Checkpoint");
            StartOverButton = Ui<UIInteractable>(panel, "StartOver");
            QuitButton = Ui<UIInteractable>(panel, "Quit");
            var covers = new GameObject[4];
            var subMenus = new PauseSubMenu[4];
            var oks = new Button[4];
            string[] names = { "Controls", "Checkpoint", "StartOver", "Quit" };
            for (int i = 0; i < 4; i++)
            {
                covers[i] = UiChild(panel, names[i] + "Cover");
                covers[i].SetActive(false);
                GameObject subMenu = UiChild(container, names[i] + "Menu");
                subMenu.SetActive(false);
                oks[i] = i == 0 ? null : Ui<Button>(subMenu, "OK");
                subMenus[i] = Add<PauseSubMenu>(subMenu, ("_cancelButton", Ui<Button>(subMenu, "Cancel")), ("_okButton", oks[i]), ("buttonCover", covers[i]));
            }
            CheckpointOk = oks[1];
            StartOverOk = oks[2];
            QuitOk = oks[3];

            var cartArts = ScriptableObject.CreateInstance<SpriteArray>();
            cartArts.Value = Array.ConvertAll(new int[8], _ => BlankSprite());
            var cartridge = Add<UIGameCart>(UiChild(panel, "Cartridge"), ("_cartridgeArtOptions", cartArts),
                ("_cartridgeDisplay", Ui<Image>(panel, "CartArt")), ("_labelDisplay", Ui<Image>(panel, "Label")), ("_heroPoseDisplay", Ui<Image>(panel, "Pose")));

            MapMenu = BuildMapMenu(container);
            PauseMenu = Add<PauseMenu>(UiChild(canvas, "PauseMenu"),
                ("_gameplayController", Gameplay), ("_restartTransition", RestartTransition), ("_container", container),
                ("_uiTapOverlay", tapOverlay), ("_overlayFader", fader), ("_resumeButton", ResumeButton), ("_controlsButton", controlsButton),
                ("_checkpointButton", CheckpointButton), ("_startOverButton", StartOverButton), ("_quitButton", QuitButton), ("_buttonCovers", covers),
                ("_controlsMenu", subMenus[0]), ("_checkpointMenu", subMenus[1]), ("_startOverMenu", subMenus[2]), ("_quitMenu", subMenus[3]),
                ("_cartridge", cartridge), ("_mapMenu", MapMenu), ("_pausePanelMovable", Add<AnchoredPositionShowable>(panel)));
            // The controls and checkpoint confirmations hold their menu in the prefab; the menu
            // sets the other two itself.
            subMenus[0].controller = PauseMenu;
            subMenus[1].controller = PauseMenu;
        }

        private MapMenu BuildMapMenu(GameObject parent)
        {
            GameObject map = UiChild(parent, "Map");
            GameObject board = UiChild(map, "Board");
            ((RectTransform)board.transform).sizeDelta = new Vector2(338f, 338f);
            UIDecorationDisplay HeroDisplay(string name)
            {
                GameObject hero = UiChild(board, name, typeof(Image));
                // Added in the editor, the display keeps its image and starts disabled until it
                // is given a hero.
                var display = Add<UIDecorationDisplay>(hero, ("_pixelDataBuffer", Bytes(169)), ("_display", hero.GetComponent<Image>()));
                display.enabled = false;
                return display;
            }
            GameObject mapImage = UiChild(board, "MapImage", typeof(Image));
            GameObject indicator = UiChild(board, "ViewIndicator");
            ((RectTransform)indicator.transform).sizeDelta = new Vector2(20f, 20f);
            var interactiveMap = Add<InteractiveMap>(board, ("_map", mapImage.GetComponent<Image>()), ("_mapContainer", (RectTransform)mapImage.transform),
                ("_viewIndicatorTransform", (RectTransform)indicator.transform), ("_minScale", 1f), ("_maxScale", 4f));
            interactiveMap.enabled = false;
            GameObject doppler = Engine.CreatePrefab("EndFlagDoppler");
            doppler.AddComponent<RectTransform>();
            GameObject endFlag = UiChild(map, "EndFlag", typeof(CanvasGroup));
            ShareButton = Ui<UIInteractable>(map, "Share");
            return Add<MapMenu>(map, ("_startPositionHeroImage", HeroDisplay("StartHero")), ("_decorationDisplay", HeroDisplay("Hero")),
                ("_startPointButton", Ui<UIInteractable>(map, "StartPoint")), ("_endFlagButton", endFlag.AddComponent<UIInteractable>()),
                ("_shareButton", Add<PlayInfoButton>(ShareButton.gameObject, ("_interactable", ShareButton))),
                ("_endFlagButtonFader", Add<CanvasGroupFadeTweenComponent>(endFlag, ("_targetCanvasGroup", endFlag.GetComponent<CanvasGroup>()))),
                ("_negativeFeedback", Add<UINegativeShake>(endFlag, ("_transformToShake", (RectTransform)endFlag.transform))),
                ("_gameTitle", Ui<TextMeshProUGUI>(map, "Title")), ("_map", interactiveMap),
                ("_dopplerPrefab", doppler), ("_dopplerContainer", (RectTransform)board.transform));
        }

        // ------------------------------------------------------------------ prefabs

        /// <summary>
        /// The tile prefabs by colour for one engine, each list in config-choice order: terrain
        /// then the midground decal, coin then key, one enemy (a patroller, or in top-down a
        /// wanderer that chases), one power-up (health, costume and jetpack all on it), one story
        /// block (text or end flag).
        /// </summary>
        private GameplayTileConfigPrefabs TilePrefabs(bool topDown)
        {
            var prefabs = ScriptableObject.CreateInstance<GameplayTileConfigPrefabs>();
            prefabs.terrainGameplayTilePrefabs = new[] { TerrainPrefab(), MidgroundPrefab() };
            prefabs.hazardGameplayTilePrefabs = new[] { HazardPrefab() };
            prefabs.actionBlockGameplayTilePrefabs = new[] { ActionBlockPrefab() };
            prefabs.coinGameplayTilePrefabs = new[] { CoinPrefab(), KeyPrefab() };
            prefabs.waterGameplayTilePrefabs = new[] { WaterPrefab() };
            prefabs.enemyGameplayTilePrefabs = new[] { EnemyPrefab(topDown) };
            prefabs.powerupGameplayTilePrefabs = new[] { PowerupPrefab() };
            prefabs.storyGameplayTilePrefabs = new[] { StoryPrefab() };
            prefabs.OnAfterDeserialize();
            return prefabs;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private EntityMeshRenderer MeshRenderer(GameObject parent, string name = "Mesh")
        {
            GameObject mesh = Child(parent, name);
            mesh.AddComponent<UnityEngine.MeshRenderer>();
            var states = new DecorationMeshRenderer[4];
            for (int i = 0; i < 4; i++)
            {
                GameObject state = Child(mesh, "State" + i);
                state.AddComponent<MeshFilter>();
                state.AddComponent<UnityEngine.MeshRenderer>();
                states[i] = Add<DecorationMeshRenderer>(state, ("_fixedUpdateGroup", FixedGroup), ("_meshFilter", state.GetComponent<MeshFilter>()));
                states[i].enabled = false;
            }
            return Add<EntityMeshRenderer>(mesh, ("_stateRenderers", states));
        }

        /// <summary>A renderer child with its animator and a mesh renderer for the tile's art.</summary>
        private BlockEntityData RendererData(GameObject prefab, BlockEntityData data = null)
        {
            GameObject renderer = Child(prefab, "Renderer");
            renderer.AddComponent<Animator>();
            Add<EntityRenderer>(renderer);
            data = data ?? new BlockEntityData();
            data.entityMeshRenderer = MeshRenderer(renderer);
            return data;
        }

        /// <summary>
        /// The tile's "Collision" child on a layer, with the body and dispatcher its physics
        /// events come through.
        /// </summary>
        private static GameObject Collision(GameObject prefab, int layer, bool trigger)
        {
            prefab.layer = layer;
            GameObject collision = Child(prefab, "Collision");
            collision.layer = layer;
            collision.AddComponent<BoxCollider2D>().isTrigger = trigger;
            collision.AddComponent<Rigidbody2D>();
            collision.AddComponent<EntityCollisionEventDispatcher>();
            return collision;
        }

        /// <summary>
        /// Each event responder of the prefab is attached to its entity, as the prefab's
        /// inspector holds it, and the editor's validation fills the entities' hidden references.
        /// </summary>
        private static GameObject Finish(GameObject prefab)
        {
            var entity = prefab.GetComponent<Entity>();
            foreach (var responder in prefab.GetComponentsInChildren<EntityCollisionEventResponder>(true))
            {
                if (responder.attachedEntity == null) responder.attachedEntity = entity;
            }
            Engine.RunEditorValidation(prefab);
            return prefab;
        }

        private static CollisionDirectionFilter DirectionFilter(params (string layer, CollisionDirectionFilter.Direction direction)[] entries)
        {
            var filter = ScriptableObject.CreateInstance<CollisionDirectionFilter>();
            var directions = new CollisionDirectionFilter.LayerToDirectionDictionary();
            foreach (var (layer, direction) in entries) directions.Add(layer, direction);
            Engine.SetField(filter, "_directionsToHandle", directions);
            // As the asset loads, after its serialized fields are read.
            typeof(CollisionDirectionFilter).GetMethod("OnEnable", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(filter, null);
            return filter;
        }

        private GiveDamageController GiveDamage(GameObject collision, CollisionDirectionFilter filter, int damage = 1) =>
            Add<GiveDamageController>(collision, ("damagePerHit", damage), ("_collisionEnter", true), ("_triggerEnter", true), ("_eventCache", Events),
                ("_collisionDirectionFilter", filter), ("_knockBackMagnitude", new FloatReference(0f)), ("_recoilDampeningFactor", new FloatReference(0f)),
                ("_excludedLayers", ScriptableObject.CreateInstance<LayerMaskVariable>()));

        private static ContactFilter2D LayerFilter(int layer)
        {
            var filter = new ContactFilter2D { useTriggers = true };
            filter.SetLayerMask(1 << layer);
            return filter;
        }

        private static Collider2DArray Colliders()
        {
            var array = ScriptableObject.CreateInstance<Collider2DArray>();
            array.Value = new Collider2D[4];
            return array;
        }

        /// <summary>
        /// Solid ground. Its collision carries the block triggers (keyed door, music swap,
        /// weather); a door keeps the terrain until it opens.
        /// </summary>
        private GameObject TerrainPrefab()
        {
            GameObject prefab = Engine.CreatePrefab("Terrain");
            GameObject collision = Collision(prefab, _terrain, false);
            BlockEntityData data = RendererData(prefab);
            data.overlayMeshRenderer = MeshRenderer(prefab.transform.Find("Renderer").gameObject, "Overlay");
            var terrain = Add<TerrainEntity>(prefab, ("_data", data));
            Add<TriggerKeyedDoor>(collision, ("_collisionEnter", true), ("_collisionExit", true), ("_playerInventory", Inventory), ("_attachedTerrain", terrain));
            Add<TriggerMusicSwap>(collision, ("_collisionEnter", true));
            Add<TriggerWeatherFx>(collision, ("_collisionEnter", true));
            return Finish(prefab);
        }

        private GameObject MidgroundPrefab()
        {
            GameObject prefab = Engine.CreatePrefab("Midground");
            Add<MidgroundEntity>(prefab, ("_data", RendererData(prefab)));
            return Finish(prefab);
        }

        /// <summary>
        /// A solid block that hurts whatever on the Player layer touches it, from any side, by one
        /// point and without knockback.
        /// </summary>
        private GameObject HazardPrefab()
        {
            GameObject prefab = Engine.CreatePrefab("Hazard");
            GameObject collision = Collision(prefab, _hazard, false);
            var give = GiveDamage(collision, DirectionFilter(("Player", CollisionDirectionFilter.Direction.All)));
            Add<HazardEntity>(prefab, ("_data", RendererData(prefab)), ("_giveDamageController", give));
            return Finish(prefab);
        }

        private GameObject WaterPrefab()
        {
            GameObject prefab = Engine.CreatePrefab("Water");
            Collision(prefab, _water, true);
            Add<WaterEntity>(prefab, ("_data", RendererData(prefab)));
            return Finish(prefab);
        }

        private GameObject CoinPrefab()
        {
            GameObject prefab = Engine.CreatePrefab("Coin");
            GameObject collision = Collision(prefab, _collectible, true);
            GameObject sparkle = Engine.CreatePrefab("Sparkle");
            Add<Coin>(collision, ("_triggerEnter", true), ("_inventory", Inventory),
                ("_particles", sparkle.AddComponent<ParticleSystem>()), ("_frameByteBuffer", Bytes(169)));
            Add<CollectibleEntity>(prefab, ("_data", RendererData(prefab)));
            return Finish(prefab);
        }

        private GameObject KeyPrefab()
        {
            GameObject prefab = Engine.CreatePrefab("Key");
            GameObject collision = Collision(prefab, _collectible, true);
            Add<SpecialCollectible>(collision, ("_triggerEnter", true), ("_inventory", Inventory));
            Add<CollectibleEntity>(prefab, ("_data", RendererData(prefab)));
            return Finish(prefab);
        }

        private GameObject PowerupPrefab()
        {
            GameObject prefab = Engine.CreatePrefab("Powerup");
            GameObject collision = Collision(prefab, _collectible, true);
            GameObject sparkle = Child(prefab, "Sparkle");
            Add<PowerupEntity>(prefab, ("_data", RendererData(prefab)),
                ("_powerupDropFx", Add<PowerupDropFX>(Child(prefab, "Drop"))),
                ("_attachedJetpackPickup", Add<JetpackPickup>(collision, ("_triggerEnter", true))),
                ("_attachedHealthPowerup", Add<PowerupHealthPack>(collision, ("_triggerEnter", true))),
                ("_attachedCostumeSwapPowerup", Add<PowerupCostumeSwap>(collision, ("_triggerEnter", true))),
                ("_sparkleFX", sparkle.AddComponent<ParticleSystem>()));
            return Finish(prefab);
        }

        /// <summary>
        /// A story block: its touch box shows the bubble, takes the text and the checkpoint, or
        /// ends the game when it is an end flag.
        /// </summary>
        private GameObject StoryPrefab()
        {
            GameObject prefab = Engine.CreatePrefab("Story");
            GameObject collision = Collision(prefab, _story, true);
            var box = collision.GetComponent<BoxCollider2D>();
            GameObject bubble = Engine.CreatePrefab("FloatingTextBubble");
            Add<FloatingTextBubble>(bubble, ("_animator", bubble.AddComponent<Animator>()), ("_animationEventDispatcher", bubble.AddComponent<AnimationEventDispatcher>()));
            var text = Add<StoryTextSpawner>(collision, ("_triggerEnter", true), ("_triggerExit", true),
                ("_floatingTextBubblePrefab", bubble.GetComponent<FloatingTextBubble>()), ("_boxCollider", box),
                ("_contactFilter2D", LayerFilter(_player)), ("_colliderArray", Colliders()));
            var endFlag = Add<EndFlagSpawner>(collision, ("_triggerEnter", true), ("_boxCollider", box),
                ("_contactFilter2D", LayerFilter(_player)), ("_colliderArray", Colliders()));
            Add<StoryEntity>(prefab, ("_data", RendererData(prefab, new StoryBlockEntityData())), ("_endFlagSpawner", endFlag), ("_textSpawner", text));
            return Finish(prefab);
        }

        /// <summary>An end-flag effect, with the sound the kiosk fades out.</summary>
        private static GameObject EndFlagEffectPrefab()
        {
            GameObject prefab = Engine.CreatePrefab("EndFlagEffect");
            prefab.AddComponent<AudioSource>();
            return prefab;
        }

        /// <summary>
        /// An action block at rest: solid, tagged for pick-up, with the polygon collider it
        /// switches to when a thrown or pushed block settles.
        /// </summary>
        private GameObject ActionBlockPrefab()
        {
            GameObject prefab = Engine.CreatePrefab("ActionBlock");
            GameObject collision = Collision(prefab, _terrain, false);
            collision.tag = ActionEntity.TAG_PICK_UP;
            BlockEntityData data = RendererData(prefab);
            var mask = ScriptableObject.CreateInstance<LayerMaskVariable>();
            mask.Value = 1 << _player;
            var timer = Add<FixedUpdateTimer>(collision, ("_duration", new FloatReference(0.5f)));
            timer.enabled = false;
            var polygon = collision.AddComponent<PolygonCollider2D>();
            polygon.enabled = false;
            Add<DynamicColliderController>(collision, ("_renderer", data.entityMeshRenderer), ("_collider", polygon), ("_dynamicMask", mask),
                ("_collisionResults", Colliders()), ("_trigger", collision.GetComponent<BoxCollider2D>()), ("_timer", timer));
            Add<ActionEntity>(prefab, ("_data", data), ("_collision", collision));
            return Finish(prefab);
        }

        /// <summary>
        /// An action block in motion (thrown in the platformer, pushed in top-down); it turns
        /// back into the resting block where it stops.
        /// </summary>
        private GameObject MovingBlockPrefab(bool topDown)
        {
            GameObject prefab = Engine.CreatePrefab("MovingBlock");
            Add<Controller2D>(prefab, ("IsTopDown", topDown), ("collisionMask", (LayerMask)(1 << _terrain)));
            GameObject collision = Collision(prefab, LayerMask.NameToLayer("ActionBlock"), false);
            GameObject renderer = Child(prefab, "Renderer");
            renderer.AddComponent<Animator>();
            Add<DynamicEntityRenderer>(renderer, ("_animatorComponent", renderer.GetComponent<Animator>()));
            renderer.AddComponent<InterpolatedTransform2D>();
            renderer.AddComponent<InterpolatedTransformUpdater2D>();
            var data = new DynamicActionBlockEntityData { entityMeshRenderer = MeshRenderer(renderer) };
            Engine.SetField(data, "_boundsCache", BoundsCache);
            data.damageCollider = collision.GetComponent<BoxCollider2D>();
            var movement = ScriptableObject.CreateInstance<MovementConfig>();
            movement.terminalFallingVelocity = -20f;
            var timer = Add<FixedUpdateTimer>(prefab, ("_duration", new FloatReference(0.5f)));
            timer.enabled = false;
            var entity = Add<DynamicActionEntity>(prefab, ("updateGroup", UpdateGroup), ("fixedUpdateGroup", FixedGroup), ("movement", movement),
                ("_data", data), ("_timer", timer));
            Add<DynamicActionEntityTracker>(prefab, ("_entityTracker", EntityTracker), ("_staticEntityPrefab", ActionBlockPrefab().GetComponent<ActionEntity>()),
                ("_meshTransform", data.entityMeshRenderer.transform), ("_attachedEntity", entity), ("_staticFrameThreshold", 5));
            return Finish(prefab);
        }

        /// <summary>An action block held over the carrier's head; the action button throws it.</summary>
        private GameObject CarryBlockPrefab()
        {
            GameObject prefab = Engine.CreatePrefab("ActionBlockCarried");
            GameObject renderer = Child(prefab, "Renderer");
            var data = new BlockEntityData { entityMeshRenderer = MeshRenderer(renderer) };
            var block = Add<CarryBlock>(prefab, ("_thrownBlockPrefab", MovingBlockPrefab(false).GetComponent<DynamicActionEntity>()), ("_fixedUpdateGroup", FixedGroup), ("_data", data),
                ("_throwForceX", new FloatReference(15f)), ("_throwForceY", new FloatReference(8f)), ("_recoilForceAirX", new FloatReference(0f)),
                ("_recoilForceGroundedX", new FloatReference(0f)), ("_recoilForceY", new FloatReference(0f)));
            block.transform = prefab.transform;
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
        /// The character settings asset with a scale of 1 for every speed, 1 damage for every
        /// attack style and a particle death effect for every death choice, its dictionaries set
        /// before it loads as Unity deserializes them.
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
            GameObject deathEffect = Engine.CreatePrefab("DeathFX");
            Engine.SetField(Add<DeathFXClassic>(deathEffect), "_particles", deathEffect.AddComponent<ParticleSystem>());
            var death = new CharacterConfigAssets.FXDictionary();
            for (var fx = CharacterConfig.DeathFX.PurpleCloud; fx < CharacterConfig.DeathFX.NumOptions; fx++) death[fx] = deathEffect;
            Engine.SetField(configAssets, "_speedScalars", speeds);
            Engine.SetField(configAssets, "_attackDamageConfigs", damage);
            Engine.SetField(configAssets, "_deathFX", death);
            foreach (string name in new[] { "_jumpFX", "_projectiles", "_projectileConfigs", "_damageFX" })
                Engine.SetField(configAssets, name, Activator.CreateInstance(typeof(CharacterConfigAssets).GetField(name, Private).FieldType));
            // As the asset loads: its read-only views wrap the dictionaries set above.
            typeof(CharacterConfigAssets).GetMethod("OnEnable", Private).Invoke(configAssets, null);
            return configAssets;
        }

        /// <summary>
        /// A character's body as the hero and enemy prefabs share it: the controller, a collision
        /// box that takes and gives damage, the renderer, and the effects a config switches.
        /// </summary>
        private T CharacterPrefab<T>(string name, int layer, bool topDown, IntReference hp, CollisionDirectionFilter damageFilter) where T : CharacterEntity
        {
            GameObject prefab = Engine.CreatePrefab(name);
            prefab.layer = layer;
            Add<Controller2D>(prefab, ("IsTopDown", topDown), ("collisionMask", (LayerMask)((1 << _terrain) | (1 << _hazard))));
            GameObject collision = Child(prefab, "Collision");
            collision.layer = layer;
            collision.AddComponent<BoxCollider2D>();
            collision.AddComponent<Rigidbody2D>();
            collision.AddComponent<EntityCollisionEventDispatcher>();
            var timer = Add<FixedUpdateTimer>(collision, ("_duration", new FloatReference(1f)));
            timer.enabled = false;
            var takeDamage = Add<TakeDamageController>(collision, ("startingHP", new IntReference(3)), ("currentHP", hp), ("_invincibilityTimer", timer));
            var giveDamage = GiveDamage(collision, damageFilter);

            GameObject renderer = Child(prefab, "Renderer");
            renderer.AddComponent<Animator>();
            Add<DynamicEntityRenderer>(renderer, ("_animatorComponent", renderer.GetComponent<Animator>()));
            renderer.AddComponent<InterpolatedTransform2D>();
            renderer.AddComponent<InterpolatedTransformUpdater2D>();
            MeshRenderer(renderer);

            var clips = new AudioClip[3];
            var trail = new MeshTrail();
            Engine.SetField(trail, "_updateGroup", UpdateGroup);
            var launcher = Add<ProjectileLaunchController>(prefab, ("_fixedUpdateGroup", FixedGroup));
            launcher.enabled = false;
            var movement = ScriptableObject.CreateInstance<MovementConfig>();
            movement.terminalFallingVelocity = -20f;
            var character = Add<T>(prefab,
                ("updateGroup", UpdateGroup), ("fixedUpdateGroup", FixedGroup), ("movement", movement),
                ("_configAssets", ConfigAssets()), ("_giveDamageController", giveDamage), ("_takeDamageController", takeDamage),
                ("_projectileLaunchController", launcher), ("_meshTrail", trail), ("_renderer", renderer.transform),
                ("_boundsCache", BoundsCache), ("_heroJumpSfx", clips), ("_enemyJumpSfx", clips), ("_heroLandSfx", clips), ("_enemyLandSfx", clips));
            Engine.SetField(character, "_airJumpController", prefab.AddComponent<AirJumpController>());
            return character;
        }

        /// <summary>
        /// The hero: its input is the HUD's (stick, jump and action buttons), it stomps enemies
        /// from above, and a tracker around it finds the action blocks it may pick up (in the
        /// platformer) or push (in top-down).
        /// </summary>
        private GameObject PlayerPrefab(bool topDown)
        {
            var player = CharacterPrefab<PlayerEntity>(topDown ? "TopDownPlayer" : "Player", _player, topDown,
                new IntReference { UseConstant = false, Variable = PlayerHP }, DirectionFilter(("Enemy", CollisionDirectionFilter.Direction.Top)));
            GameObject prefab = player.gameObject;
            prefab.tag = "Player";
            prefab.transform.Find("Collision").gameObject.tag = "Player";

            GameObject reach = Child(prefab, "ActionReach");
            reach.layer = _player;
            var reachBox = reach.AddComponent<BoxCollider2D>();
            reachBox.isTrigger = true;
            reachBox.size = new Vector2(2f, 1f);
            reach.AddComponent<Rigidbody2D>();
            reach.AddComponent<EntityCollisionEventDispatcher>();
            var actionFilter = ScriptableObject.CreateInstance<ContactFilterReference>();
            Engine.SetField(actionFilter, "_contactFilter", LayerFilter(_terrain));
            GameObject indicator = Child(prefab, "PickupIndicator");
            var corners = new Transform[4];
            for (int i = 0; i < corners.Length; i++)
            {
                corners[i] = Child(indicator, "Corner" + i).transform;
                corners[i].gameObject.AddComponent<SpriteRenderer>();
            }
            indicator.SetActive(false);
            var pickup = Add<EntityPickupController>(reach, ("_actionBlockPrefab", topDown ? MovingBlockPrefab(true) : CarryBlockPrefab()), ("_fixedUpdateGroup", FixedGroup),
                ("_pushSfx", PushSound));
            pickup.enabled = false;
            var tracker = Add<ActionEntityTracker>(reach, ("_triggerEnter", true), ("_triggerExit", true), ("_fixedUpdateGroup", FixedGroup),
                ("contactFilter", actionFilter), ("_boundsCache", BoundsCache), ("_pickupController", pickup),
                ("_indicator", Add<EntityPickupIndicator>(indicator, ("entityTransform", prefab.transform), ("_TL", corners[0]), ("_TR", corners[1]), ("_BL", corners[2]), ("_BR", corners[3]))));

            Engine.SetField(player, "_weather", Weather(prefab));
            Engine.SetField(player, "_directionalInput", Stick);
            Engine.SetField(player, "_jumpInput", JumpInput);
            Engine.SetField(player, "_alternateInput", ActionInput);
            Engine.SetField(pickup, "_carrier", player);
            Engine.SetField(pickup, "_tracker", tracker);
            return Finish(prefab);
        }

        /// <summary>
        /// An enemy block: it hurts the hero from any side but the top, and walks on its own: in
        /// the platformer it patrols, turning at walls and ledges; in top-down it wanders and
        /// chases the hero within its aggro reach.
        /// </summary>
        private GameObject EnemyPrefab(bool topDown)
        {
            var enemy = CharacterPrefab<EnemyEntity>(topDown ? "TopDownEnemy" : "Enemy", _enemy, topDown, new IntReference(3),
                DirectionFilter(("Player", CollisionDirectionFilter.Direction.BottomLeftRight)));
            GameObject prefab = enemy.gameObject;
            Engine.SetField(enemy, "_data", new EnemyBlockEntityData { entityMeshRenderer = prefab.GetComponentInChildren<EntityMeshRenderer>(true) });
            if (topDown)
            {
                var wander = Add<TopDownPatrolBehavior>(prefab, ("_directionChangeInterval", 2f));
                Add<TopDownChaseBehavior>(prefab, ("_overrideBehaviors", new EnemyBehavior[] { wander }));
            }
            else
            {
                var safeGround = new LayerMask { value = 1 << _terrain };
                // A patrol that turns only where the other behaviours make it.
                Add<PatrolBehavior>(prefab, ("_directionChangeInterval", 1000f));
                Add<AvoidWallsBehavior>(prefab);
                Add<AvoidFallsBehavior>(prefab, ("_safeGroundMask", safeGround));
            }
            return Finish(prefab);
        }
    }
}
