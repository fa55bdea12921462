/*
 * Keeps three views of the game map in step: a UI map panned by anchored position, a UI zoom, and
 * a tile camera panned in grid units. Coordinates are cells of a square grid _viewSpanFar cells
 * wide, and the view is either zoomed in (close span) or out. Zoom picks which handler pair
 * receives the zoom controller's start and complete events, so they surface as the matching in or
 * out events. A finished pan commits the target as the new view center and raises
 * OnCoordinateChangeComplete. Awake initializes all tweens, and InitializePositionAndScale sets
 * the start state without animation.
 */
using System;
using PelvaNix.UI;
using UnityEngine;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class GameEditorNavigationController : MonoBehaviour
    {
        public delegate void HandleInit();
        public delegate void HandleCoordinateChange();
        public delegate void HandleNavigationStart(float transitionDuration);
        public delegate void HandleNavigationComplete();

        /// <summary>
        /// Start view center, applied to both the UI map and the tile camera by
        /// InitializePositionAndScale.
        /// </summary>
        private const int START_COORDINATE_X = 84;
        private const int START_COORDINATE_Y = 84;

        [SerializeField] private Camera _tileCamera;
        [SerializeField] private float _verticalOffset;
        [SerializeField] private RectTransform _gameMapTransform;
        [SerializeField] private RectTransform _inputContainer;
        [SerializeField] private int _viewSpanClose;
        [SerializeField] private int _viewSpanFar;
        [SerializeField] private int _unitSpanAtUnitScale;
        [SerializeField] private float _transitionDuration;

        private float _currentPanTransitionDuration;
        private float _currentZoomTransitionDuration;

        /// <summary>
        /// Written by Pan when a pan starts and read by HandlePanComplete. If a second pan starts
        /// before the first completes, the view center becomes the latest target.
        /// </summary>
        private IntPoint2D _currentTargetCoordinate;
        private IntPoint2D _currentViewCenterCoordinate;

        /// <summary>
        /// Reassigned by every Zoom call before the zoom controller runs, so the controller's start
        /// and complete events reach the handlers for the current zoom direction.
        /// </summary>
        private HandleNavigationStart _currentZoomStartDelegate;
        private HandleNavigationComplete _currentZoomCompleteDelegate;

        [SerializeField] private UIZoomController _zoomController;
        [SerializeField] private UIPanController _uiPanController;
        [SerializeField] private PanController _tileCamPanController;

        public int ViewSpanClose => _viewSpanClose;
        public int ViewSpanFar => _viewSpanFar;
        /// <summary>
        /// Set when a zoom starts, not when it completes, so it already reports the new state
        /// during the zoom transition.
        /// </summary>
        public bool ZoomedIn { get; private set; }

        /// <summary>
        /// Used by ViewContainsCoordinate and ClampCoordinateToViewBounds, so both work on the
        /// close span when zoomed in and the far span otherwise.
        /// </summary>
        public int CurrentViewSpan
        {
            get
            {
                if (ZoomedIn)
                    return _viewSpanClose;
                
                return _viewSpanFar;
            }
        }

        public IntPoint2D CurrentViewCenterCoordinate => _currentViewCenterCoordinate;

        public event HandleInit OnInit;
        public event HandleCoordinateChange OnCoordinateChangeComplete;
        public event HandleNavigationStart OnZoomInStart;
        public event HandleNavigationComplete OnZoomInComplete;
        public event HandleNavigationStart OnZoomOutStart;
        public event HandleNavigationComplete OnZoomOutComplete;

        public UIZoomController ZoomController => _zoomController;
        public UIPanController UIPanController => _uiPanController;

        /// <summary>
        /// Tweens are prepared here so they exist before any Pan or Zoom call reaches the
        /// controllers.
        /// </summary>
        void Awake()
        {
            _zoomController.InitializeTweens();
            _uiPanController.InitializeTweens();
            _tileCamPanController.InitializeTweens();
        }

        /// <summary>
        /// While this component is disabled, pan and zoom completions are not forwarded, so the
        /// view center and the zoom events stop updating.
        /// </summary>
        void OnEnable()
        {
            _uiPanController.OnPanComplete += HandlePanComplete;
            _zoomController.OnZoomStart += HandleZoomStart;
            _zoomController.OnZoomComplete += HandleZoomComplete;
        }

        void OnDisable()
        {
            _uiPanController.OnPanComplete -= HandlePanComplete;
            _zoomController.OnZoomStart -= HandleZoomStart;
            _zoomController.OnZoomComplete -= HandleZoomComplete;
        }

        /// <summary>
        /// Positions are set directly rather than tweened. Here the tile camera gets the bare start
        /// coordinate, while Pan adds _verticalOffset to y.
        /// </summary>
        public void InitializePositionAndScale()
        {
            IntPoint2D startCoordinate = new IntPoint2D(START_COORDINATE_X, START_COORDINATE_Y);
            Vector2 anchoredPos = GetAnchoredPositionFromCoordinate(startCoordinate);

            _uiPanController.transform.anchoredPosition = anchoredPos;
            _zoomController.ResetToMinimumScale();

            _tileCamPanController.transform.localPosition = new Vector3(startCoordinate.x, startCoordinate.y,
                _tileCamPanController.transform.localPosition.z);

            // ZoomedIn is reset directly here, so no zoom delegates are chosen until the first
            // Zoom call.
            _currentViewCenterCoordinate = startCoordinate;
            ZoomedIn = false;

            OnInit?.Invoke();
        }

        public void InitializeCamera(Rect viewportScreenRect)
        {
            // The orthographic size is half the camera's visible height, so this makes the
            // viewport height cover _viewSpanClose units. Example: span 12, screen height 1080,
            // viewport height 540 gives 12*1080/1080 = 12. The full screen then shows 24 units,
            // and the half-height viewport shows 12.
            _tileCamera.orthographicSize = _viewSpanClose * Screen.height / (2f * viewportScreenRect.height);
        }


        private void HandleZoomStart(float transitionDuration)
        {
            _currentZoomStartDelegate?.Invoke(transitionDuration);
        }

        private void HandleZoomComplete()
        {
            _currentZoomCompleteDelegate?.Invoke();
        }

        private void HandleZoomInStart(float transitionDuration)
        {
            OnZoomInStart?.Invoke(transitionDuration);
        }

        private void HandleZoomInComplete()
        {
            // The tile camera is switched on only after a zoom-in finishes. It is switched off as
            // soon as a zoom-out starts.
            _tileCamera.gameObject.SetActive(true);
            OnZoomInComplete?.Invoke();
        }

        private void HandleZoomOutStart(float transitionDuration)
        {
            _tileCamera.gameObject.SetActive(false);
            OnZoomOutStart?.Invoke(transitionDuration);
        }

        private void HandleZoomOutComplete()
        {
            OnZoomOutComplete?.Invoke();
        }

        /// <summary>
        /// The view center changes only here, so until the pan completes,
        /// CurrentViewCenterCoordinate and the bounds checks use the old center.
        /// </summary>
        private void HandlePanComplete()
        {
            SetViewCenterCoordinate(_currentTargetCoordinate);
        }

        public void Shift(IntPoint2D direction, bool panImmediate = false)
        {
            // Shifting only works zoomed in; otherwise it logs a warning and leaves the view
            // unchanged.
            if (!ZoomedIn)
            {
                Debug.LogWarning($"Trying to shift, but not zoomed in.");
                return;
            }

            // Each axis must be -1, 0 or 1, so diagonal steps and (0,0) are accepted.
            if ((direction.x != 1 && direction.x != -1 && direction.x != 0) ||
                (direction.y != 1 && direction.y != -1 && direction.y != 0))
            {
                throw new ArgumentException($"{nameof(direction)}'s coordinates should each be one of: 1, -1, or 0. Direction: {direction}.");    
            }
            
            // One step moves a full close view. Example: center (84,84), close span 12, direction
            // (1,0) gives target (96,84).
            direction *= _viewSpanClose;

            GoToCoordinate(_currentViewCenterCoordinate + direction, _viewSpanClose, panImmediate);
        }
        
        /// <summary>
        /// Create a new target coordinate to move the parent view.
        /// </summary>
        /// <param name="targetCoordinate">The target coordinate to move the parent view to.</param>
        public void GoToCoordinate(IntPoint2D targetCoordinate, int targetViewSpan, bool panImmediate = false, bool zoomImmediate = false)
        {
            // Only pan if the target coordinate is within the overall bounds.
            if (targetCoordinate.x >= 0 && targetCoordinate.x < _viewSpanFar &&
                targetCoordinate.y >= 0 && targetCoordinate.y < _viewSpanFar)
            {
                // The upper bound is _viewSpanFar, the full grid width, so a target off the grid
                // causes no pan.
                Pan(targetCoordinate, panImmediate);
            }

            // Zoom runs even when the pan is skipped, so an out-of-range target still changes the
            // zoom state.
            Zoom(targetViewSpan, zoomImmediate);
        }

        private void Pan(IntPoint2D targetCoordinate, bool immediate)
        {
            // Stored before the tweens start, because HandlePanComplete reads it as the new view
            // center.
            _currentTargetCoordinate = targetCoordinate;
            Vector2 targetAnchoredPosition = GetAnchoredPositionFromCoordinate(targetCoordinate);

            _uiPanController.Pan(targetAnchoredPosition, immediate);
            // The tile camera moves in grid units with _verticalOffset added to y and keeps its
            // current z; the UI map instead uses the anchored position computed from the same
            // coordinate.
            _tileCamPanController.Pan(new Vector3(targetCoordinate.x, targetCoordinate.y + _verticalOffset, _tileCamPanController.transform.localPosition.z), immediate);
        }

        private void Zoom(int targetViewSpan, bool immediate)
        {
            // Assignment inside the condition: ZoomedIn is true only when the span equals
            // _viewSpanClose exactly, and every other span counts as zoomed out.
            if (ZoomedIn = (targetViewSpan == _viewSpanClose))
            {
                _currentZoomStartDelegate = HandleZoomInStart;
                _currentZoomCompleteDelegate = HandleZoomInComplete;
            }
            else
            {
                _currentZoomStartDelegate = HandleZoomOutStart;
                _currentZoomCompleteDelegate = HandleZoomOutComplete;
            }

            // The delegates above are set before this call, so a start event raised synchronously
            // by an immediate zoom still reaches the right handler.
            _zoomController.Zoom(targetViewSpan, immediate);
        }

        /// <summary>
        /// Create a new Vector2 based on the width to height ratio, and the normalized position along each axis.
        /// </summary>
        /// <param name="coordinate">The new coordinate position from which to create the anchored position.</param>
        /// <returns>Return the new anchored position based on a normalized position based on the width and height ratio of the gameMapSize and coordinates.</returns>
        private Vector2 GetAnchoredPositionFromCoordinate(IntPoint2D coordinate)
        {
            // Create a normalized position of the coordinate within the grid.
            Vector2 normalizedPosition = Vector2.one - new Vector2((coordinate.x + 0.5f) / _viewSpanFar, (coordinate.y + 0.5f) / _viewSpanFar);

            // Scale this position by the new game map size
            normalizedPosition.Scale(_gameMapTransform.sizeDelta);

            // The +0.5 centers on the cell, and subtracting from one moves the map opposite to the
            // coordinate. Example with far span 100: cell 0 gives 0.995 and cell 99 gives 0.005 of
            // the map size on each axis.
            return normalizedPosition;
        }

        private void SetViewCenterCoordinate(IntPoint2D coordinate)
        {
            _currentViewCenterCoordinate = coordinate;
            // Listeners run after the new center is stored, so they can read
            // CurrentViewCenterCoordinate.
            OnCoordinateChangeComplete?.Invoke();
        }

        /// <summary>
        /// Determine whether the viewport is containing the coordinate being sampled. Also, snap the coordinate to the center of an x,y grid based on the current view's span.
        /// </summary>
        /// <param name="gameCoordinate">The coordinate being sampled.</param>
        /// <returns>Return whether the viewport view contains the coordinate being sampled.</returns>
        public bool ViewContainsCoordinate(IntPoint2D gameCoordinate)
        {
            // Compared only against the stored center, which changes on pan completion, so during
            // a pan this answers for the previous view.
            gameCoordinate = gameCoordinate.SnapToGridCenter(CurrentViewSpan);

            return _currentViewCenterCoordinate == gameCoordinate;
        }

        /// <summary>
        /// Check the provided coordinate against the current view bounds and clamp it to the nearest edge if outside those bounds.
        /// </summary>
        /// <param name="gameCoordinate">The coordinate to compare and potentially clamp.</param>
        public void ClampCoordinateToViewBounds(ref IntPoint2D gameCoordinate)
        {
            // The window runs from center-offset to min+span-1. Example: span 12, center (84,84)
            // gives 78..89, so an even span reaches one cell further below center than above. Span
            // 13 gives 78..90.
            int viewSpan = CurrentViewSpan;
            int offset = Mathf.FloorToInt(viewSpan * 0.5f);

            IntPoint2D minCoordinate = _currentViewCenterCoordinate - new IntPoint2D(offset, offset);
            IntPoint2D maxCoordinate = minCoordinate + new IntPoint2D(viewSpan - 1, viewSpan - 1);

            if (gameCoordinate.x < minCoordinate.x)
                gameCoordinate.x = minCoordinate.x;

            else if (gameCoordinate.x > maxCoordinate.x)
                gameCoordinate.x = maxCoordinate.x;


            if (gameCoordinate.y < minCoordinate.y)
                gameCoordinate.y = minCoordinate.y;

            else if (gameCoordinate.y > maxCoordinate.y)
                gameCoordinate.y = maxCoordinate.y;
        }
    }
}
