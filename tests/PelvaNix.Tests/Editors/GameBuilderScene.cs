// The editor screen (EditorLayout) with the game builder as its prefab would hold it, built in code
// and shared by the builder's tests: the app opened through the host's GameInit scene, a guest at
// Home, the editor scene's objects (with the library overlay), and a game opened as
// EditorMasterController.InitializeGameMode opens it; or the older builder (GameEditor) opened
// through the editor state. Pointer events go through the builders' real input receivers in Unity's
// order.
using System;
using System.Collections.Generic;
using System.Reflection;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Editor2;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.Gameplay.Rendering;
using PelvaNix.Tests.Arcade;
using PelvaNix.Tests.Runtime;
using PelvaNix.Tests.Start;
using PelvaNix.UI;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Tweening;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities.Variables;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static PelvaNix.Tests.SceneKit;
using BloxelsUtilities = PelvaNix.Bloxels.DataStructures.Utilities;

namespace PelvaNix.Tests.Editors
{
    /// <summary>
    /// Base for the builder tests. A test calls OpenBuilder or OpenOlderBuilder, each of which
    /// starts with OpenEditorScreen. It then drives the builder with Press, DragTo and Release (or
    /// Tap, Stroke, Click, TapGrid and DragGrid) and finds parts by name with Part. All of the
    /// scene is built in code on each open, and both builders reuse the same small part helpers
    /// such as Ui, Go, Button and Slider.
    /// </summary>
    public abstract class GameBuilderScene : GameInitFixture
    {
        /// <summary>
        /// Set once, in BuildEditorScene. Builder and Game read through it on every access, so they
        /// are only meaningful after OpenBuilder has run InitializeGameMode.
        /// </summary>
        protected EditorMasterController Master { get; private set; }
        protected GameEditorController Builder => Master.GameEditorController;
        /// <summary>
        /// Not cached: each read walks Master, then GameEditorController, then GameState.game. If
        /// the builder opens another game, this returns the new one.
        /// </summary>
        protected Game Game => Builder.GameState.game;
        /// <summary>
        /// The camera that UIMainCamera is given. The selection follower renders through it, and
        /// the older builder's canvas uses it as its world camera, so it must exist before either
        /// prefab is built.
        /// </summary>
        protected Camera UiCamera { get; private set; }
        /// <summary>
        /// The RectTransform handed to ToolContainers as the game editor map's container. It sits
        /// under CanvasRoot.
        /// </summary>
        protected RectTransform MapContainer { get; private set; }
        internal LibraryScene Library { get; private set; }

        /// <summary>
        /// Built hidden in BuildEditorScene. Its UI and fixed update groups are handed on to the
        /// builder's parts, so those parts tick in the same loops as the gameplay.
        /// </summary>
        internal GameplayScene Gameplay { get; private set; }
        /// <summary>
        /// Both groups are copied from Gameplay so the prefab-building methods can pass them to
        /// StartPositionMover, SelectionMover, DecorationMeshRenderer and the library. They stay
        /// null until BuildEditorScene sets them, so any prefab building has to come after that
        /// point.
        /// </summary>
        private HashSetIUpdate _updateGroup;
        private HashSetIFixedUpdate _fixedGroup;
        /// <summary>
        /// The single EditorGameplayController that the builder prefab's _gameplayController field
        /// points at. It is built before BuilderPrefab runs.
        /// </summary>
        private EditorGameplayController _editorGameplay;
        /// <summary>
        /// The pointer of the current press. Press replaces it, while DragTo and Release keep
        /// moving and resending the same object. Calling DragTo or Release before any Press
        /// therefore reads a null pointer.
        /// </summary>
        private PointerEventData _pointer;

        /// <summary>
        /// The app opened with the server stand-in up (the health ping passes and the music bucket's
        /// tracks load), then a guest session as the login's guest path leaves it (offline data
        /// service), and the editor screen.
        /// </summary>
        protected void OpenEditorScreen()
        {
            // The server comes up before Open, so the health ping and the music bucket fetch made
            // at start-up find it running.
            StartServer();
            Open();
            // Every wait goes through Require. A scene or condition that never arrives throws
            // here, instead of letting the test carry on against a half-open app.
            Require(RunUntilScene(SceneName.Home));
            // The bucket's tracks, fetched at the start, are in before the guest goes on.
            Require(RunUntil(() => S3DataService.MusicTracks != null && S3DataService.FullTracks.Count > 0 && S3DataService.FullTracks.TrueForAll(track => track != null)));
            // Login.Controller.TryGuestLogin: offline first, then the guest's session is stored.
            ServicesManager.Instance.GoOffline();
            // The guest's avatar is whatever frame the out parameter returns: the first non-empty
            // frame of the default character.
            DefaultAssets.Instance.DefaultCharacter.GetFirstNonemptyFrame(out Frame avatar);
            // A fresh id is generated on each run, so each open gets a guest of its own. The role
            // is stored next, after the session.
            UserSessionPrefs.SerializeUserSession(User.CreateGuest(ID.Generate().ToString(), "Guest", "guest@studio.example", avatar));
            UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Guest);

            // The switch to the editor scene comes only after the guest's session and role are
            // stored. BuildEditorScene runs only once EditorLayout has loaded, so the objects it
            // creates are made in that scene and not in Home.
            BloxelsSceneManager.Instance.GoTo(SceneName.EditorLayout);
            Require(RunUntilScene(SceneName.EditorLayout));
            BuildEditorScene();
        }

        /// <summary>
        /// A new platformer game in the builder, as EditorMasterController.OnCreate makes it once
        /// the engine is chosen; or the game given, saved first, opened as an existing game.
        /// </summary>
        protected void OpenBuilder(Game game = null)
        {
            // Each OpenBuilder call brings up the whole app again through OpenEditorScreen before
            // creating its game.
            OpenEditorScreen();
            GameMetaData created = null;
            // With no game given, a default game is made. Either way the game is created as a
            // platform adventure, and the callback hands back its metadata, which the next line
            // waits for.
            SingletonComponent<AssetManager>.Instance.Create(game ?? BloxelsUtilities.CreateDefaultGame(), GameSettings.Type.PlatformAdventure, meta => created = (GameMetaData)meta);
            Require(RunUntil(() => created != null));
            // The flag is true only when no game was given, which tells InitializeGameMode that
            // the game is new. The two frames after it let the builder's first updates run.
            Master.InitializeGameMode(created, game == null);
            Engine.Step(2);
        }

        /// <summary>
        /// Art the guest made before, kept with the offline data service under these titles, so
        /// that the library lists it.
        /// </summary>
        protected static void SaveTheGuestsArt(params (Asset asset, string title)[] art)
        {
            // Counts completed saves. The wait at the end ends when every asset's save callback
            // has run. With no art given it ends at once, because 0 equals art.Length of 0.
            int saved = 0;
            foreach (var (asset, title) in art)
            {
                // Read inside the loop from the active user, so this must be called after
                // OpenEditorScreen has stored the guest session.
                string owner = UserSessionPrefs.ActiveUser._id;
                // Decorations and characters get their own metadata types. Anything else is cast
                // to Background, so an asset of any other kind throws InvalidCastException here.
                IAssetMetaData meta = asset switch
                {
                    Decoration decoration => new DecorationMetaData(owner, decoration) { title = title },
                    Character character => new CharacterMetaData(owner, character) { title = title },
                    _ => new BackgroundMetaData(owner, (Background)asset) { title = title },
                };
                // A guest's asset is kept under its metadata's id, as AssetManager.Create keeps it.
                Engine.SetField(meta, "serverId", meta.InternalId.ToString());
                // Save reports back through its callback. Saves may finish in any order, because
                // only their count is checked.
                SingletonComponent<AssetManager>.Instance.Save(meta, _ => saved++);
            }
            Require(RunUntil(() => saved == art.Length));
        }

        /// <summary>
        /// Turns a false result from a wait into an InvalidOperationException. Every RunUntil and
        /// RunUntilScene in this class goes through it.
        /// </summary>
        private static void Require(bool condition)
        {
            if (!condition) throw new InvalidOperationException("The builder's scene did not open.");
        }

        #region Pointer events

        /// <summary>
        /// The screen point of a map cell's centre as the builder's camera shows it.
        /// </summary>
        protected Vector2 ScreenOf(IntPoint2D cell)
        {
            // The BuilderCamera is orthographic with size 6.5, so it sees 13 world units from
            // bottom to top. Cells outside its view give screen points that lie off the screen.
            var camera = Part<Camera>("BuilderCamera");
            // Half a unit is added on each axis so the point falls in the middle of the unit
            // square at (x, y) in TileWrapper's local space, not on its corner. For cell (3, 2)
            // the local point is (3.5, 2.5, 0), which TransformPoint carries into world space
            // before the camera projects it.
            Vector3 world = Part<Transform>("TileWrapper").TransformPoint(new Vector3(cell.x + 0.5f, cell.y + 0.5f, 0f));
            return camera.WorldToScreenPoint(world);
        }

        /// <summary>
        /// Looked up by name through Part on every read, so it finds BuilderInput in whichever
        /// builder instance is open at the time.
        /// </summary>
        private InputReceiver Input => Part<InputReceiver>("BuilderInput");

        /// <summary>A press on a cell, held for a frame: pointer down, then the holds its HoldDetector sends.</summary>
        protected void Press(int x, int y)
        {
            // The input module keeps one event object per pointer and moves it.
            _pointer = new PointerEventData(EventSystem.current) { position = ScreenOf(new IntPoint2D(x, y)) };
            // Only the down event is sent here. The single step after it lets one frame pass with
            // the pointer still held.
            Input.OnPointerDown(_pointer);
            Engine.Step(1);
        }

        /// <summary>The held pointer dragged cell by cell to (x, y), a frame on each.</summary>
        protected void DragTo(int x, int y)
        {
            // Both ends are fixed before the first move. The start is where the press or the last
            // drag left the pointer, and the end is the target cell's centre from ScreenOf.
            Vector2 from = _pointer.position, to = ScreenOf(new IntPoint2D(x, y));
            Input.OnBeginDrag(_pointer);
            // Eight evenly spaced moves, each followed by one frame. From (100, 100) to (180, 100)
            // the pointer visits x = 110, 120 and so on up to 180, and it ends exactly on the
            // target because i reaches 8.
            for (int i = 1; i <= 8; i++)
            {
                _pointer.position = Vector2.Lerp(from, to, i / 8f);
                Input.OnDrag(_pointer);
                Engine.Step(1);
            }
        }

        /// <summary>Release: pointer up, then the click when the press did not drag, then the end of a drag.</summary>
        protected void Release(bool dragged = false)
        {
            // Sent as up, then click, then end of drag, which is the order the summary lists. The
            // click goes out whether or not the press dragged; the end of drag goes out only when
            // dragged is true.
            Input.OnPointerUp(_pointer);
            Input.OnPointerClick(_pointer);
            if (dragged) Input.OnEndDrag(_pointer);
            Engine.Step(1);
        }

