/*
 * Turns pointer events from the InputReceiver base into integer grid cell coordinates and
 * re-raises them as per-cell events. Awake selects a rounding function and builds one lambda per
 * pointer event. OnEnable and OnDisable add and remove those same delegate instances. Each lambda
 * calls HandleGridInput, which maps the pointer's screen position over _gridTransform to a cell
 * through GetGridCellFromPointerEvent. The matching grid event is invoked only when the pointer
 * lies inside the grid rectangle. The setters change grid size, snapping, flipping and rounding at
 * runtime.
 */
using PelvaNix.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System;

namespace PelvaNix.UI
{
    public sealed class GridInputReceiver : InputReceiver
    {
        /// <summary>
        /// Chooses how fractional cell positions become integers; it takes effect through
        /// SetRoundingMode, which Awake calls with the serialized value.
        /// </summary>
        public enum RoundingMode
        {
            Floor,
            Nearest,
            Ceiling,
        }

        public int Width => _outputSpanX;
        public int Height => _outputSpanY;
        public RectTransform GridTransform => _gridTransform;
        /// <summary>
        /// Receives the cell column and row, counted from the grid rectangle's min corner unless
        /// flipped.
        /// </summary>
        public delegate void HandleGridCell(int x, int y);
        public event HandleGridCell OnGridCellPointerDown;
        public event HandleGridCell OnGridCellPointerUp;
        public event HandleGridCell OnGridCellPointerClick;
        public event HandleGridCell OnGridCellBeginDrag;
        public event HandleGridCell OnGridCellDrag;
        public event HandleGridCell OnGridCellEndDrag;
        public event HandleGridCell OnGridCellLongPress;
        public event HandleGridCell OnGridCellHold;

        /// <summary>
        /// Splits a vector into integer x and y; SetRoundingMode picks one VectorExtensions method
        /// of this shape.
        /// </summary>
        private delegate void HandleVector2Rounding(Vector2 input, out int x, out int y);

        [SerializeField]
        private RoundingMode _roundingMode;
        private HandleVector2Rounding _roundingAction;

        /// <summary>
        /// Number of cells across and up the grid; the normalized pointer position is scaled by
        /// these spans.
        /// </summary>
        [SerializeField]
        private int _outputSpanX;
        [SerializeField]
        private int _outputSpanY;
        /// <summary>
        /// When true, positions are first quantized to blocks of _snapGridSizeX by _snapGridSizeY,
        /// and the output is moved to a block's centre in cell units.
        /// </summary>
        [SerializeField]
        private bool _snapToGrid;
        [SerializeField]
        private int _snapGridSizeX;
        [SerializeField]
        private int _snapGridSizeY;
        [SerializeField]
        private RectTransform _gridTransform;


        /// <summary>
        /// Stored so that OnDisable removes the same delegate instances that OnEnable added.
        /// </summary>
        private HandlePointerDown pointerDownAction;
        private HandlePointerUp pointerUpAction;
        private HandleClick pointerClickAction;
        private HandleBeginDrag beginDragAction;
        private HandleDrag dragAction;
        private HandleEndDrag endDragAction;
        private HandleLongPress longPressAction;
        private HandleHold holdAction;

        /// <summary>
        /// Flips the output x when pointer events are deciphered, useful for handling a flipped grid
        /// </summary>
        [SerializeField]
        private bool _flipX;
        /// <summary>
        /// Flips the output y when pointer events are deciphered, useful for handling a flipped grid
        /// </summary>
        [SerializeField]
        private bool _flipY;

        private void CreateGridDelegates()
        {
            pointerDownAction = (eventData) =>
            {
                HandleGridInput(eventData, ref OnGridCellPointerDown);
            };
            pointerUpAction = (eventData) =>
            {
                HandleGridInput(eventData, ref OnGridCellPointerUp);
            };
            pointerClickAction = (eventData) =>
            {
                HandleGridInput(eventData, ref OnGridCellPointerClick);
            };
            beginDragAction = (eventData) =>
            {
                HandleGridInput(eventData, ref OnGridCellBeginDrag);
            };
            dragAction = (eventData) =>
            {
                HandleGridInput(eventData, ref OnGridCellDrag);
            };
            endDragAction = (eventData) =>
            {
                HandleGridInput(eventData, ref OnGridCellEndDrag);
            };
            longPressAction = (eventData) =>
            {
                HandleGridInput(eventData, ref OnGridCellLongPress);
            };
            holdAction = (eventData) =>
            {
                HandleGridInput(eventData, ref OnGridCellHold);
            };
        }

        /// <summary>
        /// Drops all subscribers of the eight grid events; this receiver's own subscriptions to the
        /// base events stay.
        /// </summary>
        public void ClearGridInputListeners()
        {
            OnGridCellPointerDown = null;
            OnGridCellPointerUp = null;
            OnGridCellPointerClick = null;
            OnGridCellBeginDrag = null;
            OnGridCellDrag = null;
            OnGridCellEndDrag = null;
            OnGridCellHold = null;
            OnGridCellLongPress = null;
        }

