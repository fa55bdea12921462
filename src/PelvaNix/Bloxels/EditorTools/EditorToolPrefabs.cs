/*
 * Bundles the prefab references an editor scene needs, grouped by editor mode under Inspector
 * headers, as a serializable struct that Unity fills while it is embedded in another component.
 * The fields are private and set only through serialization, and the read-only properties at the
 * bottom are the only way code reads them. Each getter returns its field directly, so a slot left
 * empty in the Inspector comes back as null rather than raising an error.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    /// <summary>
    /// Without this attribute Unity would not serialize the struct's fields when it is used as a
    /// field of a MonoBehaviour or ScriptableObject.
    /// </summary>
    [System.Serializable]
    public struct EditorToolPrefabs
    {
        /// <summary>
        /// Space and Header change only the Inspector layout and have no effect at runtime; each
        /// sits on the first field of its group. This group holds the pieces under the Universal
        /// header.
        /// </summary>
        [Space, Header("Universal"), SerializeField] private GameObject _editorModeLibrary;
        [SerializeField] private GameObject _editorIntroPanel;
        [SerializeField] private GameObject _editorTransitionScreen;
        [SerializeField] private GameObject _libraryOverlay;
        [SerializeField] private GameObject _userMenuButton;
        [SerializeField] private GameObject _navMenuButton;
        [SerializeField] private GameObject _gameModeButton;
        [SerializeField] private GameObject _decorationModeButton;
        [SerializeField] private GameObject _characterModeButton;
        [SerializeField] private GameObject _backgroundModeButton;
        [SerializeField] private GameObject _testButton;
        [SerializeField] private GameObject _userMenu;
        [SerializeField] private GameObject _navMenu;
        [SerializeField] private GameObject _captureManager;

        /// <summary>
        /// The Generic group holds tool widgets such as the brush size tool and the grid, zoom and
        /// paint-option toggles, plus the frame preview and the stamps palette.
        /// </summary>
        [Space, Header("Generic"), SerializeField] private GameObject _framePreview;
        [SerializeField] private GameObject _snapToGridToggle;
        [SerializeField] private GameObject _zoomToggle;
        [SerializeField] private GameObject _brushSizeTool;
        [SerializeField] private GameObject _paintOptionToggle;
        [SerializeField] private GameObject _stampsPalette;

        /// <summary>
        /// Here the attributes stand on their own line; C# still attaches them to the next field,
        /// _characterFpsTools, so the header appears above it.
        /// </summary>
        [Space, Header("Character Builder")]
        [SerializeField] private GameObject _characterFpsTools;
        [SerializeField] private GameObject _characterTimeline;
        [SerializeField] private GameObject _characterAdjustmentTools;
        [SerializeField] private GameObject _characterLabButton;
        [SerializeField] private GameObject _characterPaintBoard;
        [SerializeField] private GameObject _characterColorRegister;
        [SerializeField] private GameObject _characterColorPaletteGroup;
        [SerializeField] private GameObject _characterTitle;
        [SerializeField] private GameObject _characterLabOptionsPanel;
        [SerializeField] private GameObject _characterLabStage;
        [SerializeField] private GameObject _characterLabBackButton;
        [SerializeField] private GameObject _characterLabTestButton;
        [SerializeField] private GameObject _characterLabTitle;
        /// <summary>
        /// _gameplay, _endTestButton and _testRoomSelectPrefab fall under the Character Builder
        /// header even though their names carry no character prefix.
        /// </summary>
        [SerializeField] private GameObject _gameplay;
        [SerializeField] private GameObject _endTestButton;
        [SerializeField] private GameObject _testRoomSelectPrefab;

        /// <summary>
        /// The Decoration Builder group repeats the character group's timeline, FPS, adjustment,
        /// paint board, color register, palette and title slots, but has none of the lab pieces.
        /// </summary>
        [Space, Header("Decoration Builder")]
        [SerializeField] private GameObject _decorationTimeline;
        [SerializeField] private GameObject _decorationFpsTools;
        [SerializeField] private GameObject _decorationAdjustmentTools;
        [SerializeField] private GameObject _decorationPaintBoard;
        [SerializeField] private GameObject _decorationColorRegister;
        [SerializeField] private GameObject _decorationColorPaletteGroup;
        [SerializeField] private GameObject _decorationTitle;

        /// <summary>
        /// The Background Builder group has the paint board, color and adjustment slots but no
        /// timeline or FPS tools.
        /// </summary>
        [Space, Header("Background Builder"), SerializeField] private GameObject _backgroundTitle;
        [SerializeField] private GameObject _backgroundPaintBoard;
        [SerializeField] private GameObject _backgroundColorRegister;
        [SerializeField] private GameObject _backgroundColorPaletteGroup;
        [SerializeField] private GameObject _backgroundAdjustmentTools;

        /// <summary>
        /// The Game Builder group holds just two prefabs; the property list starts right after it.
        /// </summary>
        [Space, Header("Game Builder"), SerializeField] private GameObject _gameBuilderPrefab;
        [SerializeField] private GameObject _gameEditorMapPrefab;
        /// <summary>
        /// The getters have no setters, and the struct has no methods that write the fields, so
        /// code cannot change the values; they come only from the Inspector.
        /// </summary>
        public GameObject EditorModeLibrary { get { return _editorModeLibrary; } }
        public GameObject EditorIntroPanel { get { return _editorIntroPanel; } }
        /// <summary>
        /// EditorTransitionPanel returns _editorTransitionScreen, so the property and field names
        /// differ and both must be found when renaming.
        /// </summary>
        public GameObject EditorTransitionPanel { get { return _editorTransitionScreen; } }
        public GameObject LibraryOverlay { get { return _libraryOverlay; } }
        public GameObject UserMenuButton { get { return _userMenuButton; } }
        public GameObject NavMenuButton { get { return _navMenuButton; } }
        public GameObject GameModeButton { get { return _gameModeButton; } }
        public GameObject DecorationModeButton { get { return _decorationModeButton; } }
        public GameObject CharacterModeButton { get { return _characterModeButton; } }
        public GameObject BackgroundModeButton { get { return _backgroundModeButton; } }
        public GameObject TestButton { get { return _testButton; } }
        public GameObject UserMenu { get { return _userMenu; } }
        public GameObject NavMenu { get { return _navMenu; } }
        public GameObject CaptureManager { get { return _captureManager; } }
        /// <summary>
        /// The getters follow the field declaration order, so they fall into the same groups as the
        /// headers above.
        /// </summary>
        public GameObject FramePreview {  get { return _framePreview; } }
        public GameObject SnapToGridToggle { get { return _snapToGridToggle; } }
        public GameObject ZoomToggle { get { return _zoomToggle; } }
        public GameObject BrushSizeTool { get { return _brushSizeTool; } }
        public GameObject PaintOptionToggle { get { return _paintOptionToggle; } }
        public GameObject StampsPalette { get { return _stampsPalette; } }
        public GameObject CharacterFpsTools { get { return _characterFpsTools; } }
        public GameObject CharacterTimeline { get { return _characterTimeline; } }
        public GameObject CharacterAdjustmentTools { get { return _characterAdjustmentTools; } }
        public GameObject CharacterLabButton { get { return _characterLabButton; } }
        public GameObject CharacterPaintBoard { get { return _characterPaintBoard; } }
        public GameObject CharacterColorRegister { get { return _characterColorRegister; } }
        public GameObject CharacterColorPaletteGroup { get { return _characterColorPaletteGroup; } }
        public GameObject CharacterTitle { get { return _characterTitle; } }
        public GameObject CharacterLabOptionsPanel { get { return _characterLabOptionsPanel; } }
        public GameObject CharacterLabStage { get { return _characterLabStage; } }
        public GameObject CharacterLabBackButton { get { return _characterLabBackButton; } }
        public GameObject CharacterLabTestButton { get { return _characterLabTestButton; } }
        public GameObject CharacterLabTitle { get { return _characterLabTitle; } }
        public GameObject Gameplay { get { return _gameplay; } }
        public GameObject EndTestButton { get { return _endTestButton; } }
        public GameObject TestRoomSelectPrefab { get { return _testRoomSelectPrefab; } }
        public GameObject DecorationTimeline { get { return _decorationTimeline; } }
        public GameObject DecorationFpsTools { get { return _decorationFpsTools; } }
        public GameObject DecorationAdjustmentTools { get { return _decorationAdjustmentTools; } }
        public GameObject DecorationPaintBoard { get { return _decorationPaintBoard; } }
        public GameObject DecorationColorRegister { get { return _decorationColorRegister; } }
        public GameObject DecorationColorPaletteGroup { get { return _decorationColorPaletteGroup; } }
        public GameObject DecorationTitle { get { return _decorationTitle; } }
        public GameObject BackgroundTitle { get { return _backgroundTitle; } }
        public GameObject BackgroundPaintBoard { get { return _backgroundPaintBoard; } }
        public GameObject BackgroundColorRegister { get { return _backgroundColorRegister; } }
        public GameObject BackgroundColorPaletteGroup { get { return _backgroundColorPaletteGroup; } }
        public GameObject BackgroundAdjustmentTools { get { return _backgroundAdjustmentTools; } }
        public GameObject GameBuilderPrefab { get { return _gameBuilderPrefab; } }
        public GameObject GameEditorMapPrefab { get { return _gameEditorMapPrefab; } }
    }
}
