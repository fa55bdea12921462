// The editor scene (EditorLayout) as its saved objects would hold it, built in code once the app has
// opened as a guest (the offline data service) and gone to the editors: the canvas with the tool
// containers, EditorMasterController with the builders' tool prefabs and the capture manager's
// prefab. Grid pointer events and button clicks are sent in Unity's order.
using System;
using System.Linq;
using System.Reflection;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.Capture.Bloxels2;
using PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding;
using PelvaNix.Bloxels.Capture.Bloxels2.Classification;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Editor2;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Bloxels.EditorTools.AdjustmentTools;
using PelvaNix.Bloxels.EditorTools.BackgroundTools;
using PelvaNix.Bloxels.EditorTools.CharacterTools;
using PelvaNix.Bloxels.EditorTools.ColorTools;
using PelvaNix.Bloxels.EditorTools.TimelineTools;
using PelvaNix.Bloxels.Library;
using PelvaNix.Tests.Start;
using PelvaNix.UI;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities.Variables;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static PelvaNix.Tests.SceneKit;
using TimelineFrameView = PelvaNix.Bloxels.EditorTools.TimelineTools.TimelineFrame;

namespace PelvaNix.Tests.Editors
{
    /// <summary>
    /// Builds the editor scene in code and hands it to the editor tests. The constructor must run
    /// in order: it saves a guest session, opens the app, waits for Home, moves to EditorLayout and
    /// resets the static copy buffers. It then fills the tool containers and the master's private
    /// fields by reflection, and only then activates the master, so its Awake finds every reference
    /// set. Tests create or open an asset through the master, reach the builders with Builder, find
    /// their tools with Tool and Button, and send input through Tap, Drag and Click.
    /// OpenOlderArtEditor builds the older pixel art editor on its own root, separate from the
    /// master.
    /// </summary>
    public abstract class EditorScene : GameInitFixture
    {
        /// <summary>
        /// Shared by every rendering surface, selector and visualizer built here. It is static, so
        /// one instance serves all tests of the class.
        /// </summary>
        static readonly Material ColorReplacement = new Material((Shader)null);

        /// <summary>
        /// Set once in the constructor. The builders are read from its private fields through
        /// Builder.
        /// </summary>
        protected readonly EditorMasterController Master;
        /// <summary>
        /// Filled by reflection in the constructor. Its rect transforms are the roots that Tool
        /// searches for each builder's tools.
        /// </summary>
        protected readonly ToolContainers Containers;

        protected EditorScene()
        {
            // The role and the session are both saved before Open, so the app starts with a guest
            // already in place.
            UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Guest);
            UserSessionPrefs.SerializeUserSession(User.CreateGuest("guest", UserSessionPrefs.GUEST_USERNAME, UserSessionPrefs.GUEST_EMAIL, null));
            Open();
            // RunUntilScene returns false if Home never loads, which fails the fixture before any
            // editor work is done.
            Assert.True(RunUntilScene(SceneName.Home));
            BloxelsSceneManager.Instance.GoTo(SceneName.EditorLayout);
            Assert.True(RunUntilScene(SceneName.EditorLayout));

            // The copy buffers are static: a fresh start has none.
            EditorMasterController.FrameCopyBuffer = null;
            EditorMasterController.BackgroundCopyBuffer = null;

            // The painting tools sit in the primary body and footer, the character lab's in the
            // secondary ones, which the builder shows one at a time.
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(GraphicRaycaster));
            // Kept as one object reference so that every reflective write below lands on the same
            // instance, even if ToolContainers is a value type. It is cast back only after all its
            // fields are set.
            object containers = new ToolContainers();
            Engine.SetField(containers, "_canvasRoot", canvas.transform);
            // Each group's parent is a field that an earlier step has already set: the canvas root
            // first, then the bodies and footers. The loop reads the parent before it creates the
            // children, so putting a group before its parent's group would read a null transform.
            var groups = new (string parent, string[] fields)[]
            {
                ("_canvasRoot", new[] { "_modeContainer", "_primaryBody", "_secondaryBody", "_primaryFooter", "_secondaryFooter", "_gameBuilderContainer" }),
                ("_primaryBody", new[] { "_titleContainer", "_paintBoardContainer", "_leftSideContainer", "_rightSideContainer" }),
                ("_primaryFooter", new[] { "_previewContainer", "_timelineContainer", "_testButtonContainer" }),
                ("_secondaryBody", new[] { "_labTitleContainer", "_labOptionsPanelContainer", "_labStageContainer" }),
                ("_secondaryFooter", new[] { "_labBackButtonContainer", "_labTestButtonContainer" }),
            };
            foreach (var (parent, fields) in groups)
            {
                // For a misspelled parent name GetField returns null, and the GetValue call then
                // throws instead of skipping the group.
                var parentTransform = (Transform)typeof(ToolContainers).GetField(parent, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(containers);
                // Each container is a child object of its parent, named after the field it fills.
                foreach (string field in fields) Engine.SetField(containers, field, Ui(parentTransform, field).transform);
            }
            Containers = (ToolContainers)containers;

            var scrollingBackground = new EditorModeScrollingBackground();
            var sprites = new EditorModeScrollingBackground.EditorModeSpriteDictionary();
            // One 1x1 placeholder sprite per editor mode, so the splash lookup has an entry for
            // every mode. The editor lookup below is left empty.
            foreach (EditorState.Mode mode in Enum.GetValues(typeof(EditorState.Mode))) sprites[mode] = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            Engine.SetField(scrollingBackground, "_splashSpriteLookup", sprites);
            Engine.SetField(scrollingBackground, "_editorSpriteLookup", new EditorModeScrollingBackground.EditorModeSpriteDictionary());
            var scroller = new GameObject("ScrollingBackground");
            Engine.SetField(scrollingBackground, "_container", scroller);
            Engine.SetField(scrollingBackground, "_displayRenderer", scroller.AddComponent<SpriteRenderer>());

            var masterObject = new GameObject("EditorMasterController");
            // Unity runs no Awake on an inactive object, so the component is added and wired while
            // the object is off. Activating it further down wakes it with every field in place.
            masterObject.SetActive(false);
            Master = masterObject.AddComponent<EditorMasterController>();
            // Its Start (Initialize) builds the library overlay, menus and mode buttons, which no job
            // here uses: the component is saved disabled, and of Initialize only the parts that the
            // builders' create and open handlers rely on run below.
            Master.enabled = false;
            Engine.SetField(Master, "_toolContainers", Containers);
            Engine.SetField(Master, "_prefabs", Prefabs());
            Engine.SetField(Master, "_scrollingBackground", scrollingBackground);
            // The frame buffer holds 13 * 13 = 169 bytes, and the background buffer 169 * 169 =
            // 28561.
            Engine.SetField(Master, "_frameTextureBuffer", Buffer(169));
            Engine.SetField(Master, "_backgroundTextureBuffer", Buffer(169 * 169));
            masterObject.SetActive(true);
            // Initialize is called on the EditorModeLibrary property right after the library is
            // instantiated into the mode container. It therefore needs the instance that
            // InstantiateEditorModeLibrary has just stored there.
            Master.InstantiateEditorModeLibrary(ModeLibraryPrefab(), Containers.ModeContainer);
            Master.EditorModeLibrary.Initialize(Master);
            Master.BuildClearableContainerList();
        }

