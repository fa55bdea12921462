/*
 * Keeps a row of thumbnail frames in a scroll view in step with the frames of one Decoration, and
 * turns selection, insertion, deletion and paint edits into changes on that Decoration.
 * InitFromDecoration stores the decoration, builds one TimelineFrame per decoration frame and
 * starts the preview. Most edits follow one path: change the decoration frame at the active
 * thumbnail's index, render it into the shared _byteBuffer, pass that buffer to the thumbnail,
 * then save the project through EditorState. _timelineFrames must stay index-aligned with
 * decoration.Frames, which is why inserts and deletes change both lists at the same position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Bloxels.DataStructures;

public class AnimationTimeline : UIMoveable
{
    #region events
    /// <summary>
    /// Raised with the decoration frame whenever a different thumbnail becomes active, including
    /// the first one selected by Build.
    /// </summary>
    public delegate void HandleFrameSelect(Frame frame);
    public event HandleFrameSelect OnFrameSelect;
    #endregion

    #region singleton
    /// <summary>
    /// Holds the first instance to wake; later instances leave it unchanged.
    /// </summary>
    public static AnimationTimeline Instance;
    #endregion

    #region serialized fields
    [SerializeField] private PixelEditorPaintBoard _paintBoard;
    /// <summary>
    /// Scratch buffer reused for every frame render; each render overwrites it, so its contents
    /// must be handed on before the next frame is written into it.
    /// </summary>
    [SerializeField] private PelvaNix.Utilities.Variables.ByteArray _byteBuffer;
    [SerializeField] private DecorationVisualizer _decorationVisualizer;
    [SerializeField] private Object _timelineFramePrefab;
    [SerializeField] private UIFrameRateSlider _uiFrameRate;
    [SerializeField] private RectTransform _framesContainer;
    [SerializeField] private ScrollRect _scrollRect;
    [SerializeField] private UICharacterStateController _characterTools;
    [SerializeField] private AdjustmentToolsController _editorToolsController;
    #endregion

    #region fields
    private GridLayoutGroup _gridLayout;
    private TimelineFrame _activeFrame;
    /// <summary>
    /// One entry per decoration frame, in the same order as decoration.Frames and as the
    /// container's children.
    /// </summary>
    private List<TimelineFrame> _timelineFrames = new List<TimelineFrame>();
    private EditorState _editorState;
    public Decoration decoration { get; private set; }
    #endregion

    #region unity lifecycle
    protected override void Awake()
    {
        //Singleton
        if (Instance == null)
        {
            Instance = this;
        }

        _scrollRect.content = _framesContainer;
        _gridLayout = _framesContainer.GetComponent<GridLayoutGroup>();
        _editorState = EditorState.Instance;
    }

    #endregion

    #region ui code
    public override Tweener Show()
    {
        // Kill with completion finishes any running tween on the panel at once, so a Show during a
        // Hide animation starts from the finished state.
        DOTween.Kill(rect, true);
        _decorationVisualizer.Play();
        // Hide removes this same handler, so frame rate changes are only saved while the panel is
        // shown.
        _uiFrameRate.OnChange += HandleFrameRate;
        return base.Show();
    }

    public override Tweener Hide()
    {
        // Destroys every thumbnail, so showing again needs InitFromDecoration or Build to
        // repopulate the row.
        Clear();
        DOTween.Kill(rect, true);
        _decorationVisualizer.Stop();
        _uiFrameRate.OnChange -= HandleFrameRate;
        return base.Hide();
    }

    public void ShowCharacterTools()
    {
        _characterTools.Show();
    }

    public void HideCharacterTools()
    {
        _characterTools.Hide();
    }
    #endregion

    #region build and populate
    private void HandleFrameRate(float val)
    {
        // The slider value is truncated to a byte, e.g. 12.7 is stored as 12.
        decoration.SetFrameRate((byte)val);
        _editorState.SaveCurrentProject();
    }

    public void SetCurrentFrame(TimelineFrame _frame, int frameIndex)
    {
        // Selecting the already active thumbnail returns early, so OnFrameSelect is not raised
        // again for the same frame.
        if (_activeFrame != null)
        {
            if(_activeFrame == _frame)
            {
                return;
            }
            _activeFrame.DeActivate();
        }

        // The eraser state is read before the switch and set again after the event handlers run,
        // so an active eraser stays selected on the new frame.
        var isEraserEnabled = _editorToolsController.currentTool != null && _editorToolsController.currentTool.type == AdjustmentTool.Type.Eraser;

        _activeFrame = _frame;
        _activeFrame.Activate();

        // The caller's frameIndex, not the thumbnail, decides which decoration frame is announced,
        // so the two must match.
        var v = decoration.Frames[frameIndex];

        OnFrameSelect?.Invoke(v);

        if (isEraserEnabled)
        {
            _editorToolsController.SetToolByType(AdjustmentTool.Type.Eraser);
        }
        
    }

    public void InitFromDecoration(Decoration decoration)
    {
        // Build reads this field, so it is assigned before Build runs.
        this.decoration = decoration;
        Build();
        _decorationVisualizer.Init(decoration);
        _uiFrameRate.Initialize(decoration);
    }

    public void Clear()
    {
        _activeFrame = null;

        foreach (var t in _timelineFrames)
        {
            // DestroyImmediate removes the thumbnails at once rather than at the end of the frame,
            // so a following Build fills an empty container.
            DestroyImmediate(t.gameObject);
        }

        _timelineFrames.Clear();
    }

    public void Build()
    {
        Clear();
        var count = decoration.Frames.Length;

        // The SetCurrentFrame call below needs at least one thumbnail, so an empty decoration is
        // rejected.
        if (count == 0)
        {
            throw new System.Exception("Tried to build timeline with an empty decoration.");
        }

        for (int i = 0; i < count; i++)
        {
            // Each thumbnail gets unit scale and zero local position so the grid layout alone
            // places it; its outline is sized to one grid cell.
            var c = (Instantiate(_timelineFramePrefab) as GameObject).GetComponent<TimelineFrame>();
            _timelineFrames.Add(c);
            c.controller = this;

            c.rect.SetParent(_framesContainer);
            c.rect.localScale = Vector3.one;
            c.rect.localPosition = Vector3.zero;
            c.rect.SetAsLastSibling();
            c.uiImageOutline.rectTransform.sizeDelta = new Vector2(_gridLayout.cellSize.x, _gridLayout.cellSize.y);

            // Renders frame i into the shared buffer, which is passed to the thumbnail before the
            // next iteration overwrites it.
            decoration.Frames[i].GetRawTextureData(_byteBuffer);
            c.UpdateDisplay(_byteBuffer);
        }

        // _activeFrame is null after Clear, so this activates frame 0 and raises OnFrameSelect.
        SetCurrentFrame(_timelineFrames[0], 0);
    }

    public void UpdateFrames()
    {
        foreach (var f in _timelineFrames)
        {
            // Each thumbnail's own index picks its decoration frame; all are refreshed before a
            // single save at the end.
            decoration.Frames[f.GetIndex()].GetRawTextureData(_byteBuffer);
            f.UpdateDisplay(_byteBuffer);
        }

        _editorState.SaveCurrentProject();

    }

    public void UpdateActiveFrame(byte[] blockColors, byte[] palette)
    {
        // With no active thumbnail the edit is dropped; the same guard opens each Update and Add
        // method.
        if (_activeFrame == null)
        {
            return;
        }

        var f = decoration.Frames[_activeFrame.GetIndex()];
        f.UpdateBlocksAndPalette(blockColors, palette);
        f.GetRawTextureData(_byteBuffer);
        
        _activeFrame.UpdateDisplay(_byteBuffer);
        _editorState.SaveCurrentProject();
    }
    
    public void UpdateActiveFramePalette(byte[] palette)
    {
        if (_activeFrame == null)
        {
            return;
        }

        var f = decoration.Frames[_activeFrame.GetIndex()];
        f.SetPalette(palette);
        f.GetRawTextureData(_byteBuffer);

        _activeFrame.UpdateDisplay(_byteBuffer);
        _editorState.SaveCurrentProject();
    }

    public void UpdateActiveFramePalette(byte blockColor, byte paletteChoice)
    {
        if (_activeFrame == null)
        {
            return;
        }

        var f = decoration.Frames[_activeFrame.GetIndex()];
        f.SetPaletteChoiceForBlockColor(blockColor, paletteChoice);
        f.GetRawTextureData(_byteBuffer);

        _activeFrame.UpdateDisplay(_byteBuffer);
        _editorState.SaveCurrentProject();
    }

    public void UpdateActiveFrameBlockColorAtLocation(byte locationIndex, byte blockColor)
    {
        if (_activeFrame == null)
        {
            return;
        }

        var f = decoration.Frames[_activeFrame.GetIndex()];
        // SetBlockColorAtLocation takes the color first and the location second, the reverse of
        // this method's parameter order.
        f.SetBlockColorAtLocation(blockColor, locationIndex);
        f.GetRawTextureData(_byteBuffer);

        _activeFrame.UpdateDisplay(_byteBuffer);
        _editorState.SaveCurrentProject();
    }

    public void UpdateActiveFrameBlockColors(byte[] blockColors)
    {
        if (_activeFrame == null)
        {
            return;
        }

        var f = decoration.Frames[_activeFrame.GetIndex()];
        f.blockColors = blockColors;
        f.GetRawTextureData(_byteBuffer);

        _activeFrame.UpdateDisplay(_byteBuffer);
        _editorState.SaveCurrentProject();
    }

    public void AddFrameBeforeCurrentFrame()
    {
        if (_activeFrame == null)
        {
            return;
        }

        var currentIndex = _activeFrame.GetIndex();
        // The new decoration frame takes currentIndex and pushes the old active frame one place
        // later; e.g. active at 2 puts the new frame at 2 and the old one at 3, and the thumbnail
        // is inserted at 2 to match.
        decoration.InsertFrameBeforeIndex(currentIndex);

        // The new frame is cloned and its block colors are shown on the paint board.
        var f = decoration.Frames[currentIndex].Clone();
        _paintBoard.UpdateDisplay(f.blockColors);

        var c = (Instantiate(_timelineFramePrefab) as GameObject).GetComponent<TimelineFrame>();
        _timelineFrames.Insert(currentIndex, c);

        c.controller = this;

        c.rect.SetParent(_framesContainer);
        c.rect.SetSiblingIndex(currentIndex);
        c.rect.localScale = Vector3.one;
        c.rect.localPosition = Vector3.zero;
        c.uiImageOutline.rectTransform.sizeDelta = new Vector2(_gridLayout.cellSize.x, _gridLayout.cellSize.y);

        c.rect.SetSiblingIndex(currentIndex);
        // _activeFrame still refers to the old thumbnail, now one place later, so SetCurrentFrame
        // deactivates it and selects the new one.
        SetCurrentFrame(c, currentIndex);
        _editorState.SaveCurrentProject();
    }

    public void AddFrameAfterCurrentFrame()
    {
        if (_activeFrame == null)
        {
            return;
        }

        decoration.InsertFrameAfterIndex(_activeFrame.GetIndex());

        // The new decoration frame sits right after the active one; e.g. active at 2 puts it at 3,
        // where the thumbnail is inserted too.
        var currentIndex = _activeFrame.GetIndex() + 1;

        var f = decoration.Frames[currentIndex].Clone();
        _paintBoard.UpdateDisplay(f.blockColors);

        var c = (Instantiate(_timelineFramePrefab) as GameObject).GetComponent<TimelineFrame>();
        _timelineFrames.Insert(currentIndex, c);

        c.controller = this;

        c.rect.SetParent(_framesContainer);
        c.rect.SetSiblingIndex(currentIndex);
        c.rect.localScale = Vector3.one;
        c.rect.localPosition = Vector3.zero;
        c.uiImageOutline.rectTransform.sizeDelta = new Vector2(_gridLayout.cellSize.x, _gridLayout.cellSize.y);

        c.rect.SetSiblingIndex(currentIndex);
        SetCurrentFrame(c, currentIndex);
        _editorState.SaveCurrentProject();
    }

    public void DeleteCurrentFrame()
    {
        // The last remaining frame can't be deleted, which keeps Build's rule of at least one
        // frame.
        if(_timelineFrames.Count <= 1)
        {
            return;
        }

        var index = _timelineFrames.IndexOf(_activeFrame);
        // The neighbour to select is the previous frame, or the next one when deleting the first;
        // e.g. deleting 0 of 3 selects old index 1.
        var newIndex = index - 1;

        if(index == 0)
        {
            newIndex = index + 1;
        }

        var nextFrame = _timelineFrames[newIndex];

        _timelineFrames.RemoveAt(index);

        _activeFrame.DeActivate();
        Destroy(_activeFrame.gameObject);
        _activeFrame = null;

        // Selection runs before the decoration deletion, so newIndex still addresses the neighbour
        // in decoration.Frames; when index is 0 that neighbour becomes index 0 once the deletion
        // runs.
        SetCurrentFrame(nextFrame, newIndex);
        decoration.DeleteFrameAtIndex(index);
        _editorState.SaveCurrentProject();
    }
    #endregion
}