        /// <summary>
        /// A press and a release on one cell, with no drag events between them.
        /// </summary>
        protected void Tap(int x, int y)
        {
            Press(x, y);
            Release();
        }

        /// <summary>
        /// A press on the first cell, eight framed drag moves to the second, then a release that
        /// also ends the drag.
        /// </summary>
        protected void Stroke(int fromX, int fromY, int toX, int toY)
        {
            Press(fromX, fromY);
            DragTo(toX, toY);
            Release(dragged: true);
        }

        /// <summary>
        /// A tap on a UI element: pointer down, up and click to every script of it that takes them.
        /// </summary>
        protected static void Click(Component target)
        {
            // Written out as SceneKit.Tap because this class's own Tap(int, int) hides the
            // statically imported Tap(Component) from plain name lookup. One frame follows so the
            // clicked script's effects can run.
            SceneKit.Tap(target);
            Engine.Step(1);
        }

        /// <summary>A named part of the opened builder or of the editor screen around it.</summary>
        protected static T Part<T>(string name) where T : Component
        {
            // Passing true includes inactive objects, so hidden panels such as PublishingSettings
            // can be found. The first object with exactly that name wins, and a name with no match
            // throws.
            foreach (var part in UnityEngine.Object.FindObjectsOfType<T>(true))
            {
                if (part.gameObject.name == name) return part;
            }
            throw new InvalidOperationException($"No {typeof(T).Name} named {name}.");
        }

        /// <summary>
        /// Reads the hot bar colour tools' Colors lookup by block colour. A colour that has no tool
        /// there makes the dictionary throw.
        /// </summary>
        protected GameBlockColorTool ColorTool(BlockColor color) => Part<HotBarController>("HotBar").ColorTools.Colors[color];

        #endregion

        #region The editor scene

        /// <summary>
        /// Order matters here. Gameplay comes first because its groups feed the prefab builders.
        /// The UI camera is made before the prefabs, because the selection follower reads UiCamera.
        /// The master comes last, once its prefabs, containers and scrolling background exist.
        /// </summary>
        private void BuildEditorScene()
        {
            // The gameplay the builder tests a game in, with the scene's managers (update loop, mesh
            // cache) that the builder's scripts join too; hidden until a test starts.
            Gameplay = GameplayScene.Build();
            // Kept hidden until a test starts gameplay. The group references are taken from it
            // while it stays hidden.
            Gameplay.Root.SetActive(false);
            _updateGroup = Gameplay.UiGroup;
            _fixedGroup = Gameplay.FixedGroup;
            var editorGameplayObject = new GameObject("EditorGameplay");
            // Each object here is held inactive while its components are added and given their
            // fields, then activated. Unity delays Awake and OnEnable for components on an
            // inactive object until activation, so they first run with every field already in
            // place. UICamera and EditorMaster follow the same pattern.
            editorGameplayObject.SetActive(false);
            _editorGameplay = Add<EditorGameplayController>(editorGameplayObject, ("_gameplay", Gameplay.Gameplay), ("_deathTransition", Gameplay.Transition("DeathTransition")));
            editorGameplayObject.SetActive(true);
            new GameObject("InputBlocking").AddComponent<InputBlockingManager>();

            var uiCameraObject = new GameObject("UICamera");
            UiCamera = uiCameraObject.AddComponent<Camera>();
            uiCameraObject.SetActive(false);
            Add<UIMainCamera>(uiCameraObject, ("_camera", UiCamera));
            uiCameraObject.SetActive(true);

            // The hierarchy is EditorCanvas, then CanvasRoot, which holds MapContainer, the other
            // editors' containers and the library overlay. GameBuilderContainer is a plain object
            // outside the canvas.
            var canvas = Ui("EditorCanvas", null);
            canvas.AddComponent<Canvas>();
            var root = Ui("CanvasRoot", canvas.transform);
            MapContainer = Ui("MapContainer", root.transform).GetComponent<RectTransform>();
            var builderContainer = new GameObject("GameBuilderContainer");

            // Held as object so that the reflection writes all land on the one instance that is
            // later handed to EditorMasterController as _prefabs. The containers below are held
            // the same way for the same reason.
            object prefabs = new EditorToolPrefabs();
            Engine.SetField(prefabs, "_gameBuilderPrefab", BuilderPrefab());
            Engine.SetField(prefabs, "_gameEditorMapPrefab", MapPrefab());
            object containers = new ToolContainers();
            Engine.SetField(containers, "_canvasRoot", root.GetComponent<RectTransform>());
            Engine.SetField(containers, "_gameEditorMapContainer", MapContainer);
            Engine.SetField(containers, "_gameBuilderContainer", builderContainer.transform);
            // The other builders' containers, empty here.
            foreach (var field in typeof(ToolContainers).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                // Every private RectTransform field of ToolContainers that is still null after the
                // three set above gets a new empty UI object under CanvasRoot, named after the
                // field. Fields of other types are left as they are.
                if (field.FieldType == typeof(RectTransform) && field.GetValue(containers) == null) field.SetValue(containers, Ui(field.Name, root.transform).transform);
            }
            var scrolling = new EditorModeScrollingBackground();
            Engine.SetField(scrolling, "_container", new GameObject("ScrollingBackground"));

            // The editor screen's own start (EditorMasterController.Start: its library, menus and
            // mode buttons) belongs to the other editors; the builder only needs what
            // InitializeGameMode and the builder's listener calls read, so the script stays disabled.
            // The library overlay EditorMasterController.Initialize puts on the canvas root.
            Library = LibraryScene.Build(root.transform, _updateGroup);

            var masterObject = new GameObject("EditorMaster");
            masterObject.SetActive(false);
            Master = Add<EditorMasterController>(masterObject, ("_prefabs", prefabs), ("_toolContainers", containers), ("_uiCamera", UiCamera), ("_scrollingBackground", scrolling));
            // The script is disabled before its object is activated. On activation Awake still
            // runs, but OnEnable and Start do not, so the one set-up step needed is called by hand
            // just below.
            Master.enabled = false;
            masterObject.SetActive(true);
            // Called after activation, so the master's Awake has already run with the prefabs and
            // containers set.
            Master.BuildClearableContainerList();
        }

        /// <summary>
        /// The map prefab holds an overlay, a map image, a 130 by 130 grid receiver and a 10 by 10
        /// hero mover under one canvas. GameEditorMap is given each of them.
        /// </summary>
        private GameObject MapPrefab()
        {
            var prefab = Engine.CreatePrefab("GameEditorMap");
            prefab.AddComponent<RectTransform>();
            prefab.AddComponent<Canvas>();
            var overlay = Ui("EditorMapOverlay", prefab.transform).AddComponent<UITapOverlay>();
            var map = Ui("EditorMap", prefab.transform).AddComponent<Image>();
            var gridObject = Ui("EditorMapGrid", prefab.transform);
            var grid = gridObject.AddComponent<GridInputReceiver>();
            // The grid receiver is told to use its own RectTransform as the area it maps input
            // from.
            Engine.SetField(grid, "_gridTransform", gridObject.GetComponent<RectTransform>());
            gridObject.GetComponent<RectTransform>().sizeDelta = new Vector2(130f, 130f);
            var heroObject = Ui("EditorMapHero", prefab.transform);
            heroObject.GetComponent<RectTransform>().sizeDelta = new Vector2(10f, 10f);
            var hero = Add<GameEditorMapHeroMover>(heroObject,
                ("_animator", Add<UISimpleSpriteAnimator>(heroObject, ("_image", heroObject.AddComponent<Image>()))),
                ("_rect", heroObject.GetComponent<RectTransform>()), ("_frameBuffer", Bytes(169)));
            // GameEditorMap is added last, once the overlay, map, grid and hero mover it refers to
            // all exist.
            Add<GameEditorMap>(prefab, ("_overlay", overlay), ("_map", map), ("_gridInput", grid), ("_heroMover", hero));
            // Runs on the finished prefab, after every field has been given.
            Engine.RunEditorValidation(prefab);
            return prefab;
        }

        #endregion

        #region The builder prefab

