// The ShareFlow scene (publishing a game to the arcade) built in code as the scene would hold it:
// the flow's controller with its title tab, footer of step items and share button, one menu per
// step, the music library and the nav menu. Built when the scene loads; the app's managers come
// from GameInit.
using System.Reflection;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.Editor2;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.Gameplay.Rendering;
using PelvaNix.Bloxels.Onboarding;
using PelvaNix.Bloxels.PlayAndShare;
using PelvaNix.UI;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Tweening;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities.Variables;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static PelvaNix.Tests.Arcade.ArcadeKit;

namespace PelvaNix.Tests.Arcade
{
    /// <summary>
    /// Holds the objects that tests read or tap. Build is the only code shown that fills these
    /// fields, and it sets MusicPanel and MusicTracks from inside MusicLibrary rather than
    /// assigning them itself.
    /// </summary>
    internal sealed class ShareFlowScene
    {
        public ShareFlowController Controller;
        /// <summary>
        /// Holds one menu per step in its gameTitleMenu through launchedMenu fields. All of them
        /// sit under its transform. CompleteButton calls GetComponentInChildren without
        /// includeInactive, which skips inactive objects, so it returns the complete button of
        /// whichever menu is active; with none active it throws.
        /// </summary>
        public StepMenuController Menus;
        /// <summary>
        /// The game title menu's input, the tags menu's entry field, and the launched menu's code
        /// field, which the tests poll after sharing.
        /// </summary>
        public TMP_InputField Title, NewTag, GameCode;
        public UIInteractable AddTag, Share;
        /// <summary>
        /// The tags menu's error text, the share button's label (read for "Update") and the
        /// launched menu's action description.
        /// </summary>
        public TextMeshProUGUI TagError, ShareLabel, Launched;
        /// <summary>
        /// The settings menu's music button and image, kept here so tests can open the library and
        /// check the chosen cover.
        /// </summary>
        public UIInteractable EditMusic;
        public Image MusicCover;
        /// <summary>The music library's panel and the tracks it lists.</summary>
        public GameObject MusicPanel;
        /// <summary>
        /// Set by MusicLibrary to the content grid's transform inside MusicPanel, where the
        /// library's track cells go.
        /// </summary>
        public Transform MusicTracks;

        /// <summary>The complete (or done) button of the menu that shows.</summary>
        public UIInteractable CompleteButton => Menus.GetComponentInChildren<StepMenu>().completeButton;

