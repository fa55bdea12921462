/*
 * Connects the character editor's tools (paint board, color register, hue and brightness
 * selectors, timeline, FPS control, state tabs and the character lab panel) to one
 * CharacterMetaData asset and turns their events into edits of the active state's active frame.
 * InjectTools must run before Initialize, and Initialize before any handler, because the handlers
 * rely on CurrentDecoration, CurrentFrame, UndoRedo and the shared buffers. Most edits follow one
 * path. The current block colors are copied into PaintBoardCommandBuffer, the frame is changed and
 * rendered into FrameTextureBuffer, and that buffer is pushed to the paint board, the timeline
 * thumbnail, the state controller and the FPS preview. Reversible edits are wrapped in commands
 * registered with UndoRedo. Testing saves the asset, fades the editor canvas out and zooms the
 * gameplay camera in, then reverses this when the test ends.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using PelvaNix.UI;
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.Capture.Bloxels2;
using PelvaNix.Bloxels.EditorTools.TimelineTools;
using PelvaNix.Bloxels.EditorTools.ColorTools;
using PelvaNix.Bloxels.EditorTools.AdjustmentTools;
using PelvaNix.Bloxels.EduWebservice;

namespace PelvaNix.Bloxels.EditorTools.CharacterTools
{
    /// <summary>
    /// Serves as the listener for every tool it owns, so each tool calls back into this one
    /// instance after being initialized with it.
    /// </summary>
    [Serializable]
    public sealed class CharacterEditorController :
        IPaintBoardListener,
        IColorToolListener,
        IAdjustmentToolListener,
        ITimelineListener,
        ITestListener,
        ICharacterStateListener,
        IFpsAdjustmentListener,
        ICharacterLabListener,
        ITitleListener,
        IEditorMode<CharacterMetaData>, ICaptureModeListener
    {
#region member data
        /// <summary>
        /// Camera orthographic size that matches the editor's framing, set in InitializeCamera.
        /// Test snaps the camera to it before zooming in, and EndTest zooms back to it.
        /// </summary>
        private float _editorOrthoSize;
        /// <summary>
        /// Set at the start of Test and cleared only when EndTest's zoom-out finishes, so a second
        /// Test call during a test or its transitions returns at once.
        /// </summary>
        private bool _inTransition;
        /// <summary>
        /// True from the start of Test until EndTest's tween completes; it is passed to the music
        /// service when the test's track starts.
        /// </summary>
        private bool _isTesting;
#endregion

#region props
        public IAssetMetaData CurrentAssetMetaData { get; private set; }
        public UndoRedo UndoRedo { get; private set; }

        /// <summary>
        /// Sized to the first frame's block count in Initialize. It holds the block colors as they
        /// were before an edit and serves as the "before" state of paint, nudge, flip and capture
        /// commands.
        /// </summary>
        public byte[] PaintBoardCommandBuffer { get; private set; }
        /// <summary>
        /// Has one entry per color in a set (colorsetLength) and is handed to CurrentColorInfo,
        /// which fills it with the current spectrum.
        /// </summary>
        public byte[] SpectrumBuffer { get; private set; }

        public ColorSpectrumInfo CurrentColorInfo { get; private set; }

        /// <summary>
        /// Brightness position captured when a spectrum drag starts; it becomes the undo value of
        /// the PaletteChangeCommand registered when the drag ends.
        /// </summary>
        public byte CachedPositionInSet { get; private set; }
        /// <summary>
        /// Hue set index captured when a hue drag starts, used as the undo value of the hue
        /// PaletteChangeCommand.
        /// </summary>
        public byte CachedColorSetIndex { get; private set; }

        public Bloxels2CaptureManager CaptureManager { get; private set; }

        public EditorTitle EditorTitle { get; private set; }

        public PaintBoard PaintBoard { get; private set; }

        public Register ColorRegister { get; private set; }

        public ColorPaletteGroup ColorPaletteGroup { get; private set; }
        public BrightnessSelector BrightnessSelector { get; private set; }
        public HueSelector HueSelector { get; private set; }

        public AdjustmentToolController AdjustmentTools { get; private set; }

        public Timeline Timeline { get; private set; }
        public FPSController FpsController { get; private set; }
        public EditorTestButton TestButton { get; private set; }

        /// <summary>
        /// Scratch render target shared by every redraw; each use casts it to byte[] and overwrites
        /// it with the texture data of whichever frame is being drawn.
        /// </summary>
        public ByteArray FrameTextureBuffer { get; private set; }

        public CharacterStateController CharacterStateController { get; private set; }

        public CharacterLabOptionsPanel CharacterLabOptionsPanel { get; private set; }
        public CharacterLabActivateButton CharacterLabActivateButton { get; private set; }
        public CharacterEditorActivateButton CharacterEditorActivateButton { get; private set; }
        public CharacterLabTestButton CharacterLabTestButton { get; private set; }
        public CharacterLabStage CharacterLabStage { get; private set; }
        public EditorTitle CharacterLabTitle { get; private set; }

        public RectTransform RootContainer { get; private set; }
        public RectTransform PrimaryBodyContainer { get; private set; }
        public RectTransform PrimaryFooterContainer { get; private set; }
        public RectTransform SecondaryBodyContainer { get; private set; }
        public RectTransform SecondaryFooterContainer { get; private set; }
        public Canvas CanvasRoot { get; private set; }
        public GameplayController GameplayController { get; private set; }
        public EditorModeScrollingBackground BackgroundScroller { get; private set; }
        public GameObject EndTestButtonPrefab { get; private set; }

        public GameObject TestRoomSelectPrefab { get; private set; }
        
        /// <summary>
        /// Factory supplied by the tools bundle; OnCapturePressed tolerates both a null delegate
        /// and a null result.
        /// </summary>
        public Func<Bloxels2CaptureManager> OnCaptureClicked { get; private set; }

        public bool IsTesting => _isTesting;

        /// <summary>
        /// The three share buffers are allocated once in Initialize and cleared before every share,
        /// so repeated shares reuse the same storage.
        /// </summary>
        public Color32[] ShareColorBuffer { get; private set; }
        public byte[] ShareByteBuffer { get; private set; }
        public List<GIFFrame> ShareGIFFrames { get; private set; }
        
        /// <summary>
        /// Active state of the character, picked by the state controller's active index; Asset must
        /// be a Character or the access fails with a null reference.
        /// </summary>
        public Decoration CurrentDecoration => (CurrentAssetMetaData.Asset as Character).States[CharacterStateController.ActiveStateIndex];
        /// <summary>
        /// Both indices must be in range: the timeline's active view index selects the frame within
        /// the active state.
        /// </summary>
        public Frame CurrentFrame => CurrentDecoration.Frames[Timeline.ActiveViewIndex];

        public bool IsInitialized { get; private set; }
        #endregion

#region hooks
        /// <summary>
        /// Saves whenever the editor is disabled, so edits made since the last test or save are
        /// written out.
        /// </summary>
        public void Disable()
        {
            Save();
        }
#endregion

#region tools
        /// <summary>
        /// Copies the tool references from the bundle. Initialize and ShowCharacterLab use the
        /// containers and tools, so this must come first; the lab activate button is taken from the
        /// bundle's CharacterLabButton.
        /// </summary>
        public void InjectTools(EditorTools tools)
        {
            EditorTitle = tools.EditorTitle;
            PaintBoard = tools.PaintBoard;
            ColorRegister = tools.ColorRegister;
            ColorPaletteGroup = tools.ColorPaletteGroup;
            BrightnessSelector = tools.BrightnessSelector;
            HueSelector = tools.HueSelector;
            AdjustmentTools = tools.AdjustmentTools;
            Timeline = tools.Timeline;
            FpsController = tools.FpsController;
            TestButton = tools.TestButton;
            FrameTextureBuffer = tools.FrameTextureBuffer;
            CharacterStateController = tools.CharacterStateController;
            CharacterLabActivateButton = tools.CharacterLabButton;
            CharacterEditorActivateButton = tools.CharacterEditorActivateButton;
            CharacterLabTestButton = tools.CharacterLabTestButton;
            CharacterLabStage = tools.CharacterLabStage;
            CharacterLabOptionsPanel = tools.CharacterLabOptionsPanel;
            CharacterLabTitle = tools.CharacterLabTitle;
            RootContainer = tools.RootContainer;
            PrimaryBodyContainer = tools.PrimaryBodyContainer;
            SecondaryBodyContainer = tools.SecondaryBodyContainer;
            PrimaryFooterContainer = tools.PrimaryFooterContainer;
            SecondaryFooterContainer = tools.SecondaryFooterContainer;
            GameplayController = tools.GameplayController;
            CanvasRoot = tools.CanvasRoot;
            BackgroundScroller = tools.BackgroundScroller;
            EndTestButtonPrefab = tools.EndTestButtonPrefab;
            TestRoomSelectPrefab = tools.TestRoomSelectPrefab;
            OnCaptureClicked = tools.OnCaptureClicked;
        }

#endregion

#region initialize
        /// <summary>
        /// Builds the editor for one character. It spawns the state tabs, checks state 0 for
        /// frames, sizes the buffers, initializes every tool against this listener, loads frame 0
        /// into the color tools and paint board, and then builds the timeline and lab.
        /// </summary>
        public void Initialize(CharacterMetaData meta, int colorsetLength)
        {
            // Must be set before ShowCharacterLab, which reads the title from this metadata.
            CurrentAssetMetaData = meta;
            
            // Starts in editor view; with false, ShowCharacterLab only toggles containers and
            // titles and does not touch the timeline, which is not initialized yet.
            ShowCharacterLab(false);
            
            var character = CurrentAssetMetaData.Asset as Character;
            
            // The state tabs live in the timeline's tab container; state 0 is activated so
            // CurrentDecoration resolves to the first state.
            CharacterStateController.Initialize(this, Timeline.ActiveTabsContainer);
            CharacterStateController.SpawnStates(character);
            CharacterStateController.ActivateState(0);
            var decoration = character.States[0];
            
            // A state without frames would leave frame 0 and the block count undefined, so
            // initialization stops here with an exception.
            if (!decoration.HasFrameData()) throw new ArgumentException("Decoration has no frame data");
            UndoRedo = new UndoRedo();

            var frame = decoration.Frames[0];
            // Block count of frame 0 sizes PaintBoardCommandBuffer; later Array.Copy calls into it
            // assume no frame has more blocks than this.
            int blockCount = frame.blockColors.Length;
            int uniqueBlockCount = frame.paletteLookup.Length;

            SpectrumBuffer = new byte[colorsetLength];

            PaintBoardCommandBuffer = new byte[blockCount];

            //editor tools first pass
            EditorTitle.Initialize(this, CurrentAssetMetaData.Title);
            TestButton.Initialize(this);
            CharacterLabActivateButton.Initialize(this);
            PaintBoard.Initialize(this);
            // Register bays form a 3 by 3 grid, the brightness selector has one cell per spectrum
            // color, and the hue selector has 16 columns.
            ColorRegister.Initialize(this, new GridSize(3, 3));
            BrightnessSelector.Initialize(this, new GridSize(colorsetLength, 1));
            HueSelector.Initialize(this, new GridSize(16, 1));
            AdjustmentTools.Initialize(this);
            Timeline.Initialize(this, SpriteProvider.Instance, false);
            FpsController.Initialize(this);
            // Created after the tools are initialized and before UpdateRegister so the palette
            // lookup below can resolve the active bay's palette index.
            CurrentColorInfo = new ColorSpectrumInfo(SpectrumBuffer);

            //update from frame data
            ColorRegister.UpdateRegister(frame.paletteLookup);
            // The active bay's palette index decides the spectrum and both indicator positions, so
            // the register must be updated from the frame first.
            CurrentColorInfo.UpdateForPaletteChoice(ColorRegister.ActiveBay.PaletteIndex);
            BrightnessSelector.ChangeSpectrumSet(CurrentColorInfo.spectrum);

            BrightnessSelector.MoveIndicator(CurrentColorInfo.positionInSet);
            HueSelector.MoveIndicator(CurrentColorInfo.colorSetIndex);
            // Frame 0 is rendered into the scratch buffer and shown on the paint board before the
            // timeline is built.
            frame.GetRawTextureData((byte[]) FrameTextureBuffer);
            PaintBoard.UpdateDisplay((byte[]) FrameTextureBuffer);
            // Selects bay 0, which also hides the palette tools if that bay is the eraser.
            OnRegisterChoiceSelected(0);

            // Spawns one timeline view per frame of state 0, reusing the scratch buffer for each
            // thumbnail.
            Timeline.SpawnViews(decoration.Frames, (byte[]) FrameTextureBuffer );
            Timeline.ActivateView(0);
            FpsController.SetData(Timeline.GetActiveSprites(), CurrentDecoration.FPS);
            
            CharacterLabOptionsPanel.Initialize(this, character.Config);
            // The lab stage and editor button are built after the timeline so they receive its
            // sprites and the FPS just set.
            CharacterLabStage.Initialize(this, Timeline.GetActiveSprites(), FpsController.CurrentFps);
            CharacterLabTestButton.Initialize(this);
            CharacterLabActivateButton.Initialize(this);
            CharacterEditorActivateButton.Initialize(this, Timeline.GetActiveSprites(), FpsController.CurrentFps);
            CharacterLabTitle.Initialize(this, CurrentAssetMetaData.Title);
            
            // InitializeCamera is a local function declared below; C# lets it be called before its
            // declaration.
            InitializeCamera();
            IsInitialized = true;

            //Share Buffers
            ShareColorBuffer = new Color32[169]; //quickfix for # of blocks in level image export
            ShareByteBuffer = new byte[169];
            // Capacity starts at the active state's frame count at load time; the list grows if
            // frames are added later.
            ShareGIFFrames = new List<GIFFrame>(CurrentDecoration.Frames.Length);
            
            void InitializeCamera ()
            {
                var rootContainerRect = RootContainer.RectTransformToScreenRect(CanvasRoot.worldCamera);
                // Ortho size is half the screen height divided by the root container's on-screen
                // height; for example, a 1080 pixel screen with a 540 pixel container gives 1080 /
                // (2 × 540) = 1.0.
                _editorOrthoSize = Screen.height / (2.0f * rootContainerRect.height);
            }
        }
#endregion

#region state
        public void Save()
        {
            Debug.Log($"<color=yellow>SAVE CHARACTER</color>");
            // Hands the whole metadata to the AssetManager singleton with a null second argument.
            SingletonComponent<AssetManager>.Instance.Save(CurrentAssetMetaData, null);
        }
#endregion

#region outside observers
        /// <summary>
        /// Swaps between the editor panels (primary) and the lab panels (secondary) and refreshes
        /// both titles from the metadata, so whichever side appears shows the latest title.
        /// </summary>
        public void ShowCharacterLab(bool shouldShow)
        {
            PrimaryBodyContainer.gameObject.SetActive(!shouldShow);
            PrimaryFooterContainer.gameObject.SetActive(!shouldShow);
            SecondaryBodyContainer.gameObject.SetActive(shouldShow);
            SecondaryFooterContainer.gameObject.SetActive(shouldShow);
            var title = (CurrentAssetMetaData as CharacterMetaData).title;
            EditorTitle.SetTitleWithoutUpdate(title);
            CharacterLabTitle.SetTitleWithoutUpdate(title);

            if (shouldShow)
            {
                // Only when opening the lab are the stage and the back button given the current
                // state's sprites and FPS, so they animate the latest edits.
                CharacterLabStage.SetData(Timeline.GetActiveSprites(), FpsController.CurrentFps);
                CharacterEditorActivateButton.SetData(Timeline.GetActiveSprites(), FpsController.CurrentFps);
            }
        }
        
#endregion

#region color setup helper
        /// <summary>
        /// Loads a frame into the color tools and paint board: register bays from its palette, then
        /// color info, spectrum, indicators, rendered texture and FPS preview. It does not activate
        /// a timeline view, so callers do that themselves.
        /// </summary>
        void SetupForFrame(Frame frame)
        {
            ColorRegister.UpdateRegister(frame.paletteLookup);
            CurrentColorInfo.UpdateForPaletteChoice(ColorRegister.ActiveBay.PaletteIndex);
            BrightnessSelector.ChangeSpectrumSet(CurrentColorInfo.spectrum);

            BrightnessSelector.MoveIndicator(CurrentColorInfo.positionInSet);
            HueSelector.MoveIndicator(CurrentColorInfo.colorSetIndex);
            frame.GetRawTextureData((byte[]) FrameTextureBuffer);
            PaintBoard.UpdateDisplay((byte[]) FrameTextureBuffer);
            FpsController.SetData(Timeline.GetActiveSprites(), CurrentDecoration.FPS);
        }
#endregion

#region paint board events
        /// <summary>
        /// Paints one cell with the active bay's block color. The paint board updates that cell
        /// only, while the whole frame is re-rendered for the timeline thumbnail, the state tab and
        /// the FPS preview.
        /// </summary>
        public void OnPaintClick(int x, int y)
        {
            CurrentFrame.SetBlockColorAtLocation(ColorRegister.ActiveBay.BlockColor, x, y);
            PaintBoard.UpdateDisplayAtLocation(x, y, CurrentColorInfo.paletteChoice);
            CurrentFrame.GetRawTextureData((byte[]) FrameTextureBuffer);
            Timeline.UpdateActiveFrame((byte[]) FrameTextureBuffer);
            CharacterStateController.SetActiveStateData(CurrentDecoration);
            FpsController.SetData(Timeline.GetActiveSprites(), CurrentDecoration.FPS);
        }

        public void OnPaintStart(int x, int y)
        {
            // Snapshot taken before a stroke changes the frame; OnPaintEnd uses it as the undo
            // state of the whole stroke.
            Array.Copy(CurrentFrame.blockColors, PaintBoardCommandBuffer, CurrentFrame.blockColors.Length );
        }

        public void OnSpectrumAdjustStart()
        {
            CachedPositionInSet = CurrentColorInfo.positionInSet;
        }

        public void OnSpectrumAdjustEnd(byte positionInSet)
        {
            // Registered but not executed, because the live spectrum selections already applied
            // the change; undo reapplies CachedPositionInSet through AdjustForSpectrumSelection.
            ICommand cmd = new PaletteChangeCommand(AdjustForSpectrumSelection, CachedPositionInSet, positionInSet);
            UndoRedo.Register(cmd);
        }

        public void OnHueAdjustStart()
        {
            CachedColorSetIndex = CurrentColorInfo.colorSetIndex;
        }

        public void OnHueAdjustEnd(byte colorSetIndex)
        {
            // Same pattern as the spectrum command: the change is already live, and undo restores
            // CachedColorSetIndex through AdjustForColorWheelSelection.
            ICommand cmd = new PaletteChangeCommand(AdjustForColorWheelSelection, CachedColorSetIndex, colorSetIndex);
            UndoRedo.Register(cmd);
        }

        public void OnPaintEnd(int x, int y)
        {
            // Pairs the pre-stroke snapshot with the current block colors; it is only registered
            // because the stroke has already been painted cell by cell.
            ICommand cmd = new UpdatePaintBoardCommand(UpdateBlockColors, PaintBoardCommandBuffer, CurrentFrame.blockColors);
            UndoRedo.Register(cmd);
        }

        public void OnPaintDrag(int x, int y)
        {
            // Same per-cell update as a click, repeated for each cell the drag reaches.
            CurrentFrame.SetBlockColorAtLocation(ColorRegister.ActiveBay.BlockColor, x, y);
            PaintBoard.UpdateDisplayAtLocation(x, y, CurrentColorInfo.paletteChoice);
            CurrentFrame.GetRawTextureData((byte[]) FrameTextureBuffer);
            Timeline.UpdateActiveFrame((byte[]) FrameTextureBuffer);
            CharacterStateController.SetActiveStateData(CurrentDecoration);
            FpsController.SetData(Timeline.GetActiveSprites(), CurrentDecoration.FPS);
        }

        public void OnPaintDragEnd(int x, int y)
        {
            
            // The final cell of a drag is painted here as well, so the stroke ends on the cell
            // where it finished.
            CurrentFrame.SetBlockColorAtLocation(ColorRegister.ActiveBay.BlockColor, x, y);
            PaintBoard.UpdateDisplayAtLocation(x, y, CurrentColorInfo.paletteChoice);
            CurrentFrame.GetRawTextureData((byte[]) FrameTextureBuffer);
            Timeline.UpdateActiveFrame((byte[]) FrameTextureBuffer);
            CharacterStateController.SetActiveStateData(CurrentDecoration);
            FpsController.SetData(Timeline.GetActiveSprites(), CurrentDecoration.FPS);
        }
#endregion

#region color tool events
        /// <summary>
        /// Activates a register bay and points the color info at its palette index. An eraser bay
        /// hides the palette tools and returns before the selectors move, since it has no spectrum
        /// to show.
        /// </summary>
        public void OnRegisterChoiceSelected(int position)
        {
            var bay = ColorRegister.ActivateRegisterChoice(position);
            CurrentColorInfo.UpdateForPaletteChoice(bay.PaletteIndex);

            if (bay.IsEraser)
            {
                //turn off colortools
                ColorPaletteGroup.Hide();
                return;
            }
            ColorPaletteGroup.Show();

            BrightnessSelector.ChangeSpectrumSet(CurrentColorInfo.spectrum);

            BrightnessSelector.MoveIndicator(CurrentColorInfo.positionInSet);
            HueSelector.MoveIndicator(CurrentColorInfo.colorSetIndex);
        }

        public void OnSpectrumChoiceSelected(byte positionInSet)
        {
            // A live selection goes straight to the shared adjust method; undo history comes only
            // from the drag start and end pair.
            AdjustForSpectrumSelection(positionInSet);
        }

        public void OnHueChoiceSelected(byte colorSetIndex)
        {
            AdjustForColorWheelSelection(colorSetIndex);
        }

        /// <summary>
        /// Moves within the current hue's brightness spectrum. The new palette choice is written
        /// into the active bay and into the frame's palette entry for that bay's block color, so
        /// every block using it changes color at once.
        /// </summary>
        void AdjustForSpectrumSelection(byte positionInSet)
        {
            CurrentColorInfo.UpdateForPositionInSet(positionInSet);
            ColorRegister.UpdateActiveBay(CurrentColorInfo.paletteChoice);

            BrightnessSelector.MoveIndicator(positionInSet);
            CurrentFrame.SetPaletteChoiceForBlockColor(ColorRegister.ActiveBay.BlockColor, CurrentColorInfo.paletteChoice);

            // Passing the frame's own array copies it onto itself, which changes nothing, but runs
            // the full redraw chain.
            UpdateBlockColors(CurrentFrame.blockColors);
        }

        /// <summary>
        /// Switches hue set: the brightness selector gets the new spectrum instead of moving its
        /// indicator, and the frame's palette entry for the active block color is remapped as in
        /// the spectrum case.
        /// </summary>
        void AdjustForColorWheelSelection(byte colorSetIndex)
        {
            CurrentColorInfo.UpdateForColorSet(colorSetIndex);
            ColorRegister.UpdateActiveBay(CurrentColorInfo.paletteChoice);

            BrightnessSelector.ChangeSpectrumSet(CurrentColorInfo.spectrum);
            HueSelector.MoveIndicator(colorSetIndex);
            CurrentFrame.SetPaletteChoiceForBlockColor(ColorRegister.ActiveBay.BlockColor, CurrentColorInfo.paletteChoice);

            UpdateBlockColors(CurrentFrame.blockColors);
        }

        public Color32 GetColorFromMasterPalette(byte paletteIndex)
        {
            // Direct lookup into the master palette table; an index past its end throws.
            return ColorUtilities.AllPaletteColors[paletteIndex];
        }

        public byte[] SubdivideHuesIntoBytes(int divisions)
        {
            return ColorUtilities.SubdividePaletteIntoHues(divisions);
        }
#endregion

#region update state
        /// <summary>
        /// Apply action for paint board commands: copies the given block colors into the active
        /// frame, then re-renders and pushes the result to the paint board, timeline, state tab and
        /// FPS preview. The source must not be longer than the frame's array.
        /// </summary>
        void UpdateBlockColors (byte[] blockColors)
        {
            Array.Copy(blockColors, CurrentFrame.blockColors, blockColors.Length);
            CurrentFrame.GetRawTextureData((byte[]) FrameTextureBuffer);
            PaintBoard.UpdateDisplay((byte[]) FrameTextureBuffer);
            Timeline.UpdateActiveFrame((byte[]) FrameTextureBuffer);
            CharacterStateController.SetActiveStateData(CurrentDecoration);
            FpsController.SetData(Timeline.GetActiveSprites(), CurrentDecoration.FPS);
        }

        void UpdateCurrentFrame (Frame frame)
        {
            // Stores a clone so the active frame never shares its data with the copy buffer or a
            // command's stored frame.
            CurrentDecoration.Frames[Timeline.ActiveViewIndex] = frame.Clone();
            // The pasted frame may carry a different palette, so the register and color tools are
            // rebuilt from it before redrawing.
            ColorRegister.UpdateRegister(CurrentFrame.paletteLookup);
            CurrentColorInfo.UpdateForPaletteChoice(ColorRegister.ActiveBay.PaletteIndex);
            BrightnessSelector.ChangeSpectrumSet(CurrentColorInfo.spectrum);

            BrightnessSelector.MoveIndicator(CurrentColorInfo.positionInSet);
            HueSelector.MoveIndicator(CurrentColorInfo.colorSetIndex);
            CurrentFrame.GetRawTextureData((byte[]) FrameTextureBuffer);
            PaintBoard.UpdateDisplay((byte[]) FrameTextureBuffer);
            Timeline.UpdateActiveFrame((byte[]) FrameTextureBuffer);
            FpsController.SetData(Timeline.GetActiveSprites(), CurrentDecoration.FPS);
            CharacterStateController.SetActiveStateData(CurrentDecoration);
        }
#endregion

#region capture
        public void OnCapturePressed()
        {
            // The factory or its result may be null, for example when no capture is started; only
            // a real manager is initialized with this listener.
            CaptureManager = OnCaptureClicked?.Invoke();
            if (CaptureManager != null) {           
                CaptureManager.Init(this);
            }
        }

        public void OnCaptureComplete()
        {
            // Requires a prior successful OnCapturePressed so CaptureManager is set; the snapshot
            // is the undo state of the capture.
            Array.Copy(CurrentFrame.blockColors, PaintBoardCommandBuffer, CurrentFrame.blockColors.Length);
            CaptureManager.CopyLatestColors((byte[])FrameTextureBuffer);

            // The captured colors, placed in the scratch buffer, become the "after" block colors.
            // Execute copies them into the frame through UpdateBlockColors, which then re-renders
            // into the same buffer.
            ICommand cmd = new UpdatePaintBoardCommand(UpdateBlockColors, PaintBoardCommandBuffer, (byte[]) FrameTextureBuffer);
            cmd.Execute();
            UndoRedo.Register(cmd);
        }
#endregion

#region behavior events
        public void OnDeletePressed()
        {
            // Delete removes the active frame, or clears it if it is the only one, via
            // OnFrameDeleted.
            PaintBoard.Shake();
            OnFrameDeleted();
        }

        public void OnUndoPressed()
        {
            PaintBoard.Shake();
            // Undo and redo replay whichever apply action the command was built with:
            // UpdateBlockColors, UpdateCurrentFrame or an adjust method.
            UndoRedo.Undo();
        }

        public void OnRedoPressed()
        {
            PaintBoard.Shake();
            UndoRedo.Redo();
        }

        public void OnCopyPressed()
        {
            // Stores a clone in the shared static buffer, so later edits to this frame do not
            // change what will be pasted.
            EditorMasterController.FrameCopyBuffer = CurrentFrame.Clone();
            PaintBoard.Flash();
        }
        
        public void OnShare()
        {
            // Buffers are zeroed and the frame list emptied so nothing from a previous share
            // remains when the master controller fills them.
            Array.Clear(ShareColorBuffer, 0, ShareColorBuffer.Length);
            Array.Clear(ShareByteBuffer, 0, ShareByteBuffer.Length);
            ShareGIFFrames.Clear();

            EditorMasterController.Share(CurrentDecoration, CurrentAssetMetaData.Title, CurrentAssetMetaData.InternalId,
                ShareGIFFrames, ShareColorBuffer, ShareByteBuffer, Share.Type.Character);
        }

        public void OnPastePressed()
        {
            // Nothing to paste when no frame has been copied or the copied frame is empty.
            if (EditorMasterController.FrameCopyBuffer == null) return;
            if (EditorMasterController.FrameCopyBuffer.IsEmpty()) return;
            // Undo restores the current frame and redo the copy buffer's frame, both through
            // UpdateCurrentFrame, which stores clones.
            ICommand cmd = new PasteFrameCommand(UpdateCurrentFrame, CurrentFrame, EditorMasterController.FrameCopyBuffer);
            cmd.Execute();
            UndoRedo.Register(cmd);
        }

        /// <summary>
        /// Shifts the block grid one step in place using the paint board's width and height.
        /// Execute only redraws, since the data has already moved, and the command keeps the
        /// pre-shift snapshot for undo.
        /// </summary>
        void Nudge(Direction direction)
        {
            Array.Copy(CurrentFrame.blockColors, PaintBoardCommandBuffer, CurrentFrame.blockColors.Length);
            CurrentFrame.blockColors.Shift2D(PaintBoard.Size.x, PaintBoard.Size.y, direction);

            ICommand cmd = new UpdatePaintBoardCommand(UpdateBlockColors, PaintBoardCommandBuffer, CurrentFrame.blockColors);
            cmd.Execute();
            UndoRedo.Register(cmd);
        }

        /// <summary>
        /// The flip action is a method bound to the current frame's block array; it receives the
        /// board's width and height and changes the array in place before the command is built.
        /// </summary>
        void Flip(Action<int, int> action)
        {
            Array.Copy(CurrentFrame.blockColors, PaintBoardCommandBuffer, CurrentFrame.blockColors.Length);
            action?.Invoke(PaintBoard.Size.x, PaintBoard.Size.y);

            ICommand cmd = new UpdatePaintBoardCommand(UpdateBlockColors, PaintBoardCommandBuffer, CurrentFrame.blockColors);
            cmd.Execute();
            UndoRedo.Register(cmd);
        }

        public void OnNudgeUpPressed()
        {
            Nudge(Direction.Up);
        }

        public void OnNudgeRightPressed()
        {
            Nudge(Direction.Right);
        }

        public void OnNudgeDownPressed()
        {
            Nudge(Direction.Down);
        }

        public void OnNudgeLeftPressed()
        {
            Nudge(Direction.Left);
        }

        public void OnFlipHorizontalPressed()
        {
            Flip(CurrentFrame.blockColors.FlipHorizontal);
        }

        public void OnFlipVerticalPressed()
        {
            Flip(CurrentFrame.blockColors.FlipVertical);
        }
#endregion

#region timeline events
        public void OnFramePressed(int index)
        {
            // Loads the pressed frame into the tools before its timeline view becomes active.
            SetupForFrame(CurrentDecoration.Frames[index]);
            Timeline.ActivateView(index);
        }

        public void OnInsertFrameLeft()
        {
            // At MAX_FRAMES the insert is ignored. Otherwise the new frame takes the active index
            // and the old frame moves right; for example, active index 2 puts the new frame at 2.
            if (CurrentDecoration.Frames.Length >= Decoration.MAX_FRAMES) return;
            int index = Timeline.ActiveViewIndex; 
            var newFrame = CurrentDecoration.InsertFrameBeforeIndex(index);
            OnInsertFrame(newFrame, index);
        }

        public void OnInsertFrameRight()
        {
            if (CurrentDecoration.Frames.Length >= Decoration.MAX_FRAMES) return;
            int index = Timeline.ActiveViewIndex;
            var newFrame = CurrentDecoration.InsertFrameAfterIndex(index);
            // The new frame goes after the active one, so its view index is one past it; for
            // example, active index 2 gives index 3.
            OnInsertFrame(newFrame, index + 1);
        }

        /// <summary>
        /// Renders the new frame, adds and activates its view at the given index, sets its
        /// thumbnail, then loads it into the tools.
        /// </summary>
        public void OnInsertFrame(Frame frame, int index)
        {
            frame.GetRawTextureData((byte[]) FrameTextureBuffer);
            Timeline.AddView(index, (byte[]) FrameTextureBuffer);
            Timeline.ActivateView(index);
            Timeline.UpdateActiveFrame((byte[])FrameTextureBuffer);
            SetupForFrame(frame);
            FpsController.SetData(Timeline.GetActiveSprites(), CurrentDecoration.FPS);
            CharacterStateController.SetActiveStateData(CurrentDecoration);
        }

        public void OnFrameDeleted()
        {
            var index = Timeline.ActiveViewIndex;
            // A state keeps at least one frame: deleting the only frame clears it instead of
            // removing it.
            if (index == 0 && CurrentDecoration.Frames.Length <= 1)
            {
                CurrentDecoration.Frames[index].Clear();
                SetupForFrame(CurrentDecoration.Frames[index]);
                // SetupForFrame has just rendered the cleared frame into the scratch buffer, so
                // the thumbnail is refreshed from it.
                Timeline.UpdateActiveFrame((byte[]) FrameTextureBuffer);
                Timeline.ActivateView(index);
                Timeline.UpdateAllIndexLabels();
                FpsController.SetData(Timeline.GetActiveSprites(), CurrentDecoration.FPS);
                CharacterStateController.SetActiveStateData(CurrentDecoration);
                return;
            }

            CurrentDecoration.DeleteFrameAtIndex(index);
            Timeline.DeSpawnView(index);
            // Shows the frame before the deleted one, or the new first frame when index 0 was
            // deleted; for example, deleting index 2 shows 1, and deleting index 0 shows what was
            // frame 1, now at 0.
            var displayIndex = index - 1 < 0 ? 0 : index - 1;
            SetupForFrame(CurrentDecoration.Frames[displayIndex]);
            Timeline.ActivateView(displayIndex);
            // Removing a view shifts the later views, so every index label is renumbered.
            Timeline.UpdateAllIndexLabels();
            FpsController.SetData(Timeline.GetActiveSprites(), CurrentDecoration.FPS);
            CharacterStateController.SetActiveStateData(CurrentDecoration);
        }
#endregion

#region fps events
        public void OnDecrementFPS()
        {
            // Any range limit is left to SetFrameRate; the byte cast itself wraps, so an FPS of 0
            // minus 1 arrives as 255.
            CurrentDecoration.SetFrameRate((byte)(CurrentDecoration.FPS - 1));
            CharacterStateController.SetActiveStateData(CurrentDecoration);
            FpsController.UpdateDisplay(CurrentDecoration.FPS);
        }

        public void OnIncrementFPS()
        {
            // The increment wraps the same way: 255 plus 1 becomes 0 before SetFrameRate sees it.
            CurrentDecoration.SetFrameRate((byte)(CurrentDecoration.FPS + 1));
            CharacterStateController.SetActiveStateData(CurrentDecoration);
            FpsController.UpdateDisplay(CurrentDecoration.FPS);
        }
#endregion

#region test events
        public void OnTestPressed()
        {
            // The editor and lab test buttons both open the test room picker first.
            TestButtonPressed();
        }
#endregion

#region character state events
        public void OnStateSelect(int index)
        {
            // Changing state rebuilds the timeline from the new state's frames, then loads frame
            // 0, bay 0 and view 0.
            CharacterStateController.ActivateState(index);
            Timeline.SpawnViews(CurrentDecoration.Frames, (byte[]) FrameTextureBuffer );
            SetupForFrame(CurrentDecoration.Frames[0]);
            OnRegisterChoiceSelected(0);
            Timeline.ActivateView(0);
            FpsController.SetData(Timeline.GetActiveSprites(), CurrentDecoration.FPS);
        }

        public void OnCharacterLabActivate()
        {
            ShowCharacterLab(true);
        }
#endregion

#region character lab events
        public void OnLabSpeedAdjusted(float val)
        {
            (CurrentAssetMetaData as CharacterMetaData).asset.Config.speed = (CharacterConfig.Speed)((byte)val);
            CharacterLabOptionsPanel.SetSpeedGraphics((byte)val);
        }

        public void OnLabSizeAdjusted(float val)
        {
            (CurrentAssetMetaData as CharacterMetaData).asset.Config.size = (CharacterConfig.Size)((byte)val);
            CharacterLabOptionsPanel.SetSizeGraphics((byte)val);
        }

        public void OnLabHealthAdjusted(float val)
        {
            (CurrentAssetMetaData as CharacterMetaData).asset.Config.health = (byte)val;
        }

        public void OnLabDeathFX(int val)
        {
            (CurrentAssetMetaData as CharacterMetaData).asset.Config.deathFX = (CharacterConfig.DeathFX)((byte)val);
        }

        public void OnLabJumpPower(int val)
        {
            (CurrentAssetMetaData as CharacterMetaData).asset.Config.jumpPower = (CharacterConfig.JumpPower)((byte)val);
        }

        public void OnLabJumpFX(int val)
        {
            (CurrentAssetMetaData as CharacterMetaData).asset.Config.jumpFX = (CharacterConfig.JumpFX)((byte)val);
        }

        public void OnLabAttackStyle(int val)
        {
            (CurrentAssetMetaData as CharacterMetaData).asset.Config.attackStyle = (CharacterConfig.AttackStyle)((byte)val);
        }

        public void OnLabAttackFX(int val)
        {
            (CurrentAssetMetaData as CharacterMetaData).asset.Config.attackFX = (CharacterConfig.AttackFX)((byte)val);
        }
#endregion

#region character editor events
        public void OnCharacterEditorActivate()
        {
            ShowCharacterLab(false);
        }
#endregion

#region title events 
        public void OnEditTitle(string title)
        {
            (CurrentAssetMetaData as CharacterMetaData).title = title;
        }

        public void OnCharacterLabTitleChange(string title)
        {
            // The lab title field feeds the same metadata title as the editor title field.
            OnEditTitle(title);
        }
#endregion

#region character lab test
        public void OnCharacterLabTest()
        {
            TestButtonPressed();
        }
#endregion

#region test
        private void TestButtonPressed()
        {
            // The room picker is created under the root container as the last sibling, so it draws
            // over the editor.
            var testRoom = GameObject.Instantiate(TestRoomSelectPrefab, RootContainer);
            testRoom.transform.SetAsLastSibling();
            // When a room is picked, the picker is destroyed and a test starts with the camera
            // centred on the player (zero offset).
            testRoom.GetComponent<TestRoomSelect>().Initialize((gameMeta) =>
            {
                GameObject.Destroy(testRoom);
                Test(gameMeta, new IntPoint2D(0,0));
            });

        }
        
        private void HideForTestGameplay()
        {
            // Fades the background and canvas out over about a third of a second. The raycaster is
            // disabled at once so no clicks get through during the fade, and the canvas is
            // disabled only after the fade ends.
            float transitionDuration = 0.333333f;
            BackgroundScroller.Fade(Switch.OFF, transitionDuration);
            var cg = CanvasRoot.GetComponent<CanvasGroup>();
            cg.DOFade(0, transitionDuration).OnComplete(() => {
                cg.blocksRaycasts = false;
                CanvasRoot.enabled = false;

            });
            CanvasRoot.GetComponent<GraphicRaycaster>().enabled = false;
        }

        private void ShowAfterTestGameplay()
        {
            float transitionDuration = 0.333333f;
            BackgroundScroller.Fade(Switch.ON, transitionDuration);
            var cg = CanvasRoot.GetComponent<CanvasGroup>();
            // The canvas, raycasts and raycaster are re-enabled when the fade-in starts, so the
            // editor is visible and interactive while it fades up.
            cg.DOFade(1, transitionDuration).OnStart(() => {
                cg.blocksRaycasts = true;
                CanvasRoot.enabled = true;
                CanvasRoot.GetComponent<GraphicRaycaster>().enabled = true;
            });
        }

        public void Test(GameMetaData gameMeta, IntPoint2D cameraStartOffsetFromPlayer)
        {
            // Ignored while a test or its transitions are running; the asset is saved first so the
            // current character is written out before gameplay starts.
            if (_inTransition) return;
            Save();
            _inTransition = true;
            _isTesting = true;
            HideForTestGameplay();

            HUD.ElementType activeHUDElements = HUD.ElementType.GroupCharacterTestTopDownGameplay;
            // The edited character is attached to both the game metadata and the game's asset data
            // so gameplay uses it.
            gameMeta.character = CurrentAssetMetaData.Asset as Character;
            var game = gameMeta.asset;
            game.AssetData.character = gameMeta.character;

            // The camera starts at the editor's framing so the zoom to size 6 over one second
            // begins from what the user was seeing.
            GameplayController.Camera.orthographicSize = _editorOrthoSize;

            GameplayController.Camera.DOOrthoSize(6f, 1f).SetEase(Ease.InOutQuad).
                OnStart(() =>
                {
                    var volume = gameMeta.settings.GlobalMusic;
                    ServicesManager.Instance.S3DataService.TryPlayTrack(volume, IsTesting, null, null);
                    // Gameplay starts when the zoom begins, with the camera centred at the player
                    // start plus the offset; the gameplay camera stays disabled so the tween
                    // controls the view.
                    GameplayController.Play(gameMeta, game.playerStartCoordinate, game.playerStartCoordinate + cameraStartOffsetFromPlayer);
                    GameplayController.DisableCamera();

                }).OnComplete(() =>
                {
                    GameplayController.EnableCamera();
                    GameplayController.ShowHUD(activeHUDElements);

                    // The end button is placed in the HUD container as the last sibling, anchored
                    // 20 units left of and below its anchor.
                    var endTestButton = GameObject.Instantiate(EndTestButtonPrefab,
                        GameplayController.Hud.HudItemContainer).GetComponent<UIInteractable>();
                    endTestButton.transform.SetAsLastSibling();
                    (endTestButton.transform as RectTransform).anchoredPosition = new Vector2(-20, -20);
                    endTestButton.OnClick += DestroyAndEnd;
                    GameplayController.OnPlayerDeath += DestroyAndEnd;

                    // Both the button and player death call this; it unsubscribes from both first,
                    // so the test ends only once.
                    void DestroyAndEnd()
                    {
                        GameplayController.OnPlayerDeath -= DestroyAndEnd;
                        endTestButton.OnClick -= DestroyAndEnd;
                        GameObject.Destroy(endTestButton.gameObject);
                        EndTest();
                    }
                });
        }

        public void EndTest()
        {
            // Restores the editor canvas, hides story UI and takes camera control back from
            // gameplay before the zoom-out.
            ShowAfterTestGameplay();
            GameplayController.StoryTextBubble.Deactivate();
            GameplayController.StoryController.Hide();
            GameplayController.DisableCamera();
            Vector3 playerPosition = GameplayController.GetPlayerLocalPosition();
            // The camera glides to the player's position and keeps its own depth, while zooming
            // back to the editor size over one second.
            Vector3 cameraEndPos = new Vector3(playerPosition.x, playerPosition.y,
                GameplayController.Camera.transform.localPosition.z);

            float transitionDuration = 1f;
            GameplayController.Camera.transform.DOLocalMove(cameraEndPos, transitionDuration);
            GameplayController.Camera.DOOrthoSize(_editorOrthoSize, transitionDuration).SetEase(Ease.InOutQuad).OnStart(() =>
            {
                GameplayController.FreezePlayer();
                GameplayController.HideHUD();
            }).OnComplete(() =>
            {
                // Testing state clears only after the zoom-out; gameplay stops, editor music
                // resumes and _inTransition is released so a new test can begin.
                _isTesting = false;
                GameplayController.Stop();
                SingletonComponent<SoundManager>.Instance.PlayEditorMusic();

                _inTransition = false;
                PrefsManager.IncrementCharacterEditCount();
                // Counts the completed test as a character edit; the rating popup is tried only
                // when the ratings manager allows it and there have been at least 5 such edits.
                if(RatingsManager.ShouldTryShowRatingPrompt() && PrefsManager.EditCharacterCount >= 5)
                    SingletonComponent<NotificationCenter>.Instance.ShowRatingPopup();
            });
        }
#endregion
    }
}