        /// <summary>
        /// Builds the newer builder's prefab in two halves: a world that BuilderCamera shows, and a
        /// BuilderCanvas holding input, hot bar, tools and popups. GameEditorController is added on
        /// the root last, with references into both halves.
        /// </summary>
        private GameObject BuilderPrefab()
        {
            var prefab = Engine.CreatePrefab("GameBuilder");

            // The world the builder's camera shows: the map's tiles, the selection layer, the
            // start and selection handles.
            var world = Go("BuilderWorld", prefab.transform);
            var cameraObject = Go("BuilderCamera", world.transform);
            var camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            // Orthographic size is half the view's height, so the camera spans 13 world units
            // vertically.
            camera.orthographicSize = 6.5f;
            // Placed ten units back along z, so the world's parts at z = 0 lie in front of the
            // camera.
            cameraObject.transform.localPosition = new Vector3(0f, 0f, -10f);
            var tileWrapper = Go("TileWrapper", world.transform);
            // The tile loader follows the camera's transform. Its unload span of 31 by 21 is six
            // cells wider and taller than its load span of 25 by 15, which is three cells on each
            // side.
            var tileLoader = Add<GameEditorTileLoader>(Go("TileLoader", world.transform),
                ("loadingTargetTransform", cameraObject.transform), ("tileWrapper", tileWrapper.transform), ("_configOptions", ConfigOptions()),
                ("_loadBufferSize", 64), ("_unloadBufferSize", 64), ("_tileSpanX", 25), ("_tileSpanY", 15), ("_unloadTileSpanX", 31), ("_unloadTileSpanY", 21), ("_tileUnloadFrameInterval", 10));

            // Each of these builds its own objects under the world transform and returns the one
            // component the controller needs.
            var selectionLoader = SelectionLoader(world.transform);
            var startMover = StartMover(world.transform);
            var selectionMover = SelectionMover(world.transform);
            var background = Go("BuilderBackground", world.transform);
            // Three sprite renderers: one on BuilderBackground itself and one each on its children
            // BackgroundMiddle and BackgroundRight.
            var backgroundRenderer = Add<BackgroundRenderer>(background,
                ("_renderers", new[] { background.AddComponent<SpriteRenderer>(), Go("BackgroundMiddle", background.transform).AddComponent<SpriteRenderer>(), Go("BackgroundRight", background.transform).AddComponent<SpriteRenderer>() }),
                ("_pixelBuffer", Bytes(169 * 169)));

            // The builder's canvas: the map's input area, the hot bar, the tools and the popups.
            var canvasObject = Ui("BuilderCanvas", prefab.transform);
            canvasObject.AddComponent<Canvas>();
            canvasObject.AddComponent<GraphicRaycaster>();
            // The ManagedCanvas on BuilderCanvas is later given to the controller as
            // _editorCanvas.
            var editorCanvas = canvasObject.AddComponent<ManagedCanvas>();
            var ui = canvasObject.transform;

            var inputObject = Ui("BuilderInput", ui);
            // LongPressTimer and HoldDetector are read right after InputReceiver is added, without
            // being added themselves, so they come along with it.
            var receiver = inputObject.AddComponent<InputReceiver>();
            // Their OnValidate switches both off in the editor, so the prefab holds them off.
            inputObject.GetComponent<LongPressTimer>().enabled = false;
            inputObject.GetComponent<HoldDetector>().enabled = false;
            // GameEditorInputReceiver sits on the same object and wraps this receiver. Press,
            // DragTo and Release send their events to the InputReceiver, which they find by the
            // BuilderInput name.
            var input = Add<GameEditorInputReceiver>(inputObject, ("_inputReceiver", receiver));

            var hotBar = HotBar(ui);
            // Undo and Redo are created directly under the builder canvas, then listed as this
            // container's single-use tools.
            var secondary = SecondaryTools(ui, "SecondaryTools",
                Single("Undo", ui, SecondaryTool.SingleUseType.Undo), Single("Redo", ui, SecondaryTool.SingleUseType.Redo));
            var contextObject = Ui("SelectionContextTools", ui);
            // With a null name, the container is the SelectionContextTools object itself. Its
            // capture tool is named CaptureSelectionContextTools, while the main container's is
            // CaptureBuilderCanvas, both made from the parent's name.
            var contextTools = SecondaryTools(contextObject.transform, null, Single("Duplicate", contextObject.transform, SecondaryTool.SingleUseType.Duplicate));
            // The follower links the builder's world camera to the UI camera. This is why UiCamera
            // must be set before BuilderPrefab runs.
            var follower = new UITargetFollower();
            Engine.SetField(follower, "_targetCamera", camera);
            Engine.SetField(follower, "_renderCamera", UiCamera);
            var selectionContext = Add<SelectionContextToolsContainer>(contextObject, ("_secondaryTools", contextTools), ("_follower", follower));

            var globalSettings = new GameEditorGlobalSettings();
            // One settings button per type, named from the enum value. For example, Character
            // gives CharacterSettingsButton, with a CharacterSettingsDisplay image inside it.
            Engine.SetField(globalSettings, "_buttons", new[]
            {
                SettingsButton(ui, GameEditorGlobalSettings.Type.Character),
                SettingsButton(ui, GameEditorGlobalSettings.Type.Background),
                SettingsButton(ui, GameEditorGlobalSettings.Type.Music),
            });

            var minimapObject = Ui("Minimap", ui);
            // The minimap's camera marker is a child of the minimap object.
            var minimap = Add<Minimap>(minimapObject, ("_map", minimapObject.AddComponent<Image>()), ("_cameraMarker", Ui("MinimapMarker", minimapObject.transform).GetComponent<RectTransform>()));

            // The engine toggle of the publishing settings is the one the hot bar's tabs follow.
            var publishing = PublishingSettings(ui);
            // Everything the controller refers to exists before this line. The order of the list
            // follows the field names only.
            var builder = Add<GameEditorController>(prefab,
                ("_backgroundRenderer", backgroundRenderer), ("_startPosMover", startMover), ("_selectionMover", selectionMover),
                ("_input", input), ("_hotBar", hotBar), ("_tileLoader", tileLoader), ("_selectionTileLoader", selectionLoader),
                ("_secondaryTools", secondary), ("_selectionContextTools", selectionContext), ("_globalSettings", globalSettings),
                ("_buttonOpenPublishingSettings", Button("PublishingSettingsButton", ui)), ("_publishingSettings", publishing),
                ("_camera", camera), ("_characterRenderers", new EntityMeshRenderer[0]),
                ("_configPopupController", Popups(ui)),
                ("_testGameplayButton", Button("TestGameplayButton", ui)),
                // The builder's own gameplay (its prefab holds one): the editor screen's, built once.
                ("_gameplayController", _editorGameplay), ("_pauseMenu", Gameplay.PauseMenu), ("_endTestPrefab", EndTestPrefab()),
                ("_editorCanvas", editorCanvas), ("_titleText", Text("BuilderTitle", ui)), ("_cartridge", Cartridge(ui, "Cartridge")),
                ("_hudItemContainer", Ui("HudItems", ui).GetComponent<RectTransform>()),
                ("_musicLibrary", MusicLibrary(ui, "BuilderMusicLibrary")), ("_miniMap", minimap),
                ("_engineTypeToggle", publishing.GetComponentInChildren<Toggle>(true)),
                ("_mapOpenSfx", new AudioClip()), ("_mapCloseSfx", new AudioClip()), ("_mapHeroMoveSfx", new AudioClip()),
                ("_trackLoadingIndicator", Add<TrackLoadingIndicator>(Ui("TrackLoading", ui), ("_textField", Text("TrackLoadingText", ui)), ("_iconImage", Ui("TrackLoadingIcon", ui).AddComponent<Image>()))));
            Engine.RunEditorValidation(prefab);
            return prefab;
        }

        /// <summary>
        /// A minimal end-test prefab: just a RectTransform and a UIInteractable.
        /// </summary>
        private static GameObject EndTestPrefab()
        {
            var prefab = Engine.CreatePrefab("EndTest");
            prefab.AddComponent<RectTransform>();
            prefab.AddComponent<UIInteractable>();
            return prefab;
        }

        /// <summary>
        /// One config asset that maps each block colour to a tile prefab, gives one sprite per
        /// colour tool and holds an icon colour table. Each builder that calls this gets its own
        /// asset.
        /// </summary>
        private GameToolConfigOptions ConfigOptions()
        {
            var options = ScriptableObject.CreateInstance<GameToolConfigOptions>();
            // Only two tile prefabs are built, and every block colour maps to one of the two.
            var plain = TilePrefab(configurable: false);
            var configurable = TilePrefab(configurable: true);
            var prefabs = new GameToolConfigOptions.BlockColorToGameObjectDictionary();
            foreach (BlockColor color in Enum.GetValues(typeof(BlockColor)))
            {
                // Yellow, Purple, Pink and White get the configurable tile. These are the same
                // four colours that have settings popups in Popups and, apart from Yellow, config
                // types in HotBar. Red, for example, maps to the plain tile.
                prefabs[color] = color == BlockColor.Yellow || color == BlockColor.Purple || color == BlockColor.Pink || color == BlockColor.White ? configurable : plain;
            }
            Engine.SetField(options, "_editorTilePrefabs", prefabs);
            // One tool sprite a colour, and its icon colour, for the older builder's colour tools.
            foreach (var field in new[] { "redSprites", "orangeSprites", "yellowSprites", "greenSprites", "blueSprites", "purpleSprites", "pinkSprites", "whiteSprites" })
            {
                Engine.SetField(options, field, new[] { BlankSprite() });
            }
            // The table is sized but not filled, so each entry keeps the default Color32 of (0, 0,
            // 0, 0).
            options.iconColorLookup = new Color32[9];
            // Unity enables an asset after its serialized fields are read; here they are set first.
            typeof(GameToolConfigOptions).GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(options, null);
            return options;
        }

        /// <summary>
        /// A tile prefab with a mesh filter, mesh renderer, decoration renderer and backing sprite,
        /// plus trigger parts. The configurable kind adds an outline, an overlay, an opacity curve
        /// and shine colours.
        /// </summary>
        private GameObject TilePrefab(bool configurable)
        {
            var prefab = Engine.CreatePrefab(configurable ? "ConfigurableTile" : "Tile");
            var filter = prefab.AddComponent<MeshFilter>();
            var meshRenderer = prefab.AddComponent<MeshRenderer>();
            var decoration = Add<DecorationMeshRenderer>(prefab, ("_fixedUpdateGroup", _fixedGroup), ("_meshFilter", filter));
            // Left disabled on the prefab, so Unity calls neither its OnEnable nor its updates
            // until a script enables it.
            decoration.enabled = false;
            var backing = Go("Backing", prefab.transform).AddComponent<SpriteRenderer>();
            // The fields both tile kinds share. The configurable branch extends this list before
            // one of the two tile components is added with it.
            var fields = new List<(string, object)> { ("meshFilter", filter), ("meshRenderer", meshRenderer), ("decorationMeshRenderer", decoration), ("_backingTileRenderer", backing) };
            if (configurable)
            {
                fields.Add(("_outlineSpriteRenderer", Go("ConfigOutline", prefab.transform).AddComponent<SpriteRenderer>()));
                fields.Add(("_overlaySpriteRenderer", Go("ConfigOverlay", prefab.transform).AddComponent<SpriteRenderer>()));
                fields.Add(("_overlayOpacityCurve", Curve()));
                fields.Add(("_shineColors", Colors()));
                Add<ConfigurableEditorTile>(prefab, fields.ToArray());
            }
            else
            {
                Add<NonConfigurableEditorTile>(prefab, fields.ToArray());
            }
            var icon = Go("TriggerIcon", prefab.transform);
            // Every tile prefab, configurable or not, also gets TriggerableEditorTile, with its
            // icon and animator on the TriggerIcon child.
            Add<TriggerableEditorTile>(prefab,
                ("_outlineSpriteRenderer", Go("TriggerOutline", prefab.transform).AddComponent<SpriteRenderer>()),
                ("_overlaySpriteRenderer", Go("TriggerOverlay", prefab.transform).AddComponent<SpriteRenderer>()),
                ("_iconSpriteRenderer", icon.AddComponent<SpriteRenderer>()), ("_overlayOpacityCurve", Curve()),
                ("_shineColors", Colors()), ("_triggerOptions", Triggers()), ("_animator", Add<SimpleSpriteAnimator>(icon, ("_renderer", icon.GetComponent<SpriteRenderer>()))));
            return prefab;
        }

