/*
 * Drives a block-painting editor for a character's states. At Start it reads a character from
 * JSON, hands itself to every tool as their listener, and then routes each tool callback to the
 * frame behind the timeline's active view. Paint strokes, pastes, nudges and flips copy the
 * frame's block colours into a shared command buffer before the change, then register an
 * UpdatePaintBoardCommand with UndoRedo; palette drags register a PaletteChangeCommand built from
 * a cached starting value. Every refresh renders the frame into one shared texture buffer and
 * passes it to the paint board, the timeline, or both. Initialize(Character) must run before any
 * callback, since it creates UndoRedo, the block buffers and CurrentColorInfo.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EditorTools.AdjustmentTools;
using PelvaNix.Bloxels.EditorTools.CharacterTools;
using PelvaNix.Bloxels.EditorTools.ColorTools;
using PelvaNix.Bloxels.EditorTools.TimelineTools;
using System;
using System.IO;
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class Controller : MonoBehaviour,
        IPaintBoardListener,
        IColorToolListener,
        IAdjustmentToolListener,
        ITimelineListener,
        ITestListener,
        ICharacterStateListener,
        IFpsAdjustmentListener
    {
        [Space]
        [Header("Paint Board")]
        [SerializeField] PaintBoard _paintBoard;

        [Space]
        [Header("Color Tools")]
        [SerializeField] ColorTools.Register _colorRegister;
        [SerializeField] ColorPaletteGroup _colorPaletteGroup;
        [SerializeField] SpectrumSelector _spectrumSelector;
        [SerializeField] WheelSelector _wheelSelector;
        /// <summary>
        /// Eight bytes to match the 1x8 grid the spectrum selector is given in Initialize; the same
        /// array is passed to the ColorSpectrumInfo constructor and exposed through SpectrumBuffer.
        /// </summary>
        private byte[] _spectrumBuffer = new byte[8];

        [Space]
        [Header("Adjustment Tools")]
        [SerializeField] AdjustmentToolController _adjustmentTools;

        [Space]
        [Header("Animation Timeline")]
        [SerializeField] Timeline _timeline;
        [SerializeField] FPSController _fpsController;

        [Space]
        [Header("Test")]
        [SerializeField] UIInteractable _testButton;

        [Space]
        [Header("Character Tools")]
        [SerializeField] CharacterStateController _characterStateController;

        /// <summary>
        /// One texture buffer serves every frame render: each GetRawTextureData call overwrites it
        /// before it is handed to the paint board or the timeline.
        /// </summary>
        [Space]
        [Header("Buffers")]
        [SerializeField] ByteArray _frameTextureBuffer;

        public UndoRedo UndoRedo { get; private set; }
        public ColorSpectrumInfo CurrentColorInfo { get; private set; }

        /// <summary>
        /// These hold the selection from when a spectrum or hue drag began, so the command
        /// registered at the drag's end has the earlier value as its old state.
        /// </summary>
        private byte _cachedPositionInSet;
        private byte _cachedColorSetIndex;

        public Character _currentCharacter;
        public Decoration _currentDecoration;

        /// <summary>
        /// Evaluated on every access through the timeline's active view index, so an edit lands in
        /// whatever frame the timeline has active at that moment; changing the active view also
        /// changes which frame the paint and adjustment handlers change.
        /// </summary>
        private Frame _currentFrame { get { return _currentDecoration.Frames[_timeline.ActiveViewIndex]; } }

        /// <summary>
        /// Both arrays are sized from frame 0 in Initialize(Decoration) and reused for every
        /// command and copy; each Array.Copy into them uses the active frame's block count, so no
        /// frame may hold more blocks than frame 0.
        /// </summary>
        private byte[] _paintBoardCommandBuffer;
        private byte[] _paintBoardCopyBuffer;

        public byte[] PaintBoardCommandBuffer { get { return _paintBoardCommandBuffer; } }
        public byte[] PaintBoardCopyBuffer { get { return _paintBoardCopyBuffer; } }

        public byte[] SpectrumBuffer { get { return _spectrumBuffer; } }
        public byte CachedPositionInSet { get { return _cachedPositionInSet; } }
        public byte CachedColorSetIndex { get { return _cachedColorSetIndex; } }

        public CharacterStateController CharacterStateController { get { return _characterStateController; } }

        private void Start()
        {
            // File.ReadAllText throws if the file is missing, and Initialize is then never
            // reached, so every later callback runs on unset state.
            string path = Application.persistentDataPath + "/character.json";
            string json = System.IO.File.ReadAllText(path);
            Character character = JsonUtility.FromJson<Character>(json);
            Initialize(character);
        }

        private void OnEnable()
        {
            // The handler is added in OnEnable and removed in OnDisable, so toggling the component
            // leaves exactly one subscription.
            _testButton.OnClick += OnTestPressed;
        }

        private void OnDisable()
        {
            _testButton.OnClick -= OnTestPressed;
        }

        /// <summary>
        /// Needs at least one state: state 0 is activated in the state controller and its
        /// decoration becomes the one being edited.
        /// </summary>
        public void Initialize(Character character)
        {
            _currentCharacter = character;
            _characterStateController.SpawnStates(character);
            _characterStateController.ActivateState(0);
            _currentDecoration = character.States[0];
            Initialize(_currentDecoration);
        }

        /// <summary>
        /// Each call creates a new UndoRedo, so the history of any earlier decoration is dropped;
        /// OnStateSelect does not come through here, so its history carries over a state switch.
        /// </summary>
        public void Initialize(Decoration decoration)
        {
            if (!decoration.HasFrameData()) { throw new ArgumentException("Decoration has no frame data"); }

            this.UndoRedo = new UndoRedo();

            var currentFrame = decoration.Frames[0];
            int length = currentFrame.blockColors.Length;
            _paintBoardCopyBuffer = new byte[length];
            _paintBoardCommandBuffer = new byte[length];

            _paintBoard.Initialize(this);
            // A 1x9 register and a 1x8 spectrum grid; the spectrum size matches _spectrumBuffer's
            // length.
            _colorRegister.Initialize(this, new GridSize(1, 9));
            _spectrumSelector.Initialize(this, new GridSize(1, 8));
            _wheelSelector.Initialize(this);
            _adjustmentTools.Initialize(this);
            _timeline.Initialize(this, SpriteProvider.Instance, true);
            _fpsController.Initialize(this);

            // Built after the tools are initialized but before SetupForFrame and
            // OnRegisterChoiceSelected, both of which read and update it.
            CurrentColorInfo = new ColorSpectrumInfo(_spectrumBuffer);

            SetupForFrame(currentFrame);
            // Selects register bay 0, which also decides whether the palette group is shown or
            // hidden for the first frame.
            OnRegisterChoiceSelected(0);

            // Views are spawned only after the board has been set up, and view 0 is activated so
            // that _currentFrame resolves to frame 0.
            _timeline.SpawnViews(decoration.Frames, _frameTextureBuffer);
            _timeline.ActivateView(0);
        }

        /// <summary>
        /// The register is loaded from the frame's palette lookup first, because the active bay's
        /// palette index it then exposes drives the spectrum and wheel updates. This method never
        /// changes the timeline's active view; each caller activates the matching view itself.
        /// </summary>
        private void SetupForFrame(Frame frame)
        {
            _colorRegister.UpdateRegister(frame.paletteLookup);
            CurrentColorInfo.UpdateForPaletteChoice(_colorRegister.ActiveBay.PaletteIndex);
            _spectrumSelector.ChangeSpectrumSet(CurrentColorInfo.spectrum);
            _spectrumSelector.SetIndicator(CurrentColorInfo.positionInSet);
            _wheelSelector.SetSlice(CurrentColorInfo.colorSetIndex);
            frame.GetRawTextureData(_frameTextureBuffer);
            _paintBoard.UpdateDisplay(_frameTextureBuffer);
        }

        # region IPaintBoardListener

        /// <summary>
        /// A single click paints one cell and also refreshes the timeline thumbnail; a drag
        /// refreshes only the board per cell and updates the timeline once at OnPaintDragEnd.
        /// </summary>
        public void OnPaintClick(int x, int y)
        {
            _currentFrame.SetBlockColorAtLocation(_colorRegister.ActiveBay.BlockColor, x, y);
            _paintBoard.UpdateDisplayAtLocation(x, y, CurrentColorInfo.paletteChoice);
            _currentFrame.GetRawTextureData(_frameTextureBuffer);
            _timeline.UpdateActiveFrame(_frameTextureBuffer);
        }

        public void OnPaintStart(int x, int y)
        {
            // Taken before any block changes, so the command registered in OnPaintEnd holds the
            // pre-stroke colours as its old state and the frame's colours as its new state.
            Array.Copy(_currentFrame.blockColors, _paintBoardCommandBuffer, _currentFrame.blockColors.Length);
        }

        public void OnSpectrumAdjustStart()
        {
            //Cache the current active color so we can recall it when we register the adjustment commands
            _cachedPositionInSet = CurrentColorInfo.positionInSet;
        }

        public void OnSpectrumAdjustEnd(byte positionInSet)
        {
            // The spectrum method is the callback, with the cached starting position and the final
            // one as the two states. Unlike paste, nudge and flip, Execute is not called before
            // Register.
            ICommand command = new PaletteChangeCommand(AdjustForSpectrumSelection, _cachedPositionInSet, positionInSet);
            UndoRedo.Register(command);
        }

        public void OnHueAdjustStart()
        {
            //Cache the current active color so we can recall it when we register the adjustment commands
            _cachedColorSetIndex = CurrentColorInfo.colorSetIndex;
        }

        public void OnHueAdjustEnd(byte colorSetIndex)
        {
            ICommand command = new PaletteChangeCommand(AdjustForColorWheelSelection, _cachedColorSetIndex, colorSetIndex);
            UndoRedo.Register(command);
        }

        /// <summary>
        /// The old state comes from the snapshot taken in OnPaintStart, so a stroke whose start was
        /// not reported uses whatever the command buffer last held.
        /// </summary>
        public void OnPaintEnd(int x, int y)
        {
            // The command holds its own copies of the old and new states, so later strokes,
            // nudges, flips or pastes do not change them.
            ICommand command = new UpdatePaintBoardCommand(UpdateBlockColors, _paintBoardCommandBuffer, _currentFrame.blockColors);
            UndoRedo.Register(command);
        }

        public void OnPaintDrag(int x, int y)
        {
            _currentFrame.SetBlockColorAtLocation(_colorRegister.ActiveBay.BlockColor, x, y);
            _paintBoard.UpdateDisplayAtLocation(x, y, CurrentColorInfo.paletteChoice);
        }

        public void OnPaintDragEnd(int x, int y)
        {
            _currentFrame.SetBlockColorAtLocation(_colorRegister.ActiveBay.BlockColor, x, y);
            _paintBoard.UpdateDisplayAtLocation(x, y, CurrentColorInfo.paletteChoice);
            _currentFrame.GetRawTextureData(_frameTextureBuffer);
            _timeline.UpdateActiveFrame(_frameTextureBuffer);
        }

        # endregion

        # region IColorToolListener

        /// <summary>
        /// An eraser bay hides the palette group and returns before the spectrum and wheel are
        /// touched, so they keep showing the previous colour's selection.
        /// </summary>
        public void OnRegisterChoiceSelected(int position)
        {
            var bay = _colorRegister.ActivateRegisterChoice(position);
            CurrentColorInfo.UpdateForPaletteChoice(bay.PaletteIndex);

            if (bay.IsEraser)
            {
                _colorPaletteGroup.Hide();
                return;
            }

            _colorPaletteGroup.Show();
            _spectrumSelector.ChangeSpectrumSet(CurrentColorInfo.spectrum);
            _spectrumSelector.SetIndicator(CurrentColorInfo.positionInSet);
            _wheelSelector.SetSlice(CurrentColorInfo.colorSetIndex);
        }

        public void OnSpectrumChoiceSelected(byte positionInSet)
        {
            AdjustForSpectrumSelection(positionInSet);
        }

        public void OnHueChoiceSelected(byte colorSetIndex)
        {
            AdjustForColorWheelSelection(colorSetIndex);
        }

        /// <summary>
        /// The new palette choice is written into the active bay and applied to every block of that
        /// bay's block colour. UpdateBlockColors is then handed the frame's own array: the copy
        /// onto itself leaves the data unchanged and serves only to refresh the board and the
        /// timeline.
        /// </summary>
        private void AdjustForSpectrumSelection(byte positionInSet)
        {
            CurrentColorInfo.UpdateForPositionInSet(positionInSet);
            _colorRegister.UpdateActiveBay(CurrentColorInfo.paletteChoice);
            _spectrumSelector.SetIndicator(positionInSet);
            _currentFrame.SetPaletteChoiceForBlockColor(_colorRegister.ActiveBay.BlockColor, CurrentColorInfo.paletteChoice);
            UpdateBlockColors(_currentFrame.blockColors);
        }

        /// <summary>
        /// Same sequence as the spectrum path, except that the colour set changes, so the spectrum
        /// selector is given the new set's spectrum instead of just a moved indicator.
        /// </summary>
        private void AdjustForColorWheelSelection(byte colorSetIndex)
        {
            CurrentColorInfo.UpdateForColorSet(colorSetIndex);
            _colorRegister.UpdateActiveBay(CurrentColorInfo.paletteChoice);
            _spectrumSelector.ChangeSpectrumSet(CurrentColorInfo.spectrum);
            _wheelSelector.SetSlice(colorSetIndex);
            _currentFrame.SetPaletteChoiceForBlockColor(_colorRegister.ActiveBay.BlockColor, CurrentColorInfo.paletteChoice);
            UpdateBlockColors(_currentFrame.blockColors);
        }

        public Color32 GetColorFromMasterPalette(byte paletteIndex)
        {
            return ColorUtilities.AllPaletteColors[paletteIndex];
        }

        /// <summary>
        /// Used as the undo/redo callback and by the palette paths. The copy length comes from the
        /// source, so a source shorter than the frame changes only the leading blocks, and one
        /// longer than the frame makes Array.Copy throw.
        /// </summary>
        private void UpdateBlockColors(byte[] blockColors)
        {
            Array.Copy(blockColors, _currentFrame.blockColors, blockColors.Length);
            _currentFrame.GetRawTextureData(_frameTextureBuffer);
            _paintBoard.UpdateDisplay(_frameTextureBuffer);
            _timeline.UpdateActiveFrame(_frameTextureBuffer);
        }

        #endregion

        #region IAdjustmentToolListener

        public void OnCapturePressed()
        {
            throw new NotImplementedException("Capture Not yet implemented");
        }

        public void OnDeletePressed()
        {
            OnFrameDeleted();
        }

        public void OnUndoPressed()
        {
            UndoRedo.Undo();
        }

        public void OnRedoPressed()
        {
            UndoRedo.Redo();
        }

        public void OnCopyPressed()
        {
            Array.Copy(_currentFrame.blockColors, _paintBoardCopyBuffer, _currentFrame.blockColors.Length);
        }

        public void OnPastePressed()
        {
            // With no copy buffer there is nothing to paste, and nothing is registered.
            if (_paintBoardCopyBuffer == null || _paintBoardCopyBuffer.Length == 0) { return; }

            // The command buffer is filled from the frame, so the command's old state holds the
            // colours from before the paste.
            Array.Copy(_currentFrame.blockColors, _paintBoardCommandBuffer, _currentFrame.blockColors.Length);
            ICommand command = new UpdatePaintBoardCommand(UpdateBlockColors, _paintBoardCommandBuffer, _paintBoardCopyBuffer);
            command.Execute();

            UndoRedo.Register(command);
        }

        /// <summary>
        /// The shift happens in place on the frame's array using the board's width and height;
        /// Execute then pushes that array through UpdateBlockColors so the board and timeline
        /// redraw before the command is registered.
        /// </summary>
        private void Nudge(Direction direction)
        {
            Array.Copy(_currentFrame.blockColors, _paintBoardCommandBuffer, _currentFrame.blockColors.Length);
            _currentFrame.blockColors.Shift2D(_paintBoard.Size.x, _paintBoard.Size.y, direction);

            ICommand command = new UpdatePaintBoardCommand(UpdateBlockColors, _paintBoardCommandBuffer, _currentFrame.blockColors);
            command.Execute();
            UndoRedo.Register(command);
        }

        /// <summary>
        /// The action already points at the current frame's array and changes it in place. With a
        /// null action the frame is unchanged, but a command whose old and new states match is
        /// still executed and registered.
        /// </summary>
        private void Flip(Action<int, int> action)
        {
            Array.Copy(_currentFrame.blockColors, _paintBoardCommandBuffer, _currentFrame.blockColors.Length);

            if (action != null)
            {
                action(_paintBoard.Size.x, _paintBoard.Size.y);
            }

            ICommand command = new UpdatePaintBoardCommand(UpdateBlockColors, _paintBoardCommandBuffer, _currentFrame.blockColors);
            command.Execute();
            UndoRedo.Register(command);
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
            // The method group is bound to the active frame's array when the button is pressed, so
            // Flip changes that frame's blocks.
            Flip(_currentFrame.blockColors.FlipHorizontal);
        }

        public void OnFlipVerticalPressed()
        {
            Flip(_currentFrame.blockColors.FlipVertical);
        }

        # endregion

        #region ITimelineListener
        public void OnInsertFrame(int index)
        {
            Debug.Log(string.Format("Insert Frame {0}", index));
        }

        public void OnFramePressed(int index)
        {
            SetupForFrame(_currentDecoration.Frames[index]);
            _timeline.ActivateView(index);
        }

        /// <summary>
        /// The guard returns only when frame 0 is active and the decoration has at most one frame;
        /// any other case deletes the frame's data and its view.
        /// </summary>
        public void OnFrameDeleted()
        {
            int frameIndexToDelete = _timeline.ActiveViewIndex;

            //Only delete when there is more than 1 frame
            if (frameIndexToDelete == 0 && _currentDecoration.Frames.Length <= 1)
                return;

            _currentDecoration.DeleteFrameAtIndex(frameIndexToDelete);
            _timeline.DeSpawnView(frameIndexToDelete);

            // The frame before the deleted one is activated, or frame 0 when the first was
            // deleted: deleting index 2 of 4 activates 1, and deleting index 0 of 3 activates the
            // former frame 1, now at 0.
            int indexToActivate = frameIndexToDelete - 1 < 0 ? 0 : frameIndexToDelete - 1;

            SetupForFrame(_currentDecoration.Frames[indexToActivate]);
            _timeline.ActivateView(indexToActivate);
        }

        public void OnInsertFrameLeft()
        {
            InsertFrameAtIndex(_timeline.ActiveViewIndex);
        }

        public void OnInsertFrameRight()
        {
            InsertFrameAtIndex(_timeline.ActiveViewIndex + 1);
        }

        private void InsertFrameAtIndex(int index)
        {
            // A left insert puts the copy in front of the active frame, at the active index; a
            // right insert puts it behind, at active plus one, in the data as in the views.
            Frame frame = index == _timeline.ActiveViewIndex
                ? _currentDecoration.InsertFrameBeforeIndex(index)
                : _currentDecoration.InsertFrameAfterIndex(_timeline.ActiveViewIndex);
            // The view is added and activated before SetupForFrame, so the timeline is already on
            // the new index when later edits resolve _currentFrame.
            frame.GetRawTextureData(_frameTextureBuffer);
            _timeline.AddView(index, _frameTextureBuffer);
            _timeline.ActivateView(index);
            SetupForFrame(frame);
        }

        # endregion

        #region FPS Adjustment

        public void OnDecrementFPS()
        {
            Debug.Log("Current " + _currentDecoration.FPS);
            // The value is changed, logged, passed to SetFrameRate and shown; this method applies
            // no lower bound.
            _currentDecoration.FPS -= 1;
            Debug.Log("Adjusted " + _currentDecoration.FPS);
            _currentDecoration.SetFrameRate(_currentDecoration.FPS);
            _fpsController.UpdateDisplay(_currentDecoration.FPS);
        }

        public void OnIncrementFPS()
        {
            Debug.Log("Current " + _currentDecoration.FPS);
            _currentDecoration.FPS += 1;
            Debug.Log("Adjusted " + _currentDecoration.FPS);
            _currentDecoration.SetFrameRate(_currentDecoration.FPS);
            _fpsController.UpdateDisplay(_currentDecoration.FPS);
        }
        #endregion

        #region ITestListener

        public void OnTestPressed()
        {
            Debug.Log("Test Pressed");
        }

        # endregion

        # region ICharacterStateListener

        /// <summary>
        /// Switching state swaps in that state's decoration, rebuilds the timeline views from its
        /// frames, sets up frame 0 and reselects bay 0. The palette group's visibility is decided
        /// before view 0 is activated. UndoRedo is not recreated.
        /// </summary>
        public void OnStateSelect(int index)
        {
            _characterStateController.ActivateState(index);
            _currentDecoration = _currentCharacter.States[index];
            _timeline.SpawnViews(_currentDecoration.Frames, _frameTextureBuffer);
            SetupForFrame(_currentDecoration.Frames[0]);
            OnRegisterChoiceSelected(0);
            _timeline.ActivateView(0);
        }

        public byte[] SubdivideHuesIntoBytes(int divisions)
        {
            Debug.LogError("Not Implemented");
            return null;
        }

        #endregion



        public void OnInsertFrame(Frame frame, int index)
        {
            Debug.LogError("Not Implemented");
        }

    }
}