        /// <summary>
        /// Builds and wires every part before the root is activated at the end.
        /// </summary>
        public static ShareFlowScene Build()
        {
            var scene = new ShareFlowScene();
            var root = new GameObject("ShareFlow", typeof(RectTransform), typeof(Canvas));
            // Unity holds Awake and OnEnable of components on an inactive object until it becomes
            // active, so nothing starts before all its fields below are set.
            root.SetActive(false);
            var t = root.transform;
            // fixedUpdates is shared by the mesh cache and the start marker's four state
            // renderers.
            Managers(t, out var fixedUpdates);
            // A 13 * 13 = 169-byte frame buffer, the same size as the controller's screenshot
            // buffer and the title panel's frame buffer.
            SceneKit.Add<MeshCache>(Ui("MeshCache", t), ("_fixedUpdateGroup", fixedUpdates), ("_frameByteBuffer", SceneKit.Bytes(13 * 13)));
            // MainCamera is the tag Unity's Camera.main looks up.
            Ui<Camera>("Main Camera", t).tag = "MainCamera";

            // Every step menu is parented under this controller's transform.
            scene.Menus = Ui<StepMenuController>("Menus", t);
            var m = scene.Menus;
            var menus = m.transform;
            scene.Title = Ui<TMP_InputField>("TitleField", menus);
            // The same TitleField object goes to both the menu and scene.Title, so text a test
            // sets is what the menu reads.
            m.gameTitleMenu = Menu<GameTitleMenu>(menus, ("_gameTitleInputField", scene.Title), ("_alertIcon", Ui<Image>("TitleAlert", menus)),
                ("_textBody", Ui<TextMeshProUGUI>("TitleBody", menus)), ("_cartridge", Cart(menus)), ("_cartridgeBG", Ui<Image>("CartBG", menus)));
            // The start point menu gets the marker that StartMarker builds, a minimap with its own
            // map image, and a 0.2 second transition.
            m.startPointMenu = Menu<StartPointMenu>(menus, ("_movementController", StartMarker(menus, fixedUpdates)), ("_minimap", Ui<Minimap>("Minimap", menus, ("_map", Ui<Image>("Map", menus)))),
                ("_minimapZoomToggle", Ui<Button>("Zoom", menus)), ("_transitionCover", Ui<SpriteRenderer>("Cover", menus)), ("_transitionDuration", 0.2f));
            m.endFlagMenu = Menu<EndFlagMenu>(menus, ("_cancelAndEditButton", Ui<UIInteractable>("EditFlags", menus)), ("_textTitle", Ui<TextMeshProUGUI>("FlagTitle", menus)), ("_alertIcon", Ui<Image>("FlagAlert", menus)));
            // Made before the settings menu so the same objects go into it and into the scene's
            // fields.
            scene.EditMusic = Ui<UIInteractable>("EditMusic", menus);
            scene.MusicCover = Ui<Image>("Music", menus);
            m.settingsMenu = Menu<GameSettingsMenu>(menus, ("_editHeroButton", Ui<UIInteractable>("EditHero", menus)), ("_editBGButton", Ui<UIInteractable>("EditBG", menus)),
                ("_editMusicButton", scene.EditMusic), ("_testMusicButton", Ui<UIInteractable>("TestMusic", menus)), ("_characterImage", Ui<Image>("Hero", menus)),
                ("_bgImage", Ui<Image>("Background", menus)), ("_musicImage", scene.MusicCover), ("_playIcon", Ui<Image>("PlayIcon", menus)));
            scene.NewTag = Ui<TMP_InputField>("NewTag", menus);
            scene.AddTag = Ui<UIInteractable>("AddTag", menus);
            scene.TagError = Ui<TextMeshProUGUI>("TagError", menus);
            // scene.AddTag, scene.NewTag and scene.TagError are the very objects handed to the
            // tags menu.
            m.tagsMenu = Menu<SearchTagsMenu>(menus, ("_addTagButton", scene.AddTag), ("_addTagInputField", scene.NewTag), ("_tagPrefab", TagPrefab()),
                ("_tagsGridLayoutGroup", Ui<GridLayoutGroup>("Tags", menus)), ("_cancelButton", Ui<UIInteractable>("CancelTags", menus)),
                ("_deleteButton", Ui<UIInteractable>("DeleteTags", menus)), ("_errorMessage", scene.TagError));
            // The three bindings go on the tags menu's own object, which exists only once Menu has
            // returned. They are therefore set afterwards, one separate KeyBindingComponent per
            // field.
            foreach (var key in new[] { "_returnKeyBinding", "_commaKeyBinding", "_spaceKeyBinding" })
                Engine.SetField(m.tagsMenu, key, m.tagsMenu.gameObject.AddComponent<KeyBindingComponent>());
            // Transition is called twice, so the normal and the death transition are separate
            // objects.
            m.testGameMenu = Menu<TestGameMenu>(menus, ("_tubeTvContainer", Ui("TubeTV", menus)), ("_titlePanelWindow", TitlePanel(menus)),
                ("_buttonPlay", Ui<UIInteractable>("PlayTest", menus)), ("_buttonDone", Ui<Button>("DoneTest", menus)), ("_gameplayController", Gameplay(menus)),
                ("_transition", Transition(menus)), ("_deathTransition", Transition(menus)));
            // Cart builds a new cartridge on each call, so this one is separate from the title
            // menu's.
            m.readyToLaunchMenu = Menu<ReadyToLaunchMenu>(menus, ("_blinkingLight", Ui("Light", menus)), ("_errorMessage", Ui<TextMeshProUGUI>("LaunchError", menus)), ("_cartridge", Cart(menus)));
            scene.GameCode = Ui<TMP_InputField>("GameCode", menus);
            scene.Launched = Ui<TextMeshProUGUI>("Action", menus);
            // The launched menu's own three-sprite art options, apart from those each Cart call
            // makes.
            var cartArt = ScriptableObject.CreateInstance<SpriteArray>();
            cartArt.Value = new[] { Sprite(), Sprite(), Sprite() };
            m.launchedMenu = Menu<LaunchedMenu>(menus, ("_gameTitleLabel", Ui<TextMeshProUGUI>("LaunchedTitle", menus)), ("_actionDescription", scene.Launched),
                ("_gameCode", scene.GameCode), ("_gameURL", Ui<TMP_InputField>("GameURL", menus)), ("_gameCodeCopyButton", Ui<UIInteractable>("CopyCode", menus)),
                ("_gameURLCopyButton", Ui<UIInteractable>("CopyURL", menus)), ("_shareButton", Ui<UIInteractable>("ShareLaunched", menus)), ("_copiedCodeText", Ui("CopiedCode", menus)),
                ("_copiedURLText", Ui("CopiedURL", menus)), ("_cartridgeBGImage", Ui<Image>("LaunchedCartBG", menus)), ("_cartSpriteRenderer", Ui<SpriteRenderer>("LaunchedCart", menus)),
                ("_cartridgeArtOptions", cartArt), ("_characterImage", Ui<Image>("LaunchedHero", menus)), ("_postLaunchUI", new[] { Ui("PostLaunch", menus) }));

            // The share button and its label sit on the root, outside every step menu, so they
            // stay reachable whatever step shows.
            scene.Share = Ui<UIInteractable>("Share", t);
            scene.ShareLabel = Ui<TextMeshProUGUI>("ShareLabel", t);
            // No step item exists for the ready-to-launch or launched steps.
            var footer = Ui<Footer>("Footer", t, ("_bg", Ui<Image>("FooterBG", t)), ("_stepIndicator", Ui("Indicator", t).transform));
            // Each name is both a Footer field and the base of its objects' names: "tagsStepItem"
            // gets "tagsStepItemLabel", "tagsStepItemTap", "tagsStepItemFill" and so on.
            foreach (var item in new[] { "gameTitleStepItem", "startPointStepItem", "endFlagStepItem", "settingsStepItem", "tagsStepItem", "testGameStepItem" })
            {
                // GetField with a name alone finds only public fields. A name that matches none
                // gives null, and SetValue then throws a NullReferenceException.
                typeof(Footer).GetField(item).SetValue(footer, Ui<StepItem>(item, t, ("_label", Ui<TextMeshProUGUI>(item + "Label", t)), ("_interactable", Ui<UIInteractable>(item + "Tap", t)),
                    ("_fill", Ui<Image>(item + "Fill", t)), ("_outline", Ui<Image>(item + "Outline", t)), ("_icon", Ui<Image>(item + "Icon", t))));
            }
            // ShareButton goes on the Share object itself, with an Image added to that same object
            // as its background fill.
            footer.shareButton = SceneKit.Add<ShareButton>(scene.Share.gameObject, ("_uiInteractable", scene.Share), ("_backgroundFill", scene.Share.gameObject.AddComponent<Image>()),
                ("_icon", Ui<Image>("ShareIcon", t)), ("_label", scene.ShareLabel), ("_buttonShadow", Ui<Shadow>("ShareShadow", t)));

            // The tuple arguments are evaluated before the call, so MusicLibrary has already set
            // MusicPanel and MusicTracks by the time the controller exists. Its screenshot buffer
            // is 169 bytes.
            scene.Controller = Ui<ShareFlowController>("Controller", t, ("_stepTitleTab", Ui<StepTitleTab>("TitleTab", t, ("_label", Ui<TextMeshProUGUI>("Step", t)), ("_backgroundFill", Ui<Image>("StepFill", t)))),
                ("_stepMenuController", m), ("_footer", footer), ("_homeButton", Ui<UIInteractable>("Home", t)), ("_navButton", Ui<UIInteractable>("Nav", t)),
                ("_navMenuParent", Ui("NavParent", t).transform), ("_navMenuPrefab", NavMenuPrefab()), ("_screenshotBuffer", SceneKit.Bytes(13 * 13)), ("_musicLibrary", scene.MusicLibrary(t)),
                ("_preLaunchUI", Ui("PreLaunch", t)), ("_postLaunchUI", Ui("PostLaunchUI", t)));
            // Every component's Awake and OnEnable run from here, all wiring done.
            root.SetActive(true);
            return scene;
        }

