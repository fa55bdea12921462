/*
 * Tool panel for the background editor. Pencil, Eraser and Fill are mode tools that stay
 * highlighted as the current mode, Undo, Redo, Copy and Paste raise OnAction, and SnapToGrid
 * toggles. The brush slider gives integer sizes from 0 to 4 and scales its knob to match. The zoom
 * and pan buttons raise events, pan carrying a unit direction. Setup runs in Awake to build the
 * type lookup, and OnEnable subscribes and selects the Pencil.
 */
using System;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
  public class UIBackgroundTools : MonoBehaviour
  {
    #region Reference
    [SerializeField] BackgroundEditorTools _editorToolController;

    #endregion

    #region UIElements

    [Space, Header("Slider")]
    [SerializeField] Slider _uiBrushSlider;
    [SerializeField] Vector3 _sliderVisibleScale = new Vector3(2f, 2f, 2f);
    /// <summary>
    /// Indexed by the integer brush size from 0 to 4, so it needs at least five entries.
    /// </summary>
    [SerializeField] float[] _knobSizes;

    RectTransform _sliderKnob;
    RectTransform _sliderRect;

    [Space, Header("Zoom and Pan")]
    [SerializeField] Button _zoomButton;
    [SerializeField] Button _panUp;
    [SerializeField] Button _panRight;
    [SerializeField] Button _panDown;
    [SerializeField] Button _panLeft;

    [Space, Header("Primary Tools")]
    [SerializeField] BackgroundTool[] _tools;
    /// <summary>
    /// Highlighted again after every selection, because DeSelectAll clears every tool first.
    /// </summary>
    BackgroundTool _currentModeTool;

    #endregion

    /// <summary>
    /// Maps each tool type to its tool; if two tools share a type, the later one wins.
    /// </summary>
    System.Collections.Generic.Dictionary<AdjustmentTool.Type, BackgroundTool> _toolLookup;

    public BackgroundTool[] tools { get { return _tools; } }
    public BackgroundTool CurrentModeTool { get { return _currentModeTool; } set { _currentModeTool = value; } }

    public delegate void HandlePencilPressed();
    public event HandlePencilPressed OnPencilPressed;

    public delegate void HandleSnapPressed();
    public event HandleSnapPressed OnSnapToGrid;

    public delegate void HandleEraserPressed();
    public event HandleEraserPressed OnEraserPressed;

    public delegate void HandleZoomPressed();
    public event HandleZoomPressed OnZoom;

    public delegate void HandlePanPressed(IntPoint2D direction);
    public event HandlePanPressed OnPan;

    public delegate void HandleFillPressed();
    public event HandleFillPressed OnFillPressed;

    public delegate void HandleBrushSize(int val);
    public event HandleBrushSize OnBrushSize;

    public delegate void HandleAction(BackgroundTool tool);
    public event HandleAction OnAction;


    void Awake()
    {
      Setup();
    }

    void OnEnable()
    {
      foreach (var tool in _tools)
      {
        tool.OnSelect += HandleToolSelect;
        // Selecting the Pencil on enable also raises OnPencilPressed to anyone already subscribed.
        if (tool.type == AdjustmentTool.Type.Pencil)
        {
          tool.UIActivate();
          HandleToolSelect(tool);
        }
      }

      _uiBrushSlider.onValueChanged.AddListener(HandleSliderAdjustment);
      _zoomButton.onClick.AddListener(HandleZoom);
      _panUp.onClick.AddListener(HandlePanUp);
      _panRight.onClick.AddListener(HandlePanRight);
      _panDown.onClick.AddListener(HandlePanDown);
      _panLeft.onClick.AddListener(HandlePanLeft);
    }

    void OnDisable()
    {
      foreach (var tool in _tools) tool.OnSelect -= HandleToolSelect;
      _uiBrushSlider.onValueChanged.RemoveListener(HandleSliderAdjustment);
      _zoomButton.onClick.RemoveListener(HandleZoom);
      _panUp.onClick.RemoveListener(HandlePanUp);
      _panRight.onClick.RemoveListener(HandlePanRight);
      _panDown.onClick.RemoveListener(HandlePanDown);
      _panLeft.onClick.RemoveListener(HandlePanLeft);
    }
    void Setup()
    {
      _sliderKnob = _uiBrushSlider.handleRect;
      _uiBrushSlider.minValue = 0.0f;
      // Range 0 to 4 with a starting size of 1.
      _uiBrushSlider.maxValue = 4.0f;
      _uiBrushSlider.value = 1.0f;
      _sliderRect = (RectTransform)_uiBrushSlider.transform;
      _sliderRect.localScale = _sliderVisibleScale;

      // The dictionary is reused and cleared if Setup runs again.
      if (_toolLookup == null) _toolLookup = new System.Collections.Generic.Dictionary<AdjustmentTool.Type, BackgroundTool>(16);
      else _toolLookup.Clear();

      foreach (var tool in _tools)
      {
        _toolLookup[tool.type] = tool;
      }
    }



    void HandleToolSelect(BackgroundTool tool)
    {
      // Clears every highlight first, except SnapToGrid while it is on.
      DeSelectAll();

      switch (tool.type)
      {
        case (AdjustmentTool.Type.Pencil):
          OnPencilPressed?.Invoke();
          tool.UIActivate();
          _currentModeTool = tool;
          _sliderRect.gameObject.SetActive(true);
          break;
        // Action tools leave _currentModeTool alone, so the previous mode's highlight comes back
        // below.
        case (AdjustmentTool.Type.Undo):
          OnAction?.Invoke(tool);
          break;
        case (AdjustmentTool.Type.Redo):
          OnAction?.Invoke(tool);
          break;
        case (AdjustmentTool.Type.Eraser):
          OnEraserPressed?.Invoke();
          tool.UIActivate();
          _currentModeTool = tool;
          _sliderRect.gameObject.SetActive(true);
          break;
        case (AdjustmentTool.Type.Copy):
          OnAction?.Invoke(tool);
          break;
        case (AdjustmentTool.Type.Paste):
          OnAction?.Invoke(tool);
          break;
        case (AdjustmentTool.Type.Fill):
          OnFillPressed?.Invoke();
          tool.UIActivate();
          _currentModeTool = tool;
          // Fill is the only mode tool that hides the brush slider.
          _sliderRect.gameObject.SetActive(false);
          break;
        case (AdjustmentTool.Type.SnapToGrid):
          OnSnapToGrid?.Invoke();
          // Flips the snap button's own highlight based on its current IsActive.
          if (tool.IsActive) tool.UIDeActivate();
          else tool.UIActivate();
          break;
      }

      if (_currentModeTool != null) _currentModeTool.UIActivate();
    }

    public void DeSelectAll()
    {
      foreach (var tool in _tools)
      {
        // Keeps the snap button lit while the controller's SnapToGrid is on.
        if (_editorToolController.SnapToGrid && tool.type == AdjustmentTool.Type.SnapToGrid) continue;

        tool.UIDeActivate();
      }
    }

    public void SetUIByType(AdjustmentTool.Type type)
    {
      // Works even before Awake has run, but an unknown type throws KeyNotFoundException.
      if (_toolLookup == null) Setup();
      HandleToolSelect(_toolLookup[type]);
    }

    #region Handlers
    void HandleSliderAdjustment(float val)
    {
      // Truncates the value, so 2.7 becomes 2, raises OnBrushSize with 2 and uses _knobSizes[2]
      // for the knob.
      val = (float)((int)val);
      OnBrushSize?.Invoke((int)val);
      var selectedKnobSize = _knobSizes[(int)val];
      _sliderKnob.localScale = new Vector3(selectedKnobSize, selectedKnobSize, 1.0f);
    }

    void HandleZoom()
    {
      OnZoom?.Invoke();
    }

    void HandlePanUp()
    {
      // Pan steps are unit vectors, with positive y meaning up.
      OnPan?.Invoke(new IntPoint2D(0, 1));
    }

    void HandlePanRight()
    {
      OnPan?.Invoke(new IntPoint2D(1, 0));
    }

    void HandlePanDown()
    {
      OnPan?.Invoke(new IntPoint2D(0, -1));
    }

    void HandlePanLeft()
    {
      OnPan?.Invoke(new IntPoint2D(-1, 0));
    }

    #endregion

    public void DisableBrushSizeSlider()
    {
      _sliderRect.gameObject.SetActive(false);
    }
  }
}