        /// <summary>
        /// Builds the selection tile prefab and then the loader that places copies of it, with a
        /// wrapper, an animated wrapper, a bounds centre and a sprite mask.
        /// </summary>
        private SelectionTileLoader SelectionLoader(Transform world)
        {
            var tilePrefab = Engine.CreatePrefab("SelectionTile");
            var outline = Go("Outline", tilePrefab.transform);
            var asset = Go("Asset", tilePrefab.transform);
            var filter = asset.AddComponent<MeshFilter>();
            var meshRenderer = asset.AddComponent<MeshRenderer>();
            var decoration = Add<DecorationMeshRenderer>(asset, ("_fixedUpdateGroup", _fixedGroup), ("_meshFilter", filter));
            decoration.enabled = false;
            // SelectionTile gets its own transform together with the transforms of its Outline and
            // Asset children.
            Add<SelectionTile>(tilePrefab, ("transform", tilePrefab.transform), ("_decorationRenderer", decoration), ("_meshRenderer", meshRenderer),
                ("_outlineRendererTransform", outline.transform), ("_assetRendererTransform", asset.transform));

            var loaderObject = Go("SelectionLoader", world);
            var wrapper = Go("SelectionWrapper", loaderObject.transform);
            var maskObject = Go("SelectionMask", loaderObject.transform);
            var maskRenderer = Go("MaskRenderer", maskObject.transform).AddComponent<SpriteMask>();
            // SelectionAnimated is nested under SelectionWrapper. SelectionCenter marks the bounds
            // centre, and the mask renderer sits one level below SelectionMask.
            return Add<SelectionTileLoader>(loaderObject, ("_tilePrefab", tilePrefab), ("_boundsCenterTransform", Go("SelectionCenter", loaderObject.transform).transform),
                ("_wrapper", wrapper.transform), ("_animatedWrapper", Go("SelectionAnimated", wrapper.transform).transform),
                ("_pasteTransitionDuration", new FloatReference(0.1f)), ("_mask", Add<SelectionMask>(maskObject, ("_maskRenderer", maskRenderer))));
        }

        /// <summary>
        /// The start handle carries inner arrows and a dead zone of outer arrows as its children.
        /// Both movers share a 17 by 9 bounding box and the UI update group.
        /// </summary>
        private StartPositionMover StartMover(Transform world)
        {
            var handle = Go("StartHandle", world);
            return Add<StartPositionMover>(Go("StartMover", world),
                ("updateGroup", _updateGroup), ("trackedTransform", handle.transform), ("boundingBoxHeight", 9f), ("boundingBoxWidth", 17f),
                ("_dropIndicator", Go("StartDrop", world).transform), ("_innerArrowContainer", Go("StartInnerArrows", handle.transform)),
                ("_outerArrowContainer", DeadZone(handle.transform, "StartOuterArrows")));
        }

        /// <summary>
        /// Unlike the start mover, this one has no inner arrows, and its handle and dead zone hang
        /// directly under the world.
        /// </summary>
        private SelectionMover SelectionMover(Transform world)
        {
            return Add<SelectionMover>(Go("SelectionMover", world),
                ("updateGroup", _updateGroup), ("trackedTransform", Go("SelectionHandle", world).transform), ("boundingBoxHeight", 9f), ("boundingBoxWidth", 17f),
                ("_dropIndicator", Go("SelectionDrop", world).transform), ("_outerArrowContainer", DeadZone(world, "SelectionOuterArrows")));
        }

        /// <summary>
        /// A dead zone with four arrow children, named Up, Right, Down and Left.
        /// </summary>
        private static PositionMoverDeadZone DeadZone(Transform parent, string name)
        {
            var zone = Go(name, parent);
            return Add<PositionMoverDeadZone>(zone, ("_upArrow", Go("Up", zone.transform).transform), ("_rightArrow", Go("Right", zone.transform).transform),
                ("_downArrow", Go("Down", zone.transform).transform), ("_leftArrow", Go("Left", zone.transform).transform));
        }

        /// <summary>
        /// The hot bar's colour, art and trigger tool sets are each given a tool prefab and a
        /// container. Tabs, a marquee toggle, an accordion and an eraser go under the same bar.
        /// </summary>
        private HotBarController HotBar(Transform ui)
        {
            var hotBarObject = Ui("HotBar", ui);
            var bar = hotBarObject.transform;

            var colorToolPrefab = Engine.CreatePrefab("ColorTool");
            colorToolPrefab.AddComponent<RectTransform>();
            Add<GameBlockColorTool>(colorToolPrefab, ("_button", colorToolPrefab.AddComponent<Button>()), ("_displayImage", colorToolPrefab.AddComponent<Image>()));
            var colorsObject = Ui("ColorTools", bar);
            // Each colour's tool and the config its blocks get; the last one is the eraser.
            var configs = new[]
            {
                ColorConfig(BlockColor.Green), ColorConfig(BlockColor.Red), ColorConfig(BlockColor.Orange),
                ColorConfig(BlockColor.Yellow), ColorConfig(BlockColor.Blue), ColorConfig(BlockColor.Purple, ConfigData.Type.Patroller),
                ColorConfig(BlockColor.Pink, ConfigData.Type.Health), ColorConfig(BlockColor.White, ConfigData.Type.StoryBlock), ColorConfig(BlockColor.None),
            };
            // Nine configs, in the order listed. Purple, Pink and White carry the Patroller,
            // Health and StoryBlock config types, and the others carry None.
            var colors = Add<HotBarColorTools>(colorsObject, ("_selectionIndicator", Ui("ColorSelection", colorsObject.transform).GetComponent<RectTransform>()),
                ("_toolContainer", colorsObject.transform), ("_toolPrefab", colorToolPrefab), ("_toolConfigData", configs));

            var artToolPrefab = Engine.CreatePrefab("ArtTool");
            artToolPrefab.AddComponent<RectTransform>();
            var artImage = Ui("ArtImage", artToolPrefab.transform);
            Add<ArtTool>(artToolPrefab, ("_rectTransform", artToolPrefab.GetComponent<RectTransform>()), ("_button", artToolPrefab.AddComponent<Button>()),
                ("_spriteAnimator", Add<UISimpleSpriteAnimator>(artImage, ("_image", artImage.AddComponent<Image>()))), ("_frameBuffer", Bytes(169)),
                ("_emptyCellContainer", Ui("Empty", artToolPrefab.transform).transform), ("_populatedCellContainer", Ui("Populated", artToolPrefab.transform).transform));
            var artObject = Ui("ArtTools", bar);
            // The art tool set is told to hold eight tools, and its parent container is the
            // builder canvas.
            var art = Add<HotBarArtTools>(artObject, ("_selectionIndicator", Ui("ArtSelection", artObject.transform).GetComponent<RectTransform>()),
                ("_hotBarParentContainer", (RectTransform)ui), ("_toolContainer", artObject.transform),
                ("_toolDecorationsContainer", Ui("ArtDecorations", artObject.transform).transform), ("_toolPrefab", artToolPrefab), ("_toolCount", 8));

            var triggerToolPrefab = Engine.CreatePrefab("TriggerTool");
            triggerToolPrefab.AddComponent<RectTransform>();
            // The trigger tool's animator sits on the prefab root, beside its button.
            Add<EditorTriggerTool>(triggerToolPrefab, ("_button", triggerToolPrefab.AddComponent<Button>()),
                ("_animator", Add<UISimpleSpriteAnimator>(triggerToolPrefab, ("_image", triggerToolPrefab.AddComponent<Image>()))));
            var triggersObject = Ui("TriggerTools", bar);
            // Uses a separate Triggers() asset from the tile prefabs' assets, though with the same
            // three trigger types.
            var triggers = Add<HotBarTriggerTools>(triggersObject, ("_selectionIndicator", Ui("TriggerSelection", triggersObject.transform).GetComponent<RectTransform>()),
                ("_toolContainer", triggersObject.transform), ("_toolPrefab", triggerToolPrefab), ("_options", Triggers()));

            var marqueeObject = Ui("Marquee", bar);
            var marquee = Add<MarqueeToggle>(marqueeObject, ("_buttonToggleOn", Button("MarqueeOn", marqueeObject.transform)),
                ("_buttonToggleOff", Button("MarqueeOff", marqueeObject.transform)), ("_label", Text("MarqueeLabel", marqueeObject.transform)));
            var accordion = Add<AnchorAccordionHorizontal>(Ui("Accordion", bar), ("_leftSide", Ui("AccordionLeft", bar).GetComponent<RectTransform>()),
                ("_rightSide", Ui("AccordionRight", bar).GetComponent<RectTransform>()));
            var eraserObject = Ui("Eraser", bar);
            var eraser = Add<GameEditorEraserTool>(eraserObject, ("_image", eraserObject.AddComponent<Image>()), ("_targetRect", eraserObject.GetComponent<RectTransform>()));

            // Only the midground tab gets a text swapper, backed by its own TMP text child.
            var mgTab = Tab(bar, "MidgroundTab", HotBarTab.Type.MidgroundArt);
            var mgText = Add<HotBarTabText>(mgTab.gameObject, ("_tmpText", Text("MidgroundTabText", mgTab.transform)));
            Engine.SetField(mgTab, "_optionalTextSwapper", mgText);
            return Add<HotBarController>(hotBarObject,
                ("_colorTools", colors), ("_colorTab", Tab(bar, "ColorTab", HotBarTab.Type.BlockColors)),
                ("_artTools", art), ("_artTab", Tab(bar, "ArtTab", HotBarTab.Type.Art)), ("_mgArtTab", mgTab),
                ("_configToolsContainer", Ui("ConfigTools", bar)), ("_configTab", Tab(bar, "ConfigTab", HotBarTab.Type.Config)),
                ("_triggerTools", triggers), ("_triggersTab", Tab(bar, "TriggersTab", HotBarTab.Type.Triggers)),
                ("_marqueeToggle", marquee), ("_marqueeAccordion", accordion), ("_eraser", eraser));
        }

        /// <summary>
        /// Each config gets a fresh blank icon. The config type defaults to None.
        /// </summary>
        private static GameBlockColorTool.Config ColorConfig(BlockColor color, ConfigData.Type configType = ConfigData.Type.None)
            => new GameBlockColorTool.Config { blockColor = color, configType = configType, icon = BlankSprite() };

        /// <summary>
        /// The tab's graphics are named after it; for example ColorTab gets ColorTabActive and
        /// ColorTabInactive children.
        /// </summary>
        private static HotBarTab Tab(Transform bar, string name, HotBarTab.Type type)
        {
            var tab = Ui(name, bar);
            return Add<HotBarTab>(tab, ("_hotType", type), ("_button", tab.AddComponent<Button>()),
                ("_activeGraphic", Ui(name + "Active", tab.transform)), ("_inactiveGraphic", Ui(name + "Inactive", tab.transform)));
        }

        /// <summary>
        /// A UI object under the given parent carrying one single-use tool of the given type.
        /// </summary>
        private static SecondaryToolClickSingleUse Single(string name, Transform parent, SecondaryTool.SingleUseType type)
            => Add<SecondaryToolClickSingleUse>(Ui(name, parent), ("_type", type));

        /// <summary>
        /// With a null name, the parent itself becomes the container. A capture click-to-select
        /// tool is always added under the parent, and the hold-tool list is empty.
        /// </summary>
        private static SecondaryToolContainer SecondaryTools(Transform parent, string name, params SecondaryToolClickSingleUse[] tools)
        {
            var container = name == null ? parent.gameObject : Ui(name, parent);
            return Add<SecondaryToolContainer>(container, ("_holdTools", new SecondaryToolActiveHold[0]),
                ("_clickToSelectTools", new[] { Add<SecondaryToolClickToSelect>(Ui("Capture" + parent.name, parent), ("_type", SecondaryTool.SelectType.Capture)) }),
                ("_clickSingleUseTools", tools));
        }