        /// <summary>A step menu, shown only when its step is: its object starts inactive.</summary>
        static T Menu<T>(Transform parent, params (string field, object value)[] fields) where T : StepMenu
        {
            // The object is named after the menu type, for example "GameTitleMenu".
            var menu = Ui<T>(typeof(T).Name, parent, fields);
            // Each menu gets its own child named "Complete".
            menu.completeButton = Ui<UIInteractable>("Complete", menu.transform);
            // Deactivated after its complete button is added, so the button starts out inactive
            // along with the menu.
            menu.gameObject.SetActive(false);
            return menu;
        }

        /// <summary>
        /// Each call makes a new cartridge under parent, with a fresh three-sprite art array and
        /// its own cart, label and hero pose images.
        /// </summary>
        static UIGameCart Cart(Transform parent)
        {
            var art = ScriptableObject.CreateInstance<SpriteArray>();
            art.Value = new[] { Sprite(), Sprite(), Sprite() };
            return Ui<UIGameCart>("Cart", parent, ("_cartridgeArtOptions", art), ("_cartridgeDisplay", Ui<Image>("CartArt", parent)),
                ("_labelDisplay", Ui<Image>("Label", parent)), ("_heroPoseDisplay", Ui<Image>("HeroPose", parent)));
        }

        static SearchTag TagPrefab()
        {
            // The prefab root carries the interactable and fill image; only the label is a child.
            var prefab = Engine.CreatePrefab("SearchTag");
            prefab.AddComponent<RectTransform>();
            return SceneKit.Add<SearchTag>(prefab, ("_label", Ui<TextMeshProUGUI>("Label", prefab.transform)), ("_uiInteractable", prefab.AddComponent<UIInteractable>()),
                ("_fill", prefab.AddComponent<Image>()));
        }