        /// <summary>
        /// Sets each named private field in turn and returns the same component, so a component can
        /// be built and wired in one expression.
        /// </summary>
        static T Fields<T>(T component, params (string field, object value)[] fields)
        {
            foreach (var (field, value) in fields) Engine.SetField(component, field, value);
            return component;
        }

        /// <summary>
        /// A new ByteArray asset whose Value is a zero-filled array of the given length. Each
        /// caller gets its own, so no two components share a buffer.
        /// </summary>
        static ByteArray Buffer(int length)
        {
            var buffer = ScriptableObject.CreateInstance<ByteArray>();
            buffer.Value = new byte[length];
            return buffer;
        }

        /// <summary>Creates a new asset of the mode as the mode library's create button does, and returns its builder.</summary>
        protected T Create<T>(EditorState.Mode mode, string builderField)
        {
            // The builder may appear only in a later frame, so RunUntil steps until the named
            // field is non-null, and the assertion fails the test if it never is. For example,
            // Create<DecorationEditorController>(Art, "_decorationEditor") returns the decoration
            // builder.
            Master.OnCreate(mode);
            Assert.True(RunUntil(() => Builder<T>(builderField) != null));
            return Builder<T>(builderField);
        }

        /// <summary>Opens a background as the library's open handler does.</summary>
        protected BackgroundEditorController Open(Background background)
        {
            // The metadata ties the background to the id of the active user.
            Master.OnAssetDetailsPanelOpenPressed(new BackgroundMetaData(UserSessionPrefs.ActiveUser._id, background));
            // The stamps palette fills its slots at the end of the frame.
            Engine.Step(1);
            // The field is read without waiting, so the result is whatever the open handler has
            // stored by the end of that single step.
            return Builder<BackgroundEditorController>("_backgroundEditor");
        }

        /// <summary>
        /// Reads a private field of the master by name. A builder that is not built yet comes back
        /// as null, and a wrong name makes GetField return null, so GetValue throws.
        /// </summary>
        protected T Builder<T>(string field) => (T)typeof(EditorMasterController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Master);

        protected static T Tool<T>(RectTransform container, string name = null) where T : Component
        {
            // Inactive children are searched too, in GetComponentsInChildren order. The first T
            // whose object has the given name is returned, or the first T of any name when name is
            // null.
            foreach (T tool in container.GetComponentsInChildren<T>(true))
                if (name == null || tool.name == name) return tool;
            throw new InvalidOperationException($"No {typeof(T).Name} {name} under {container.name}");
        }

        // ---- What the tests read and press ----

        /// <summary>Where cell (x, y) of a 13x13 frame is kept: row by row from the bottom.</summary>
        protected static int At(int x, int y) => y * 13 + x;

        /// <summary>The register's grid reads its rows top down: bay i is column i % 3 of row i / 3.</summary>
        protected void PickBay(int bay) => Tap(Tool<Register>(Containers.RightSideContainer).GetComponentInChildren<GridInputReceiver>(), bay % 3, 2 - bay / 3);

        /// <summary>
        /// The adjustment buttons are named after their AdjustmentActionButton.Type values, so a
        /// name such as "Delete" or "Undo" must match an enum name exactly, or Tool throws.
        /// </summary>
        protected UIInteractable Button(string name) => Tool<UIInteractable>(Containers.LeftSideContainer, name);

        /// <summary>
        /// Lists the indices from 0 to 168 whose byte is not 0, in ascending order, so an empty
        /// frame gives an empty array.
        /// </summary>
        protected static int[] Painted(Frame frame) => Array.FindAll(Enumerable.Range(0, 169).ToArray(), i => frame.blockColors[i] != 0);

