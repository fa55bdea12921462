/*
 * Grid that can be painted on. Initialize sizes both the renderer and the input grid from the
 * serialized board size and stores the listener. Each grid pointer event then passes its cell
 * coordinates straight to that listener. Initialize must run before any pointer event arrives,
 * because the handlers call the listener without a null check. Display updates, snapping, zoom,
 * flash and shake are all driven from outside through the public methods.
 */
using UnityEngine;
using PelvaNix.Bloxels.Library;
using PelvaNix.UI;
using DG.Tweening;

namespace PelvaNix.Bloxels.EditorTools
{
    /// <summary>
    /// This class works to keep track of the state for a 'paintable' grid with a given number of colors available.
    /// It is responsible for relaying visual representations of that given state.
    /// This board listens for input on its grid and relays that to the IPaintBoardListener it has choosen inside of Initialize
    /// </summary>
    [RequireComponent(typeof(GridInputReceiver))]
    [RequireComponent(typeof(ColorRenderingSurface))]
    public sealed class PaintBoard : MonoBehaviour
    {
        [SerializeField]
        private GridSize _boardSize;
        [SerializeField]
        private GridInputReceiver _inputReceiver;
        [SerializeField]
        private ColorRenderingSurface _drawingRenderer;
        [SerializeField]
        private GameObject _gridLines;
        /// <summary>
        /// Optional; when it is set, Initialize makes it forward its events to the input receiver.
        /// </summary>
        [SerializeField]
        private ScrollRectNoDrag _blockingScrollRect;
        [SerializeField]
        private GameObject _flashPrefab;
        [SerializeField]
        private UINegativeShake _shake;

        /// <summary>
        /// Receives all five pointer events as cell coordinates.
        /// </summary>
        private IPaintBoardListener _controller;

        public GridSize Size
        {
            get { return _boardSize; }
        }

        public ColorRenderingSurface DrawingRenderer
        {
            get { return _drawingRenderer; }
        }

        void OnEnable()
        {
            _inputReceiver.OnGridCellPointerClick += HandlePointerClick;
            _inputReceiver.OnGridCellDrag += HandleDrag;
            _inputReceiver.OnGridCellEndDrag += HandleEndDrag;
            _inputReceiver.OnGridCellPointerDown += HandlePointerDown;
            _inputReceiver.OnGridCellPointerUp += HandlePointerUp;
        }

        void OnDisable()
        {
            _inputReceiver.OnGridCellPointerClick -= HandlePointerClick;
            _inputReceiver.OnGridCellDrag -= HandleDrag;
            _inputReceiver.OnGridCellEndDrag -= HandleEndDrag;
            _inputReceiver.OnGridCellPointerDown -= HandlePointerDown;
            _inputReceiver.OnGridCellPointerUp -= HandlePointerUp;
        }

        /// <summary>
        /// The renderer and the input receiver both take x and y from _boardSize, so the cell
        /// coordinates that input reports match the renderer's locations.
        /// </summary>
        public void Initialize(IPaintBoardListener listener)
        {
            _controller = listener;
            _drawingRenderer.Initialize(_boardSize.x, _boardSize.y);
            _inputReceiver.SetGridSize(_boardSize.x, _boardSize.y, false, false);

            if(_blockingScrollRect != null)
            {
                _blockingScrollRect.SetForwardEventsTo(_inputReceiver);
            }
        }

        #region Event Handlers
        void HandlePointerClick(int x, int y)
        {
            _controller.OnPaintClick(x, y);
        }

        void HandlePointerDown(int x, int y)
        {
            _controller.OnPaintStart(x, y);
        }

        void HandlePointerUp(int x, int y)
        {
            _controller.OnPaintEnd(x, y);
        }

        void HandleEndDrag(int x, int y)
        {
            _controller.OnPaintDragEnd(x, y);
        }

        void HandleDrag(int x, int y)
        {
            _controller.OnPaintDrag(x, y);
        }
        #endregion

        #region Public Utilities
        /// <summary>
        /// Changes a single cell by palette index, whereas UpdateDisplay replaces the whole image
        /// from a byte array.
        /// </summary>
        public void UpdateDisplayAtLocation(int x, int y, byte paletteColorIndex)
        {
            _drawingRenderer.SetColorAtLocation(x, y, paletteColorIndex);
        }

        public void UpdateDisplay(byte[] colors)
        {
            _drawingRenderer.SetImage(colors);
        }

        /// <summary>
        /// Snapping and the visibility of the grid lines stay in step; the grid lines object is
        /// optional.
        /// </summary>
        public void SetIsGridSnapped(bool isSnapped)
        {
            _inputReceiver.SetSnapToGrid(isSnapped);
            if (_gridLines != null)
            {
                _gridLines.SetActive(isSnapped);
            }
        }

        /// <summary>
        /// Zoomed rendering uses a scale of 4.5, and unzoomed rendering uses 1; there are no other
        /// levels.
        /// </summary>
        public void SetIsZoomed(bool isZoomed)
        {
            if (isZoomed)
            {
                _drawingRenderer.SetScale(4.5f);
                return;
            }

            _drawingRenderer.SetScale(1);

        }

        /// <summary>
        /// Each call spawns a new flash under the board's parent, so overlapping calls create
        /// separate instances, and each instance is destroyed when its tween completes.
        /// </summary>
        public void Flash()
        {
            var newInstance = Instantiate(_flashPrefab, transform.parent);

            newInstance.GetComponent<PaintboardFlash>().Play()
                .OnComplete(() =>
                {
                    Destroy(newInstance);
                });

        }

        /// <summary>
        /// Shake is optional, and calls do nothing when it isn't assigned.
        /// </summary>
        public void Shake()
        {
            if(_shake == null) { return; }
            _shake.Play();
        }


        #endregion

    }
}
