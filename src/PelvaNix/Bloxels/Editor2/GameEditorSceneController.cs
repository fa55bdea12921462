/*
 * Hosts the game editor in a scene. On Start it initializes the GameEditorController with itself
 * as listener, and a button opens the library overlay on the user's own content. Picking a game
 * from the overlay downloads it, loads it into the editor as an existing game and closes the
 * overlay. The test gameplay callbacks do nothing here.
 */
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Bloxels.Library;
using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class GameEditorSceneController : MonoBehaviour, IGameEditorListener
    {
        [SerializeField] private Button _buttonOpenMyLibrary = default;
        [SerializeField] private RectTransform _libraryOverlayTarget = default;
        [SerializeField] private GameEditorController _gameEditor = default;

        public GameEditorController GameEditorController { get; private set; }

        private void Start()
        {
            _gameEditor.Initialize(this);
        }

        private void OnEnable()
        {
            TODO.Log("This is a test class. Should be replaced with a real controller.");
            _buttonOpenMyLibrary.onClick.AddListener(ShowMyLibrary);
        }

        private void OnDisable()
        {
            _buttonOpenMyLibrary.onClick.RemoveListener(ShowMyLibrary);
        }

        private void ShowMyLibrary()
        {
            // The overlay lists every asset type in the MyStuff category and slides down over
            // _libraryOverlayTarget with no tap overlay effect.
            LibraryOverlay.Show(
                AssetType.All,
                GameEditorSceneController_HandleLibraryViewSelected,
                hideCallback: null,
                category: LibraryController.Category.MyStuff,
                overlayEffect: TapOverlayEffect.None,
                transitionDirection: Direction.Down,
                target: _libraryOverlayTarget
                );
        }

        private void GameEditorSceneController_HandleLibraryViewSelected(ILibraryView view)
        {
            // Only game content views are handled; any other selection is ignored.
            if (view is GameContentView contentView)
            {
                // Input blocking is registered while the download runs and lifted in its callback,
                // before the game is loaded and the overlay hidden.
                InputBlockingManager.Instance.RegisterBlock(this);
                contentView.DownloadAsset(
                    (meta) =>
                    {
                        InputBlockingManager.Instance.UnregisterBlock(this);
                        _gameEditor.LoadGame(meta, isNewGame: false);
                        LibraryOverlay.Hide();
                    }
                    );
            }
        }

        public void OnTestGameplayStart()
        {
        }

        public void OnTestGameplayEnd()
        {
        }

        public GameObject OnEditorMapInstantiate()
        {
            Debug.LogError("Not Implemented");
            return null;
        }

        public void OnEditorMapDestroy()
        {
            Debug.LogError("Not Implemented");
        }
    }
}