        /// <summary>A background's blocks through its palette, which starts as the block colours themselves.</summary>
        protected static byte[] Blocks(Background background)
        {
            // The array is sized from the background's own width and height, and GetRawTextureData
            // fills it in place.
            var blocks = new byte[background.Width * background.Height];
            background.GetRawTextureData(blocks);
            return blocks;
        }

        // ---- Input, in Unity's event order ----

        protected static PointerEventData At(GridInputReceiver grid, int x, int y)
        {
            var corners = new Vector3[4];
            // Corners come back as bottom left, top left, top right and bottom right, so
            // corners[2] - corners[0] is the grid's world width and height.
            grid.GridTransform.GetWorldCorners(corners);
            Vector3 size = corners[2] - corners[0];
            // Aims at the centre of cell (x, y), counted from the bottom left, with each cell size
            // / Width wide. On a 130-wide grid with a Width of 13, x = 3 lands 3.5 * 10 = 35 units
            // from the left edge.
            return new PointerEventData(null) { position = new Vector2(corners[0].x + (x + 0.5f) * size.x / grid.Width, corners[0].y + (y + 0.5f) * size.y / grid.Height) };
        }

        protected static void Tap(GridInputReceiver grid, int x, int y)
        {
            PointerEventData pointer = At(grid, x, y);
            // Down, up, then click is the order Unity uses for a press without movement, and all
            // three events carry the same pointer.
            grid.OnPointerDown(pointer);
            grid.OnPointerUp(pointer);
            grid.OnPointerClick(pointer);
        }

        /// <summary>Pressed on the first cell, dragged over the others, released on the last.</summary>
        protected static void Drag(GridInputReceiver grid, params (int x, int y)[] cells)
        {
            // Needs at least two cells, because cells[1] is read for the drag start; a single cell
            // throws IndexOutOfRangeException.
            grid.OnPointerDown(At(grid, cells[0].x, cells[0].y));
            grid.OnBeginDrag(At(grid, cells[1].x, cells[1].y));
            // The second cell gets both the begin event and its own drag event, so every cell
            // after the first is dragged over, the last one included.
            for (int i = 1; i < cells.Length; i++) grid.OnDrag(At(grid, cells[i].x, cells[i].y));
            PointerEventData release = At(grid, cells[cells.Length - 1].x, cells[cells.Length - 1].y);
            // The pointer goes up before the drag ends, matching the order in which Unity reports
            // a release.
            grid.OnPointerUp(release);
            grid.OnEndDrag(release);
        }

        protected static void Click(Component button)
        {
            // Qualified because the Tap methods of this class hide the one imported with using
            // static.
            SceneKit.Tap(button);
        }

        // ---- The older pixel art editor ----

