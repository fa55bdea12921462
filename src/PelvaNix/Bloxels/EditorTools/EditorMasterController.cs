/*
 * Runs the editor scene. On Start it builds the overlay, mode library, intro panel, title screen,
 * menus and mode buttons from prefabs into tool containers. User actions then flow through it:
 * creating, editing or duplicating assets in the library, and switching modes. Each of these ends
 * in one of four setup methods, which instantiate tool prefabs and inject them into a character,
 * decoration, background or game editor. A mode switch blocks input until both the title
 * transition and session verification finish, then clears the containers. It also saves the active
 * pixel editor on pause, publishes captures, and writes GIF or PNG share files under
 * ShareDirectory, which Initialize sets.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities.Variables;
using PelvaNix.Bloxels;

using PelvaNix.Bloxels.Capture.Bloxels2;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Bloxels.EditorTools.AdjustmentTools;
using PelvaNix.Bloxels.EditorTools.BackgroundTools;
using PelvaNix.Bloxels.EditorTools.CharacterTools;
using PelvaNix.Bloxels.EditorTools.ColorTools;
using PelvaNix.Bloxels.EditorTools.DecorationTools;
using PelvaNix.Bloxels.EditorTools.TimelineTools;
using PelvaNix.Bloxels.ErrorReporting;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.Library;

using PelvaNix.Bloxels.Editor2;


namespace PelvaNix.Bloxels.EditorTools {
/// <summary>
/// The listener interfaces let the spawned panels, menus, mode buttons, capture manager and game
/// editor call back into this one controller. That is why most public methods here are callbacks
/// rather than calls made inside this class.
/// </summary>
public class EditorMasterController : SceneController, 
IUserMenuListener, INavMenuListener,
IHandleServerError,
IModeCreator, IModeListener,
IModeLibraryListener, ILibraryOverlayUser, IEditorModeLibraryUser,
IEditorIntroUser, IEditorTitleScreenUser,
IGameEditorListener,
IEditorCaptureListener, IHandleCaptureStation
{
    //Content Creators
    [Header("Modes")]
    [SerializeField] BuilderInformation _gameBuilderSettings;
    /// <summary>
    /// These four builder settings are the values _settingsLookup and GetVisualSettingsForMode map
    /// each mode to. TitleScreen.Show receives the entry for a mode being switched to.
    /// </summary>
    [SerializeField] BuilderInformation _characterBuilderSettings;
    [SerializeField] BuilderInformation _artBuilderSettings;
    [SerializeField] BuilderInformation _backgroundBuilderSettings;

    /// <summary>
    /// Shown for the character, art and background editors and for the splash panel on a mode
    /// change. It is disabled when the game editor loads.
    /// </summary>
    [Header("Scrolling Background")]
    [SerializeField] EditorModeScrollingBackground _scrollingBackground;

    [Space]
    [Header("Tools")]
    [SerializeField] ToolContainers _toolContainers;
    /// <summary>
    /// Every prefab instantiated in this class comes from _prefabs. _toolContainers supplies the
    /// parent transforms, and its Entries are what ClearContainers empties.
    /// </summary>
    [SerializeField] EditorToolPrefabs _prefabs;
    
    [Space]
    [Header("Editor Mode Dependencies")]
    [SerializeField] Camera _uiCamera; 
    /// <summary>
    /// The frame buffer goes into the character and decoration tool bundles; the background buffer
    /// goes only into the background bundle.
    /// </summary>
    [SerializeField] PelvaNix.Utilities.Variables.ByteArray _frameTextureBuffer;
    [SerializeField] PelvaNix.Utilities.Variables.ByteArray _backgroundTextureBuffer;

    public PelvaNix.Utilities.Variables.ByteArray FrameTextureBuffer { get { return _frameTextureBuffer; } }
    public PelvaNix.Utilities.Variables.ByteArray BackgroundTextureBuffer { get { return _backgroundTextureBuffer; } }

    
    //Copy
    public static Background BackgroundCopyBuffer;
    /// <summary>
    /// Static, so one Background and one Frame copy slot is shared by all code in the process
    /// rather than owned by this instance.
    /// </summary>
    public static Frame FrameCopyBuffer;

    //Editors Mode Controllers
    CharacterEditorController _characterEditor;
    /// <summary>
    /// The three pixel editors are plain objects created with new in their Initialize*Mode method
    /// and replaced on each call. Null until their mode is first opened, which is why save and
    /// cleanup check for null.
    /// </summary>
    DecorationEditorController _decorationEditor;
    /// <summary>
    /// Replaced by a fresh controller each time InitializeBackgroundMode runs.
    /// </summary>
    BackgroundEditorController _backgroundEditor;
    /// <summary>
    /// A component found inside the instantiated game builder prefab. It stays null until
    /// InitializeGameMode runs, and OnLogout uses that to decide whether to save a game first.
    /// </summary>
    public GameEditorController GameEditorController { get; private set; }

    //Managers & Data
    private PelvaNix.Bloxels.EduWebservice.ServicesManager _servicesManager { get { return SingletonComponent<PelvaNix.Bloxels.EduWebservice.ServicesManager>.Instance; } }
    /// <summary>
    /// Resolved through the ServicesManager singleton on every access rather than cached in a
    /// field.
    /// </summary>
    public PelvaNix.Bloxels.EduWebservice.IDataInterface DataService { get { return _servicesManager.DataService; } }

    /// <summary>
    /// Looked up through the singleton each time, like DataService.
    /// </summary>
    public NotificationCenter Notifications { get { return SingletonComponent<NotificationCenter>.Instance; } }

    //State
    public EditorState.Mode CurrentMode { get; private set; }

    //Panels
    public LibraryOverlay LibraryOverlay { get; private set; }
    /// <summary>
    /// The panel and menu properties below are null until Initialize runs the matching Instantiate*
    /// method.
    /// </summary>
    public EditorModeLibrary EditorModeLibrary { get; private set; }
    public BuilderIntroPanel BuilderIntroPanel { get; private set; }
    public TitleScreen TitleScreen { get; private set; }

    //UI
    public EduUserMenu UserMenu { get; private set; }
    /// <summary>
    /// Created in InstantiateUserMenu; BindButtonActions and UnBindButtonActions subscribe to and
    /// remove its OnClick handler.
    /// </summary>
    public UIInteractable UserMenuButton { get; private set; }
    public EduAccountBadge UserAvatar { get; private set; }
    public UINavMenu NavMenu { get; private set; }
    /// <summary>
    /// Created in InstantiateNavMenu; its OnClick opens NavMenu through OnNavMenuClick.
    /// </summary>
    public UIInteractable NavMenuButton { get; private set; }

    /// <summary>
    /// Only Art, Character, Background and Game are keys. OnModeChange indexes it when the
    /// requested mode differs from CurrentMode, and a mode not among these four would throw
    /// KeyNotFoundException there.
    /// </summary>
    Dictionary<EditorState.Mode, BuilderInformation> _settingsLookup;

    /// <summary>
    /// Static so the static Share methods can reach it. It stays null until Initialize assigns it.
    /// </summary>
    public static string ShareDirectory;

    /// <summary>
    /// Unity calls Start once, so the whole setup in Initialize runs once per controller instance.
    /// </summary>
    void Start() { Initialize(); }

    /// <summary>
    /// Removes the click handlers BindButtonActions added, so the menu buttons stop calling into a
    /// disabled controller.
    /// </summary>
    void OnDisable() { UnBindButtonActions(); }

    /// <summary>
    /// Saves when the app loses focus, and does nothing when it regains focus.
    /// </summary>
    void OnApplicationFocus(bool hasFocus) {
        if (!hasFocus) { TrySaveInCurrentMode(); }
    }

    /// <summary>
    /// Saves on pause, not on resume.
    /// </summary>
    void OnApplicationPause(bool isPaused) {
        if (isPaused) { TrySaveInCurrentMode(); }
    }

    /// <summary>
    /// Saves only the editor that matches CurrentMode, and only if it exists and reports
    /// IsInitialized, so a pause during setup skips the save. Game mode and None fall into the
    /// default branch and just log a warning. The game is saved through
    /// GameEditorController.SaveGame in OnLogout instead.
    /// </summary>
    public void TrySaveInCurrentMode() {
        switch (CurrentMode) {
            case EditorState.Mode.Art:
                if (_decorationEditor != null && _decorationEditor.IsInitialized) { _decorationEditor.Save(); }
                break;

            case EditorState.Mode.Character:
                if (_characterEditor != null && _characterEditor.IsInitialized) { _characterEditor.Save(); }
                break;

            case EditorState.Mode.Background:
                if (_backgroundEditor != null && _backgroundEditor.IsInitialized) { _backgroundEditor.Save(); }
                break;

            default:
                Debug.LogWarning("No case available for " + CurrentMode.ToString());
                break;
        }
    }

    /// <summary>
    /// Order matters. The settings lookup must exist before any mode change. Panels must exist
    /// before EditorModeLibrary.Initialize and the mode buttons. Buttons are bound last because
    /// UserMenuButton and NavMenuButton are only created inside InstantiateUserMenu and
    /// InstantiateNavMenu.
    /// </summary>
    public void Initialize() {
        // Appends "/Share" to Unity's persistent data path; every share file is written into this
        // folder.
        ShareDirectory = Application.persistentDataPath + "/Share";
        SpriteProvider.Instance.WarmUp();

        SingletonComponent<SoundManager>.Instance.PlayEditorMusic();

        // Maps each of the four editable modes to its builder settings, for the title transition
        // in OnModeChange.
        _settingsLookup = new Dictionary<EditorState.Mode, BuilderInformation> {
            { EditorState.Mode.Art, _artBuilderSettings},
            { EditorState.Mode.Character, _characterBuilderSettings},
            { EditorState.Mode.Background, _backgroundBuilderSettings},
			{ EditorState.Mode.Game, _gameBuilderSettings}
        };

        // The library overlay is created as a popup through Notifications under the canvas root.
        // The mode library and intro panel are plain instances in ModeContainer.
        InstantiateLibraryOverlay(_prefabs.LibraryOverlay, _toolContainers.CanvasRoot);

        InstantiateEditorModeLibrary(_prefabs.EditorModeLibrary, _toolContainers.ModeContainer);
        InstantiateEditorIntroPanel(_prefabs.EditorIntroPanel, _toolContainers.ModeContainer);

        InstantiateTitleScreen(_prefabs.EditorTransitionPanel, _toolContainers.CanvasRoot);
        InstantiateUserMenu(_prefabs.UserMenu, _toolContainers.CanvasRoot);
        InstantiateNavMenu(_prefabs.NavMenu, _toolContainers.CanvasRoot);

        // Runs after InstantiateEditorModeLibrary has assigned the property and the other panels
        // exist, passing this controller in as its user.
        EditorModeLibrary.Initialize(this);

        // Creates the header mode buttons; they stay hidden until the first mode change hides the
        // intro panel.
        InstantiateModeButtons();

        // Runs after all panels, menus and buttons have been instantiated.
        BuildClearableContainerList();

        // Must follow InstantiateUserMenu and InstantiateNavMenu, whose button properties it
        // subscribes to.
        BindButtonActions();
    }


	#region Bloxels 2 Capture

	/// <summary>
	/// Returns the existing Bloxels2CaptureManager.instance when it is non-null. Otherwise it
	/// instantiates the capture prefab and returns that component, so repeated clicks reuse one
	/// manager.
	/// </summary>
	public Bloxels2CaptureManager TryCreateCapture() {
		if (Bloxels2CaptureManager.instance == null) {
			return Instantiate(_prefabs.CaptureManager).GetComponent<Bloxels2CaptureManager>();
		}

		return Bloxels2CaptureManager.instance;
	}


	/// <summary>
	/// Shows the loading panel before the capture UI appears. It hands
	/// Notifications.RemoveLoadingPanel to Show, so removing the panel is left to the capture
	/// manager, with this controller as its capture handler.
	/// </summary>
	public Bloxels2CaptureManager ShowCapture() {
		Notifications.ShowLoadingPanel();

		Bloxels2CaptureManager capture = TryCreateCapture();

		capture.Show(_toolContainers.CanvasRoot, Notifications.RemoveLoadingPanel, this);

		return capture;
	}


	/// <summary>
	/// This is the onCaptureClicked callback handed to all four editor setups.
	/// </summary>
	public Bloxels2CaptureManager OnCaptureClicked() {
		return ShowCapture();
	}


    /// <summary>
    /// Turns a captured color grid into an asset for CurrentMode and copies it to every listed
    /// student. Art publishes a one-frame decoration, Character wraps that decoration in a
    /// Character, and Game builds a default game from the raw bytes. Background and None only log a
    /// warning. Unlike the class library version, exceptions are not caught here.
    /// </summary>
    public void OnPublishAssetToStudents(List<User> students, string title, BlockColor[,] colors) {
       
        byte[] byteData = ArrayUtilities.CreateFlatArrayFromBlockColors(colors);

        // Frame size is fixed at 13 by 13 with the default palette, the same grid size the Share
        // methods use for GIF frames.
        Frame frame = new Frame(byteData, Frame.DefaultPaletteLookup, 13, 13, 0.5f, 0.5f);
        // The Art and Character cases both use this one-frame decoration.
        Decoration decoration = new Decoration(ID.Generate(), new Frame[] { frame }, 6);

        switch (CurrentMode) {

            case EditorState.Mode.Art:
                var decorationMetaData = new DecorationMetaData(UserSessionPrefs.ActiveUser._id, decoration);
                CopyAssetToStudents<Decoration, DecorationMetaData>(decorationMetaData, students, title);

                break;

            case EditorState.Mode.Character:
                var character = new Character(decoration);
                var characterMetaData = new CharacterMetaData(UserSessionPrefs.ActiveUser._id, character);
                CopyAssetToStudents<Character, CharacterMetaData>(characterMetaData, students, title);

                break;

            case EditorState.Mode.Game:

                // The game is built from the flat byte array directly rather than from the frame
                // or decoration.
                var game = GameExtensions.CreateDefaultGameFromCapture(byteData);
                var gameMetaData = new GameMetaData(UserSessionPrefs.ActiveUser._id, game);
                CopyAssetToStudents<Game, GameMetaData>(gameMetaData, students, title);

                break;

            default:
                Debug.LogWarning("No case available for " + CurrentMode.ToString());
                break;
        }
    }

    /// <summary>
    /// Builds the same assets as OnPublishAssetToStudents but sends them to the class library. Any
    /// exception raised while building or starting the upload is logged instead of propagated.
    /// </summary>
    public void OnPublishAssetToClassLibrary(string classCode, string title, BlockColor[,] colors) {
        try {
            
            byte[] byteData = ArrayUtilities.CreateFlatArrayFromBlockColors(colors);

            Frame frame = new Frame(byteData, Frame.DefaultPaletteLookup, 13, 13, 0.5f, 0.5f);
            Decoration decoration = new Decoration(ID.Generate(), new Frame[] { frame }, 6);

            switch (CurrentMode) {

                case EditorState.Mode.Art:
                    var decorationMetaData = new DecorationMetaData(UserSessionPrefs.ActiveUser._id, decoration);
                    CopyAssetToClassLibrary<Decoration, DecorationMetaData>(decorationMetaData, UserSessionPrefs.ClassCode, title);
                    break;

                case EditorState.Mode.Character:
                    var character = new Character(decoration);
                    var characterMetaData = new CharacterMetaData(UserSessionPrefs.ActiveUser._id, character);
                    CopyAssetToClassLibrary<Character, CharacterMetaData>(characterMetaData, UserSessionPrefs.ClassCode, title);
                    break;

                case EditorState.Mode.Game:

                    var game = GameExtensions.CreateDefaultGameFromCapture(byteData);
                    var gameMetaData = new GameMetaData(UserSessionPrefs.ActiveUser._id, game);
                    CopyAssetToClassLibrary<Game, GameMetaData>(gameMetaData, UserSessionPrefs.ClassCode, title);
                    break;

                default:
                    Debug.LogWarning("No case available for " + CurrentMode.ToString());
                    break;
            }
        } catch (System.Exception e) {  
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Sets the title once on the shared metadata object, then calls CopyToUser once per student
    /// with a null callback, so no completion is observed. An empty list copies nothing. The
    /// constraints tie each metadata type to its asset type.
    /// </summary>
    private void CopyAssetToStudents<TAsset, TAssetMetaData>(TAssetMetaData metaData, List<User> students, string title) where TAsset : Asset where TAssetMetaData : AssetMetaData<TAsset> {
        metaData.title = title;

        for (int i = 0; i < students.Count; i++) {
            var studentId = students[i]._id;
            SingletonComponent<AssetManager>.Instance.CopyToUser(metaData, studentId, null);
        }
    }

    /// <summary>
    /// Shows the loading panel, saves the metadata through AssetManager, and then publishes an
    /// empty asset of type TAsset to the class using the server id from the save callback. The
    /// loading panel is removed in the publish success callback. Publish errors go to
    /// HandleServerError.
    /// </summary>
    private void CopyAssetToClassLibrary<TAsset, TAssetMetaData>(TAssetMetaData metaData, string classCode, string title) where TAsset : Asset where TAssetMetaData : AssetMetaData<TAsset> {
        try {
            Notifications.ShowLoadingPanel();

            SingletonComponent<AssetManager>.Instance.Save(metaData, delegate (IAssetMetaData serverMeta) {
                DataService.PublishEmptyAsset<TAsset>(UserSessionPrefs.ClassCode, serverMeta.ServerId, delegate {
                    Notifications.RemoveLoadingPanel();
                }, HandleServerError);
            });

        } catch (System.Exception e) {
            Debug.LogError(e);
        }
    }
    #endregion

    /// <summary>
    /// Returns the inspector settings for the four editable modes. For any other mode it returns
    /// the freshly constructed BuilderInformation from the first line.
    /// </summary>
    BuilderInformation GetVisualSettingsForMode(EditorState.Mode mode) {
        BuilderInformation builderInformation = new BuilderInformation();

        switch (mode) {
            case EditorState.Mode.Art:
                builderInformation = _artBuilderSettings;
                break;

            case EditorState.Mode.Character:
                builderInformation = _characterBuilderSettings;
                break;

            case EditorState.Mode.Background:
                builderInformation = _backgroundBuilderSettings;
                break;

            case EditorState.Mode.Game:
                builderInformation = _gameBuilderSettings;
                break;
        }

        return builderInformation;
    }

    /// <summary>
    /// Pairs with UnBindButtonActions. Both touch the same two button events, so subscribing twice
    /// would make one click open a menu twice.
    /// </summary>
    void BindButtonActions() {
        UserMenuButton.OnClick += OnUserMenuClick;
        NavMenuButton.OnClick += OnNavMenuClick;
    }

    void UnBindButtonActions() {
        UserMenuButton.OnClick -= OnUserMenuClick;
        NavMenuButton.OnClick -= OnNavMenuClick;
    }

    public void BuildClearableContainerList() {
        _toolContainers.BuildList();
    }

    /// <summary>
    /// Destroys every child of each registered container. childCount is read once, and Unity defers
    /// Destroy to the end of the frame, so GetChild(i) still finds the same children for the whole
    /// loop.
    /// </summary>
    public void ClearContainers() {
        foreach (Transform parentContainer in _toolContainers.Entries) {
            int childCount = parentContainer.childCount;

            for (int i = 0; i < childCount; i++) {
                Destroy(parentContainer.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Creates the Game, Character, Art and Background buttons in that order, each told its mode,
    /// then hides their container. OnModeChange shows it once the intro panel is dismissed.
    /// </summary>
    public void InstantiateModeButtons() {
        Instantiate(_prefabs.GameModeButton, _toolContainers.ModeButtonsContainer).GetComponent<ModeButton>().Initialize(listener: this, mode: EditorState.Mode.Game);
		Instantiate(_prefabs.CharacterModeButton, _toolContainers.ModeButtonsContainer).GetComponent<ModeButton>().Initialize(listener: this, mode: EditorState.Mode.Character);
        Instantiate(_prefabs.DecorationModeButton, _toolContainers.ModeButtonsContainer).GetComponent<ModeButton>().Initialize(listener: this, mode: EditorState.Mode.Art);
        Instantiate(_prefabs.BackgroundModeButton, _toolContainers.ModeButtonsContainer).GetComponent<ModeButton>().Initialize(listener: this, mode: EditorState.Mode.Background);

        _toolContainers.ModeButtonsContainer.gameObject.SetActive(false);
    }

    /// <summary>
    /// The avatar badge is read from the same object as the menu button, so updating the badge
    /// changes what the button shows. Init runs last, after both exist.
    /// </summary>
    public void InstantiateUserMenu(GameObject prefab, Transform container) {
        UserMenu = Instantiate(prefab, container).GetComponent<EduUserMenu>();

        GameObject buttonInstance = Instantiate(_prefabs.UserMenuButton, _toolContainers.UserMenuButtonContainer);
        UserMenuButton = buttonInstance.GetComponent<UIInteractable>();
        UserAvatar = UserMenuButton.GetComponent<EduAccountBadge>();

        UserMenu.Init(listener: this);
    }

    /// <summary>
    /// The nav menu is created as a popup through Notifications, like the library overlay. Its open
    /// button is a separate instance in the header container.
    /// </summary>
    public void InstantiateNavMenu(GameObject prefab, Transform container) {
        NavMenu = Notifications.Popup(prefab, container.gameObject).GetComponent<UINavMenu>();
        NavMenuButton = Instantiate(_prefabs.NavMenuButton, _toolContainers.NavMenuButtonContainer).GetComponent<UIInteractable>();
    }

    public void InstantiateTitleScreen(GameObject prefab, Transform container) {
        TitleScreen = Instantiate(prefab, container).GetComponent<TitleScreen>();
    }

    public void InstantiateLibraryOverlay(GameObject prefab, Transform parent) {
        LibraryOverlay = Notifications.Popup(prefab, parent.gameObject).GetComponent<LibraryOverlay>();
    }

    public void InstantiateEditorModeLibrary(GameObject prefab, Transform container) {
        EditorModeLibrary = Instantiate(prefab, container).GetComponent<EditorModeLibrary>();
    }

    /// <summary>
    /// The intro panel carries its own mode buttons. They are initialized here with only a
    /// listener, unlike the header buttons, which are also given a mode.
    /// </summary>
    public void InstantiateEditorIntroPanel(GameObject prefab, Transform container) {
        BuilderIntroPanel = Instantiate(prefab, container).GetComponent<BuilderIntroPanel>();

        foreach (ModeButton modeButton in BuilderIntroPanel.ModeButtons) {
            modeButton.Initialize(listener: this);
        }
    }

    //Mode Instantiation Methods
    public void InitializeCharacterMode(CharacterMetaData meta) {
        // Builds the character editor from scratch. It instantiates each tool prefab into its
        // container, locates nested selectors and lab parts, bundles everything, injects the
        // bundle, and only then initializes with the asset. Containers are not cleared here;
        // OnModeChange does that after a successful session check.
        _characterEditor = new CharacterEditorController();

        // The bundle needs the Canvas component itself, not just the root transform.
        var canvas = _toolContainers.CanvasRoot.GetComponent<Canvas>();

        //Primary (everything not in Lab)
        var title = Instantiate(_prefabs.CharacterTitle, _toolContainers.TitleContainer).GetComponent<EditorTitle>();
        var paintBoard = Instantiate(_prefabs.CharacterPaintBoard, _toolContainers.PaintBoardContainer).GetComponent<PaintBoard>();
        var register = Instantiate(_prefabs.CharacterColorRegister, _toolContainers.RightSideContainer).GetComponent<Register>();
        var paintPalette = Instantiate(_prefabs.CharacterColorPaletteGroup, _toolContainers.RightSideContainer).GetComponent<ColorPaletteGroup>();
        // Passing true includes inactive children, so the brightness and hue selectors are found
        // even if they start hidden inside the palette prefab.
        var brightnessSelector = paintPalette.GetComponentInChildren<BrightnessSelector>(true);
        var hueSelector = paintPalette.GetComponentInChildren<HueSelector>(true);
        var adjustmentTools = Instantiate(_prefabs.CharacterAdjustmentTools, _toolContainers.LeftSideContainer).GetComponent<AdjustmentToolController>();
        var timeline = Instantiate(_prefabs.CharacterTimeline, _toolContainers.TimelineContainer).GetComponent<Timeline>();
        var fpsController = Instantiate(_prefabs.CharacterFpsTools, _toolContainers.PreviewContainer).GetComponent<FPSController>();
        var testButton = Instantiate(_prefabs.TestButton, _toolContainers.TestButtonContainer).GetComponent<EditorTestButton>();
        

        //Lab Mode Tools
        var stateController = timeline.GetComponentInChildren<CharacterStateController>(true);
        var labPanel = Instantiate(_prefabs.CharacterLabOptionsPanel, _toolContainers.LabOptionsPanelContainer).GetComponent<CharacterLabOptionsPanel>();
        // Unlike the other tools, the lab button component sits below the prefab root, so
        // GetComponentInChildren is used.
        var labButton = Instantiate(_prefabs.CharacterLabButton, _toolContainers.RightSideContainer).GetComponentInChildren<CharacterLabActivateButton>();
        var labBackButton = Instantiate(_prefabs.CharacterLabBackButton, _toolContainers.LabBackButtonContainer).GetComponent<CharacterEditorActivateButton>();
        var labTestButton = Instantiate(_prefabs.CharacterLabTestButton, _toolContainers.LabTestButtonContainer).GetComponent<CharacterLabTestButton>();
        var labStage = Instantiate(_prefabs.CharacterLabStage, _toolContainers.LabStageContainer).GetComponent<CharacterLabStage>();
        // The same CharacterTitle prefab is instantiated a second time, into the lab title
        // container.
        var labTitle = Instantiate(_prefabs.CharacterTitle, _toolContainers.LabTitleContainer).GetComponent<EditorTitle>();

        // Parented to GameBuilderContainer, the same container the game builder prefab uses in
        // InitializeGameMode.
        var gameplayController = Instantiate(_prefabs.Gameplay, _toolContainers.GameBuilderContainer).GetComponent<GameplayController>();

        // Injection must come before Initialize, which receives the metadata only after every tool
        // is in place.
        _characterEditor.InjectTools(
            EditorTools.BundleForCharacterEditor(
                title,
                paintBoard,
                register,
                paintPalette,
                brightnessSelector,
                hueSelector,
                adjustmentTools,
                timeline,
                fpsController,
                testButton,       
                FrameTextureBuffer,
                stateController,
                labButton,
                labPanel,
                labBackButton,
                labTestButton,
                labStage,
                labTitle,
                rootContainer: _toolContainers.CanvasRoot,
                primaryBodyContainer: _toolContainers.PrimaryBody,
                primaryFooterContainer: _toolContainers.PrimaryFooter,
                secondaryBodyContainer: _toolContainers.SecondaryBody,
                secondaryFooterContainer: _toolContainers.SecondaryFooter,
                gameplayController: gameplayController,
                canvasRoot: canvas,
                backgroundScroller: _scrollingBackground,
                endTestButtonPrefab: _prefabs.EndTestButton,
                testRoomSelectPrefab: _prefabs.TestRoomSelectPrefab,
                onCaptureClicked: OnCaptureClicked
            )
        );
        

        // All three pixel editors receive 8 as their second Initialize argument.
        _characterEditor.Initialize(meta, 8);

        // Switches the scrolling backdrop to its character editor look after the editor is ready.
        _scrollingBackground.ShowForEditor(EditorState.Mode.Character);
    }
    public void InitializeDecorationMode(DecorationMetaData meta) {
        // Same sequence as the character editor, but with a smaller bundle: no test button, lab
        // tools or gameplay controller.
        _decorationEditor = new DecorationEditorController();

        //Primary (everything not in Lab)
        var title = Instantiate(_prefabs.DecorationTitle, _toolContainers.TitleContainer).GetComponent<EditorTitle>();
        var paintBoard = Instantiate(_prefabs.DecorationPaintBoard, _toolContainers.PaintBoardContainer).GetComponent<PaintBoard>();
        var register = Instantiate(_prefabs.DecorationColorRegister, _toolContainers.RightSideContainer).GetComponent<Register>();
        var paintPalette = Instantiate(_prefabs.DecorationColorPaletteGroup, _toolContainers.RightSideContainer).GetComponent<ColorPaletteGroup>();
        var brightnessSelector = paintPalette.GetComponentInChildren<BrightnessSelector>(true);
        var hueSelector = paintPalette.GetComponentInChildren<HueSelector>(true);
        var adjustmentTools = Instantiate(_prefabs.DecorationAdjustmentTools, _toolContainers.LeftSideContainer).GetComponent<AdjustmentToolController>();
        var timeline = Instantiate(_prefabs.DecorationTimeline, _toolContainers.TimelineContainer).GetComponent<Timeline>();
        var fpsController = Instantiate(_prefabs.DecorationFpsTools, _toolContainers.PreviewContainer).GetComponent<FPSController>();

        _decorationEditor.InjectTools(
            EditorTools.BundleForDecorationEditor(
                title,
                paintBoard,
                register,
                paintPalette,
                brightnessSelector,
                hueSelector,
                adjustmentTools,
                timeline,
                fpsController,
                FrameTextureBuffer,
                rootContainer: _toolContainers.CanvasRoot,
                onCaptureClicked: OnCaptureClicked
            )
        );

        _decorationEditor.Initialize(meta, 8);

        _scrollingBackground.ShowForEditor(EditorState.Mode.Art);
    }
    public void InitializeGameMode(GameMetaData meta, bool isNewGame) {
        // Records the game's server id with ExceptionHandler before anything else, so errors
        // raised while loading can be tied to this game.
        ExceptionHandler.LastKnownGameId = meta.ServerId;
        
        // The GameEditorController component lives below the prefab root, so it is found with
        // GetComponentInChildren. worldPositionStays keeps the prefab's world placement under the
        // new parent.
        GameEditorController = Instantiate(_prefabs.GameBuilderPrefab, _toolContainers.GameBuilderContainer, worldPositionStays: true).GetComponentInChildren<GameEditorController>();

        // Music tracks for the game are requested before the editor initializes and loads the
        // game.
        _servicesManager.S3DataService.FetchAllTracksForGame(meta.settings.GlobalMusic, meta.asset.MusicTriggerTrackList);
    
        // Initialize must come before LoadGame. isNewGame is true only from OnCreate and false
        // from the library paths.
        GameEditorController.Initialize(listener: this, camera: _uiCamera, rootContainer: _toolContainers.CanvasRoot, onCaptureClicked: OnCaptureClicked);
        GameEditorController.LoadGame(meta, isNewGame);

        // The game editor disables the scrolling backdrop rather than showing a mode-specific one.
        _scrollingBackground.Disable();
    }
    public void InitializeBackgroundMode(BackgroundMetaData meta) {
        // Builds the background editor. It has extra tools the other editors lack: a paint option
        // toggle found inside the register, brush size, snap-to-grid, zoom and a stamps palette.
        // It uses the background texture buffer instead of the frame buffer.
        _backgroundEditor = new BackgroundEditorController();

        //Primary (everything not in Lab)
        var title = Instantiate(_prefabs.BackgroundTitle, _toolContainers.TitleContainer).GetComponent<EditorTitle>();
        var paintBoard = Instantiate(_prefabs.BackgroundPaintBoard, _toolContainers.PaintBoardContainer).GetComponent<PaintBoard>();
        var register = Instantiate(_prefabs.BackgroundColorRegister, _toolContainers.RightSideContainer).GetComponent<Register>();
        var toggle = register.GetComponentInChildren<PaintOptionToggle>(true);
        var paintPalette = Instantiate(_prefabs.BackgroundColorPaletteGroup, _toolContainers.RightSideContainer).GetComponent<ColorPaletteGroup>();
        var brightnessSelector = paintPalette.GetComponentInChildren<BrightnessSelector>(true);
        var hueSelector = paintPalette.GetComponentInChildren<HueSelector>(true);
        var brushSizeSelector = Instantiate(_prefabs.BrushSizeTool, _toolContainers.RightSideContainer).GetComponent<BrushSizeSelector>();
        var adjustmentTools = Instantiate(_prefabs.BackgroundAdjustmentTools, _toolContainers.LeftSideContainer).GetComponent<AdjustmentToolController>();
        var snapToGrid = Instantiate(_prefabs.SnapToGridToggle, _toolContainers.LeftSideContainer).GetComponent<SnapToGridToggle>();
        var zoomToggle = Instantiate(_prefabs.ZoomToggle, _toolContainers.LeftSideContainer).GetComponent<ZoomToggle>();
        // The stamps palette goes into TimelineContainer, and the same container is passed to the
        // bundle as timelineContainer.
        var stampsPalette = Instantiate(_prefabs.StampsPalette, _toolContainers.TimelineContainer).GetComponent<StampsPalette>();

        _backgroundEditor.InjectTools(
            EditorTools.BundleForBackgroundEditor(
                title,
                paintBoard,
                toggle,
                register,
                paintPalette,
                brightnessSelector,
                hueSelector,
                brushSizeSelector,
                adjustmentTools,
                snapToGrid,
                zoomToggle,
                stampsPalette,
                _backgroundTextureBuffer,
                rootContainer: _toolContainers.CanvasRoot,
                onCaptureClicked: OnCaptureClicked, 
                timelineContainer: _toolContainers.TimelineContainer)
        );

        _backgroundEditor.Initialize(meta, 8);
        
        _scrollingBackground.ShowForEditor(EditorState.Mode.Background);
    }

    //Editor Master Controller
    public void HandleServerError(ServerError error) {
        // Shared error callback for the class-library publish, delete, share and badge requests;
        // it defers to the notification center's default handling.
        Notifications.DefaultServerErrorHandler(error);
    }

    public void HandleServerErrorWithMessage(ServerError error, string message) {
        Notifications.DefaultServerErrorHandlerWithMessage(error, message);
    }

    /// <summary>
    /// Guests are logged out locally and sent home with no server call. Other users are logged out
    /// on the server with their class code. The scene then goes Home whether the call succeeds or
    /// fails, and a failure is only logged.
    /// </summary>
    void OnLogoutComplete() {
        if (UserSessionPrefs.IsGuest) {
            UserSessionPrefs.Logout();
            SingletonComponent<BloxelsSceneManager>.Instance.ForceGoHome();
        }
        else {
            DataService.LogoutUser(UserSessionPrefs.ClassCode,
                delegate {

                    SingletonComponent<BloxelsSceneManager>.Instance.GoTo(SceneName.Home);
                },
                delegate (ServerError error) {
                    Debug.LogError(error);
                    SingletonComponent<BloxelsSceneManager>.Instance.GoTo(SceneName.Home);
                }
            );
        }
    }


    /// <summary>
    /// If a game editor exists, the game is saved first behind a loading panel, and the logout
    /// continues from the save callback. The pixel editors are not saved on this path.
    /// </summary>
    public void OnLogout() {
        if (GameEditorController != null) {
            Notifications.ShowLoadingPanel();

            GameEditorController.SaveGame(delegate(IAssetMetaData meta) {
                OnLogoutComplete();
            });
        } else {
            OnLogoutComplete();
        }
    }

    /// <summary>
    /// This overload only logs an error; mode switches go through the EditorState.Mode overload.
    /// </summary>
    public void OnModeChange(IEditorMode<IAssetMetaData> editorMode) {
        Debug.LogError("Not Implemented");
    }

    /// <summary>
    /// Disables the editor of the mode being left. Game only logs a message, and None or any other
    /// value logs an error, which is what happens when no mode has been chosen yet.
    /// </summary>
    void CleanupForCurrentMode()
    {
        switch (CurrentMode)
        {
            case EditorState.Mode.Art:
                if (_decorationEditor != null) { _decorationEditor.Disable(); }
                break;

            case EditorState.Mode.Character:
                if (_characterEditor != null) { _characterEditor.Disable(); }
                break;

            case EditorState.Mode.Background:
                if (_backgroundEditor != null) { _backgroundEditor.Disable(); }
                break;

            case EditorState.Mode.Game:
                Debug.Log("Oh hi I'm Mark, I don't play well with others...");
                break;

            case EditorState.Mode.None:
            default:
                Debug.LogError("Can't clean up nothing...");
                break;
        }
    }

    public void OnModeChange(EditorState.Mode mode) {
        // Runs before CurrentMode is reassigned, so the logged screen name is built from the mode
        // being left.
        AnalyticsManager.VisitedScreen(SceneName.EditorLayout, CurrentMode + " Builder");

        // Input stays blocked until both flags are true. When the mode is unchanged there is no
        // title transition, so the transition flag starts true and only the server call gates the
        // unblock.
        bool hasFinishedTransition = true;
        bool hasFinishedServerCall = false;

		InputBlockingManager.Instance.RegisterBlock(this);

		// Must run before CurrentMode is reassigned, so it disables the editor being left rather
		// than the one being entered.
		CleanupForCurrentMode();

        //Show the initial steup panel, or the headers and the transition
        if (BuilderIntroPanel.gameObject.activeInHierarchy) {
            BuilderIntroPanel.Hide();
            _toolContainers.ModeButtonsContainer.gameObject.SetActive(true);
        }
       
        if (mode != CurrentMode) {
            hasFinishedTransition = false;

            // The title screen shows the settings for the target mode, looked up in
            // _settingsLookup.
            TitleScreen.Show(_settingsLookup[mode]);
            TitleScreen.OnComplete.AddListener(delegate {                 
                hasFinishedTransition = true;

                // Either callback may finish first, so both check both flags. For example, if the
                // session check returns first, it sets its flag but leaves the block; when the
                // transition then completes, both are true and input is unblocked.
                if (hasFinishedTransition && hasFinishedServerCall) {
					InputBlockingManager.Instance.UnregisterBlock(this);
				}
            });
        }

        // Set before the session check returns, so a save or cleanup that runs in between already
        // targets the new mode.
        CurrentMode = mode;

        // Highlights the header button for the new mode.
        SelectModeButton(mode);

        // On success this clears every tool container, so the previous editor's UI is destroyed
        // only after the session is confirmed. It then switches the library and the backdrop to
        // the new mode. On failure input is unblocked at once, even if the title transition is
        // still running.
        DataService.VerifySession(delegate (HealthResponse health) {
            Debug.Log(String.Format("Is this user a trial user? {0}", UserSessionPrefs.ActiveUser.Subscription.isTrial));
            hasFinishedServerCall = true;
            
            ClearContainers();
            
            EditorModeLibrary.SwitchMode(mode);

			_scrollingBackground.ShowForSplashPanel(mode);

			if (hasFinishedTransition && hasFinishedServerCall) {
				InputBlockingManager.Instance.UnregisterBlock(this);
			}
		}, delegate(ServerError error) {
			hasFinishedServerCall = true;

			InputBlockingManager.Instance.UnregisterBlock(this);

			// When TryConnectionMessaging returns false, the user is notified, logged out and sent
			// home.
			if (!Notifications.TryConnectionMessaging(error)) {
				Notifications.NotifyUserLogoutAndReturnHome();	
			}
			

		});
    }

    void SelectModeButton(EditorState.Mode mode) {
        // Passing true includes inactive buttons, since the container can be hidden. The button
        // whose Mode matches is set active and every other one inactive.
        var buttons = _toolContainers.ModeButtonsContainer.GetComponentsInChildren<ModeButton>(true);

        foreach (var button in buttons) {
            if (button.Mode != mode) { button.SetInActive(); }
            else { button.SetActive(); }
        }
    }

    public void OnUpdateAccountInfo() {
        // Refreshes the name on the header badge from the active user.
        UserAvatar.SetName(UserSessionPrefs.ActiveUser.username);
    }

    /// <summary>
    /// The badge is updated before the user check, so the new image shows even if the save is
    /// skipped. The local avatar copy is serialized only after the server accepts it, and a failed
    /// save shows the error with a message.
    /// </summary>
    public void OnUpdateAvatar(Texture texture, Frame frameToSave) {
        UserAvatar.UpdateBadge(texture);

        if (UserSessionPrefs.ActiveUser == null) {
            Notifications.NotifyUserLogoutAndReturnHome();

            return;
        }

        DataService.SaveAvatar(UserSessionPrefs.ActiveUser._id, frameToSave, delegate {

            UserSessionPrefs.SerializeAvatar(frameToSave);

        }, delegate (ServerError error) {

            HandleServerErrorWithMessage(error, "There was an error saving your Avatar to your account. Please try again or logout & restart the app if the problem continues. \nError : " + error.message);
        });
    }

    public void OnUserBadgesError(ServerError error) { HandleServerError(error); }

    /// <summary>
    /// Only a non-null, non-empty array updates and persists the user's badges. TryActivateBadges
    /// runs in every case, including null.
    /// </summary>
    public void OnUserBadgesReceived(Badge[] badges) {
        if ( badges != null && badges.Length > 0) {
            UserSessionPrefs.ActiveUser.UpdateBadges(badges);
            UserSessionPrefs.SerializeUserSession(UserSessionPrefs.ActiveUser);

        }

        UserMenu.BadgeController.TryActivateBadges();
    }

    void OnNavMenuClick() {
        // Opens the nav menu and registers it with Notifications as the active popup.
        NavMenu.Open();
        Notifications.SetActivePopup(NavMenu.gameObject);
    }

    public void OnUserMenuClick() {
        // The null-conditional passes a null username when no user is active.
        UserMenu.Open(UserAvatar.UserSprite.texture, UserSessionPrefs.ActiveUser?.username);
    }

    public void OnUserMenuClose() { }

    public void OnUserMenuOpen() {
        // Badges are requested only during an active edu session; the reply goes to
        // OnUserBadgesReceived or OnUserBadgesError.
        if (UserSessionPrefs.HasActiveEduSession()) { _servicesManager.DataService.GetBadgesForUser(UserSessionPrefs.ClassCode, UserSessionPrefs.ActiveUser._id, OnUserBadgesReceived, OnUserBadgesError); }
    }


    /// <summary>
    /// Blocks input and shows loading, then creates a blank asset of the chosen type through
    /// AssetManager. The create callback unblocks and opens the editor with the returned metadata,
    /// cast with as, so a mismatched type arrives as null. Each branch must balance its
    /// RegisterBlock with an UnregisterBlock.
    /// </summary>
    public void OnCreate(EditorState.Mode mode) {
        InputBlockingManager.Instance.RegisterBlock(this);
        Notifications.ShowLoadingPanel();

        switch (mode) {
            case EditorState.Mode.Art:
                EditorModeLibrary.Hide();

                var decoration = DataStructures.Utilities.CreateBlankDecoration();
                SingletonComponent<AssetManager>.Instance.Create(decoration, delegate(IAssetMetaData meta) {
                    InputBlockingManager.Instance.UnregisterBlock(this);
                    Notifications.RemoveLoadingPanel();

                    InitializeDecorationMode(meta as DecorationMetaData);
                });

                break;

            case EditorState.Mode.Character:
                EditorModeLibrary.Hide();

                var character = DataStructures.Utilities.CreateBlankCharacter();

                SingletonComponent<AssetManager>.Instance.Create(character, delegate (IAssetMetaData meta) {
                    InputBlockingManager.Instance.UnregisterBlock(this);
                    Notifications.RemoveLoadingPanel();

                    InitializeCharacterMode(meta as CharacterMetaData);
                });
                break;

            case EditorState.Mode.Background:
                EditorModeLibrary.Hide();
                
                var background = new Background();

                SingletonComponent<AssetManager>.Instance.Create(background, delegate (IAssetMetaData meta) {
                    InputBlockingManager.Instance.UnregisterBlock(this);
                    Notifications.RemoveLoadingPanel();

                    InitializeBackgroundMode(meta as BackgroundMetaData);
                });
                break;

            case EditorState.Mode.Game:
                // Game creation waits on the user to pick an engine, so the block and loading
                // panel are lifted first and applied again once a type is chosen.
                InputBlockingManager.Instance.UnregisterBlock(this);
                Notifications.RemoveLoadingPanel();

                EditorModeLibrary.ShowGameEngineSelect(delegate(GameSettings.Type type) {
                    Notifications.ShowLoadingPanel();
                    InputBlockingManager.Instance.RegisterBlock(this);

                    EditorModeLibrary.Hide();

                    // PlatformAdventure gets a freshly created default game; any other type uses
                    // DefaultAssets.Instance.DefaultTopDown.
                    var game = type == GameSettings.Type.PlatformAdventure ? DataStructures.Utilities.CreateDefaultGame() : DefaultAssets.Instance.DefaultTopDown;

                    SingletonComponent<AssetManager>.Instance.Create(game, type, delegate (IAssetMetaData meta) {
                        InputBlockingManager.Instance.UnregisterBlock(this);
                        Notifications.RemoveLoadingPanel();
                        // true tells the game editor this is a new game, unlike the library paths,
                        // which pass false.
                        InitializeGameMode(meta as GameMetaData, true);
                    });
                });

                break;

            default:
                InputBlockingManager.Instance.UnregisterBlock(this);
                Notifications.RemoveLoadingPanel();
                Debug.LogError("Somehow we made it into an editor mode that doesn't exist");
                break;
        }
    }

    public void OnViewAllAssets(AssetType type) {
        // Opens the overlay as the active popup in its current category, with
        // OnAssetDetailsPanelOpenPressed as the callback for opening an asset.
        Notifications.SetActivePopup(LibraryOverlay.gameObject);
        LibraryOverlay.ShowWithDetailsPanel(type, OnAssetDetailsPanelOpenPressed, null, LibraryOverlay.CurrentCategory);
    }

    public void OnModeLibraryViewPressed(ILibraryView view) {
        EditorModeLibrary.OpenAssetOptions(view);
    }

    public void OnAssetDetailsPanelOpenPressed(IAssetMetaData meta) {
        // The type pattern on the asset picks the editor, and the metadata is cast to the matching
        // type. An unknown asset type only logs, and the mode library is hidden in every case.
        switch (meta.Asset) {
            case Game game:
                InitializeGameMode(meta as GameMetaData, false);
                break;

            case Character character:
                InitializeCharacterMode(meta as CharacterMetaData);
                break;

            case Decoration decoration:
                InitializeDecorationMode(meta as DecorationMetaData);
                break;

            case Background background:
                InitializeBackgroundMode(meta as BackgroundMetaData);
                break;

            default:
                Debug.LogError(string.Format("No idea what {0} is", meta.Asset.GetType()));
                break;
        }

        EditorModeLibrary.Hide();
    }

    public void OnModeLibraryEditPressed(ILibraryView view, Action onSuccess) {
        // Input is unblocked inside each download callback, after which onSuccess runs before the
        // editor opens. The default branch only logs.
        InputBlockingManager.Instance.RegisterBlock(this);

        switch (view) {
            case GameContentView gameView:
                gameView.DownloadAsset(meta => {
                    InputBlockingManager.Instance.UnregisterBlock(this);
                    onSuccess();

                    InitializeGameMode(meta, false);
                    EditorModeLibrary.Hide();
                });

                break;

            case CharacterContentView characterView:
                characterView.DownloadAsset(meta => {
                    InputBlockingManager.Instance.UnregisterBlock(this);
                    onSuccess();

                    InitializeCharacterMode(meta);
                    EditorModeLibrary.Hide();
                });

                break;

            case ArtContentView artView:
                artView.DownloadAsset(meta => {
                    InputBlockingManager.Instance.UnregisterBlock(this);
                    onSuccess();

                    InitializeDecorationMode(meta);
                    EditorModeLibrary.Hide();
                });

                break;

            case BackgroundContentView backgroundView:
                backgroundView.DownloadAsset(meta => {
                    InputBlockingManager.Instance.UnregisterBlock(this);
                    onSuccess();

                    InitializeBackgroundMode(meta);
                    EditorModeLibrary.Hide();
                });

                break;

            default:
                Debug.LogError("Not Implemented");
                break;
        }
    }

    /// <summary>
    /// Downloads the asset, clones its metadata and saves the clone as a new server asset. The
    /// server id from the save is written back into the clone, and the editor opens on the clone,
    /// so the downloaded original is not edited. Input and the loading panel are released only
    /// after the save returns.
    /// </summary>
    public void OnModeLibraryDuplicatePressed(ILibraryView view, Action onSuccess) {
        InputBlockingManager.Instance.RegisterBlock(this);
        Notifications.ShowLoadingPanel();

        switch (view) {

            case GameContentView gameView:
                gameView.DownloadAsset(meta => {

                    var clone = meta.Clone() as GameMetaData;

                    SingletonComponent<AssetManager>.Instance.Save(clone, serverResponse => {
                        clone.serverId = serverResponse.ServerId;

                        InputBlockingManager.Instance.UnregisterBlock(this);
                        Notifications.RemoveLoadingPanel();
                        onSuccess();

                        InitializeGameMode(clone, false);
                        EditorModeLibrary.Hide();
                    });
                });

                break;

            case CharacterContentView characterView:
                characterView.DownloadAsset(meta => {

                    var clone = meta.Clone() as CharacterMetaData;

                    SingletonComponent<AssetManager>.Instance.Save(clone, serverResponse => {
                        clone.serverId = serverResponse.ServerId;

                        InputBlockingManager.Instance.UnregisterBlock(this);
                        Notifications.RemoveLoadingPanel();

                        onSuccess();
                        InitializeCharacterMode(clone);
                        EditorModeLibrary.Hide();
                    });
                });

                break;

            case ArtContentView artView:
                artView.DownloadAsset(meta => {

                    var clone = meta.Clone() as DecorationMetaData;
                    SingletonComponent<AssetManager>.Instance.Save(clone, serverResponse => {
                        clone.serverId = serverResponse.ServerId;

                        InputBlockingManager.Instance.UnregisterBlock(this);
                        Notifications.RemoveLoadingPanel();

                        onSuccess();
                        InitializeDecorationMode(clone);
                        EditorModeLibrary.Hide();
                    });
                });

                break;

            case BackgroundContentView backgroundView:
                backgroundView.DownloadAsset(meta => {

                    var clone = meta.Clone() as BackgroundMetaData;
                    SingletonComponent<AssetManager>.Instance.Save(clone, serverResponse => {
                        clone.serverId = serverResponse.ServerId;

                        InputBlockingManager.Instance.UnregisterBlock(this);
                        Notifications.RemoveLoadingPanel();

                        onSuccess();
                        InitializeBackgroundMode(clone);
                        EditorModeLibrary.Hide();
                    });
                });

                break;

            default:
                Debug.LogError("Not Implemented");
                break;
        }
    }

    public void OnModeLibraryDeleteConfirm(string id, AssetType type, Action onSuccess) {
        // Reaches DataService through the singleton directly, which is the same object the
        // DataService property returns. On success the library completes the deletion and runs
        // onSuccess.
        SingletonComponent<PelvaNix.Bloxels.EduWebservice.ServicesManager>.Instance.DataService.DeleteAsset(id, type, delegate() {
            EditorModeLibrary.DeleteAssetSuccess(onSuccess);
            },
            HandleServerError
        );
    }

    public void OnModeLibraryShareConfirm(string id, AssetType type, Action onSuccess) {
        // Publishes an empty asset of the given type to the active user's class code; the library
        // is then told the share succeeded.
        SingletonComponent<PelvaNix.Bloxels.EduWebservice.ServicesManager>.Instance.DataService.PublishEmptyAsset(UserSessionPrefs.ClassCode, id, type, delegate () {
                EditorModeLibrary.ShareAssetSuccess(onSuccess);
            }, 
            HandleServerError
        );
    }

    public void OnTestGameplayStart() {
        // The header is hidden while a test play runs and restored by OnTestGameplayEnd.
        _toolContainers.HeaderContainer.gameObject.SetActive(false);
    }

    public void OnTestGameplayEnd() {
        _toolContainers.HeaderContainer.gameObject.SetActive(true);
    }

    public GameObject OnEditorMapInstantiate() {
        // SetAsLastSibling makes the map the last child, so it renders above the other UI in its
        // container.
        GameObject mapInstance = Instantiate(_prefabs.GameEditorMapPrefab, _toolContainers.GameEditorMapContainer);
        mapInstance.transform.SetAsLastSibling();

        return mapInstance;
    }

    public void OnEditorMapDestroy() {
        // Destroy is deferred to the end of the frame, so childCount stays fixed during the loop
        // and every child is reached.
        for (int i = 0; i < _toolContainers.GameEditorMapContainer.childCount; i++) {
            Destroy(_toolContainers.GameEditorMapContainer.GetChild(i).gameObject);
        }
    }


    /// <summary>
    /// Renders every frame of a decoration into a GIF and hands the file to the notification center
    /// for sharing. The caller supplies gifFrames, colorBuffer and byteBuffer; gifFrames is cleared
    /// first so it can be reused across calls. The file is named from the title and id arguments.
    /// This body matches the DecorationMetaData overload, so changes belong in both.
    /// </summary>
    public static void Share(Decoration decoration, string title, int id, List<GIFFrame> gifFrames, Color32[] colorBuffer, byte[] byteBuffer, Share.Type type) {
        gifFrames.Clear();

        foreach (Frame frame in decoration.Frames) {
            // Writes this frame's colors into colorBuffer, using byteBuffer as the source, before
            // a 13 by 13 GIFFrame is built from colorBuffer.
            frame.GetColors32(byteBuffer, colorBuffer);

            GIFFrame gifFrame = new GIFFrame(13, 13, colorBuffer);
            gifFrames.Add(gifFrame);
        }

        // Uses a single global color table and frame timing from the decoration's FPS. The black
        // block color is treated as transparent.
        GIFEncoder encoder = new GIFEncoder();
        encoder.useGlobalColorTable = true;
        encoder.repeat = 0;
        encoder.FPS = decoration.FPS;
        encoder.transparent = ColorUtilities.blockRGB32[BlockColor.Black];
        encoder.dispose = 1;

        MemoryStream memory = new MemoryStream();

        // Encoding writes into the memory stream, which is read back after Finish.
        encoder.Start(memory);

        //NOTE: I don't know why I have to flip it here, but the stupid thing gets saved out and eqiupped upside down
        foreach (GIFFrame frame in gifFrames) {
            // Each frame is resized by 8 and flipped right before being added to the encoder.
            frame.IncreaseSize(8);
            frame.Flip();

            encoder.AddFrame(frame);
        }

        encoder.Finish();

        byte[] bytes = memory.GetBuffer();

        // Creates the Share folder on first use. This relies on Initialize having set
        // ShareDirectory.
        if (!Directory.Exists(ShareDirectory)) { Directory.CreateDirectory(ShareDirectory); }

        // For example, with title "Cat" and id 7 the file is Share/Cat-7.gif. The title is used in
        // the file name as given.
        var pathToBeFile = string.Format("{0}/{1}-{2}.gif", ShareDirectory, title, id);
        File.WriteAllBytes(pathToBeFile, bytes);

        memory.Close();

        // Only the file path and share type are passed on; the share itself happens in the
        // notification center.
        SingletonComponent<NotificationCenter>.Instance.ShareArt(pathToBeFile, type);
    }

    /// <summary>
    /// Same GIF pipeline as the overload above, but the asset, title and id are taken from the
    /// metadata, with InternalId as the id.
    /// </summary>
    public static void Share(DecorationMetaData decorationMeta, List<GIFFrame> gifFrames, Color32[] colorBuffer, byte[] byteBuffer, Share.Type type) {

        Decoration decoration = decorationMeta.asset;

        gifFrames.Clear();

        foreach (Frame frame in decoration.Frames) {
            frame.GetColors32(byteBuffer, colorBuffer);

            GIFFrame gifFrame = new GIFFrame(13, 13, colorBuffer);
            gifFrames.Add(gifFrame);
        }

        GIFEncoder encoder = new GIFEncoder();
        encoder.useGlobalColorTable = true;
        encoder.repeat = 0;
        encoder.FPS = decoration.FPS;
        encoder.transparent = ColorUtilities.blockRGB32[BlockColor.Black];
        encoder.dispose = 1;

        MemoryStream memory = new MemoryStream();

        encoder.Start(memory);

        //NOTE: I don't know why I have to flip it here, but the stupid thing gets saved out and eqiupped upside down
        foreach (GIFFrame frame in gifFrames) {
            frame.IncreaseSize(8);
            frame.Flip();

            encoder.AddFrame(frame);
        }

        encoder.Finish();

        byte[] bytes = memory.GetBuffer();

        if (!Directory.Exists(ShareDirectory)) { Directory.CreateDirectory(ShareDirectory); }

        // For example, a metadata title "Cat" with InternalId 7 produces Share/Cat-7.gif.
        var pathToBeFile = string.Format("{0}/{1}-{2}.gif", ShareDirectory, decorationMeta.title, decorationMeta.InternalId);
        File.WriteAllBytes(pathToBeFile, bytes);

        memory.Close();

        SingletonComponent<NotificationCenter>.Instance.ShareArt(pathToBeFile, type);
    }

    /// <summary>
    /// Writes a background as a PNG. Its colors go into colorBuffer, then into the caller's
    /// texture, which is scaled up by 4 and encoded. SetPixels32 needs colorBuffer's length to
    /// equal the texture's width times height.
    /// </summary>
    public static void Share(BackgroundMetaData backgroundMeta, Color32[] colorBuffer, byte[] byteBuffer, Texture2D textureBuffer, Share.Type type) {
        Background background = backgroundMeta.asset;

        background.GetColors32(byteBuffer, colorBuffer);

        textureBuffer.SetPixels32(colorBuffer);
        textureBuffer.Upscale(4);
        var bytes = textureBuffer.EncodeToPNG();

        if (!Directory.Exists(ShareDirectory)) { Directory.CreateDirectory(ShareDirectory); }

        // Named from the metadata title and the background asset's InternalId, so "Sky" with id 3
        // gives Share/Sky-3.png.
        var pathToBeFile = string.Format("{0}/{1}-{2}.png", ShareDirectory, backgroundMeta.title, background.InternalId);
        File.WriteAllBytes(pathToBeFile, bytes);

        SingletonComponent<NotificationCenter>.Instance.ShareArt(pathToBeFile, type);
    }
}
}
