using System;
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using OpenCVForUnity.UnityUtils;
using PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding;
using PelvaNix.Bloxels.Capture.Bloxels2.Classification;
using PelvaNix.Bloxels.Capture.Bloxels2.Classification.Algorithms;
using PelvaNix.Bloxels.Capture.Bloxels2.Environment;
using PelvaNix.Bloxels.Capture.Events;
using PelvaNix.Bloxels.Capture.UI;
using PelvaNix.Bloxels.EditorTools;
using UnityEngine;

namespace PelvaNix.Bloxels.Capture.Bloxels2
{
    /// <summary>
    /// Runs the capture: each frame it takes the camera picture, lets the board finder look for the
    /// board and, while the board is found, lets the colour classifier read the straightened grid into
    /// latest. The finder and the classifier are components on the same object. The capture events
    /// queued by the classifier run at the start of the next frame, before that frame's work.
    /// </summary>
    public class Bloxels2CaptureManager : Bloxels2DoOnMainThread
    {
        private const int SQ_NUM_CELLS = 13;

        public static Bloxels2CaptureManager instance;

        /// <summary>
        /// The last classified board, indexed [col, row] with row 0 at the bottom of the board.
        /// </summary>
        public static BlockColor[,] latest = new BlockColor[SQ_NUM_CELLS, SQ_NUM_CELLS];

        [SerializeField]
        private GameObject _popupPrefab;

        public Texture2D displayTexture;

        private Bloxels2BoardFinder _boardFinder;
        private Bloxels2ColorClassifierV2 _classifier;
        private ICaptureModeListener _captureModeListener;
        private IHandleCaptureStation _captureStation;
        private UIPopupCapture _popup;

        private WebCamTexture _webCamTexture;
        private Color32[] _cameraColors;
        private Mat _cameraRgbaMat;
        private Mat _cameraMat;
        private double[,][] _colorResults = new double[SQ_NUM_CELLS, SQ_NUM_CELLS][];

        private bool _boardFindingPaused;
        private bool _boardFound;

        public IHandleCaptureStation CaptureStation { get { return _captureStation; } }

        private void Awake()
        {
            instance = this;
            _boardFinder = GetComponent<Bloxels2BoardFinder>();
            _classifier = GetComponent<Bloxels2ColorClassifierV2>();
            UnityCaptureEventManager.instance.StartListening(CaptureEvent.CaptureConfirm, HandleCaptureConfirm);
        }

        private void OnDestroy()
        {
            UnityCaptureEventManager.instance.StopListening(CaptureEvent.CaptureConfirm, HandleCaptureConfirm);
            StopCamera();
            if (instance == this)
            {
                instance = null;
            }
        }

        /// <summary>
        /// The listener is told when the user confirms a capture.
        /// </summary>
        public void Init(ICaptureModeListener listener)
        {
            _captureModeListener = listener;
        }

        public void Show()
        {
            Show(null, null, null);
        }

        /// <summary>
        /// Opens the capture popup under parent (when the popup prefab is set) and starts the camera;
        /// onShown runs once both are under way. The capture station handler is the one an
        /// educator's share goes to.
        /// </summary>
        public void Show(RectTransform parent, Action onShown, IHandleCaptureStation captureStation)
        {
            _captureStation = captureStation;
            if (_popupPrefab != null)
            {
                _popup = Instantiate(_popupPrefab, parent).GetComponent<UIPopupCapture>();
                _popup.CaptureController = new Bloxels2CaptureController();
            }

            _boardFound = false;
            _boardFindingPaused = false;
            _webCamTexture = new WebCamTexture();
            _webCamTexture.Play();

            onShown?.Invoke();
        }

        public override void Update()
        {
            base.Update();

            if (_webCamTexture == null || !_webCamTexture.isPlaying || _boardFindingPaused || !_webCamTexture.didUpdateThisFrame)
            {
                return;
            }

            if (_cameraMat == null)
            {
                InitCameraMats();
            }

            // The texture's rows run bottom-up; the Mat keeps that order, so after the finder's flip
            // and the classifier's row inversion latest has row 0 at the bottom of the board.
            Utils.webCamTextureToMat(_webCamTexture, _cameraRgbaMat, _cameraColors, false);
            Imgproc.cvtColor(_cameraRgbaMat, _cameraMat, Imgproc.COLOR_RGBA2RGB);

            if (_boardFinder.FindBoard(_cameraMat))
            {
                if (!_boardFound)
                {
                    _boardFound = true;
                    UnityCaptureEventManager.instance.TriggerEvent(CaptureEvent.BoardFound);
                    _classifier.InitAll(_boardFinder.WarpedMat);
                    UnityCaptureEventManager.instance.TriggerEvent(CaptureEvent.ClassificationStart);
                }

                // The board's own border, outside the grid, tells the lighting.
                _classifier.ColorBalanceValue = ColorCorrection.CalculateLabColorBalanceSingleValue(_boardFinder.WarpedMatWithGutters, _boardFinder.warpedMatMask);
                _classifier.ClassifyAllBlocks(latest, _colorResults, false);
                DiscoUI.DrawGridCorners(ref _cameraRgbaMat, ref _boardFinder.gridCorners, new Scalar(255, 255, 255, 255), 0.075f, 3);
            }
            else if (_boardFound)
            {
                _boardFound = false;
                UnityCaptureEventManager.instance.TriggerEvent(CaptureEvent.BoardLost);
            }

            Utils.matToTexture2D(_cameraRgbaMat, displayTexture, false);
        }

        private void InitCameraMats()
        {
            int width = _webCamTexture.width;
            int height = _webCamTexture.height;
            _cameraColors = new Color32[width * height];
            _cameraRgbaMat = new Mat(height, width, CvType.CV_8UC4);
            _cameraMat = new Mat(height, width, CvType.CV_8UC3);
            _boardFinder.Initialize(new Size(width, height));
            displayTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);

            if (_popup != null)
            {
                _popup.menuCaptureViewport.SetRenderer();
            }
        }

        /// <summary>
        /// Copies latest as the editors store a frame's block colours.
        /// </summary>
        public void CopyLatestColors(byte[] blockColors)
        {
            byte[] flat = ArrayUtilities.CreateFlatArrayFromBlockColors(latest);
            Array.Copy(flat, blockColors, flat.Length);
        }

        public void PauseBoardFinding()
        {
            _boardFindingPaused = true;
        }

        public void ResumeBoardFinding()
        {
            _boardFindingPaused = false;
        }

        /// <summary>
        /// Holds latest as classified until the user retakes (CaptureRepeat resumes board finding);
        /// the next find starts a fresh classification.
        /// </summary>
        public void ResetOnProcessComplete()
        {
            _boardFindingPaused = true;
            _boardFound = false;
        }

        public void ToggleCaptureFlip(bool flip)
        {
            ProcessorEnvironment.FlipCamera = flip;
        }

        public void ToggleBoardFindingMode(bool isGrid)
        {
            ProcessorEnvironment.DetectionType = isGrid ? ProcessorEnvironment.Type.Grid : ProcessorEnvironment.Type.Edge;
        }

        public void DismissPopup()
        {
            StopCamera();
            if (_popup != null)
            {
                _popup.Dismiss();
                _popup = null;
            }
            UnityCaptureEventManager.instance.TriggerEvent(CaptureEvent.CaptureDismiss);
        }

        private void HandleCaptureConfirm()
        {
            _captureModeListener?.OnCaptureComplete();
        }

        private void StopCamera()
        {
            if (_webCamTexture != null)
            {
                _webCamTexture.Stop();
                _webCamTexture = null;
            }
        }
    }
}