        /// <summary>
        /// The button and its display image are named from the enum value, such as
        /// MusicSettingsButton and MusicSettingsDisplay.
        /// </summary>
        private static GameEditorGlobalSettings.SettingsButton SettingsButton(Transform ui, GameEditorGlobalSettings.Type type)
        {
            var button = Button(type + "SettingsButton", ui);
            return new GameEditorGlobalSettings.SettingsButton { type = type, button = button, displayImage = Ui(type + "SettingsDisplay", button.transform).AddComponent<Image>() };
        }

        /// <summary>
        /// Three blank sprites as the cartridge art options. This matches the three whole values, 0
        /// to 2, of the CartridgeType slider in PublishingSettings.
        /// </summary>
        private static UIGameCart Cartridge(Transform parent, string name)
        {
            var cart = Ui(name, parent);
            var art = ScriptableObject.CreateInstance<SpriteArray>();
            art.Value = new[] { BlankSprite(), BlankSprite(), BlankSprite() };
            return Add<UIGameCart>(cart, ("_cartridgeArtOptions", art), ("_cartridgeDisplay", cart.AddComponent<Image>()),
                ("_labelDisplay", Ui(name + "Label", cart.transform).AddComponent<Image>()), ("_heroPoseDisplay", Ui(name + "Hero", cart.transform).AddComponent<Image>()));
        }

        /// <summary>
        /// The panel starts hidden. The sliders take whole numbers only, so hero pose (0 to 1)
        /// gives two choices, hue (0 to 15) sixteen and brightness (0 to 7) eight.
        /// </summary>
        private GameEditorPublishingSettings PublishingSettings(Transform ui)
        {
            var panel = Ui("PublishingSettings", ui, active: false);
            var picker = Ui("LabelColorPicker", panel.transform);
            var colorPicker = Add<PaletteColorPicker>(picker, ("_sliderHue", Slider("LabelHue", picker.transform, 0, 15)),
                ("_sliderBrightness", Slider("LabelBrightness", picker.transform, 0, 7)), ("_brightnessBackingImage", picker.AddComponent<Image>()));
            // EngineToggle is the only Toggle under this panel. That is why
            // GetComponentInChildren<Toggle>(true) in BuilderPrefab picks it, even while the panel
            // is inactive.
            return Add<GameEditorPublishingSettings>(panel,
                ("_sliderHeroPose", Slider("HeroPose", panel.transform, 0, 1)), ("_sliderCartridgeType", Slider("CartridgeType", panel.transform, 0, 2)),
                ("_colorPickerLabel", colorPicker), ("_buttonHide", Button("PublishingHide", panel.transform)),
                ("_inputFieldTitleText", Ui("TitleInput", panel.transform).AddComponent<InputField>()), ("_cartridge", Cartridge(panel.transform, "PublishingCartridge")),
                ("_engineToggle", Ui("EngineToggle", panel.transform).AddComponent<Toggle>()), ("_shareButton", Button("ShareMap", panel.transform)));
        }

        /// <summary>
        /// Each call builds its own library: the builder's, the music-swap popup's and the older
        /// settings'. All of them list the same MusicTracks asset.
        /// </summary>
        private MusicLibrary MusicLibrary(Transform parent, string name)
        {
            var library = Ui(name, parent);
            // The track container starts inactive, and the content grid sits inside it.
            var container = Ui(name + "Container", library.transform, active: false);
            var content = Ui(name + "Content", container.transform);
            content.AddComponent<GridLayoutGroup>();
            var trackPrefab = Engine.CreatePrefab("Track");
            trackPrefab.AddComponent<RectTransform>();
            Add<MusicLibraryItem>(trackPrefab, ("_selectButton", Ui("Select", trackPrefab.transform).AddComponent<UIInteractable>()), ("_image", trackPrefab.AddComponent<Image>()),
                ("_title", Text("TrackTitle", trackPrefab.transform)), ("_previewTrackButton", Ui("Preview", trackPrefab.transform).AddComponent<UIInteractable>()),
                ("_previewIcon", Ui("PreviewIcon", trackPrefab.transform).AddComponent<Image>()));
            var overlay = Ui(name + "Overlay", library.transform);
            // The overlay's fader uses 0.5 as its faded-in alpha. The layout override is on, and
            // the track prefab and loader object are the ones built just above.
            return Add<MusicLibrary>(library, ("_contentRect", container.GetComponent<RectTransform>()), ("_layoutElement", library.AddComponent<LayoutElement>()),
                ("_overrideAutoLayout", true), ("_overlayButton", overlay.AddComponent<Button>()),
                ("_overlayFader", Add<GraphicFadeTweenComponent>(overlay, ("_targetGraphic", overlay.AddComponent<Image>()), ("fadedInAlpha", 0.5f))),
                ("_music", MusicTracks), ("_container", container), ("_contentContainer", content.GetComponent<RectTransform>()),
                ("_trackPrefab", trackPrefab), ("_buildingTracksLoader", Ui(name + "Loader", library.transform)));
        }