        /// <summary>
        /// The older art editor's panels as its scene held them (paint board of tiles, tool buttons,
        /// colour register and pickers, animation timeline, title editor), inactive until the
        /// decoration is opened in the editor state (as its splash panel does), then shown.
        /// </summary>
        protected static PixelEditorPaintBoard OpenOlderArtEditor(DecorationMetaData meta)
        {
            var root = new GameObject("DecorationEditor", typeof(RectTransform), typeof(Canvas));
            // Inactive from the start, so nothing under the root wakes until every reference is
            // set and the decoration has been opened.
            root.SetActive(false);

            var colorObject = Ui(root.transform, "ColorTools");
            var register = Ui(colorObject.transform, "Register");
            // The 30 by 240 area is read as one column of eight cells, one for each bay made
            // below.
            var registerGrid = Grid(register, 30, 240);
            Engine.SetField(registerGrid, "_outputSpanX", 1);
            Engine.SetField(registerGrid, "_outputSpanY", 8);
            for (int i = 0; i < 8; i++)
            {
                var bay = Ui(register.transform, "Bay " + i, typeof(Image));
                Add<ColorRegisterBay>(bay, ("_image", bay.GetComponent<Image>()));
            }
            Add<ColorRegister>(register, ("indicator", Ui(register.transform, "Indicator", typeof(Image)).transform));
            var column = Ui(colorObject.transform, "Column", typeof(RawImage));
            Grid(column, 30, 240);
            // The column picker gets the same eight rows as the register, on an area of the same
            // size.
            var columnPicker = Add<ColumnColorPicker>(column, ("_gridSize", new GridSize(1, 8)), ("_cursorRect", Ui(column.transform, "Cursor").transform));
            var wheel = Ui(colorObject.transform, "Wheel", typeof(Image));
            wheel.AddComponent<InputReceiver>();
            // One slice for each hue that ColorUtilities.HUE_COUNT gives.
            var slices = new ColorSlice[ColorUtilities.HUE_COUNT];
            for (int i = 0; i < slices.Length; i++) slices[i] = Ui(wheel.transform, "Slice " + i, typeof(Image), typeof(Shadow)).AddComponent<ColorSlice>();
            var circularPicker = Add<CircularColorPicker>(wheel, ("_slices", slices));
            var palette = Add<ColumnPaletteController>(Ui(colorObject.transform, "Palette"), ("_columnPicker", columnPicker), ("_circularPicker", circularPicker));
            // The controller wakes after the register and pickers it starts from. Its Awake switches
            // the game builder's colour and config tools off.
            var controllerObject = Ui(colorObject.transform, "Controller", typeof(ColorToolsController));
            var gameColorTools = controllerObject.AddComponent<GameColorTools>();
            var gameConfigTools = controllerObject.AddComponent<GameConfigToolController>();
            // Both game builder tools are disabled as soon as they are added, before anything
            // under the inactive root has woken.
            gameColorTools.enabled = gameConfigTools.enabled = false;
            var colorTools = Fields(controllerObject.GetComponent<ColorToolsController>(), ("_pickerRect", Ui(colorObject.transform, "Picker").transform),
                ("_registerRect", register.transform), ("_registerIndicatorRect", Ui(colorObject.transform, "RegisterIndicator").transform),
                ("_columnPicker", columnPicker), ("_paletteController", palette), ("register", register.GetComponent<ColorRegister>()),
                ("gameColorTools", gameColorTools), ("gameConfigTools", gameConfigTools));

            var toolsObject = Ui(root.transform, "Tools");
            var types = new[] { AdjustmentTool.Type.Undo, AdjustmentTool.Type.Redo, AdjustmentTool.Type.Copy, AdjustmentTool.Type.Paste, AdjustmentTool.Type.NudgeUp,
                AdjustmentTool.Type.NudgeRight, AdjustmentTool.Type.NudgeDown, AdjustmentTool.Type.NudgeLeft, AdjustmentTool.Type.FlipX, AdjustmentTool.Type.FlipY };
            // Ten tools, one per listed type, each set to single use per click. Every tool object
            // is named after its type.
            var tools = Array.ConvertAll(types, type => Add<AdjustmentTool>(Ui(toolsObject.transform, type.ToString(), typeof(Image)), ("type", type),
                ("_interactionType", AdjustmentTool.InteractionType.ClickSingleUse)));
            foreach (var tool in tools) Engine.SetField(tool, "_iconImage", tool.GetComponent<Image>());
            var toolsController = Add<AdjustmentToolsController>(toolsObject, ("_tools", tools), ("_colorTools", colorTools));

            var tile = Prefab("PixelEditorTile");
            Add<PixelEditorTile>(tile, ("_image", Ui<Image>(tile.transform, "Image")));
            var boardObject = Ui(root.transform, "PaintBoard");
            var boardGrid = Grid(Ui(boardObject.transform, "Grid"), 130, 130);
            // A 130 by 130 grid read as 13 by 13 cells, so each cell is 10 units, matching the
            // board's 13x13 size.
            Engine.SetField(boardGrid, "_outputSpanX", 13);
            Engine.SetField(boardGrid, "_outputSpanY", 13);
            var board = Add<PixelEditorPaintBoard>(boardObject, ("tilePrefab", tile), ("_size", new GridSize(13, 13)), ("tileOutput", Ui(boardObject.transform, "Tiles")),
                ("uiTextCopied", Ui<Text>(boardObject.transform, "Copied")), ("uiTextPasted", Ui<Text>(boardObject.transform, "Pasted")),
                ("_toolsController", toolsController), ("_colorTools", colorTools), ("_inputReceiver", boardGrid),
                ("uiPaintBoardToolsContainer", Ui(boardObject.transform, "BoardTools")));
            foreach (string side in new[] { "Top", "Right", "Bottom", "Left" }) Engine.SetField(board, "boundary" + side, Ui<UILineRenderer>(boardObject.transform, side));

            var frame = Prefab("TimelineFrame");
            // This TimelineFrame is the older editor's frame component. The newer builders' frame
            // is reached through the TimelineFrameView alias.
            Add<TimelineFrame>(frame, ("_uiRawImage", Ui<RawImage>(frame.transform, "Image")), ("uiButtonDelete", Ui<UIButton>(frame.transform, "Delete")),
                ("uiButtonAddBefore", Ui<UIButton>(frame.transform, "AddBefore")), ("uiButtonAddAfter", Ui<UIButton>(frame.transform, "AddAfter")),
                ("uiImageOutline", Ui<Image>(frame.transform, "Outline")));
            var timelineObject = Ui(root.transform, "Timeline");
            var visualizer = Ui<RawImage>(timelineObject.transform, "Visualizer");
            visualizer.material = ColorReplacement;
            var slider = Ui<Slider>(timelineObject.transform, "FrameRate");
            // The timeline and its visualizer each get their own 169-byte buffer, and the
            // visualizer draws through the shared material.
            var timeline = Add<AnimationTimeline>(timelineObject, ("_paintBoard", board), ("_byteBuffer", Buffer(169)),
                ("_decorationVisualizer", Add<DecorationVisualizer>(visualizer.gameObject, ("_pixelDataBuffer", Buffer(169)))), ("_timelineFramePrefab", frame),
                ("_uiFrameRate", Add<UIFrameRateSlider>(slider.gameObject, ("_slider", slider), ("_fpsText", Ui<TextMeshProUGUI>(slider.transform, "Fps")))),
                ("_framesContainer", Ui(timelineObject.transform, "Frames", typeof(GridLayoutGroup)).transform), ("_scrollRect", Ui<ScrollRect>(timelineObject.transform, "Scroll")),
                ("_editorToolsController", toolsController));

            var metaObject = Ui(root.transform, "Title");
            var metaEditor = Add<UIEditMetaController>(metaObject, ("_titleTextField", Ui<TextMeshProUGUI>(metaObject.transform, "Text")),
                ("_inputField", Ui<TMP_InputField>(metaObject.transform, "Input")), ("_button", metaObject.AddComponent<UIInteractable>()));
            // Last to wake: the notifier listens to the timeline before the editor loads the decoration into it.
            var editor = Ui(root.transform, "Editor");
            Add<EditorToolNotifier>(editor, ("_colorRegister", register.GetComponent<ColorRegister>()), ("_paintBoard", board), ("_animationTimeline", timeline));
            Add<DecorationEditor>(editor, ("_animationTimeline", timeline), ("_paintBoard", board), ("_metaEditor", metaEditor));
            // Editor validation runs over the whole built hierarchy while it is still inactive, as
            // saving it in the Editor would.
            Engine.RunEditorValidation(root);

            // The decoration is opened in the editor state while every panel is still asleep, and
            // activating the root next wakes them all.
            EditorState.Instance.OpenEditorForAsset(meta);
            root.SetActive(true);
            return board;
        }

