/*
 * Drives a decoration editor: it takes references to a set of editor tools, seeds them from the
 * decoration's first frame, and then answers their callbacks by changing the decoration's frames
 * and redrawing the views. InjectTools has to run before Initialize, because Initialize calls into
 * each injected tool. Edits go to CurrentFrame, the frame at the timeline's active index. After a
 * change that frame is rendered into the shared FrameTextureBuffer, which feeds the paint board,
 * the active timeline thumbnail, the FPS preview and the animation tab. Undoable edits snapshot
 * the frame into PaintBoardCommandBuffer and register a command with UndoRedo.
 */
using UnityEngine;
using PelvaNix.Bloxels.EditorTools.ColorTools;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using PelvaNix.Utilities.Variables;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EditorTools.TimelineTools;
using PelvaNix.Bloxels.EditorTools.AdjustmentTools;
using PelvaNix.Bloxels.Capture.Bloxels2;
using TMPro;

namespace PelvaNix.Bloxels.EditorTools.DecorationTools
{
	/// <summary>
	/// The tools reach this controller because Initialize hands this instance to each of them, so
	/// each listener interface here is the callback contract of one tool.
	/// </summary>
	[Serializable]
	public class DecorationEditorController : 
        IPaintBoardListener,
        IColorToolListener,
        IAdjustmentToolListener,
        ITimelineListener,
        IFpsAdjustmentListener,
        ITitleListener,
        IEditorMode<DecorationMetaData>,
        ICaptureModeListener
    {
		#region Properties
		//Required by capture mode injection
		public IAssetMetaData CurrentAssetMetaData { get; private set; }

        //Required by Bloxels2CaptureModeController for injection
        public UndoRedo UndoRedo { get; private set; }

		//READ ONLY -> Used for blockColor byte cache which passes down to Undo/Redo
        public byte [] PaintBoardCommandBuffer { get; private set;}

        //READ ONLY -> Used for blokcColor byte SPECTRUM cache to pass down to undo/redo
        public byte[] SpectrumBuffer{ get; private set;}

        //READ ONLY: Contains palette information -> UPDATED ON COLOR SELECTION
        public ColorSpectrumInfo CurrentColorInfo { get; private set;}

        //READ ONLY -> Cache for Undo/Redo for spectrum selections in brightness selector
        public byte CachedPositionInSet{ get; private set;}

        //READ ONLY -> Cache for Undo/Redo for spectrum Hue selections in color wheel
        public byte CachedColorSetIndex{ get; private set;}

        //READ ONLY -> For copying latest colors out of capture mode
        public Bloxels2CaptureManager CaptureManager{ get; private set;}

        public EditorTitle EditorTitle { get; private set;}

        public PaintBoard PaintBoard { get; private set;}
        public Register ColorRegister { get; private set;}
        public ColorPaletteGroup ColorPaletteGroup { get; private set;}
        public BrightnessSelector BrightnessSelector { get; private set;}
        public HueSelector HueSelector { get; private set;}
        public AdjustmentToolController AdjustmentTools { get; private set;}
        public Timeline Timeline { get; private set;}
        public FPSController FpsController { get; private set;}

        /// <summary>
        /// Read through Timeline, so this throws until InjectTools has set Timeline.
        /// </summary>
        public AnimationTab AnimationTab { get { return this.Timeline.AnimationTab; }}
		/// <summary>
		/// Shared scratch buffer: every render of a frame overwrites it, so its contents are only
		/// good until the next render.
		/// </summary>
		public ByteArray FrameTextureBuffer { get; private set; }

        public RectTransform RootContainer{ get; private set;}

        /// <summary>
        /// Cast with as, so an asset that is not a Decoration gives null here and every member that
        /// goes through it throws.
        /// </summary>
        public Decoration CurrentDecoration { get { return this.CurrentAssetMetaData.Asset as Decoration; } }
        /// <summary>
        /// Resolved again on every access from Timeline.ActiveViewIndex, so activating another view
        /// changes which frame all later edits touch. Pasting also swaps the array element, so a
        /// held Frame reference can go stale.
        /// </summary>
        public Frame CurrentFrame { get { return this.CurrentDecoration.Frames[this.Timeline.ActiveViewIndex]; }}

        /// <summary>
        /// May be null, or may return null; OnCapturePressed handles both cases.
        /// </summary>
        public Func<Bloxels2CaptureManager> OnCaptureClicked { get; private set; }

        /// <summary>
        /// Set only near the end of Initialize, so it stays false when Initialize throws.
        /// </summary>
        public bool IsInitialized{ get; private set;}
        #endregion

        /// <summary>
        /// The three share buffers are created in Initialize and cleared and reused by OnShare on
        /// each share.
        /// </summary>
        public Color32 [] ShareColorBuffer { get; private set;}
        public byte [] ShareByteBuffer { get; private set;}
        public List<GIFFrame> ShareGIFFrames { get; private set;}

        #region Cleanup
        /// <summary>
        /// Teardown persists the asset through Save.
        /// </summary>
        public void Disable()
        {
            this.Save();
        }
        #endregion

        #region IEditor Implementation
        /// <summary>
        /// Only copies references; none of the tools is initialized here.
        /// </summary>
        public void InjectTools(EditorTools tools)
        {
            this.EditorTitle = tools.EditorTitle;
            this.PaintBoard = tools.PaintBoard;
            this.ColorRegister = tools.ColorRegister;
            this.ColorPaletteGroup = tools.ColorPaletteGroup;
            this.BrightnessSelector = tools.BrightnessSelector;
            this.HueSelector = tools.HueSelector;
            this.AdjustmentTools = tools.AdjustmentTools;
            this.Timeline = tools.Timeline;
            this.FpsController = tools.FpsController;
            this.FrameTextureBuffer = tools.FrameTextureBuffer;
            this.RootContainer = tools.RootContainer;
            this.OnCaptureClicked = tools.OnCaptureClicked;
        }

        /// <summary>
        /// colorsetLength sets both the SpectrumBuffer size and the width of the brightness
        /// selector grid. An asset that is not a Decoration fails with a NullReferenceException at
        /// the HasFrameData check, and one without frame data fails with an ArgumentException.
        /// </summary>
        public void Initialize(DecorationMetaData meta, int colorsetLength)
        {
            this.CurrentAssetMetaData = meta;
            var decoration = this.CurrentAssetMetaData.Asset as Decoration;

            if (!decoration.HasFrameData()) throw new ArgumentException("Decoration has no frame data");

            // A new UndoRedo, so any history from an earlier initialization is dropped.
            this.UndoRedo = new UndoRedo();

            // Frame 0 seeds the color tools and the paint board; the timeline later activates view
            // 0 to match.
            var defaultFrame = decoration.Frames[0];

            //Setup "Incoming Data" for Paletteboard
            var blockColors = defaultFrame.blockColors; //Texture blockColors
            var spectrums = defaultFrame.paletteLookup;
            
            var blockMapLength = blockColors.Length;
            var spectrumLength = spectrums.Length;

            //Setup Buffers and incoming data
            this.SpectrumBuffer = new byte [colorsetLength];
            // Sized from frame 0. Later snapshots copy CurrentFrame.blockColors.Length bytes into
            // it, so they need every frame's block array to be no longer than frame 0's.
            this.PaintBoardCommandBuffer = new byte [blockMapLength];
            
            //Initialize Tool data models/views
            this.EditorTitle.Initialize(this, this.CurrentAssetMetaData.Title);
            this.PaintBoard.Initialize(this);
            this.ColorRegister.Initialize(this, new GridSize(3,3));
            this.BrightnessSelector.Initialize(this, new GridSize(colorsetLength, 1));
            this.HueSelector.Initialize(this, new GridSize(16,1));
            this.AdjustmentTools.Initialize(this);
            this.Timeline.Initialize(this, SpriteProvider.Instance, true);
            this.FpsController.Initialize(this);

			// Wraps SpectrumBuffer. The register is then filled from frame 0's palette lookup, and
			// the active bay's palette index gives the spectrum, position and color set used to
			// place both selector indicators.
			this.CurrentColorInfo = new ColorSpectrumInfo(this.SpectrumBuffer);
            this.ColorRegister.UpdateRegister(spectrums);
            this.CurrentColorInfo.UpdateForPaletteChoice(this.ColorRegister.ActiveBay.PaletteIndex);

            this.BrightnessSelector.ChangeSpectrumSet(this.CurrentColorInfo.spectrum);
            this.BrightnessSelector.MoveIndicator(this.CurrentColorInfo.positionInSet);
            this.HueSelector.MoveIndicator(this.CurrentColorInfo.colorSetIndex);

            // Render frame 0 into the shared buffer and show it on the paint board.
            defaultFrame.GetRawTextureData(this.FrameTextureBuffer);
            this.PaintBoard.UpdateDisplay(this.FrameTextureBuffer);

            // Selects register position 0. This also shows or hides the palette group, depending
            // on whether that bay is the eraser.
            this.OnRegisterChoiceSelected(0);

            // One timeline view per frame, using FrameTextureBuffer as scratch, and then view 0
            // becomes the active one.
            this.Timeline.SpawnViews(decoration.Frames, this.FrameTextureBuffer);
            this.Timeline.ActivateView(0);

            this.FpsController.SetData(this.Timeline.GetActiveSprites(), decoration.FPS);
            this.AnimationTab.SetData(decoration);

            this.IsInitialized = true;

            // The share buffers are created after IsInitialized is set. ShareGIFFrames gets the
            // current frame count as its starting capacity.
            this.ShareColorBuffer = new Color32[169];
            this.ShareByteBuffer = new byte[169];
            this.ShareGIFFrames = new List<GIFFrame>( this.CurrentDecoration.Frames.Length );
        }

        public void Save()
        {
            Debug.Log("<color=cyan>SAVE ART</color>");

            AssetManager.Instance.Save(this.CurrentAssetMetaData, null);
        }

        #endregion

		/// <summary>
		/// Callback for UpdatePaintBoardCommand. It copies the given bytes into the active frame
		/// and redraws every view. When it is passed CurrentFrame.blockColors itself, the copy
		/// changes nothing and only the redraw matters.
		/// </summary>
		private void UpdateBlockColors(byte [] blockColors)
		{
            Array.Copy(blockColors, this.CurrentFrame.blockColors, blockColors.Length);

            this.CurrentFrame.GetRawTextureData(this.FrameTextureBuffer);
            this.PaintBoard.UpdateDisplay(this.FrameTextureBuffer);

            this.Timeline.UpdateActiveFrame(this.FrameTextureBuffer);

            this.FpsController.SetData(this.Timeline.GetActiveSprites(), this.CurrentDecoration.FPS);
            this.AnimationTab.SetData(this.CurrentDecoration);
		}

        /// <summary>
        /// Callback for PasteFrameCommand. It stores a clone, so later edits to the active frame
        /// leave the passed frame unchanged. The register and selectors are rebuilt because the new
        /// frame brings its own palette lookup.
        /// </summary>
        private void UpdateCurrentFrame(Frame frame)
        {
            this.CurrentDecoration.Frames[this.Timeline.ActiveViewIndex] = frame.Clone();

            this.ColorRegister.UpdateRegister(this.CurrentFrame.paletteLookup);
            this.CurrentColorInfo.UpdateForPaletteChoice(this.ColorRegister.ActiveBay.PaletteIndex);

            this.BrightnessSelector.ChangeSpectrumSet(this.CurrentColorInfo.spectrum);
            this.BrightnessSelector.MoveIndicator(this.CurrentColorInfo.positionInSet);
            this.HueSelector.MoveIndicator(this.CurrentColorInfo.colorSetIndex);

            this.CurrentFrame.GetRawTextureData(this.FrameTextureBuffer);
            this.PaintBoard.UpdateDisplay(this.FrameTextureBuffer);

            this.Timeline.UpdateActiveFrame(this.FrameTextureBuffer);

            this.FpsController.SetData(this.Timeline.GetActiveSprites(), this.CurrentDecoration.FPS);
            this.AnimationTab.SetData(this.CurrentDecoration);
        }

        /// <summary>
        /// Used live by the brightness selector and as the PaletteChangeCommand callback, which
        /// replays the cached and the final position for undo and redo. Every block that uses the
        /// active bay's block color is remapped to the new palette choice, and then the frame is
        /// redrawn.
        /// </summary>
        private void AdjustForSpectrumSelection(byte positionInSet)
        {
            this.CurrentColorInfo.UpdateForPositionInSet(positionInSet);
			this.ColorRegister.UpdateActiveBay(this.CurrentColorInfo.paletteChoice);
            this.BrightnessSelector.MoveIndicator(positionInSet);

            this.CurrentFrame.SetPaletteChoiceForBlockColor(this.ColorRegister.ActiveBay.BlockColor, this.CurrentColorInfo.paletteChoice);
			this.UpdateBlockColors(this.CurrentFrame.blockColors);
        }

        /// <summary>
        /// Same flow for a hue pick. The brightness selector gets the new spectrum set, but its
        /// indicator is not moved.
        /// </summary>
        private void AdjustForColorWheelSelection(byte colorSetIndex)
        {
            this.CurrentColorInfo.UpdateForColorSet(colorSetIndex);

            this.ColorRegister.UpdateActiveBay(this.CurrentColorInfo.paletteChoice);

            this.BrightnessSelector.ChangeSpectrumSet(this.CurrentColorInfo.spectrum);
            this.HueSelector.MoveIndicator(colorSetIndex);

            this.CurrentFrame.SetPaletteChoiceForBlockColor(this.ColorRegister.ActiveBay.BlockColor, this.CurrentColorInfo.paletteChoice);
			this.UpdateBlockColors(this.CurrentFrame.blockColors);
        }

		#region IPaintBoardListener Implementation
		/// <summary>
		/// Only the touched cell is redrawn on the paint board, while the whole frame is
		/// re-rendered for the timeline thumbnail. No undo step is made here, because OnPaintStart
		/// and OnPaintEnd bracket the stroke.
		/// </summary>
		public void OnPaintClick(int x, int y)
		{	
			this.CurrentFrame.SetBlockColorAtLocation(this.ColorRegister.ActiveBay.BlockColor, x, y);
			this.PaintBoard.UpdateDisplayAtLocation(x, y, this.CurrentColorInfo.paletteChoice);

			this.CurrentFrame.GetRawTextureData(this.FrameTextureBuffer);
			this.Timeline.UpdateActiveFrame(this.FrameTextureBuffer);

            this.FpsController.SetData(this.Timeline.GetActiveSprites(), this.CurrentDecoration.FPS);
            this.AnimationTab.SetData(this.CurrentDecoration);
        }

        public void OnPaintStart(int x, int y)
        {
            // Snapshot the frame before the stroke begins. OnPaintEnd pairs this copy with the
            // painted result to build the undo step, so the stroke starts here, pressed cell
            // included: a tap's click comes after pointer-up, too late for its undo step.
            Array.Copy(this.CurrentFrame.blockColors, this.PaintBoardCommandBuffer, this.CurrentFrame.blockColors.Length);
            this.OnPaintClick(x, y);
        }

        /// <summary>
        /// The painting is already applied, so the command is registered without Execute. It pairs
        /// the pre-stroke snapshot with the frame's live block array.
        /// </summary>
        public void OnPaintEnd(int x, int y)
        {
            var command = new UpdatePaintBoardCommand(this.UpdateBlockColors, this.PaintBoardCommandBuffer, this.CurrentFrame.blockColors);
            this.UndoRedo.Register(command);
        }

        /// <summary>
        /// Same per-cell update as OnPaintClick, for each cell the drag passes over.
        /// </summary>
        public void OnPaintDrag(int x, int y) 
        {
			this.CurrentFrame.SetBlockColorAtLocation(this.ColorRegister.ActiveBay.BlockColor, x, y);
			this.PaintBoard.UpdateDisplayAtLocation(x, y, this.CurrentColorInfo.paletteChoice);

            this.CurrentFrame.GetRawTextureData(this.FrameTextureBuffer);
			this.Timeline.UpdateActiveFrame(this.FrameTextureBuffer);

            this.FpsController.SetData(this.Timeline.GetActiveSprites(), this.CurrentDecoration.FPS);
            this.AnimationTab.SetData(this.CurrentDecoration);
        }
        
        /// <summary>
        /// Paints the final cell of a drag and redraws the views; no undo step is registered here.
        /// </summary>
        public void OnPaintDragEnd(int x, int y)
        {
            this.CurrentFrame.SetBlockColorAtLocation(this.ColorRegister.ActiveBay.BlockColor, x, y);
            this.PaintBoard.UpdateDisplayAtLocation(x, y, this.CurrentColorInfo.paletteChoice);

            this.CurrentFrame.GetRawTextureData(this.FrameTextureBuffer);
            this.Timeline.UpdateActiveFrame(this.FrameTextureBuffer);

            this.FpsController.SetData(this.Timeline.GetActiveSprites(), this.CurrentDecoration.FPS);
            this.AnimationTab.SetData(this.CurrentDecoration);
        }
        #endregion

		#region IColorToolListener Implementation
		/// <summary>
		/// An eraser bay hides the palette group and returns early, so the selectors keep the
		/// spectrum and indicators of the last non-eraser choice.
		/// </summary>
		public void OnRegisterChoiceSelected(int position)
		{
			var bay = this.ColorRegister.ActivateRegisterChoice(position);
			this.CurrentColorInfo.UpdateForPaletteChoice(bay.PaletteIndex);

            if (bay.IsEraser) 
            { 
                this.ColorPaletteGroup.Hide(); 
                return;
            }
            else this.ColorPaletteGroup.Show();

            this.BrightnessSelector.ChangeSpectrumSet(this.CurrentColorInfo.spectrum);
            this.BrightnessSelector.MoveIndicator(this.CurrentColorInfo.positionInSet);
            this.HueSelector.MoveIndicator(this.CurrentColorInfo.colorSetIndex);
		}
        #endregion

        #region IAdjustmentToolListener Implementation
        /// <summary>
        /// Both picks are applied at once; their undo steps are built later by the matching Adjust
        /// End handlers.
        /// </summary>
        public void OnSpectrumChoiceSelected(byte positionInSet) { this.AdjustForSpectrumSelection(positionInSet); }
        public void OnHueChoiceSelected(byte colorSetIndex) { this.AdjustForColorWheelSelection(colorSetIndex); }

        /// <summary>
        /// A byte index, so only entries 0 through 255 of AllPaletteColors can be reached.
        /// </summary>
        public Color32 GetColorFromMasterPalette(byte paletteIndex)
        {
            return ColorUtilities.AllPaletteColors[paletteIndex];
        }

        public byte [] SubdivideHuesIntoBytes(int divisions)
        {
            return ColorUtilities.SubdividePaletteIntoHues(divisions);
        }

        /// <summary>
        /// Stores the value from before the drag so that OnSpectrumAdjustEnd can pair it with the
        /// final position. Without this call, End pairs the final position with an older cached
        /// value, or with 0.
        /// </summary>
        public void OnSpectrumAdjustStart()
        {
            this.CachedPositionInSet = this.CurrentColorInfo.positionInSet;
        }

        /// <summary>
        /// Registered without Execute, because AdjustForSpectrumSelection already ran during the
        /// drag.
        /// </summary>
        public void OnSpectrumAdjustEnd(byte positionInSet)
        {
            var command = new PaletteChangeCommand(this.AdjustForSpectrumSelection, this.CachedPositionInSet, positionInSet);
            this.UndoRedo.Register(command);
        }

        /// <summary>
        /// Same start and end pairing as the spectrum adjust, for the hue wheel.
        /// </summary>
        public void OnHueAdjustStart()
        {
            this.CachedColorSetIndex = this.CurrentColorInfo.colorSetIndex;
        }

        public void OnHueAdjustEnd(byte colorSetIndex)
        {
            var command = new PaletteChangeCommand(this.AdjustForColorWheelSelection, this.CachedColorSetIndex, colorSetIndex);
            this.UndoRedo.Register(command);
        }

        /// <summary>
        /// A missing factory, or one that returns null, leaves CaptureManager null and skips Init.
        /// Any earlier manager is overwritten in that case too.
        /// </summary>
        public void OnCapturePressed()
        {
            this.CaptureManager = this.OnCaptureClicked?.Invoke();

            if (this.CaptureManager != null)
            {
                this.CaptureManager.Init(this);
            }
        }

        /// <summary>
        /// Needs the CaptureManager set by an earlier successful OnCapturePressed. The captured
        /// colors are written into FrameTextureBuffer and applied through the command's Execute.
        /// This is why the before snapshot has to be taken first.
        /// </summary>
        public void OnCaptureComplete()
        {
            // The before state is the frame as it is now, not as it was at the last stroke.
            Array.Copy(this.CurrentFrame.blockColors, this.PaintBoardCommandBuffer, this.CurrentFrame.blockColors.Length);
            this.CaptureManager.CopyLatestColors(this.FrameTextureBuffer);
            var command = new UpdatePaintBoardCommand(this.UpdateBlockColors, this.PaintBoardCommandBuffer, this.FrameTextureBuffer);
            command.Execute();
            this.UndoRedo.Register(command);
        }
        #endregion

		#region ICommandListener Implementation
		/// <summary>
		/// Shakes the board and deletes through the timeline path; no command is registered with
		/// UndoRedo.
		/// </summary>
		public void OnDeletePressed()
		{
            this.PaintBoard.Shake();
            this.OnFrameDeleted();
		}
			
		/// <summary>
		/// The shake runs whether or not there is a step to undo.
		/// </summary>
		public void OnUndoPressed()
		{
            this.PaintBoard.Shake();
			this.UndoRedo.Undo();
		}

		public void OnRedoPressed()
		{
            this.PaintBoard.Shake();
			this.UndoRedo.Redo();
		}

		/// <summary>
		/// FrameCopyBuffer is reached through the EditorMasterController type, so the copy is
		/// shared beyond this instance. Because it is a clone, later edits leave the copy
		/// unchanged.
		/// </summary>
		public void OnCopyPressed()
		{
            EditorMasterController.FrameCopyBuffer = this.CurrentFrame.Clone();
            this.PaintBoard.Flash();
		}

        /// <summary>
        /// The buffers and the frame list are cleared before each share, so nothing from an earlier
        /// share carries over.
        /// </summary>
        public void OnShare()
        {
            Array.Clear(this.ShareColorBuffer, 0, this.ShareColorBuffer.Length);
            Array.Clear(this.ShareByteBuffer, 0, this.ShareByteBuffer.Length);

            this.ShareGIFFrames.Clear();

            EditorMasterController.Share(this.CurrentAssetMetaData as DecorationMetaData, this.ShareGIFFrames, this.ShareColorBuffer, this.ShareByteBuffer, Share.Type.Art);
        }
			
		/// <summary>
		/// An empty or missing copy is ignored. Otherwise the command holds the current frame as
		/// the before state, and Execute applies the copy through UpdateCurrentFrame, which stores
		/// a clone of it.
		/// </summary>
		public void OnPastePressed()
		{
            if (EditorMasterController.FrameCopyBuffer == null) return;
            if (EditorMasterController.FrameCopyBuffer.IsEmpty()) return;

            var command = new PasteFrameCommand(this.UpdateCurrentFrame, this.CurrentFrame, EditorMasterController.FrameCopyBuffer);
            command.Execute();
            this.UndoRedo.Register(command);
		}
        #endregion

		#region ICommandListener.MoveImage
		/// <summary>
		/// The shift happens in place, after the snapshot. Execute then hands the already shifted
		/// array to UpdateBlockColors, so its real job is the redraw.
		/// </summary>
		private void Nudge(Direction direction)
		{
			Array.Copy(this.CurrentFrame.blockColors, this.PaintBoardCommandBuffer, this.CurrentFrame.blockColors.Length);
			this.CurrentFrame.blockColors.Shift2D(this.PaintBoard.Size.x, this.PaintBoard.Size.y, direction);

			var command = new UpdatePaintBoardCommand(this.UpdateBlockColors, this.PaintBoardCommandBuffer, this.CurrentFrame.blockColors);
			command.Execute();
   			this.UndoRedo.Register(command);
		}

        public void OnNudgeUpPressed() { this.Nudge(Direction.Up); }
        public void OnNudgeRightPressed() { this.Nudge(Direction.Right); }
        public void OnNudgeDownPressed() { this.Nudge(Direction.Down); }
        public void OnNudgeLeftPressed() { this.Nudge(Direction.Left); } 
        /// <summary>
        /// The method group is bound to the active frame's block array at the moment of the press,
        /// and Flip calls it with the paint board's size.
        /// </summary>
        public void OnFlipHorizontalPressed() { this.Flip(this.CurrentFrame.blockColors.FlipHorizontal); }
        public void OnFlipVerticalPressed() { this.Flip(this.CurrentFrame.blockColors.FlipVertical); }
		#endregion

		#region ICommmandListener.FlipImage
		/// <summary>
		/// The same snapshot, mutate, execute and register pattern as Nudge. A null action still
		/// registers a command whose before and after states are the same.
		/// </summary>
		private void Flip(Action <int, int> action)
		{
            Array.Copy(this.CurrentFrame.blockColors, this.PaintBoardCommandBuffer, this.CurrentFrame.blockColors.Length);

            if (action != null) action.Invoke(this.PaintBoard.Size.x, this.PaintBoard.Size.y);

			var command = new UpdatePaintBoardCommand(this.UpdateBlockColors, this.PaintBoardCommandBuffer, this.CurrentFrame.blockColors);
			command.Execute();
			this.UndoRedo.Register(command);
		}
		#endregion

        #region ITimelineListener Implementation
        /// <summary>
        /// Refreshes the color tools and the paint board for the given frame. It leaves that
        /// frame's render in FrameTextureBuffer but does not touch the timeline, FPS or animation
        /// tab, which callers handle themselves.
        /// </summary>
        private void SetupForFrame(Frame frame)
        {
            this.ColorRegister.UpdateRegister(frame.paletteLookup);
            this.CurrentColorInfo.UpdateForPaletteChoice(this.ColorRegister.ActiveBay.PaletteIndex);

            this.BrightnessSelector.ChangeSpectrumSet(this.CurrentColorInfo.spectrum);
            this.BrightnessSelector.MoveIndicator(this.CurrentColorInfo.positionInSet);
            this.HueSelector.MoveIndicator(this.CurrentColorInfo.colorSetIndex);

            frame.GetRawTextureData(this.FrameTextureBuffer);
            this.PaintBoard.UpdateDisplay(this.FrameTextureBuffer);
        }

        /// <summary>
        /// Refused at MAX_FRAMES. The new frame takes the active index, so the view added there
        /// pushes the old active frame one place to the right.
        /// </summary>
        public void OnInsertFrameLeft()
        {
            if(this.CurrentDecoration.Frames.Length >= Decoration.MAX_FRAMES) {
                return;
            }

            int index = this.Timeline.ActiveViewIndex;
            var frame = this.CurrentDecoration.InsertFrameBeforeIndex(index);
            this.OnInsertFrame(frame, index);
        }

        /// <summary>
        /// For example, with view 2 active the new frame is placed at index 3, which then becomes
        /// the active view.
        /// </summary>
        public void OnInsertFrameRight()
        {
            if(this.CurrentDecoration.Frames.Length >= Decoration.MAX_FRAMES) {
                return;
            }

            int index = this.Timeline.ActiveViewIndex;
            var frame = this.CurrentDecoration.InsertFrameAfterIndex(index);
            this.OnInsertFrame(frame, index + 1);
        }

        /// <summary>
        /// The frame is rendered before AddView, because the new view is built from
        /// FrameTextureBuffer.
        /// </summary>
        public void OnInsertFrame(Frame frame, int index)
        {
            frame.GetRawTextureData(this.FrameTextureBuffer);

            this.Timeline.AddView(index, this.FrameTextureBuffer);
            this.Timeline.ActivateView(index);

            this.Timeline.UpdateActiveFrame(this.FrameTextureBuffer);
            this.SetupForFrame(frame);

            this.FpsController.SetData(this.Timeline.GetActiveSprites(), this.CurrentDecoration.FPS);
            this.AnimationTab.SetData(this.CurrentDecoration);
        }

        /// <summary>
        /// SetupForFrame runs before ActivateView, so CurrentFrame still points at the old frame
        /// until the second call. The index is not range-checked here.
        /// </summary>
        public void OnFramePressed(int index)
        {
            this.SetupForFrame(this.CurrentDecoration.Frames[index]);
            this.Timeline.ActivateView(index);
        }
        
        /// <summary>
        /// With one frame left, that frame is cleared instead of removed, so the decoration keeps
        /// at least one frame. The render that SetupForFrame leaves in FrameTextureBuffer feeds the
        /// timeline update.
        /// </summary>
        public void OnFrameDeleted()
        {
            int index = this.Timeline.ActiveViewIndex;

            if(index == 0 && this.CurrentDecoration.Frames.Length <= 1) {
                this.CurrentDecoration.Frames[index].Clear();
                this.SetupForFrame(this.CurrentDecoration.Frames[index]);
                this.Timeline.UpdateActiveFrame(this.FrameTextureBuffer);

                this.FpsController.SetData(this.Timeline.GetActiveSprites(), this.CurrentDecoration.FPS);
                this.AnimationTab.SetData(this.CurrentDecoration);
                return;
            }

            this.CurrentDecoration.DeleteFrameAtIndex(index);

            this.Timeline.DeSpawnView(index);

            // The previous frame is shown after a delete, or index 0 when the first one goes. For
            // example, deleting index 0 of three frames shows the frame that moved into index 0.
            int nextIndex = index - 1 < 0 ? 0 : index - 1;
            this.SetupForFrame(this.CurrentDecoration.Frames[nextIndex]);

            this.Timeline.ActivateView(nextIndex);
            // Relabels the remaining views, because every view after the deleted one shifted down
            // by one.
            this.Timeline.UpdateAllIndexLabels();

            this.FpsController.SetData(this.Timeline.GetActiveSprites(), this.CurrentDecoration.FPS);
            this.AnimationTab.SetData(this.CurrentDecoration);
        }
        #endregion

        #region IFpsAdjustmentListener Implementation
        /// <summary>
        /// The int result is cast to byte, so FPS 0 minus 1 arrives as 255. The display then reads
        /// FPS back from the decoration, so it shows whatever value SetFrameRate kept.
        /// </summary>
        public void OnDecrementFPS() 
        {
            this.CurrentDecoration.SetFrameRate((byte)(this.CurrentDecoration.FPS - 1));
            this.FpsController.UpdateDisplay(this.CurrentDecoration.FPS);
        }

        /// <summary>
        /// Likewise, 255 plus 1 arrives as 0.
        /// </summary>
        public void OnIncrementFPS() 
        {
            this.CurrentDecoration.SetFrameRate((byte)(this.CurrentDecoration.FPS + 1));
            this.FpsController.UpdateDisplay(this.CurrentDecoration.FPS);
        }
        #endregion

		#region ITitleListener Implementation
		/// <summary>
		/// Only the metadata title changes here; it is written out with the rest of the asset on
		/// the next Save.
		/// </summary>
		public void OnEditTitle(string title) { (this.CurrentAssetMetaData as DecorationMetaData).title = title; }
		#endregion

    }
}