        /// <summary>
        /// The one music-tracks asset: the web services prefab's S3DataService fills it from the
        /// bucket, and the builder's music libraries list it.
        /// </summary>
        private static GameplayMusic MusicTracks => (GameplayMusic)typeof(S3DataService).GetField("_musicData", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(ServicesManager.Instance.S3DataService);

        /// <summary>
        /// Maps block colours and trigger types to their settings popups, each built hidden on the
        /// builder canvas.
        /// </summary>
        private GameEditorPopupController Popups(Transform ui)
        {
            var popups = new GameEditorPopupController();
            // Four colours have popups: Purple opens the enemy popup, Pink the powerup, Yellow the
            // collectible and White the story. These are the same four colours that get the
            // configurable tile.
            Engine.SetField(popups, "_popupLookup", new GameEditorPopupController.BlockColorToGameObjectDictionary
            {
                { BlockColor.Purple, EnemyPopup(ui).gameObject }, { BlockColor.Pink, PowerupPopup(ui).gameObject },
                { BlockColor.Yellow, CollectiblePopup(ui).gameObject }, { BlockColor.White, StoryPopup(ui).gameObject },
            });
            // The three trigger popups cover the same three trigger types that Triggers() offers:
            // keyed door, music change and weather.
            Engine.SetField(popups, "_triggerPopups", new GameEditorPopupController.TriggerTypeToGameObjectDictionary
            {
                { TriggerData.TriggerType.KeyedDoor, Popup<TriggerKeyedDoorPopup>(ui, "KeyedDoorPopup", p => new (string, object)[]
                    {
                        ("_keyChoiceRadioButtonController", Radio("DoorKey", p, 4)), ("_consumeKeyRadioButtonController", Radio("DoorConsumesKey", p, 2)),
                        ("_openCoverSelection", Button("DoorCover", p)), ("_spriteAnimator", Animator("DoorCoverArt", p)), ("_frameBuffer", Bytes(169)),
                    }).gameObject },
                { TriggerData.TriggerType.ChangeMusic, Popup<TriggerMusicSwapPopup>(ui, "MusicSwapPopup", p => new (string, object)[]
                    {
                        ("_oneTimeUseToggle", Ui("MusicOneTimeUse", p).AddComponent<Toggle>()), ("_trackTitle", Text("MusicSwapTitle", p)),
                        ("_trackArt", Ui("MusicSwapArt", p).AddComponent<Image>()), ("_musicLibrary", MusicLibrary(p, "MusicSwapLibrary")),
                    }).gameObject },
                { TriggerData.TriggerType.WeatherFx, Popup<TriggerWeatherPopup>(ui, "WeatherPopup", p => new (string, object)[]
                    {
                        ("_modeRadioButtonController", Radio("Weather", p, 3)),
                    }).gameObject },
            });
            Engine.SetField(popups, "_characterLabHeaderText", Text("CharacterLabHeader", ui));
            return popups;
        }

        /// <summary>
        /// A block's or trigger's settings popup, hidden until shown: the parts every popup grows
        /// and shrinks (its panels and the block's art) and those of its kind.
        /// </summary>
        private static T Popup<T>(Transform ui, string name, Func<Transform, (string, object)[]> parts) where T : ConfigPopupBase
        {
            // The panel starts hidden. The asset area, asset container and display are nested
            // three deep below it.
            var panel = Ui(name, ui, active: false);
            var assetArea = Ui(name + "AssetArea", panel.transform);
            var assetContainer = Ui(name + "Asset", assetArea.transform);
            var displayObject = Ui(name + "Display", assetContainer.transform);
            // Named in full so that the Editor2 namespace's UIDecorationDisplay is the one added.
            var display = Add<PelvaNix.Bloxels.Editor2.UIDecorationDisplay>(displayObject, ("_display", displayObject.AddComponent<Image>()), ("_pixelDataBuffer", Bytes(169)));
            // UIDecorationDisplay.Reset leaves it disabled until it is given a decoration.
            display.enabled = false;
            var fields = new List<(string, object)>
            {
                ("blockTransitionDuration", new FloatReference(0.1f)), ("_blockPositionEaseIn", Curve()), ("_blockPositionEaseOut", Curve()),
                ("_mainPanel", Ui(name + "Main", panel.transform).GetComponent<RectTransform>()), ("_headerPanel", Ui(name + "Header", panel.transform).GetComponent<RectTransform>()),
                ("_assetDisplayContainer", assetContainer.GetComponent<RectTransform>()), ("_primaryBackingPanel", panel.AddComponent<Image>()),
                ("assetDisplay", display), ("_buttonTapOverlay", Button(name + "TapOverlay", panel.transform)),
            };
            // The kind-specific parts are built under the panel and appended after the shared
            // ones, then everything is given to a single Add call.
            fields.AddRange(parts(panel.transform));
            return Add<T>(panel, fields.ToArray());
        }

        /// <summary>
        /// The speed slider (0 to 2) has three whole values, matching the three speed containers
        /// and three size icons. Health runs from 0 to 10, and the radio groups have two or three
        /// buttons each.
        /// </summary>
        private static ConfigPopupEnemy EnemyPopup(Transform ui) => Popup<ConfigPopupEnemy>(ui, "EnemyPopup", p => new (string, object)[]
        {
            ("_characterSwapButton", Button("EnemySwap", p)), ("_characterEditButton", Button("EnemyEdit", p)),
            ("_cancelButton", Button("EnemyCancel", p)), ("_saveButton", Button("EnemySave", p)),
            ("_speedAnimationContainers", new[] { Ui("EnemySpeed0", p), Ui("EnemySpeed1", p), Ui("EnemySpeed2", p) }),
            ("_sizeIcons", new[] { BlankSprite(), BlankSprite(), BlankSprite() }), ("_sizeIconDisplay", Ui("EnemySizeIcon", p).AddComponent<Image>()),
            ("_speed", Slider("EnemySpeed", p, 0, 2)), ("_size", Slider("EnemySize", p, 0, 2)), ("_health", Slider("EnemyHealth", p, 0, 10)),
            ("_deathFX", Radio("EnemyDeathFX", p, 3)), ("_jumpPower", Radio("EnemyJumpPower", p, 3)), ("_jumpFX", Radio("EnemyJumpFX", p, 3)),
            ("_flyFX", Radio("EnemyFlyFX", p, 3)), ("_attackStyle", Radio("EnemyAttackStyle", p, 2)), ("_attackFX", Radio("EnemyAttackFX", p, 3)),
            ("_stompButton", LabButton("EnemyStomp", p)), ("_jumpAndFlyFXContainer", Ui("EnemyJumpAndFly", p)),
            ("_panelJump", Ui("EnemyJumpPanel", p)), ("_rectPanelConfigOptions", Ui("EnemyOptions", p).GetComponent<RectTransform>()),
        });

        /// <summary>
        /// The powerup's health slider runs from 1 to 9, and its type is a two-button radio group.
        /// </summary>
        private static ConfigPopupPowerup PowerupPopup(Transform ui) => Popup<ConfigPopupPowerup>(ui, "PowerupPopup", p => new (string, object)[]
        {
            ("_configTypeController", Radio("PowerupType", p, 2)), ("_title", Text("PowerupTitle", p)),
            ("_characterLabContainer", Ui("PowerupLabContainer", p).GetComponent<RectTransform>()),
            ("_characterSwapQuickSelectContainer", Ui("PowerupQuickSelect", p).GetComponent<RectTransform>()), ("_characterLab", CharacterLab(p)),
            ("_healthPowerupContainer", Ui("PowerupHealthContainer", p).GetComponent<RectTransform>()), ("_healthPowerupSlider", Slider("PowerupHealth", p, 1, 9)),
            ("_healthPowerupDescription", Text("PowerupHealthText", p)), ("_jumpPanel", Ui("PowerupJumpPanel", p)), ("_stompButton", LabButton("PowerupStomp", p)),
        });

        /// <summary>
        /// A compact character lab whose sliders and radio groups mirror the enemy popup's, except
        /// that health starts at 1. It adds five quick-select buttons.
        /// </summary>
        private static CharacterLabSlim CharacterLab(Transform parent)
        {
            var lab = Ui("PowerupLab", parent);
            var t = lab.transform;
            return Add<CharacterLabSlim>(lab,
                ("_speed", Slider("LabSpeed", t, 0, 2)), ("_size", Slider("LabSize", t, 0, 2)), ("_health", Slider("LabHealth", t, 1, 9)),
                ("_deathFX", Radio("LabDeathFX", t, 3)), ("_jumpPower", Radio("LabJumpPower", t, 3)), ("_jumpFX", Radio("LabJumpFX", t, 3)),
                ("_flyFX", Radio("LabFlyFX", t, 3)), ("_attackStyle", Radio("LabAttackStyle", t, 2)), ("_attackFX", Radio("LabAttackFX", t, 3)),
                ("_speedAnimationContainers", new[] { Ui("LabSpeed0", t), Ui("LabSpeed1", t), Ui("LabSpeed2", t) }),
                ("_sizeIcons", new[] { BlankSprite(), BlankSprite(), BlankSprite() }), ("_sizeIconDisplay", Ui("LabSizeIcon", t).AddComponent<Image>()),
                ("_jumpAndFlyFXContainer", Ui("LabJumpAndFly", t)),
                ("_characterSelectButton", Ui("LabSelect", t).AddComponent<UIInteractable>()), ("_characterEditButton", Ui("LabEdit", t).AddComponent<UIInteractable>()),
                ("_characterPreviewRenderer", Animator("LabPreview", t)), ("_frameBuffer", Bytes(169)),
                ("_jetpackQuickSelectButton", Ui("LabJetpack", t).AddComponent<UIInteractable>()), ("_fireballQuickSelectButton", Ui("LabFireball", t).AddComponent<UIInteractable>()),
                ("_spellcasterQuickSelectButton", Ui("LabSpellcaster", t).AddComponent<UIInteractable>()), ("_jumboQuickSelectButton", Ui("LabJumbo", t).AddComponent<UIInteractable>()),
                ("_randomizerQuickSelectButton", Ui("LabRandom", t).AddComponent<UIInteractable>()));
        }

        private static ConfigPopupCollectible CollectiblePopup(Transform ui) => Popup<ConfigPopupCollectible>(ui, "CollectiblePopup", p => new (string, object)[]
        {
            ("_coinContainer", Ui("CoinContainer", p).GetComponent<RectTransform>()), ("_keyContainer", Ui("KeyContainer", p).GetComponent<RectTransform>()),
            ("_mainSettingsLabel", Text("CollectibleLabel", p)), ("_keyChoiceRadioButtonController", Radio("CollectibleKey", p, 4)),
            ("_modeRadioButtonController", Radio("CollectibleMode", p, 2)),
        });

        /// <summary>
        /// Builds a story bubble prefab, an add button with a fader, a hidden text input bubble and
        /// six end-flag previews, then returns them with the panels and transition settings.
        /// </summary>
        private static ConfigPopupStory StoryPopup(Transform ui) => Popup<ConfigPopupStory>(ui, "StoryPopup", p =>
        {
            var bubblePrefab = Engine.CreatePrefab("StoryBubble");
            bubblePrefab.AddComponent<RectTransform>();
            var delete = Ui("BubbleDelete", bubblePrefab.transform);
            // Set up like BuilderInput: the timers that come with the InputReceiver are switched
            // off.
            var deleteReceiver = delete.AddComponent<InputReceiver>();
            delete.GetComponent<LongPressTimer>().enabled = false;
            delete.GetComponent<HoldDetector>().enabled = false;
            Add<UIStoryTextConfigBubble>(bubblePrefab, ("_textArea", Text("BubbleText", bubblePrefab.transform)), ("_clickArea", Button("BubbleClick", bubblePrefab.transform)),
                ("_buttonDelete", deleteReceiver), ("_deleteButtonCover", delete.AddComponent<Image>()), ("_canvasGroup", bubblePrefab.AddComponent<CanvasGroup>()),
                ("_deleteBubbleTransitionImage", Ui("BubbleDeleteFill", bubblePrefab.transform).AddComponent<Image>()));

            var add = Button("StoryAddBubble", p);
            var inputObject = Ui("StoryInputBubble", p, active: false);
            var input = Add<UIStoryTextInputBubble>(inputObject, ("_fillImage", inputObject.AddComponent<Image>()),
                ("_inputField", Ui("StoryInputField", inputObject.transform).AddComponent<AdvancedInputFieldPlugin.AdvancedInputField>()),
                ("_textComponent", Text("StoryInputText", inputObject.transform)), ("_font", ScriptableObject.CreateInstance<TMP_FontAsset>()),
                ("_validator", ScriptableObject.CreateInstance<StoryTextInputValidator>()), ("_linesCanvasGroup", Ui("StoryInputLines", inputObject.transform).AddComponent<CanvasGroup>()));
            // Six previews, each inactive, matching the six buttons of the StoryEndFlag radio
            // group.
            var previews = new GameObject[6];
            for (int i = 0; i < previews.Length; i++) previews[i] = Ui("EndFlagPreview" + i, p, active: false);
            return new (string, object)[]
            {
                ("_mainSettingsContainer", Ui("StorySettings", p).GetComponent<RectTransform>()), ("_mainSettingsLabel", Text("StoryLabel", p)),
                ("_mainSettingsShowTransitionCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f)), ("_mainSettingsHideTransitionCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f)),
                ("_bubbleContainer", Ui("StoryBubbles", p).AddComponent<UIResizable>()), ("_bubbleLayoutContainer", Ui("StoryBubbleLayout", p).AddComponent<VerticalLayoutGroup>()),
                ("_bubbleHeight", 60f), ("_bubblePrefab", bubblePrefab), ("_buttonAddBubble", add),
                ("_addButtonFader", Add<CanvasGroupFadeTweenComponent>(add.gameObject, ("_targetCanvasGroup", add.gameObject.AddComponent<CanvasGroup>()))),
                ("_addBubbleTransitionDuration", 0.1f), ("_checkpointToggle", Ui("StoryCheckpoint", p).AddComponent<Toggle>()), ("_checkpointToggleTransitionDuration", 0.1f),
                ("_checkpointToggleShowTweenEase", AnimationCurve.Linear(0f, 0f, 1f, 1f)), ("_checkpointToggleHideTweenEase", AnimationCurve.Linear(0f, 0f, 1f, 1f)),
                ("_endflagRadioButtonController", Radio("StoryEndFlag", p, 6)), ("_endFlagPreviewDisplay", Ui("EndFlagDisplay", p).AddComponent<RawImage>()),
                ("_endFlagPreviewCamera", Go("EndFlagCamera", p).AddComponent<Camera>()), ("_endFlagPreviewContainer", Ui("EndFlagPreviews", p)), ("_endFlagPreviews", previews),
                ("_modeRadioButtonController", Radio("StoryMode", p, 2)), ("_mainTextPanel", Ui("StoryTextPanel", p).GetComponent<RectTransform>()),
                ("_mainEndFlagPanel", Ui("StoryEndFlagPanel", p).GetComponent<RectTransform>()), ("_inputBubble", input),
                ("_darkenedPanelsForTextInput", new[] { Ui("StoryDarkened", p).AddComponent<Image>() }), ("_inputTransitionDuration", 0.1f),
            };
        });

        /// <summary>A radio group of character lab buttons, each a button graphic with an icon.</summary>
        protected static RadioButtonController Radio(string name, Transform parent, int count)
        {
            // The buttons are named from the group name and index. Radio("Weather", p, 3) makes
            // Weather0, Weather1 and Weather2, each with an icon child such as Weather0Icon. The
            // controller is added before its buttons.
            var group = Ui(name, parent);
            var controller = group.AddComponent<RadioButtonController>();
            for (int i = 0; i < count; i++) LabButton(name + i, group.transform);
            return controller;
        }

        /// <summary>
        /// A radio button with a button image and an icon image on a child named after it.
        /// </summary>
        private static CharacterLabRadioButton LabButton(string name, Transform parent)
        {
            var button = Ui(name, parent);
            return Add<CharacterLabRadioButton>(button, ("_buttonGraphic", button.AddComponent<Image>()), ("_iconGraphic", Ui(name + "Icon", button.transform).AddComponent<Image>()));
        }

        /// <summary>
        /// A UI object with an Image and a sprite animator drawing into it.
        /// </summary>
        private static UISimpleSpriteAnimator Animator(string name, Transform parent)
        {
            var go = Ui(name, parent);
            return Add<UISimpleSpriteAnimator>(go, ("_image", go.AddComponent<Image>()));
        }