        // ---- The builders' prefabs, as EditorToolPrefabs holds them ----

        static object Prefabs()
        {
            // Held as object for the reflective writes, and stored that way into the master's
            // _prefabs field.
            object prefabs = new EditorToolPrefabs();
            Engine.SetField(prefabs, "_decorationTitle", TitlePrefab());
            // The decoration and character boards are 13 cells a side, and the background board is
            // 169.
            Engine.SetField(prefabs, "_decorationPaintBoard", PaintBoardPrefab(13));
            // Only the background register gets the pencil and bucket options.
            Engine.SetField(prefabs, "_decorationColorRegister", RegisterPrefab(false));
            Engine.SetField(prefabs, "_decorationColorPaletteGroup", PaletteGroupPrefab());
            Engine.SetField(prefabs, "_decorationAdjustmentTools", AdjustmentToolsPrefab());
            Engine.SetField(prefabs, "_decorationTimeline", TimelinePrefab(false));
            Engine.SetField(prefabs, "_decorationFpsTools", FpsToolsPrefab());
            Engine.SetField(prefabs, "_captureManager", CaptureManagerPrefab());
            Engine.SetField(prefabs, "_characterTitle", TitlePrefab());
            Engine.SetField(prefabs, "_characterPaintBoard", PaintBoardPrefab(13));
            Engine.SetField(prefabs, "_characterColorRegister", RegisterPrefab(false));
            Engine.SetField(prefabs, "_characterColorPaletteGroup", PaletteGroupPrefab());
            Engine.SetField(prefabs, "_characterAdjustmentTools", AdjustmentToolsPrefab());
            // Only the character timeline gets the strip of states.
            Engine.SetField(prefabs, "_characterTimeline", TimelinePrefab(true));
            Engine.SetField(prefabs, "_characterFpsTools", FpsToolsPrefab());
            Engine.SetField(prefabs, "_testButton", ButtonPrefab<EditorTestButton>("TestButton"));
            Engine.SetField(prefabs, "_characterLabButton", ButtonPrefab<CharacterLabActivateButton>("LabButton"));
            Engine.SetField(prefabs, "_characterLabTestButton", ButtonPrefab<CharacterLabTestButton>("LabTestButton"));
            // The lab's back button and its stage are both built as a preview prefab, each with
            // its own component type.
            Engine.SetField(prefabs, "_characterLabBackButton", LabPreviewPrefab<CharacterEditorActivateButton>("LabBackButton"));
            Engine.SetField(prefabs, "_characterLabStage", LabPreviewPrefab<CharacterLabStage>("LabStage"));
            Engine.SetField(prefabs, "_characterLabOptionsPanel", LabOptionsPanelPrefab());
            Engine.SetField(prefabs, "_backgroundTitle", TitlePrefab());
            Engine.SetField(prefabs, "_backgroundPaintBoard", PaintBoardPrefab(169));
            Engine.SetField(prefabs, "_backgroundColorRegister", RegisterPrefab(true));
            Engine.SetField(prefabs, "_backgroundColorPaletteGroup", PaletteGroupPrefab());
            Engine.SetField(prefabs, "_backgroundAdjustmentTools", AdjustmentToolsPrefab());
            Engine.SetField(prefabs, "_brushSizeTool", BrushSizePrefab());
            Engine.SetField(prefabs, "_snapToGridToggle", SnapToGridPrefab());
            Engine.SetField(prefabs, "_zoomToggle", ZoomPrefab());
            Engine.SetField(prefabs, "_stampsPalette", StampsPalettePrefab());
            // Test play (the runtime's GameplayController) is no job here: a blank placeholder.
            Engine.SetField(prefabs, "_gameplay", Prefab("Gameplay"));
            return prefabs;
        }

        static GameObject Ui(Transform parent, string name, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps the new object's local layout as made, without adjusting it to
            // hold a world position under the parent.
            go.transform.SetParent(parent, false);
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }

        static T Ui<T>(Transform parent, string name) where T : Component => Ui(parent, name, typeof(T)).GetComponent<T>();

        /// <summary>
        /// The prefab object from Engine.CreatePrefab is given a RectTransform so it can sit in the
        /// UI containers.
        /// </summary>
        static GameObject Prefab(string name) => Engine.CreatePrefab(name).AddComponent<RectTransform>().gameObject;

        /// <summary>Its OnValidate, run as the Editor saves the prefab, leaves the receivers' hold and long-press timers off.</summary>
        static GameObject Saved(GameObject prefab)
        {
            Engine.RunEditorValidation(prefab);
            return prefab;
        }

        static GridInputReceiver Grid(GameObject go, float width, float height)
        {
            ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
            return Add<GridInputReceiver>(go, ("_gridTransform", go.transform));
        }

        static GameObject ModeLibraryPrefab()
        {
            var prefab = Prefab("EditorModeLibrary");
            Add<EditorModeLibrary>(prefab, ("_selfRect", prefab.transform),
                ("_createButton", Ui<UIInteractable>(prefab.transform, "Create")), ("_viewAllAssetsButton", Ui<UIInteractable>(prefab.transform, "ViewAll")));
            return prefab;
        }