        /// <summary>The start point's map: the marker and camera over the game's tiles, hero and background.</summary>
        static StartPositionMovementController StartMarker(Transform parent, HashSetIFixedUpdate fixedUpdates)
        {
            // This one wrapper serves as the loader's tile wrapper, as its loading target and as
            // the controller's _tileWrapper.
            var wrapper = Ui("Tiles", parent).transform;
            // Loads a 3x3 span of tiles and unloads outside a 5x5 span, with buffer sizes of 8.
            var tiles = Ui<BasicTileLoader>("TileLoader", parent, ("tileWrapper", wrapper), ("loadingTargetTransform", wrapper), ("_tilePrefab", Engine.CreatePrefab("BasicTile")),
                ("_loadBufferSize", 8), ("_unloadBufferSize", 8), ("_tileSpanX", 3), ("_tileSpanY", 3), ("_unloadTileSpanX", 5), ("_unloadTileSpanY", 5));
            var hero = Ui("Hero", parent);
            // Four state renderers on children of Hero, handed to its EntityMeshRenderer in index
            // order State0 to State3.
            var states = new DecorationMeshRenderer[4];
            for (int i = 0; i < 4; i++)
            {
                // Each state child is created with a MeshFilter, which its renderer's _meshFilter
                // then points at.
                var state = Ui("State" + i, hero.transform, typeof(MeshFilter));
                states[i] = SceneKit.Add<DecorationMeshRenderer>(state, ("_fixedUpdateGroup", fixedUpdates), ("_meshFilter", state.GetComponent<MeshFilter>()));
                // Added in the editor, a state renderer starts disabled (its Reset) until given a decoration.
                states[i].enabled = false;
            }
            var input = Ui<InputReceiver>("Input", parent);
            // The editor's OnValidate leaves the receiver's hold detector disabled until a press.
            Engine.RunEditorValidation(input.gameObject);
            // The background's pixel buffer holds 169 * 169 = 28,561 bytes; the bounding box
            // height is 13.
            return Ui<StartPositionMovementController>("StartMarker", parent, ("_inputReceiver", input), ("_tileLoader", tiles),
                ("_characterRenderer", SceneKit.Add<EntityMeshRenderer>(hero, ("_stateRenderers", states))),
                ("_backgroundRenderer", Ui<Bloxels.Gameplay.BackgroundRenderer>("BackgroundRenderer", parent, ("_renderers", new[] { Ui<SpriteRenderer>("BG", parent) }), ("_pixelBuffer", SceneKit.Bytes(169 * 169)))),
                ("_tileCamera", Ui<Camera>("TileCamera", parent)), ("_tileWrapper", wrapper), ("_startPositionContainer", Ui("Start", parent).transform),
                ("_startPositionDropIndicator", Ui("Drop", parent).transform), ("_startIconContainer", Ui("StartIcon", parent)), ("_innerArrowContainer", Ui("Inner", parent)),
                ("_outerArrowContainer", Ui("Outer", parent)), ("_boundingBoxHeight", 13f));
        }

