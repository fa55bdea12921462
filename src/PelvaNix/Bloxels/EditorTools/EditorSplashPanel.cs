/*
 * Shows the library splash screen for one editor mode, with a create button, the user's own assets
 * and per-asset actions. Initialize first plays the title animation, then verifies the session.
 * Only when the session is valid does it set the mode, show the panel and load the library grid
 * for that mode's asset type. Choosing a library item opens an options panel, which can lead back
 * to OpenAssetForLibraryView, ShareAsset or DeleteAsset. The panel hides itself when the editor
 * state reports that an editor was selected.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Library;
using TMPro;
using UnityEngine;
using PelvaNix.UI;
using System.Collections.Generic;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities.UI;

namespace PelvaNix.Bloxels.EditorTools {
    /// <summary>
    /// Sets the icon, title and background color that TitleScreenV2.Show uses for each editor mode.
    /// </summary>
    [System.Serializable]
    public struct BuilderSettings {
        public Sprite icon;
        public string title;
        public Color32 color;

        public BuilderSettings(Sprite icon, string title, Color32 color) {
            this.icon = icon;
            this.title = title;
            this.color = color;
        }
    }

    public class EditorSplashPanel : EditorPanel, IHandleServerError {
        [Header("Canvas")]
        [SerializeField] private GameBuilderCanvas _gameCanvas;
        [SerializeField] private CharacterCanvas _characterCanvas;
        [SerializeField] private DecorationCanvas _decorationCanvas;
        [SerializeField] private BackgroundCanvas _backgroundCanvas;

        [Space]
        [Header("Library")]
        [SerializeField] LibraryController _splashLibraryController;
        [SerializeField] ShareSuccessPanel _shareSuccess;
        [SerializeField] BuilderSettings _gameBuilderSettings;
        [SerializeField] BuilderSettings _characterBuilderSettings;
        [SerializeField] BuilderSettings _artBuilderSettings;
        [SerializeField] BuilderSettings _backgroundBuilderSettings;
        [SerializeField] TitleScreenV2 _titleScreen;

        [Space]
        [Header("Create")]
        [SerializeField] private UIInteractable _createButton;
        [SerializeField] private TextMeshProUGUI _createNewText;
        
        [Space]
        [Header("Library")]
        [SerializeField] private UIInteractable _viewAllAssetsButton;

        [Space]
        [Header("Asset Options")]
        [SerializeField] private GameObject _assetOptionsPrefab;
        [SerializeField] private RectTransform _assetOptionsParent;
        
        private LibraryState _libraryState;
        private EditorState _editorState;

        /// <summary>
        /// The \n splits each create label over two lines.
        /// </summary>
        const string CREATE_ART = "Create\nNew Art";
        const string CREATE_CHARACTER = "Create\nNew Character";
        const string CREATE_BACKGROUND = "Create\nNew Background";
        const string CREATE_GAME = "Create\nNew Game";

        const string CAPTURE_ART = "Capture New Art";
        const string CAPTURE_CHARACTER = "Capture New Character";
        const string CAPTURE_BACKGROUND = "Capture New Background";
        const string CAPTURE_GAME = "Capture New Layout";

        const string ART = " Pieces of Art";
        const string GAMES = " Games";
        const string CHARACTERS = " Characters";
        const string BACKGROUNDS = " Backgrounds";
        const string IN_LIBRARY = " in Your Library";

        /// <summary>
        /// Looked up by InitDynamicElements. A mode with no entry, such as None, makes the indexer
        /// throw KeyNotFoundException.
        /// </summary>
        Dictionary<EditorState.Mode, string> createLookup = new Dictionary<EditorState.Mode, string>() {
            { EditorState.Mode.Art, CREATE_ART },
            { EditorState.Mode.Character, CREATE_CHARACTER },
            { EditorState.Mode.Background, CREATE_BACKGROUND },
            { EditorState.Mode.Game, CREATE_GAME },
        };

        Dictionary<EditorState.Mode, string> captureLookup = new Dictionary<EditorState.Mode, string>() {
            { EditorState.Mode.Art, CAPTURE_ART },
            { EditorState.Mode.Character, CAPTURE_CHARACTER },
            { EditorState.Mode.Background, CAPTURE_BACKGROUND },
            { EditorState.Mode.Game, CAPTURE_GAME },
        };

        /// <summary>
        /// Built in Awake and not as a field initializer, because C# field initializers cannot read
        /// instance fields such as the serialized settings.
        /// </summary>
        Dictionary<EditorState.Mode, BuilderSettings> _settingsLookup;
        
        [SerializeField] private GridOptions _smallGrid;
        [SerializeField] private GridOptions _mediumGrid;
        [SerializeField] private GridOptions _largeGrid;

        public NotificationCenter Notifications {
            get {
                return NotificationCenter.Instance;
            }
        }

        #region Lifecycle

        private void Awake() {

            _editorState = EditorState.Instance;
            _libraryState = LibraryState.Instance;

            _settingsLookup = new Dictionary<EditorState.Mode, BuilderSettings>() {
                { EditorState.Mode.Art, _artBuilderSettings },
                { EditorState.Mode.Character, _characterBuilderSettings },
                { EditorState.Mode.Background, _backgroundBuilderSettings },
                { EditorState.Mode.Game, _gameBuilderSettings },
            };
        }

        void OnEnable() {
            SetupSubscriptions();
        }

        void OnDisable() {
            DisableSubscriptions();
        }

        public void SetupSubscriptions() {
            _createButton.OnClick += CreatePressed;
            _viewAllAssetsButton.OnClick += HandleViewAllAssetsPressed;

            // Any editor opening hides this splash panel.
            _editorState.OnEditorSelected += EditorSplashPanel_HandleEditorOpened;
        }

        public void DisableSubscriptions() {
            _createButton.OnClick -= CreatePressed;
            _viewAllAssetsButton.OnClick -= HandleViewAllAssetsPressed;

            _editorState.OnEditorSelected -= EditorSplashPanel_HandleEditorOpened;
        }
        #endregion
        
        public void Initialize(EditorState.Mode mode) {
            // Title Screen Animation
            if (mode != _editorState.CurrentMode) {
                _titleScreen.Show(_settingsLookup[mode]);
            }

            // Check Connection
            ServicesManager.Instance.DataService.VerifySession(response => {
                    AnalyticsManager.VisitedScreen(SceneName.EditorLayout, mode + " Library");
                    enabled = true;
                    // Set before Load and InitDynamicElements, which both read mode to choose the
                    // asset type and the label.
                    this.mode = mode;
                    Show();

                    // A panel that deactivates its GameObject on hide has to be reactivated here.
                    if (setInactiveOnHide) {
                        gameObject.SetActive(true);
                    }

                    // A share confirmation left over from an earlier visit is hidden each time the
                    // panel opens.
                    _shareSuccess.gameObject.SetActive(false);

                    Load();
                    InitDynamicElements();
                },
                error => {
                    if (!Notifications.TryConnectionMessaging(error)) {
                        // Banned or Misc Error
                        Notifications.NotifyUserLogoutAndReturnHome();
                    }
                }
            );
        }

        private void SetupAspectRatio() {
            // Uses 3 library columns for 4:3 screens and 4 for 16:10 and 16:9. Other aspect ratios
            // keep the current column count.
            switch (DeviceManager.Instance.GetAspectRatio())
            {
                case DeviceManager.AspectRatio.FourThree:
                    _splashLibraryController.SetColumnCount(3);
                    break;
                case DeviceManager.AspectRatio.SixteenTen:
                case DeviceManager.AspectRatio.SixteenNine:
                    _splashLibraryController.SetColumnCount(4);
                    break;
                default:
                    break;
            }
        }

        private void InitDynamicElements() {
            _createNewText.SetText(createLookup[mode]);
        }

        #region Actions

        private void CreatePressed() {
            // Blocks input while the canvas creates the asset. For the four editor modes, the
            // callback removes the block before opening the editor for the new asset.
            InputBlockingManager.Instance.RegisterBlock(this);
            switch (mode) {
                case EditorState.Mode.Art:
                    _decorationCanvas.Create(meta => {
                        InputBlockingManager.Instance.UnregisterBlock(this);
                        _editorState.OpenEditorForAsset(meta);
                    });
                    break;
                case EditorState.Mode.Character:
                    _characterCanvas.Create(meta => {
                        InputBlockingManager.Instance.UnregisterBlock(this);
                        _editorState.OpenEditorForAsset(meta);
                    });
                    break;
                case EditorState.Mode.Background:
                    _backgroundCanvas.Create(meta => {
                        InputBlockingManager.Instance.UnregisterBlock(this);
                        _editorState.OpenEditorForAsset(meta);
                    });
                    break;
                case EditorState.Mode.Game:
                    _gameCanvas.Create(meta => {
                        InputBlockingManager.Instance.UnregisterBlock(this);
                        _editorState.OpenEditorForAsset(meta);
                    });
                    break;
                default:
                    break;
            }
        }
        #endregion

        # region Library

        private void Load() {
            SetupAspectRatio();

            // Shows only the user's own assets of this mode's type. Selecting one opens an options
            // panel.
            _splashLibraryController.Initialize(
                 LibraryHelper.TypeLookup[mode],
                EditorSplashPanel_HandleSplashLibraryViewSelected,
                category: LibraryController.Category.MyStuff
            );
        }

        private void HandleViewAllAssetsPressed() {
            // Opens the library overlay for all asset types in the overlay's current category.
            LibraryOverlay.ShowWithDetailsPanel(AssetType.All, null, null, LibraryOverlay.CurrentCategory);
        }

        private AssetOptionsPanel OpenAssetOptions() {
            // A new options panel is created for every selection. Its scale is reset to one under
            // the parent.
            GameObject obj = Instantiate(_assetOptionsPrefab, _assetOptionsParent);
            obj.transform.localScale = Vector3.one;
            AssetOptionsPanel panel = obj.GetComponent<AssetOptionsPanel>();
            // Gives the options panel a reference back to this splash panel.
            panel.SetSplashPane(this);
            return panel;
        }

        #endregion

        #region Handlers

        private void EditorSplashPanel_HandleLibraryViewSelected(ILibraryView view) {
            // Does the same as selecting from the splash grid, then closes the library overlay.
            EditorSplashPanel_HandleSplashLibraryViewSelected(view);
            LibraryOverlay.Hide();
        }
        
        private void EditorSplashPanel_HandleSplashLibraryViewSelected(ILibraryView view) {
            OpenAssetOptions().Initialize(view);
        }

        public void OpenAssetForLibraryView(ILibraryView view) {
            // Matches on the view's runtime type. Each known type downloads its asset and passes
            // the result to OpenEditorForAsset. Any other type only logs an error.
            switch (view) {
                case GameContentView gameContentView:
                    gameContentView.DownloadAsset(_editorState.OpenEditorForAsset);
                    break;
                case CharacterContentView characterContentView:
                    characterContentView.DownloadAsset(_editorState.OpenEditorForAsset);
                    break;
                case ArtContentView decorationContentView:
                    decorationContentView.DownloadAsset(_editorState.OpenEditorForAsset);
                    break;
                case BackgroundContentView backgroundContentView:
                    backgroundContentView.DownloadAsset(_editorState.OpenEditorForAsset);
                    break;
                default:
                    Debug.LogError($"Not Implemented");
                    break;
            }
        }

        private void EditorSplashPanel_HandleEditorOpened() {
            Debug.Log($"Handle Editor Opened");
            Hide();
        }

        #endregion

        public void ShareAsset(string serverId, AssetType type) {
            // On a successful publish, the share confirmation is shown with the classroom's name.
            ServicesManager.Instance.DataService.PublishEmptyAsset(UserSessionPrefs.ClassCode, serverId, type,
                () => {
                    _shareSuccess.gameObject.SetActive(true);
                    _shareSuccess.Initialize();
                },
                HandleServerError
            );
        }

        /// <summary>
        /// Request API server to remove an asset
        /// </summary>
        /// <param name="serverId"> HashCode for Asset </param>
        /// <param name="type"> AssetType of Asset </param>
        public void DeleteAsset(string serverId, AssetType type) {
            // On success the library grid is refreshed so the deleted asset disappears.
            ServicesManager.Instance.DataService.DeleteAsset(serverId, type,
                _splashLibraryController.RefreshContent,
                HandleServerError
            );
        }

        public void HandleServerError(ServerError error) {
            // Server errors from sharing and deleting go to the notification center's default
            // handler.
            Notifications.DefaultServerErrorHandler(error);
        }

        public void HandleServerErrorWithMessage(ServerError error, string message) {
            Notifications.DefaultServerErrorHandlerWithMessage(error, message);
        }
    }
}