        static GameObject TitlePrefab()
        {
            var prefab = Prefab("Title");
            Add<EditorTitle>(prefab, ("_inputField", Ui<InputField>(prefab.transform, "Title")), ("_shareButton", Ui<Button>(prefab.transform, "Share")));
            return prefab;
        }

        static GameObject PaintBoardPrefab(int size)
        {
            var prefab = Prefab("PaintBoard");
            // Ten units per cell, so 130 by 130 for a 13-cell board and 1690 by 1690 for a
            // 169-cell one.
            var grid = Grid(prefab, 10 * size, 10 * size);
            var surface = Add<ColorRenderingSurface>(prefab, ("_uiRenderer", Ui<RawImage>(prefab.transform, "Drawing")), ("_colorReplacementMaterial", ColorReplacement));
            var flash = Prefab("PaintboardFlash");
            Add<PaintboardFlash>(flash, ("_fill", flash.AddComponent<Image>()));
            Add<PaintBoard>(prefab, ("_boardSize", new GridSize(size, size)), ("_inputReceiver", grid), ("_drawingRenderer", surface),
                ("_gridLines", Ui(prefab.transform, "GridLines")), ("_flashPrefab", flash));
            return Saved(prefab);
        }

        /// <summary>
        /// A 3x3 register: bays 0 to 7 hold block colours 1 to 8 (bay i shows palette entry i + 1, as
        /// Register.UpdateRegister reads it), bay 8 the eraser.
        /// </summary>
        static GameObject RegisterPrefab(bool withPaintOptions)
        {
            var prefab = Prefab("Register");
            var grid = Grid(Ui(prefab.transform, "Grid"), 90, 90);
            var bays = new RegisterBay[9];
            for (int i = 0; i < 9; i++)
            {
                var bay = Ui(grid.transform, "Bay " + i);
                // Bay i holds block colour i + 1, and bay 8 is the eraser with colour 0. So
                // PickBay(1) selects colour 2 and PickBay(8) erases.
                bays[i] = Add<RegisterBay>(bay, ("_image", bay.AddComponent<Image>()), ("_isEraser", i == 8), ("_blockColor", (BlockColor)(i == 8 ? 0 : i + 1)));
            }
            if (withPaintOptions)
            {
                // Pencil first, then bucket, and each option object is named after its mode.
                var options = Array.ConvertAll(new[] { PaintOption.Mode.Pencil, PaintOption.Mode.Bucket }, mode =>
                {
                    var option = Ui(prefab.transform, mode.ToString(), typeof(Image));
                    return Add<PaintOption>(option, ("_button", option.GetComponent<Image>()), ("_icon", Ui<Image>(option.transform, "Icon")),
                        ("_interactable", option.AddComponent<UIInteractable>()), ("_paintMode", mode));
                });
                Add<PaintOptionToggle>(Ui(prefab.transform, "PaintOptions"), ("_paintOptions", options));
            }
            Add<Register>(prefab, ("_inputReceiver", grid), ("_indicator", Ui(prefab.transform, "Indicator").transform),
                ("_indicatorEditGraphic", Ui(prefab.transform, "IndicatorEdit").transform), ("_registerChoices", bays));
            return Saved(prefab);
        }

        static GameObject PaletteGroupPrefab()
        {
            var prefab = Prefab("ColorPaletteGroup");
            prefab.AddComponent<ColorPaletteGroup>();
            // Both bars are built by Selector, each on its own object under the group.
            Selector<BrightnessSelector>(prefab.transform, "Brightness");
            Selector<HueSelector>(prefab.transform, "Hue");
            return Saved(prefab);
        }

        static void Selector<T>(Transform parent, string name) where T : Component
        {
            // Each bar's grid and its picture are both 160 by 20.
            var grid = Grid(Ui(parent, name), 160, 20);
            var renderer = Ui<RawImage>(grid.transform, "Renderer");
            ((RectTransform)renderer.transform).sizeDelta = new Vector2(160, 20);
            // What the press magnifies is the bar's picture, not the grid that reads the pointer.
            Add<T>(grid.gameObject, ("_rect", renderer.transform), ("_inputReceiver", grid), ("_renderer", renderer),
                ("_colorReplacementMaterial", ColorReplacement), ("_indicator", Ui(grid.transform, "Indicator").transform));
        }

        /// <summary>One button a type, named after it.</summary>
        static GameObject AdjustmentToolsPrefab()
        {
            var prefab = Prefab("AdjustmentTools");
            // Every value of the enum gets a button, so the list follows the enum with no change
            // here.
            var types = (AdjustmentActionButton.Type[])Enum.GetValues(typeof(AdjustmentActionButton.Type));
            var buttons = Array.ConvertAll(types, type =>
            {
                var button = Ui(prefab.transform, type.ToString());
                return Add<AdjustmentActionButton>(button, ("_interactable", button.AddComponent<UIInteractable>()), ("_type", type));
            });
            Add<AdjustmentToolController>(prefab, ("_buttons", buttons));
            return prefab;
        }

        static GameObject TimelinePrefab(bool withStates)
        {
            var prefab = Prefab("Timeline");
            var tab = Ui(prefab.transform, "AnimationTab");
            // The tab shows its state through a display that starts disabled, with an empty
            // backing object beside it.
            Add<AnimationTab>(tab, ("_stateRenderer", DecorationDisplay(tab.transform)), ("_containerImage", tab.AddComponent<Image>()), ("_emptyBacking", Ui(tab.transform, "Empty")));
            if (withStates)
            {
                var states = Ui(prefab.transform, "States");
                // The states container is both the object that holds the controller and the parent
                // of the state objects.
                Add<CharacterStateController>(states, ("_stateContainer", states.transform), ("_characterStatePrefab", CharacterStatePrefab()));
            }
            Add<Timeline>(prefab, ("_framePrefab", TimelineFramePrefab()), ("_framePool", Ui<UIObjectPool>(prefab.transform, "Pool")),
                ("_dormantFramesContainer", Ui(prefab.transform, "Dormant").transform), ("_activeFramesContainer", Ui(prefab.transform, "Active").transform),
                ("_activeTabsContainer", Ui(prefab.transform, "Tabs").transform), ("_animationTab", tab.GetComponent<AnimationTab>()));
            return prefab;
        }