        #endregion

        #region The older builder

        /// <summary>
        /// Set by OpenOlderBuilder from the instantiated screen. They stay null until then.
        /// </summary>
        protected GameEditorNavigationController OlderNavigation { get; private set; }
        protected GridInputReceiver OlderMap { get; private set; }
        /// <summary>
        /// Read from the singleton on each access.
        /// </summary>
        protected EditorState EditorState => EditorState.Instance;

        /// <summary>
        /// The older game builder (GameEditor with its navigation, tile loader and tools) on the
        /// editor screen, showing a new game as the editor state opens it.
        /// </summary>
        protected void OpenOlderBuilder()
        {
            // The older builder also starts from a freshly opened editor screen.
            OpenEditorScreen();
            GameMetaData created = null;
            // This overload takes no engine type. The callback hands back the metadata, which the
            // next line waits for.
            SingletonComponent<AssetManager>.Instance.Create<Game>(BloxelsUtilities.CreateDefaultGame(), meta => created = (GameMetaData)meta);
            Require(RunUntil(() => created != null));
            // The game is opened in the editor state before the screen is instantiated.
            EditorState.OpenEditorForAsset(created);
            // The screen's objects as a saved scene holds them, loaded once the game is open (as
            // GameBuilderCanvas.Show then shows the game editor).
            var screen = UnityEngine.Object.Instantiate(OlderBuilderPrefab());
            // The navigation controller is taken from the instantiated copy. The map and colour
            // tools are found by name.
            OlderNavigation = screen.GetComponentInChildren<GameEditorNavigationController>();
            OlderMap = Part<GridInputReceiver>("OlderMap");
            // The colour tools are shown with the game editor.
            Part<ColorToolsController>("OlderColorTools").Show();
            // Two frames let the older builder's first updates run after the colour tools are
            // shown.
            Engine.Step(2);
        }

        /// <summary>A tap on the older builder's map or register cell, in Unity's order.</summary>
        protected static PointerEventData OnGrid(GridInputReceiver grid, int x, int y)
        {
            // GetWorldCorners fills in bottom-left, top-left, top-right and bottom-right, so
            // corners[2] minus corners[0] is the grid's full width and height. With corners[0] at
            // (0, 0), a 650 by 650 size and a 13 by 13 grid, cell (2, 0) lands at (2.5 × 50, 0.5 ×
            // 50) = (125, 25).
            var corners = new Vector3[4];
            grid.GridTransform.GetWorldCorners(corners);
            Vector3 size = corners[2] - corners[0];
            // The half-cell offset aims at cell centres. For a register reporting a height of 8
            // over 480 units at unit scale, each row is 60 units tall, so row 3's centre is 3.5 ×
            // 60 = 210 above the bottom edge.
            return new PointerEventData(EventSystem.current) { position = new Vector2(corners[0].x + (x + 0.5f) * size.x / grid.Width, corners[0].y + (y + 0.5f) * size.y / grid.Height) };
        }

        protected static void TapGrid(GridInputReceiver grid, int x, int y)
        {
            // Sends down, then a frame, then up and click, then another frame.
            var pointer = OnGrid(grid, x, y);
            grid.OnPointerDown(pointer);
            Engine.Step(1);
            grid.OnPointerUp(pointer);
            grid.OnPointerClick(pointer);
            Engine.Step(1);
        }

        /// <summary>Pressed on a map cell, dragged to another a frame at a time, released there.</summary>
        protected static void DragGrid(GridInputReceiver grid, (int x, int y) from, (int x, int y) to)
        {
            // Four framed drag moves. The release sends up and then end of drag, with no click.
            var pointer = OnGrid(grid, from.x, from.y);
            grid.OnPointerDown(pointer);
            Engine.Step(1);
            grid.OnBeginDrag(pointer);
            for (int i = 1; i <= 4; i++)
            {
                // Both endpoints are recomputed on every step from the grid's current corners. i /
                // 4 gives 0.25, 0.5, 0.75 and 1, so the last move lands on the target cell's
                // centre.
                pointer.position = Vector2.Lerp(OnGrid(grid, from.x, from.y).position, OnGrid(grid, to.x, to.y).position, i / 4f);
                grid.OnDrag(pointer);
                Engine.Step(1);
            }
            grid.OnPointerUp(pointer);
            grid.OnEndDrag(pointer);
            Engine.Step(1);
        }

        /// <summary>
        /// The older screen is a single canvas whose world camera is UiCamera. It holds the map
        /// viewport, tile world, settings, colour tools, quick art, adjustment tools and the
        /// GameEditor, which is added last.
        /// </summary>
        private GameObject OlderBuilderPrefab()
        {
            var prefab = Engine.CreatePrefab("OlderEditor");
            prefab.AddComponent<RectTransform>();
            var canvas = prefab.AddComponent<Canvas>();
            canvas.worldCamera = UiCamera;
            prefab.AddComponent<GraphicRaycaster>();
            var root = prefab.transform;
            // One config asset shared by this screen's tile loader and its colour tools.
            var configOptions = ConfigOptions();

            // The map: a 13-cell view of 650 units; at the far view the whole 169-cell map fits it.
            var viewport = Ui("OlderViewport", root);
            // At the close view, 650 / 13 gives 50 units per cell. At the far view, 650 / 169
            // gives about 3.85.
            viewport.GetComponent<RectTransform>().sizeDelta = new Vector2(650f, 650f);
            var zoomObject = Ui("OlderZoom", viewport.transform);
            var zoom = Add<UIZoomController>(zoomObject, ("transform", zoomObject.transform), ("_initOnAwake", false),
                ("_transitionDuration", new FloatReference(0.1f)), ("_unitSpanAtUnitScale", new IntReference { UseConstant = true, ConstantValue = 169 }));
            var mapObject = Ui("OlderMap", zoomObject.transform);
            var mapRect = mapObject.GetComponent<RectTransform>();
            mapRect.sizeDelta = new Vector2(650f, 650f);
            // The pivot is the top-right corner, (1, 1).
            mapRect.pivot = Vector2.one;
            var mapImage = mapObject.AddComponent<Image>();
            // Output spans of 169 by 169 cells over the 650 by 650 map rect.
            var grid = Add<GridInputReceiver>(mapObject, ("_outputSpanX", 169), ("_outputSpanY", 169), ("_gridTransform", mapRect));
            var pan = Add<UIPanController>(mapObject, ("transform", mapRect), ("_initOnAwake", false), ("_transitionDuration", new FloatReference(0.1f)));

            var world = Go("OlderWorld", root);
            var tileCamera = Go("OlderTileCamera", world.transform);
            tileCamera.AddComponent<Camera>().orthographic = true;
            var tileCameraPan = Add<PanController>(tileCamera, ("transform", tileCamera.transform), ("_initOnAwake", false), ("_transitionDuration", new FloatReference(0.1f)));
            var navigation = Add<GameEditorNavigationController>(Ui("OlderNavigation", root),
                ("_tileCamera", tileCamera.GetComponent<Camera>()), ("_gameMapTransform", mapRect), ("_inputContainer", viewport.GetComponent<RectTransform>()),
                ("_viewSpanClose", 13), ("_viewSpanFar", 169), ("_unitSpanAtUnitScale", 169), ("_transitionDuration", 0.1f),
                ("_zoomController", zoom), ("_uiPanController", pan), ("_tileCamPanController", tileCameraPan));
            // The older loader loads 17 by 17 and unloads outside 21 by 21, a margin of two cells
            // on each side.
            var tileLoader = Add<GameEditorTileLoader>(Go("OlderTileLoader", world.transform),
                ("loadingTargetTransform", tileCamera.transform), ("tileWrapper", Go("OlderTiles", world.transform).transform), ("_configOptions", configOptions),
                ("_loadBufferSize", 64), ("_unloadBufferSize", 64), ("_tileSpanX", 17), ("_tileSpanY", 17), ("_unloadTileSpanX", 21), ("_unloadTileSpanY", 21), ("_tileUnloadFrameInterval", 10));

            var settingsObject = Ui("OlderSettings", root);
            var toolbarObject = Ui("OlderToolbar", settingsObject.transform);
            var toolbar = Add<GameSettingsToolbar>(toolbarObject, ("_titleTextField", Text("OlderTitle", toolbarObject.transform)), ("_button", toolbarObject.AddComponent<UIInteractable>()));
            var settings = Add<GameSettingsController>(settingsObject, ("_toolbarEditorContainer", settingsObject.GetComponent<RectTransform>()),
                ("_toolbarOverlayContainer", settingsObject.GetComponent<RectTransform>()), ("_toolbar", toolbar),
                ("_textInputRect", Ui("OlderTitleInput", settingsObject.transform).GetComponent<RectTransform>()), ("_musicLibrary", MusicLibrary(settingsObject.transform, "OlderMusicLibrary")));
            // The toolbar and the settings refer to each other, so this link is set once both
            // exist.
            Engine.SetField(toolbar, "_controller", settings);

            var colorTools = OlderColorTools(root, configOptions);

            // The quick art slots: each an art display and, last, its add indicator.
            var quickArtObject = Ui("OlderQuickArt", root);
            // One view per quick palette slot. Each view's Display and Add children are made
            // before its QuickArtView is added.
            var views = new QuickArtView[QuickPalette.SIZE];
            for (int i = 0; i < views.Length; i++)
            {
                var view = Ui("OlderQuickArt" + i, quickArtObject.transform);
                var display = Ui("Display", view.transform);
                Add<UIDecoration>(display, ("_display", display.AddComponent<Image>()), ("_pixelDataBuffer", Bytes(169)));
                Ui("Add", view.transform);
                views[i] = view.AddComponent<QuickArtView>();
            }
            var quickArt = Add<GameQuickArtPanel>(quickArtObject, ("_selectionIndicatorImage", Ui("OlderQuickArtSelection", quickArtObject.transform).AddComponent<Image>()),
                ("_rect", quickArtObject.GetComponent<RectTransform>()), ("views", views));
            // The views point back at the panel, so their fields are set only after the panel
            // exists. Find("Add") picks up each view's add indicator child.
            foreach (var view in views)
            {
                Engine.SetField(view, "_controller", quickArt);
                Engine.SetField(view, "_display", view.GetComponentInChildren<UIDecoration>(true));
                Engine.SetField(view, "_addIndicatorTransform", view.transform.Find("Add"));
            }

            var toolsObject = Ui("OlderTools", root);
            var adjustments = new List<AdjustmentTool>();
            // Six tools: four single-use (Copy, Paste, Undo, Redo) and two click-to-select
            // (MoveTool, Eraser). They are named OlderCopy, OlderPaste and so on.
            foreach (var (type, interaction) in new[] { (AdjustmentTool.Type.Copy, AdjustmentTool.InteractionType.ClickSingleUse), (AdjustmentTool.Type.Paste, AdjustmentTool.InteractionType.ClickSingleUse),
                (AdjustmentTool.Type.Undo, AdjustmentTool.InteractionType.ClickSingleUse), (AdjustmentTool.Type.Redo, AdjustmentTool.InteractionType.ClickSingleUse),
                (AdjustmentTool.Type.MoveTool, AdjustmentTool.InteractionType.ClickToSelect), (AdjustmentTool.Type.Eraser, AdjustmentTool.InteractionType.ClickToSelect) })
            {
                var toolObject = Ui("Older" + type, toolsObject.transform);
                adjustments.Add(Add<AdjustmentTool>(toolObject, ("type", type), ("_interactionType", interaction), ("_iconImage", toolObject.AddComponent<Image>())));
            }
            var uiTools = Add<UIGameEditorTools>(toolsObject, ("_tools", adjustments.ToArray()));
            // A prefab with a decoration display and a UIBlockMove, used as the block mover.
            var movePrefab = Engine.CreatePrefab("BlockMover");
            movePrefab.AddComponent<RectTransform>();
            Add<UIDecoration>(movePrefab, ("_display", movePrefab.AddComponent<Image>()), ("_pixelDataBuffer", Bytes(169)));
            movePrefab.AddComponent<UIBlockMove>();
            var editorTools = Add<GameEditorTools>(Ui("OlderEditorTools", root), ("_colorTools", colorTools), ("_navController", navigation), ("_tileLoader", tileLoader),
                ("_configController", colorTools.gameConfigTools), ("_uiController", uiTools), ("_viewportRect", viewport.GetComponent<RectTransform>()), ("_blockMovePrefab", movePrefab));

            var swapObject = Ui("OlderSwap", root);
            var swap = Add<PlayEditSwapButton>(swapObject, ("_fadeTween", Add<CanvasGroupFadeTweenComponent>(swapObject, ("_targetCanvasGroup", swapObject.AddComponent<CanvasGroup>()))),
                ("Fill", swapObject.AddComponent<Image>()), ("Icon", Ui("OlderSwapIcon", swapObject.transform).AddComponent<Image>()));
            // Held inactive, so the EditorGameplayController later added to it does not wake with
            // the prefab.
            var gameplayObject = Go("OlderGameplay", root);
            gameplayObject.SetActive(false);
            var background = Go("OlderBackground", world.transform);
            var backgroundRenderer = Add<BackgroundRenderer>(background,
                ("_renderers", new[] { background.AddComponent<SpriteRenderer>(), Go("Middle", background.transform).AddComponent<SpriteRenderer>(), Go("Right", background.transform).AddComponent<SpriteRenderer>() }),
                ("_pixelBuffer", Bytes(169 * 169)));
            var gridImage = Ui("OlderGrid", viewport.transform).AddComponent<Image>();

            // The game editor last, once the parts it starts are awake.
            var editorObject = Ui("OlderGameEditor", root);
            // GameEditor is added after every part it refers to. The editor tools and settings,
            // built earlier, get their back reference to it on the next two lines.
            var gameEditor = Add<GameEditor>(editorObject,
                ("_inputReceiver", grid), ("_navController", navigation), ("_gridImage", gridImage), ("_gameplayController", gameplayObject.AddComponent<EditorGameplayController>()),
                ("_tileLoader", tileLoader), ("_mapPixelBuffer", Bytes(169 * 169)), ("_mapDisplay", mapImage), ("_settingsController", settings),
                ("_configController", colorTools.gameConfigTools), ("_quickArtPanel", quickArt), ("_gameEditorTools", editorTools),
                ("_uiButtonZoomToggle", Button("OlderZoomToggle", root)), ("_uiButtonTestToggle", Button("OlderTestToggle", root)),
                ("_uiButtonShiftUp", Button("OlderShiftUp", root)), ("_uiButtonShiftRight", Button("OlderShiftRight", root)),
                ("_uiButtonShiftDown", Button("OlderShiftDown", root)), ("_uiButtonShiftLeft", Button("OlderShiftLeft", root)),
                ("_viewportRect", viewport.GetComponent<RectTransform>()), ("_swapButton", swap),
                ("_editorBackgroundDisplay", background.GetComponent<SpriteRenderer>()), ("_editorBackgroundController", backgroundRenderer),
                ("_mapFader", Add<GraphicFadeTweenComponent>(mapObject, ("_targetGraphic", mapImage))), ("_gridFader", Add<GraphicFadeTweenComponent>(gridImage.gameObject, ("_targetGraphic", gridImage))),
                ("_mapToolsFader", Fader(root, "OlderMapTools")), ("_overlayToolsFader", Fader(root, "OlderOverlayTools")), ("_ediorCanvasFader", Fader(root, "OlderCanvasFade")));
            Engine.SetField(editorTools, "_gameEditor", gameEditor);
            Engine.SetField(settings, "_gameEditor", gameEditor);
            Engine.RunEditorValidation(prefab);
            return prefab;
        }