        /// <summary>The test step's title screen: title, maker, blinking start text and the hero's animation.</summary>
        static TitleScreenPanel TitlePanel(Transform parent)
        {
            var panel = Ui("TitlePanel", parent);
            // The start text's timer is created disabled.
            var timer = Ui<UpdateTimer>("StartTimer", parent);
            timer.enabled = false;
            return SceneKit.Add<TitleScreenPanel>(panel, ("_mainContainer", Ui<AnchoredPositionShowable>("Main", parent, ("_rectTransform", panel.transform))),
                ("_titleTextComponent", Ui<TitleText>("TitleText", parent, ("_text", Ui<TextMeshProUGUI>("Text", parent)), ("_underlayText", Ui<TextMeshProUGUI>("Underlay", parent)))),
                ("_startText", Ui<StartText>("StartText", parent, ("_textComponent", Ui<TextMeshProUGUI>("Start", parent)), ("_blinkCycler", Ui<TransformScaleCycler>("Blink", parent)), ("_timer", timer))),
                ("_characterAnimator", Ui<UISimpleSpriteAnimator>("HeroAnimator", parent, ("_image", Ui<Image>("HeroImage", parent)))),
                ("_frameBuffer", SceneKit.Bytes(13 * 13)), ("_developerTextComponent", Ui<TextMeshProUGUI>("Maker", parent)), ("_buttonTapPanel", Ui<Button>("TapPanel", parent)));
        }

        /// <summary>The test play's gameplay, waiting inactive until a test play starts.</summary>
        static GameplayController Gameplay(Transform parent)
        {
            var gameplay = Ui("Gameplay", parent);
            gameplay.SetActive(false);
            // Added while its object is inactive, so Unity holds the controller's Awake until the
            // object is activated.
            return gameplay.AddComponent<GameplayController>();
        }

        static GameplayDemoTransition Transition(Transform parent) =>
            Ui<GameplayDemoTransition>("Transition", parent, ("_canvas", Ui<Canvas>("TransitionCanvas", parent)), ("_animator", Ui<Animator>("TransitionAnimator", parent)));

        /// <summary>
        /// The music library over the app's music (the tracks the bucket lists): its panel, hidden
        /// until shown, lists a cell per track with its cover, title, select and preview buttons.
        /// </summary>
        MusicLibrary MusicLibrary(Transform parent)
        {
            // Reads the running S3DataService's private _musicData by reflection, so
            // ServicesManager.Instance must already hold the service. If the field is renamed,
            // GetField returns null and GetValue throws.
            var music = typeof(S3DataService).GetField("_musicData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ServicesManager.Instance.S3DataService);
            var overlay = Ui<Image>("MusicOverlay", parent);
            MusicPanel = Ui("MusicContainer", parent);
            MusicPanel.SetActive(false);
            // The grid's transform inside the hidden panel, also kept in MusicTracks.
            MusicTracks = Ui<GridLayoutGroup>("MusicContent", MusicPanel.transform).transform;
            // The cell prefab: select and preview buttons, cover image, title and preview icon,
            // all children of its transform.
            var track = Engine.CreatePrefab("MusicTrack");
            track.AddComponent<RectTransform>();
            SceneKit.Add<MusicLibraryItem>(track, ("_selectButton", Ui<UIInteractable>("Select", track.transform)), ("_image", Ui<Image>("Cover", track.transform)),
                ("_title", Ui<TextMeshProUGUI>("Title", track.transform)), ("_previewTrackButton", Ui<UIInteractable>("Preview", track.transform)),
                ("_previewIcon", Ui<Image>("PreviewIcon", track.transform)));
            // The fader sits on the overlay image's own object and fades it. Auto layout is
            // overridden, and MusicLoader is the object given as the track-building loader.
            return Ui<MusicLibrary>("MusicLibrary", parent, ("_overlayButton", Ui<Button>("MusicOverlayTap", parent)),
                ("_overlayFader", SceneKit.Add<GraphicFadeTweenComponent>(overlay.gameObject, ("_targetGraphic", overlay))), ("_music", music), ("_container", MusicPanel),
                ("_contentContainer", MusicTracks), ("_contentRect", Ui("MusicRect", parent).transform), ("_overrideAutoLayout", true),
                ("_trackPrefab", track), ("_buildingTracksLoader", Ui("MusicLoader", parent)));
        }
    }
}