        /// <summary>Reset, run as the component is added in the Editor, saves it disabled until it is given a decoration.</summary>
        static PelvaNix.Bloxels.UIDecorationDisplay DecorationDisplay(Transform parent)
        {
            var display = Ui(parent, "Display", typeof(Image)).AddComponent<PelvaNix.Bloxels.UIDecorationDisplay>();
            // Each display gets its own 169-byte buffer.
            Engine.SetField(display, "_pixelDataBuffer", Buffer(169));
            display.enabled = false;
            return display;
        }

        static GameObject TimelineFramePrefab()
        {
            var prefab = Prefab("TimelineFrame");
            var plus = Ui(prefab.transform, "Plus");
            var left = Ui(plus.transform, "Left");
            var right = Ui(plus.transform, "Right");
            // The plus group holds the left and right add buttons, each with its own interactable
            // and image.
            Add<TimelineFrameView>(prefab, ("_interactable", prefab.AddComponent<UIInteractable>()), ("_layout", prefab.AddComponent<LayoutElement>()),
                ("_interactiveObjectGroup", plus), ("_leftPlusButton", left.AddComponent<UIInteractable>()), ("_rightPlusButton", right.AddComponent<UIInteractable>()),
                ("_leftAddButtonImage", left.AddComponent<Image>()), ("_rightAddButtonImage", right.AddComponent<Image>()),
                ("_renderer", Ui<Image>(prefab.transform, "Renderer")), ("_border", Ui<Image>(prefab.transform, "Border")), ("_frameOutline", Ui<Image>(prefab.transform, "Outline")),
                ("_numberBox", Ui<Image>(prefab.transform, "NumberBox")), ("_numberBoxBorder", Ui(prefab.transform, "NumberBoxBorder")),
                ("_numberText", Ui<TextMeshProUGUI>(prefab.transform, "Number")));
            return prefab;
        }

        static GameObject CharacterStatePrefab()
        {
            var prefab = Prefab("CharacterState");
            // One helper object for each of idle, walk, jump and fall, beside the disabled state
            // display.
            Add<CharacterState>(prefab, ("_stateRenderer", DecorationDisplay(prefab.transform)), ("_containerImage", prefab.AddComponent<Image>()),
                ("_emptyBacking", Ui(prefab.transform, "Empty")), ("_interactable", prefab.AddComponent<UIInteractable>()),
                ("_label", Ui<TextMeshProUGUI>(prefab.transform, "Label")), ("_idleHelper", Ui(prefab.transform, "Idle")),
                ("_walkHelper", Ui(prefab.transform, "Walk")), ("_jumpHelper", Ui(prefab.transform, "Jump")), ("_fallHelper", Ui(prefab.transform, "Fall")));
            return prefab;
        }

        static GameObject ButtonPrefab<T>(string name) where T : Component
        {
            var prefab = Prefab(name);
            // T is given only an interactable on the prefab's own object.
            Add<T>(prefab, ("_interactable", prefab.AddComponent<UIInteractable>()));
            return prefab;
        }

        /// <summary>The lab's animated preview of the character, on its stage and on the button back to the editor.</summary>
        static GameObject LabPreviewPrefab<T>(string name) where T : Component
        {
            var prefab = Prefab(name);
            var decoration = Ui(prefab.transform, "Decoration", typeof(Image)).AddComponent<UIDecoration>();
            Engine.SetField(decoration, "_pixelDataBuffer", Buffer(169));
            decoration.enabled = false;
            var animator = Ui(prefab.transform, "Animator", typeof(Image)).AddComponent<UISimpleSpriteAnimator>();
            var preview = Add<T>(prefab, ("_decorationRenderer", decoration), ("_animator", animator));
            // Only the back button gets an interactable; the stage has none.
            if (preview is CharacterEditorActivateButton) Engine.SetField(preview, "_interactable", prefab.AddComponent<UIInteractable>());
            return prefab;
        }