        /// <summary>
        /// The colour register of eight bays (block colours 1 to 8) with the game's colour and
        /// config tools, built onto the bays by the Editor (their BuildForEditor) and saved hidden.
        /// </summary>
        private ColorToolsController OlderColorTools(Transform root, GameToolConfigOptions configOptions)
        {
            // Builds the tools container and, beside it, the register. The register's indicator
            // lives under the tools.
            var toolsObject = Ui("OlderColorTools", root);
            // The register sits beside the tools, awake before they are first shown.
            var registerObject = Ui("OlderRegister", root);
            // 480 units over a 1 by 8 grid gives 60 units per bay.
            registerObject.GetComponent<RectTransform>().sizeDelta = new Vector2(60f, 480f);
            var registerGrid = Add<GridInputReceiver>(registerObject, ("_outputSpanX", 1), ("_outputSpanY", 8), ("_gridTransform", registerObject.GetComponent<RectTransform>()));
            var indicator = Ui("OlderRegisterIndicator", toolsObject.transform);
            indicator.AddComponent<Image>();
            var register = registerObject.AddComponent<ColorRegister>();
            register.indicator = indicator.GetComponent<RectTransform>();
            // Eight bays, Bay0 to Bay7, under the register, one per grid row.
            for (int i = 0; i < 8; i++)
            {
                var bay = Ui("Bay" + i, registerObject.transform);
                Add<ColorRegisterBay>(bay, ("_image", bay.AddComponent<Image>()));
            }
            // The column picker and palette of the other editors, out of the game's way.
            var palette = Ui("OlderPalette", toolsObject.transform, active: false);
            // The palette object starts inactive and carries the column picker as well as the
            // palette controller added below.
            var columnPicker = Add<ColumnColorPicker>(palette, ("_gridSize", new GridSize(1, 8)), ("_cursorRect", palette.GetComponent<RectTransform>()));
            var tools = Add<ColorToolsController>(toolsObject, ("_pickerRect", Ui("OlderPicker", toolsObject.transform).GetComponent<RectTransform>()),
                ("_registerRect", registerObject.GetComponent<RectTransform>()), ("_registerIndicatorRect", indicator.GetComponent<RectTransform>()),
                ("_columnPicker", columnPicker), ("_paletteController", palette.AddComponent<ColumnPaletteController>()), ("register", register));
            // The colour tools are given their options through Add, while the config tools get
            // theirs by assignment. Both BuildForEditor calls come only after the options are set.
            tools.gameColorTools = Add<GameColorTools>(toolsObject, ("_configOptions", configOptions), ("_iconSize", new Vector2(40f, 40f)));
            tools.gameConfigTools = toolsObject.AddComponent<GameConfigToolController>();
            tools.gameConfigTools.options = configOptions;
            tools.gameColorTools.BuildForEditor();
            tools.gameConfigTools.BuildForEditor();
            return tools;
        }

        private static CanvasGroupFadeTweenComponent Fader(Transform parent, string name)
        {
            var go = Ui(name, parent);
            return Add<CanvasGroupFadeTweenComponent>(go, ("_targetCanvasGroup", go.AddComponent<CanvasGroup>()));
        }

        #endregion

        #region Parts

        /// <summary>
        /// The RectTransform is added at construction, making the object a UI element. SetParent
        /// with false keeps its local layout. A null parent leaves it at the scene root, and the
        /// active flag is applied after parenting.
        /// </summary>
        protected static GameObject Ui(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// A plain Transform object parented without keeping its world position.
        /// </summary>
        protected static GameObject Go(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// The Image is added before the Button so the button has a graphic on the same object.
        /// </summary>
        protected static Button Button(string name, Transform parent)
        {
            var go = Ui(name, parent);
            go.AddComponent<Image>();
            return go.AddComponent<Button>();
        }

        protected static TextMeshProUGUI Text(string name, Transform parent) => Ui(name, parent).AddComponent<TextMeshProUGUI>();

        /// <summary>
        /// Whole numbers only, so a 0 to 2 slider takes just 0, 1 or 2. The SliderSimple wraps it.
        /// </summary>
        protected static SliderSimple Slider(string name, Transform parent, float min, float max)
        {
            var go = Ui(name, parent);
            var slider = go.AddComponent<Slider>();
            slider.minValue = min;
            slider.maxValue = max;
            slider.wholeNumbers = true;
            return Add<SliderSimple>(go, ("_slider", slider));
        }

        /// <summary>
        /// A new 1 by 1 texture, with a rect covering all of it and the pivot at the bottom-left.
        /// </summary>
        protected static Sprite BlankSprite() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

        /// <summary>
        /// A straight line from (0, 0) to (1, 1).
        /// </summary>
        private static AnimationCurveVariable Curve()
        {
            var curve = ScriptableObject.CreateInstance<AnimationCurveVariable>();
            curve.Value = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            return curve;
        }

        private static ColorArray Colors()
        {
            var colors = ScriptableObject.CreateInstance<ColorArray>();
            colors.Value = new Color[11];
            return colors;
        }

        /// <summary>
        /// Three trigger types, each with one blank drawer icon and one blank tile icon.
        /// </summary>
        private static TriggerOptions Triggers()
        {
            var options = ScriptableObject.CreateInstance<TriggerOptions>();
            Engine.SetField(options, "_availableTriggers", new[]
            {
                new EditorTriggerOptions { type = TriggerData.TriggerType.KeyedDoor, drawerIcons = new[] { BlankSprite() }, tileIcons = new[] { BlankSprite() } },
                new EditorTriggerOptions { type = TriggerData.TriggerType.ChangeMusic, drawerIcons = new[] { BlankSprite() }, tileIcons = new[] { BlankSprite() } },
                new EditorTriggerOptions { type = TriggerData.TriggerType.WeatherFx, drawerIcons = new[] { BlankSprite() }, tileIcons = new[] { BlankSprite() } },
            });
            return options;
        }

        #endregion
    }
}
