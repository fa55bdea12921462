/*
 * Lets the player drag a start-position marker over a 169 by 169 tile grid while a camera follows
 * it. Pointer down, hold and up events from an InputReceiver move the marker and a snapped drop
 * indicator. On release, the marker takes the indicator's cell, and OnStartPositionUpdated reports
 * the floored grid point. Each frame, Update eases the tile camera toward the marker when the
 * marker leaves a bounding box around the camera, or after release when centering is on.
 * Initialize relies on the camera transform cached in Awake.
 */
using DG.Tweening;

using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.Gameplay.Rendering;
using PelvaNix.UI;
using PelvaNix.Utilities;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public sealed class StartPositionMovementController : MonoBehaviour
    {
        // Blocks per screen height
        /// <summary>
        /// Blocks per screen height
        /// </summary>
        [SerializeField]
        private int _viewSpan = 13;
        /// <summary>
        /// Blocks per screen height
        /// </summary>
        [SerializeField, Tooltip("Snaps to positive odd numbers.")]
        private float _boundingBoxHeight;
        // Block horizontal space per screen width determined by viewport aspect ratio
        /// <summary>
        /// Block horizontal space per screen width determined by viewport aspect ratio
        /// </summary>
        private float _boundingBoxWidth;
        /// <summary>
        /// Normalized percentage of boundaries to be considered outside a normal movement range
        /// </summary>
        [SerializeField] private float _highSpeedThresholdPercentage;
        /// <summary>
        /// When true, the camera recenters on the marker after release even inside the box. When
        /// false, the camera stays put until the marker leaves the box.
        /// </summary>
        [SerializeField] private bool _centerOnRelease = true;
        [SerializeField] private float _smoothTime = 0.3f;
        /// <summary>
        /// Max SmoothDamp speeds. The high one is used when the marker, on an axis where it is
        /// outside the box, is farther than _highSpeedThresholdPercentage of the half box from the
        /// camera.
        /// </summary>
        [SerializeField] private float _camMoveSpeed;
        [SerializeField] private float _camMoveHighSpeed;
        /// <summary>
        /// SmoothDamp velocity carried between frames; it must persist for the damping to stay
        /// continuous.
        /// </summary>
        private Vector2 _cameraVelocity = Vector2.zero;
        [SerializeField] private UI.InputReceiver _inputReceiver;
        [SerializeField] private BasicTileLoader _tileLoader;
        [SerializeField] private EntityMeshRenderer _characterRenderer = null;
        [SerializeField] private Bloxels.Gameplay.BackgroundRenderer _backgroundRenderer;
        [SerializeField] private Camera _tileCamera;
        private Transform _tileCameraTransform;
        [SerializeField] private Transform _tileWrapper;
        [SerializeField] private Transform _startPositionContainer;
        [SerializeField] private Transform _startPositionDropIndicator;
        [SerializeField] private GameObject _startIconContainer;
        [SerializeField] private GameObject _innerArrowContainer;
        [SerializeField] private GameObject _outerArrowContainer;

        /// <summary>
        /// True between pointer down and up; it stops the camera from recentering while a drag
        /// stays inside the box.
        /// </summary>
        private bool _isHolding;

        public delegate void HandleStartPositionUpdated(IntPoint2D newPosition);

        public event HandleStartPositionUpdated OnStartPositionUpdated;

        [HideInInspector] public UnityEvent OnPointerDown;
        [HideInInspector] public UnityEvent OnPointerUp;

        public void Awake()
        {
            _tileCameraTransform = _tileCamera.transform;
            // Orthographic size is half the visible height, so a _viewSpan of 13 shows 13 blocks
            // vertically.
            _tileCamera.orthographicSize = _viewSpan * 0.5f;
            float screenAspectRatio = (float)Screen.width / Screen.height;
            // The box width is the box height times the aspect ratio, floored and bumped to odd.
            // For example, height 9 on a 16:9 screen gives 16, which becomes 17.
            _boundingBoxWidth = Mathf.FloorToInt(_boundingBoxHeight * screenAspectRatio);
            if (_boundingBoxWidth % 2 == 0)
                _boundingBoxWidth++;
        }
        
        private void OnEnable()
        {
            // Paired with OnDisable, so a disabled controller ignores input and leaves no handlers
            // on the receiver.
            _inputReceiver.OnHoldEvent += HandleHold;
            _inputReceiver.OnPointerDownEvent += HandlePointerDown;
            _inputReceiver.OnPointerUpEvent += HandlePointerUp;
        }

        private void OnDisable()
        {
            _inputReceiver.OnHoldEvent -= HandleHold;
            _inputReceiver.OnPointerDownEvent -= HandlePointerDown;
            _inputReceiver.OnPointerUpEvent -= HandlePointerUp;
        }

        private void Update()
        {
            Vector3 currentCamPosition = _tileCameraTransform.localPosition;
            Vector2 targetCamPosition = _startPositionContainer.localPosition.XY();

            bool isHighSpeed = false;

            // The marker is outside horizontally when it is more than half the box width from the
            // camera. With width 17 and camera x 50, any x below 41.5 or above 58.5 counts.
            bool isOutsideHorizontal = targetCamPosition.x < currentCamPosition.x - _boundingBoxWidth * 0.5f
                 || targetCamPosition.x > currentCamPosition.x + _boundingBoxWidth * 0.5f;
            // High speed also needs the offset to pass the threshold fraction of the half box.
            // With threshold 1.5 and width 17, that means more than 12.75 blocks.
            if (isOutsideHorizontal)
                isHighSpeed |= Mathf.Abs(currentCamPosition.x - targetCamPosition.x) > _boundingBoxWidth * 0.5f * _highSpeedThresholdPercentage;

            bool isOutsideVertical = targetCamPosition.y < currentCamPosition.y - _boundingBoxHeight * 0.5f
                || targetCamPosition.y > currentCamPosition.y + _boundingBoxHeight * 0.5f;
            if (isOutsideVertical)
                isHighSpeed |= Mathf.Abs(currentCamPosition.y - targetCamPosition.y) > _boundingBoxHeight * 0.5f * _highSpeedThresholdPercentage;

            // Inside the box, the camera holds still while dragging, or always when centering is
            // off. Otherwise the target stays the marker, so the camera glides back after release.
            if (!isOutsideHorizontal && !isOutsideVertical)
            {
                if (!_centerOnRelease || _isHolding)
                    targetCamPosition = currentCamPosition;
            }

            // When only one axis is out, the other axis is pinned to the camera so it slides along
            // one axis. When both axes are out, it moves diagonally.
            if (isOutsideHorizontal && !isOutsideVertical)
                targetCamPosition.y = currentCamPosition.y;
            else if (!isOutsideHorizontal && isOutsideVertical)
                targetCamPosition.x = currentCamPosition.x;

            Vector2 newCamPosition = Vector2.SmoothDamp(currentCamPosition, targetCamPosition, ref _cameraVelocity, _smoothTime, isHighSpeed? _camMoveHighSpeed : _camMoveSpeed, Time.deltaTime);
            // Clamped to 0.5..168.5, so the camera center stays between the centers of the first
            // and last cells; z is kept.
            _tileCameraTransform.localPosition = new Vector3(Mathf.Clamp(newCamPosition.x, 0.5f, 168.5f), Mathf.Clamp(newCamPosition.y, 0.5f, 168.5f), currentCamPosition.z);
        }

        /// <summary>
        /// Places marker and camera together at the start cell's center, so Update sees no offset
        /// at first. For example, start (10,4) gives (10.5,4.5). It then reloads tile data and
        /// applies the game's character and background.
        /// </summary>
        public void Initialize(DataStructures.Game game)
        {
            Vector2 startPos = new Vector2(game.playerStartCoordinate.x + 0.5f, game.playerStartCoordinate.y + 0.5f);

            _startPositionContainer.localPosition = new Vector3(startPos.x, startPos.y, _startPositionContainer.localPosition.z);
            _tileCameraTransform.localPosition = new Vector3(startPos.x, startPos.y, _tileCameraTransform.localPosition.z);

            // The loader is cleared before new block and midground data is given to it, then
            // enabled and loaded.
            _tileLoader.Clear();
            _tileLoader.InitializeBackingData(game.Blocks);
            _tileLoader.InitializeMidgroundData(game.Midground);
            _tileLoader.enabled = true;
            _tileLoader.LoadTilesImmediately();

            _characterRenderer.SetAsset(game.AssetData.character, SyncAnimationPhase.ON);
            _backgroundRenderer.Initialize(game.AssetData.background);
        }

        /// <summary>
        /// While held, the marker follows the pointer freely and the drop indicator shows the
        /// snapped cell it would land in.
        /// </summary>
        private void HandleHold(PointerEventData eventData)
        {
            SetToLastTouchPosition(_startPositionContainer, eventData.position);

            _startPositionDropIndicator.localPosition = _startPositionContainer.localPosition;
            SnapToNearestCell(_startPositionDropIndicator);
        }

        /// <summary>
        /// Shows the drop indicator at the touched cell and swaps the start icon and inner arrows
        /// for the outer arrows. The marker itself first moves on the next hold event.
        /// </summary>
        private void HandlePointerDown(PointerEventData eventData)
        {
            _isHolding = true;

            SetToLastTouchPosition(_startPositionDropIndicator, eventData.position);
            SnapToNearestCell(_startPositionDropIndicator);
            _startPositionDropIndicator.gameObject.SetActive(true);
            _startIconContainer.SetActive(false);
            _innerArrowContainer.SetActive(false);
            _outerArrowContainer.SetActive(true);

            OnPointerDown?.Invoke();
        }

        private void HandlePointerUp(PointerEventData eventData)
        {
            _startPositionDropIndicator.gameObject.SetActive(false);
            _startIconContainer.SetActive(true);
            _innerArrowContainer.SetActive(true);
            _outerArrowContainer.SetActive(false);

            _isHolding = false;
            // The marker jumps to the snapped indicator, so it sits on a cell center and flooring
            // gives that cell. For example, (12.5,3.5) gives (12,3). OnStartPositionUpdated fires
            // before OnPointerUp.
            _startPositionContainer.localPosition = _startPositionDropIndicator.localPosition;

            var gridPosition = _startPositionContainer.localPosition.FloorToPoint();

            OnStartPositionUpdated?.Invoke(gridPosition);
            OnPointerUp?.Invoke();
        }

        private void SetToLastTouchPosition(Transform t, Vector2 eventPosition)
        {
            // Screen point to world through the tile camera, then into the tile wrapper's local
            // space, keeping the transform's own z.
            Vector3 worldPos = _tileCamera.ScreenToWorldPoint(eventPosition);
            Vector2 localPosition = _tileWrapper.InverseTransformPoint(worldPos);
            t.localPosition = new Vector3(localPosition.x, localPosition.y, t.localPosition.z);
        }

        private void SnapToNearestCell(Transform t)
        {
            // Floors to the containing cell and clamps with an exclusive max of 169 before
            // recentering, so a drag past the edge lands on a border cell. For example, (-2.3,
            // 170.1) becomes (0.5, 168.5).
            IntPoint2D position = t.localPosition.FloorToPoint().ClampExclusiveMax(0,0, 169, 169);
            t.localPosition = position.ToLocalPosition(0.5f, 0.5f, 0f);
        }

        public Vector2 GetNormalizedCameraPositionInWrapper()
        {
            // Wrapper-space camera position divided by the 169-cell grid size, so a camera at
            // (84.5, 84.5) gives (0.5, 0.5).
            Vector3 localCamPos = _tileWrapper.InverseTransformPoint(_tileCameraTransform.position);
            return new Vector2(localCamPos.x / 169f, localCamPos.y / 169f);
        }
    }
}