        protected override void Awake()
        {
            base.Awake();
            // Sets _roundingAction, which every grid lookup calls, and builds the delegates before
            // OnEnable subscribes them.
            SetRoundingMode(_roundingMode);
            CreateGridDelegates();
        }

        private void OnEnable()
        {
            OnPointerDownEvent += pointerDownAction;
            OnPointerUpEvent += pointerUpAction;
            OnClickEvent += pointerClickAction;
            OnBeginDragEvent += beginDragAction;
            OnDragEvent += dragAction;
            OnEndDragEvent += endDragAction;
            OnLongPressEvent += longPressAction;
            OnHoldEvent += holdAction;
        }

        private void OnDisable()
        {
            OnPointerDownEvent -= pointerDownAction;
            OnPointerUpEvent -= pointerUpAction;
            OnClickEvent -= pointerClickAction;
            OnBeginDragEvent -= beginDragAction;
            OnDragEvent -= dragAction;
            OnEndDragEvent -= endDragAction;
            OnLongPressEvent -= longPressAction;
            OnHoldEvent -= holdAction;
        }

        public void SetGridTransform(RectTransform rect)
        {
            _gridTransform = rect;
        }

        /// <summary>
        /// Note that flipY comes before flipX in the parameter list.
        /// </summary>
        public void SetGridSize(int x, int y, bool flipY = false, bool flipX = false)
        {
            _outputSpanX = x;
            _outputSpanY = y;
            _flipX = flipX;
            _flipY = flipY;
        }

        /// <summary>
        /// When snapping is on, these sizes are divisors in the cell calculation, so they must be
        /// nonzero.
        /// </summary>
        public void SetSnapSize(IntPoint2D size)
        {
            _snapGridSizeX = size.x;
            _snapGridSizeY = size.y;
        }

        public void SetSnapToGrid(bool shouldSnap)
        {
            _snapToGrid = shouldSnap;
        }

        public void SetRoundingMode(RoundingMode mode)
        {
            // A value outside the three cases leaves the previous rounding function in place while
            // still recording the mode.
            switch (mode)
            {
                case RoundingMode.Floor:
                    {
                        _roundingAction = VectorExtensions.FloorToInt;
                        break;
                    }
                case RoundingMode.Nearest:
                    {
                        _roundingAction = VectorExtensions.NearestInt;
                        break;
                    }
                case RoundingMode.Ceiling:
                    {
                        _roundingAction = VectorExtensions.CeilingToInt;
                        break;
                    }
            }

            _roundingMode = mode;
        }

        private void HandleGridInput(PointerEventData eventData, ref HandleGridCell gridEvent)
        {
            // Pointers outside the grid rectangle raise no grid event.
            if (!GetGridCellFromPointerEvent(eventData, out int x, out int y)) return;

            gridEvent?.Invoke(x, y);
        }

        /// <summary>
        /// Returns whether the pointer is inside the grid rectangle. x and y are computed either
        /// way and are not clamped, so they can fall outside 0 to span minus one.
        /// </summary>
        public bool GetGridCellFromPointerEvent(PointerEventData eventData, out int x, out int y)
        {
            x = 0;
            y = 0;

            Rect rect = _gridTransform.RectTransformToScreenRect(eventData.pressEventCamera);
            bool contained = rect.Contains(eventData.position);

            // Example: rect min (100, 50), size (200, 100) and pointer (150, 75) give a normalized
            // position of (0.25, 0.25).
            Vector2 normalizedPosition = eventData.position - rect.min;
            normalizedPosition.Scale(new Vector2(1.0f / rect.size.x, 1.0f / rect.size.y));

            Vector2 output;

            if (_snapToGrid)
            {
                // Example with normalized x 0.3, snap size 4 and span 8: 1.2 floors to block 1,
                // which times 8/4 gives 2, and adding half a block (1) gives 3.0. Every rounding
                // mode keeps that as cell 3.
                output = normalizedPosition.Scale(_snapGridSizeX, _snapGridSizeY).Floor();
                output.Scale(new Vector2((float)_outputSpanX / _snapGridSizeX, (float)_outputSpanY / _snapGridSizeY));
                output += new Vector2(0.5f * _outputSpanX / _snapGridSizeX, 0.5f * _outputSpanY / _snapGridSizeY);
            }
            else
            {
                // Example with span 8 and normalized x 0.3: the value is 2.4, which gives cell 2
                // for Floor and Nearest and cell 3 for Ceiling.
                output = normalizedPosition.Scale(_outputSpanX, _outputSpanY);
            }

            _roundingAction(output, out x, out y);
            if (_flipX)
            {
                // Mirrors the index: with span 8, cell 0 becomes 7 and cell 7 becomes 0.
                x = _outputSpanX - x - 1;
            }
            if (_flipY)
            {
                y = _outputSpanY - y - 1;
            }
            return contained;
        }
    }
}