        /// <summary>
        /// Speed and size sliders over their enums' values, health from 0 to 10 (the panel keeps it
        /// within 1 to 9), and a radio group of buttons for each choice.
        /// </summary>
        static GameObject LabOptionsPanelPrefab()
        {
            var prefab = Prefab("LabOptions");
            SliderSimple Slider(string name, float max)
            {
                var slider = Ui<Slider>(prefab.transform, name);
                slider.wholeNumbers = true;
                // Whole-number sliders from 0 to max, so speed and size take 0, 1 or 2, and health
                // takes 0 to 10.
                slider.maxValue = max;
                return Add<SliderSimple>(slider.gameObject, ("_slider", slider));
            }
            RadioButtonController Radio(string name, int count)
            {
                var group = Ui(prefab.transform, name);
                // Creates count buttons named after the group plus an index, each with its own
                // graphic and icon.
                for (int i = 0; i < count; i++)
                {
                    var button = Ui(group.transform, name + " " + i, typeof(Image));
                    Add<CharacterLabRadioButton>(button, ("_buttonGraphic", button.GetComponent<Image>()), ("_iconGraphic", Ui<Image>(button.transform, "Icon")));
                }
                return group.AddComponent<RadioButtonController>();
            }
            // Attack style has two choices and every other radio group has three.
            Add<CharacterLabOptionsPanel>(prefab, ("_speed", Slider("Speed", 2)), ("_size", Slider("Size", 2)), ("_health", Slider("Health", 10)),
                ("_deathFX", Radio("DeathFX", 3)), ("_jumpPower", Radio("JumpPower", 3)), ("_jumpFX", Radio("JumpFX", 3)), ("_flyFX", Radio("FlyFX", 3)),
                ("_attackStyle", Radio("AttackStyle", 2)), ("_attackFX", Radio("AttackFX", 3)),
                ("_speedAnimationContainers", new[] { Ui(prefab.transform, "Speed1"), Ui(prefab.transform, "Speed2"), Ui(prefab.transform, "Speed3") }),
                ("_sizeIcons", new Sprite[3]), ("_sizeIconDisplay", Ui<Image>(prefab.transform, "SizeIcon")), ("_jumpAndFlyFXContainer", Ui(prefab.transform, "JumpAndFlyFX")));
            return prefab;
        }

        /// <summary>Brushes of radius 0, 1 and 2, named by it.</summary>
        static GameObject BrushSizePrefab()
        {
            var prefab = Prefab("BrushSize");
            var sizes = Array.ConvertAll(new[] { 0, 1, 2 }, size =>
            {
                var option = Ui(prefab.transform, "Brush " + size, typeof(Image));
                // Each option object is named "Brush " followed by its radius.
                return Add<BrushSize>(option, ("_button", option.GetComponent<Image>()), ("_icon", Ui<Image>(option.transform, "Icon")),
                    ("_interactable", option.AddComponent<UIInteractable>()), ("_brushSize", size));
            });
            Add<BrushSizeSelector>(prefab, ("_brushSizeIndicator", Ui<Image>(prefab.transform, "Indicator")), ("_brushSizeOptions", sizes));
            return prefab;
        }

        static GameObject SnapToGridPrefab()
        {
            var prefab = Prefab("SnapToGrid");
            var slide = Ui(prefab.transform, "Slide");
            // The "Snap" hit area is the left one and "Unsnap" the right one, and the notch sits
            // on the slide.
            Add<SnapToGridToggle>(prefab, ("_leftHitArea", Ui<UIInteractable>(prefab.transform, "Snap")), ("_rightHitArea", Ui<UIInteractable>(prefab.transform, "Unsnap")),
                ("_slide", slide.transform), ("_notch", Ui(slide.transform, "Notch").transform));
            return prefab;
        }

        static GameObject ZoomPrefab()
        {
            var prefab = Prefab("Zoom");
            // Zoom out comes first and zoom in second, and each level object is named for its
            // direction.
            var levels = Array.ConvertAll(new[] { false, true }, zoomIn =>
            {
                var level = Ui(prefab.transform, zoomIn ? "ZoomIn" : "ZoomOut", typeof(Image));
                return Add<ZoomLevel>(level, ("_button", level.GetComponent<Image>()), ("_icon", Ui<Image>(level.transform, "Icon")),
                    ("_interactable", level.AddComponent<UIInteractable>()), ("_isZoomIn", zoomIn));
            });
            Add<ZoomToggle>(prefab, ("_zoomOptions", levels));
            return prefab;
        }

        static GameObject StampsPalettePrefab()
        {
            var prefab = Prefab("StampsPalette");
            var tool = Prefab("ArtTool");
            tool.AddComponent<Button>();
            var animator = Ui(tool.transform, "Animation", typeof(Image)).AddComponent<UISimpleSpriteAnimator>();
            // Its Reset, run as it is added in the Editor, fills the hidden fields.
            Add<ArtTool>(tool, ("_rectTransform", tool.transform), ("_button", tool.GetComponent<Button>()), ("_spriteAnimator", animator), ("_frameBuffer", Buffer(169)),
                ("_emptyCellContainer", Ui(tool.transform, "Empty").transform), ("_populatedCellContainer", Ui(tool.transform, "Populated").transform));
            Add<StampsPalette>(prefab, ("_selectionIndicator", Ui<Image>(prefab.transform, "Selection")), ("_stampContainer", Ui(prefab.transform, "Stamps").transform),
                ("_artToolPrefab", tool));
            return prefab;
        }

        static GameObject FpsToolsPrefab()
        {
            var prefab = Prefab("FpsTools");
            var animator = Ui(prefab.transform, "Preview", typeof(Image)).AddComponent<UISimpleSpriteAnimator>();
            // The minus and plus interactions and the label sit beside the preview animator.
            Add<FPSController>(prefab, ("_animator", animator), ("_minusInteraction", Ui<UIInteractable>(prefab.transform, "Minus")),
                ("_plusInteraction", Ui<UIInteractable>(prefab.transform, "Plus")), ("_label", Ui<TextMeshProUGUI>(prefab.transform, "Label")));
            return prefab;
        }

        /// <summary>As the capture tests build it: board finder, colour classifier and the manager; no popup.</summary>
        static GameObject CaptureManagerPrefab()
        {
            // Made with CreatePrefab alone, so unlike the other prefabs it has no RectTransform.
            var prefab = Engine.CreatePrefab("CaptureManager");
            prefab.AddComponent<Bloxels2BoardFinder>();
            prefab.AddComponent<Bloxels2ColorClassifierPredictEach>();
            prefab.AddComponent<Bloxels2CaptureManager>();
            return prefab;
        }
    }
}
