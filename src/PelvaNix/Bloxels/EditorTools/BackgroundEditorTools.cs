/*
 * Drives the background editor's toolbar by turning UI controller events into tool-mode,
 * tool-color and brush-index changes on the shared EditorState. It forwards copy, paste, undo and
 * redo to the editor, and owns snap-to-grid, zoom and pan of the editable area. Brush changes go
 * through EditorState, whose event BackgroundEditor routes back to ChangeBrush here. The pan
 * position is a grid coordinate that starts at (84, 84), moves in steps of the close view span
 * while zoomed in, and is converted to an anchored position for the pan controller. A static bay
 * remembered while erasing lets the next pencil switch reuse the picked color.
 */
using PelvaNix.UI;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Drawing;

using System;

using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    public class BackgroundEditorTools : MonoBehaviour
    {
        private EditorState _editorState;

        [SerializeField] private BackgroundEditor     _backgroundEditor;
        [SerializeField] private UIBackgroundTools _uiController;
        [SerializeField] private ColorToolsController  _colorTools;

        [Space]
        [Header("Snap To Grid")]
        [SerializeField] private Image _gridImage;
        private                  bool  _snapToGrid = false;
        public                   bool SnapToGrid => _snapToGrid;

        /// <summary>
        /// CurrentBrush indexes this five-entry array, so the brush index must stay in 0..4;
        /// ChangeBrush enforces that range.
        /// </summary>
        private Brush[] _brushes = new Brush[]
        {
            new Brush(0),  new Brush(3),  new Brush(5),  new Brush(10),  new Brush(25),
        };

        public Brush CurrentBrush => _brushes[_currentBrushIndex];

        [Space]
        [Header("Brush Sizing")]
        [SerializeField] private int _currentBrushIndex = 0;

        [Space]
        [Header("Pan and Zoom")]
        [SerializeField] private UIZoomController _zoomController;
        private bool _isZoomedIn = false;

        [SerializeField] private UIPanController _panController;
        [SerializeField] private RectTransform _editableArea;

        /// <summary>
        /// The far span is the full grid width used to normalize pan coordinates, and the close
        /// span is both the zoomed view size and the step of one Shift.
        /// </summary>
        [SerializeField] private int _viewSpanClose;
        [SerializeField] private int _viewSpanFar;
        public int ViewSpanClose => _viewSpanClose;
        public int ViewSpanFar => _viewSpanFar;

        /// <summary>
        /// Start coordinate used on load and after every zoom toggle.
        /// </summary>
        private const int START_COORDINATE_X = 84;
        private const int START_COORDINATE_Y = 84;

        private IntPoint2D _currentPanCoordinate;
        public IntPoint2D CurrentPanCoordinate => _currentPanCoordinate;

        void Awake()
        {
            _editorState = EditorState.Instance;
            _currentPanCoordinate = new IntPoint2D( START_COORDINATE_X, START_COORDINATE_Y );
        }

        private void OnEnable()
        {
            _uiController.OnAction     += HandleActionButton;
            _uiController.OnFillPressed += ToggleFloodFill;
            _uiController.OnEraserPressed += ToggleEraser;
            _uiController.OnPencilPressed += TogglePencil;
            _uiController.OnSnapToGrid += ToggleSnapToGrid;
            _uiController.OnBrushSize += SetBrushIndex;
            _uiController.OnZoom += ToggleZoom;
            _uiController.OnPan += Shift;
            _editorState.OnToolModeChanged += HandleToolMode;
            _colorTools.register.OnRegisterSelected += HandleColorToolsSelection;
        }

        private void OnDisable()
        {
            _uiController.OnAction     -= HandleActionButton;
            _uiController.OnFillPressed -= ToggleFloodFill;
            _uiController.OnEraserPressed -= ToggleEraser;
            _uiController.OnPencilPressed -= TogglePencil;
            _uiController.OnSnapToGrid -= ToggleSnapToGrid;
            _uiController.OnBrushSize -= SetBrushIndex;
            _uiController.OnZoom -= ToggleZoom;
            _uiController.OnPan -= Shift;
            _editorState.OnToolModeChanged -= HandleToolMode;
            _colorTools.register.OnRegisterSelected -= HandleColorToolsSelection;
        }

        public void ToggleSnapToGrid()
        {
            // The flag, the input receiver's snapping and the grid overlay are kept in step by
            // this one toggle.
            _snapToGrid = !_snapToGrid;
            _backgroundEditor.SnapToGrid(_snapToGrid);
            _gridImage.enabled = _snapToGrid;
        }

        public void ToggleEraser()
        {
            // Acts only when not already erasing. The tool color is set to 0 before the mode
            // changes.
            if(_editorState.CurrentToolMode != EditorState.ToolMode.Eraser)
            {
                _editorState.SetToolColor(0);
                _editorState.SetToolMode(EditorState.ToolMode.Eraser);
            }
        }

        public void ToggleFloodFill()
        {
            if ( _editorState.CurrentToolMode != EditorState.ToolMode.Flood )
            {
                byte toolColor = _colorTools.SetLastUsedRegisterBay(); //Next flood fill color will be the last color selected.
                _editorState.SetToolColor(toolColor);
                _editorState.SetToolMode(EditorState.ToolMode.Flood);
            }
        }

        /// <summary>
        /// Static bay picked while erasing. It is consumed once by the next TogglePencil and then
        /// cleared.
        /// </summary>
        private static ColorRegisterBay DirectBaySelection;

        public void TogglePencil()
        {
            if ( _editorState.CurrentToolMode != EditorState.ToolMode.Brush )
            {
                byte toolColor = 0;

                // A bay chosen during erasing wins over the last used register bay.
                if(DirectBaySelection != null)
                {
                    toolColor = DirectBaySelection.blockColorId;
                    DirectBaySelection = null;
                }
                else
                {
                    toolColor = _colorTools.SetLastUsedRegisterBay(); //When switching back to brush, make the pencil color was the active color before the bucket was chosen - sparing a click/tap for the user.
                }

                _editorState.SetToolColor( toolColor ); //Not sure we even need to set this here...
                _editorState.SetToolMode( EditorState.ToolMode.Brush );
            }
        }

        public void CycleBrushIndex()
        {
            // Wraps past the last brush: index 4 becomes 0. The new index comes back through
            // EditorState to ChangeBrush.
            _editorState.SetBrushIndex( ( _currentBrushIndex + 1 ) % _brushes.Length );
        }

        public void SetBrushIndex(int i)
        {
            _editorState.SetBrushIndex(i);
        }

        public void ToggleZoom()
        {
            // Both branches recenter on the start coordinate; only the zoom span differs. The flag
            // flips afterwards, so it describes the new zoom state.
            if(_isZoomedIn)
            {
                _zoomController.Zoom(_viewSpanFar, false);
                Pan(new IntPoint2D(START_COORDINATE_X, START_COORDINATE_Y));
            }
            else
            {
                _zoomController.Zoom(_viewSpanClose, false);
                Pan(new IntPoint2D(START_COORDINATE_X, START_COORDINATE_Y));
            }

            _isZoomedIn = !_isZoomedIn;
        }

        private Vector2 GetAnchoredPositionFromCoordinate(IntPoint2D coordinate)
        {
            // Coordinates are normalized by the far span and inverted. For example, with
            // _viewSpanFar at 169, coordinate 84 gives 1 - 84.5 / 169 = 0.5, which scales to half
            // the editable area's size; coordinate 0 gives about 0.997.
            Vector2 anchoredPosition = Vector2.one - new Vector2( ( coordinate.x + 0.5f ) / _viewSpanFar, ( coordinate.y + 0.5f ) / _viewSpanFar );
            anchoredPosition.Scale(_editableArea.sizeDelta); //It's a Point not a Direction...scale by the size.
            return anchoredPosition;
        }

        public void Shift(IntPoint2D direction)
        {
            if(!_isZoomedIn)
            {
                Debug.LogWarning("Trying to shift, but not zoomed in.");
                return;
            }

            // Each axis must be -1, 0 or 1, so one Shift moves at most one view span per axis.
            if( ( direction.x != 1 && direction.x != -1 && direction.x != 0 ) || ( direction.y != 1 && direction.y != -1 && direction.y != 0 ) )
            {
                throw new ArgumentException( $"{nameof( direction )}'s coordinates should each be one of: 1, -1, or 0. Direction: {direction}." );
            }

            // For example, with a close span of 20, direction (1, 0) becomes (20, 0) and moves
            // (84, 84) to (104, 84).
            direction *= _viewSpanClose;

            Pan(_currentPanCoordinate + direction);
        }

        private void Pan(IntPoint2D targetCoordinate)
        {
            // Targets outside 0 to far span minus 1 are dropped silently, leaving both the
            // coordinate and the view unchanged.
            if ( 0 > targetCoordinate.x || targetCoordinate.x >= _viewSpanFar || 0 > targetCoordinate.y || targetCoordinate.y >= _viewSpanFar )
            {
                return;
            }

            _currentPanCoordinate = targetCoordinate;

            Vector2 anchoredPosition = GetAnchoredPositionFromCoordinate( targetCoordinate );

            _panController.Pan(anchoredPosition, false);
        }

        public void ChangeBrush(int brushIndex)
        {
            // Rejects indexes outside 0..4, so CurrentBrush cannot go out of range.
            if(brushIndex < 0 || brushIndex >= _brushes.Length)
            {
                throw new ArgumentOutOfRangeException($"{nameof(brushIndex)} must be in range 0 - {_brushes.Length}. Value: {brushIndex}.");
            }

            _currentBrushIndex = brushIndex;
        }

        private void HandleActionButton(BackgroundTool tool)
        {
            switch ( tool.type )
            {
                // Eraser takes no action through this path.
                case AdjustmentTool.Type.Eraser:
                    break;
                case AdjustmentTool.Type.Copy:
                    _backgroundEditor.Copy();
                    break;
                case AdjustmentTool.Type.Paste:
                    _backgroundEditor.PreparePaste();
                    break;
                case AdjustmentTool.Type.Undo:
                    _editorState.Undo();
                    break;
                case AdjustmentTool.Type.Redo:
                    _editorState.Redo();
                    break;
            }
        }

        private void HandleToolMode(EditorState.ToolMode mode)
        {
            // Asset mode uses no toolbar tool, so every button is deselected and the brush size
            // slider is disabled.
            if ( mode == EditorState.ToolMode.Asset )
            {
                _uiController.DeSelectAll();
                _uiController.DisableBrushSizeSlider();
                _uiController.CurrentModeTool = null;
            }
        }

        private void HandleColorToolsSelection( ColorRegisterBay bay )
        {
            // Bay picks made outside background mode are ignored.
            if(_editorState.CurrentMode != EditorState.Mode.Background)
            {
                return;
            }

            if ( _editorState.CurrentToolMode == EditorState.ToolMode.Eraser )
            {
                // Picking a color while erasing remembers the bay and switches the UI to the
                // pencil, which picks that color up in TogglePencil.
                DirectBaySelection = bay;
                _uiController.SetUIByType(AdjustmentTool.Type.Pencil);
            }
        }
    }
}
