/*
 * Drives the background editor: it holds the background being edited and turns the UI tools'
 * callbacks into edits of that background's block-color array, then re-renders the paint board.
 * InjectTools must run before Initialize. Initialize builds three painters that all write into the
 * same BlockColors array, initializes the tools with this controller as their listener, and syncs
 * the color selectors to the active register bay. One painter is active at a time, chosen by the
 * paint option, a stamp or a register choice. Strokes, deletes, pastes and hue or brightness drags
 * are recorded in UndoRedo, each paired with a snapshot or value cached when the gesture began.
 */
using UnityEngine;
using UnityEngine.UI;

using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;
using PelvaNix.Utilities.Drawing;

using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Capture.Bloxels2;
using PelvaNix.Bloxels.EditorTools.ColorTools;
using PelvaNix.Bloxels.EditorTools.AdjustmentTools;
using PelvaNix.Bloxels.Editor2;
using System;

namespace PelvaNix.Bloxels.EditorTools.BackgroundTools
{
	[Serializable]
	public class BackgroundEditorController : IEditorMode<BackgroundMetaData>,
		ICaptureModeListener,
		ITitleListener,
		IPaintBoardListener,
		IPaintOptionToggleListener,
		IAdjustmentToolListener,
		IColorToolListener,
		IStampsPaletteListener,
		IBrushSizeListener,
		ISnapToGridToggleListener,
		IZoomToggleListener
	{
		#region VARIABLES
		public IAssetMetaData CurrentAssetMetaData { get; private set; }
		public UndoRedo UndoRedo { get; private set; }
		/// <summary>
		/// Snapshot of BlockColors taken when a stroke or delete begins; it is the before state
		/// handed to the board undo command, and Initialize sizes it to BlockColors.
		/// </summary>
		public byte[] PaintBoardCommandBuffer { get; private set; }
		public Bloxels2CaptureManager CaptureManager { get; private set; }

		public EditorTitle EditorTitle { get; private set; }
		public PaintBoard PaintBoard { get; private set; }
		public PaintOptionToggle PaintOptionToggle { get; private set; }
		public Register ColorRegister { get; private set; }
		public ColorPaletteGroup ColorPaletteGroup { get; private set; }
		public BrightnessSelector BrightnessSelector { get; private set; }
		public HueSelector HueSelector { get; private set; }
		public BrushSizeSelector BrushSizeSelector { get; private set; }
		public AdjustmentToolController AdjustmentTools { get; private set; }
		public SnapToGridToggle SnapToGridToggle { get; private set; }
		public ZoomToggle ZoomToggle { get; private set; }
		public StampsPalette StampsPalette { get; private set; }

		private Background _background;
		/// <summary>
		/// All three painters are built once in Initialize over the background's own BlockColors
		/// array; _paintBoardPainter points at whichever one currently receives paint input, and
		/// the others keep their settings while idle.
		/// </summary>
		private PaintBoardBrushPainter _brushPainter;
		private PaintBoardBucketPainter _bucketPainter;
		private PaintBoardStampPainter _stampPainter;
		private IPaintBoardPainter _paintBoardPainter;
		/// <summary>
		/// Toggle states kept here and pushed to PaintBoard by SetIsGridSnapped and SetIsZoomedIn.
		/// </summary>
		private bool _isGridSnapped;
		private bool _isZoomedIn;

		/// <summary>
		/// Values captured when a brightness or hue drag starts, so the command registered at drag
		/// end holds the value from before the drag.
		/// </summary>
		public byte CachedPositionInSet { get; private set; }
		public byte CachedColorSetIndex { get; private set; }
		public byte[] SpectrumBuffer { get; private set; }
		public ColorSpectrumInfo CurrentColorInfo { get; private set; }
		public ByteArray FrameTextureBuffer { get; private set; }

		public RectTransform RootContainer { get; private set; }
		public Func<Bloxels2CaptureManager> OnCaptureClicked { get; private set; }

		public RectTransform TimelineContainer { get; private set; }
		#endregion

		#region PROPERTIES
		/// <summary>
		/// Shared brush: SetBrush replaces it, and SetPaintOption reapplies it to whichever painter
		/// becomes active, so switching tools keeps the chosen brush.
		/// </summary>
		private Brush _currentBrush = new Brush(0);
		public Background CurrentBackground { get { return _background; } }
		public bool IsInitialized { get; private set; }

		public Color32[] ShareColorBuffer { get; private set; }
		public byte[] ShareByteBuffer { get; private set; }
		public Texture2D ShareTexture { get; private set; }
		#endregion

		#region MASTER CONTROLLER ACTIONS
		/// <summary>
		/// Leaving the mode persists the asset through Save.
		/// </summary>
		public void Disable()
		{
			Save();
		}

		/// <summary>
		/// Only copies references from the tool set; nothing is initialized here, so this must come
		/// before Initialize, which calls into most of these tools.
		/// </summary>
		public void InjectTools(EditorTools tools)
		{
			this.EditorTitle = tools.EditorTitle;
			this.PaintBoard = tools.PaintBoard;
			this.PaintOptionToggle = tools.PaintOptionToggle;
			this.ColorRegister = tools.ColorRegister;
			this.ColorPaletteGroup = tools.ColorPaletteGroup;
			this.BrightnessSelector = tools.BrightnessSelector;
			this.HueSelector = tools.HueSelector;
			this.BrushSizeSelector = tools.BrushSizeSelector;
			this.AdjustmentTools = tools.AdjustmentTools;
			this.SnapToGridToggle = tools.SnapToGridToggle;
			this.ZoomToggle = tools.ZoomToggle;
			this.StampsPalette = tools.StampsPalette;
			this.FrameTextureBuffer = tools.FrameTextureBuffer;
			this.RootContainer = tools.RootContainer;
			this.OnCaptureClicked = tools.OnCaptureClicked;
			this.TimelineContainer = tools.TimelineContainer;
		}

		/// <summary>
		/// Order matters: the painters and CurrentColorInfo must exist before the register and
		/// selectors are synced, and OnRegisterChoiceSelected(0) needs the register and the brush
		/// painter in place. The editor opens in pencil mode on the first register bay, with
		/// snapping and zoom off. colorsetLength sets both the brightness grid width and
		/// SpectrumBuffer's length, and BrightnessSelector.ChangeSpectrumSet accepts only spectra
		/// of exactly that many bytes.
		/// </summary>
		public void Initialize(BackgroundMetaData meta, int colorsetLength)
		{
			CurrentAssetMetaData = meta;
			_background = CurrentAssetMetaData.Asset as Background;
			// Each painter works on a 169 by 169 grid over the background's BlockColors array, so
			// strokes edit the asset directly.
			_brushPainter = new PaintBoardBrushPainter(169, 169, _background.BlockColors, _currentBrush);
			_bucketPainter = new PaintBoardBucketPainter(169, 169, _background.BlockColors);
			// The stamp painter starts with no stamp; SetStamp or OnStampSelected supply one
			// before it becomes active.
			_stampPainter = new PaintBoardStampPainter(169, 169, _background.BlockColors, null);
			_paintBoardPainter = _brushPainter;
			UndoRedo = new UndoRedo();

			int size = _background.BlockColors.Length;
			PaintBoardCommandBuffer = new byte[size];

			PaintOptionToggle.Initialize(this);
			ColorRegister.Initialize(this, new GridSize(3, 3));
			BrightnessSelector.Initialize(this, new GridSize(colorsetLength, 1));
			HueSelector.Initialize(this, new GridSize(16, 1));
			BrushSizeSelector.Initialize(this);

			AdjustmentTools.Initialize(this);
			SnapToGridToggle.Initialize(this);
			ZoomToggle.Initialize(this);
			StampsPalette.Initialize(this, _background.quickArt);
			SpectrumBuffer = new byte[colorsetLength];
			CurrentColorInfo = new ColorSpectrumInfo(SpectrumBuffer);

			EditorTitle.Initialize(this, CurrentAssetMetaData.Title);
			PaintBoard.Initialize(this);

			// Load the background's palette into the register bays, then derive the color info
			// from the active bay and move both selectors to match it.
			ColorRegister.UpdateRegister(_background.PaletteLookup);
			CurrentColorInfo.UpdateForPaletteChoice(ColorRegister.ActiveBay.PaletteIndex);
			BrightnessSelector.ChangeSpectrumSet(CurrentColorInfo.spectrum);
			BrightnessSelector.MoveIndicator(CurrentColorInfo.positionInSet);
			HueSelector.MoveIndicator(CurrentColorInfo.colorSetIndex);

			// Render the current block colors into the frame buffer and show it on the board.
			_background.GetRawTextureData((byte[])FrameTextureBuffer);
			PaintBoard.UpdateDisplay((byte[])FrameTextureBuffer);

			// Activates bay 0 and gives its block color to the brush painter; the stamp painter is
			// not active yet, so this does not switch the paint option.
			OnRegisterChoiceSelected(0);
			SetIsGridSnapped(false);
			SetIsZoomedIn(false);

			IsInitialized = true;
			// The share buffers hold one entry per cell: 169 times 169 is 28561.
			ShareColorBuffer = new Color32[28561];
			ShareByteBuffer = new byte[28561];
			ShareTexture = new Texture2D(169, 169, TextureFormat.ARGB32, false);
		}

		/// <summary>
		/// Copies another background's block colors into this one in place, then resyncs the
		/// register, selectors and board the way Initialize does; title and quickArt stay
		/// unchanged. bg.BlockColors must be at least as long as the current array, or Array.Copy
		/// throws. This is the callback handed to the paste command.
		/// </summary>
		public void UpdateBackground(Background bg)
		{
			Array.Copy(bg.BlockColors, _background.BlockColors, _background.BlockColors.Length);
			ColorRegister.UpdateRegister(_background.PaletteLookup);
			CurrentColorInfo.UpdateForPaletteChoice(ColorRegister.ActiveBay.PaletteIndex);

			BrightnessSelector.ChangeSpectrumSet(CurrentColorInfo.spectrum);
			BrightnessSelector.MoveIndicator(CurrentColorInfo.positionInSet);
			HueSelector.MoveIndicator(CurrentColorInfo.colorSetIndex);

			_background.GetRawTextureData((byte[])FrameTextureBuffer);
			PaintBoard.UpdateDisplay((byte[])FrameTextureBuffer);
		}

		public void OnCapturePressed()
		{
			// The callback supplies the capture manager, which is then given this controller as
			// its listener.
			CaptureManager = OnCaptureClicked?.Invoke();
			CaptureManager.Init(this);
		}

		public void OnCaptureComplete()
		{
		}

		/// <summary>
		/// Persists the metadata, whose Asset is the edited background, through the AssetManager
		/// singleton.
		/// </summary>
		public void Save()
		{
			Debug.Log("<color=magenta>SAVE BG</color>");
			SingletonComponent<AssetManager>.Instance.Save(CurrentAssetMetaData);
		}
		#endregion

		#region TITLE CONTROLLER
		/// <summary>
		/// Only changes the metadata in memory; it reaches storage on the next Save, for example
		/// when the mode is disabled.
		/// </summary>
		public void OnEditTitle(string title)
		{
			(CurrentAssetMetaData as BackgroundMetaData).title = title;
		}
		#endregion

		#region PAINT BOARD CONTROLLER
		/// <summary>
		/// Callback handed to UpdatePaintBoardCommand, and also called directly by the color
		/// adjustments. The copy length comes from the source array, so a shorter source leaves the
		/// tail of BlockColors unchanged.
		/// </summary>
		private void UpdateBlockColors(byte[] blockColors)
		{
			Array.Copy(blockColors, _background.BlockColors, blockColors.Length);
			UpdateDisplays();
		}

		private void UpdateDisplays()
		{
			_background.GetRawTextureData((byte[])FrameTextureBuffer);
			PaintBoard.UpdateDisplay((byte[])FrameTextureBuffer);
		}
		#endregion

		#region PAINT OPTION CONTROLLER
		/// <summary>
		/// Any mode other than Pencil selects the bucket painter. The stamp palette is deactivated
		/// first because a stamp may have been active.
		/// </summary>
		public void SetPaintOption(PaintOption.Mode option)
		{
			StampsPalette.DeActivate();
			if(option == PaintOption.Mode.Pencil)
			{
				_paintBoardPainter = _brushPainter;
			}
			else
			{
				_paintBoardPainter = _bucketPainter;
			}

			//Activate first reg tile if there is no active register bay
			if (ColorRegister.ActiveBay == null)
			{
				ColorRegister.ActivateRegisterChoice(0);
			}

			// The newly active painter gets the current color and brush, since it may have been
			// idle while they changed.
			_paintBoardPainter.SetActiveBlockColor(ColorRegister.ActiveBay.BlockColor);
			_paintBoardPainter.SetBrush(_currentBrush);
			PaintOptionToggle.SetButtons(option);
		}

		/// <summary>
		/// Only the active painter gets the brush now; the brush or bucket painter picks up
		/// _currentBrush when SetPaintOption activates it.
		/// </summary>
		public void SetBrush(Brush brush)
		{
			_currentBrush = brush;
			_paintBoardPainter.SetBrush(_currentBrush);
		}
		#endregion

		#region STAMP PALETTE CONTROLLER
		/// <summary>
		/// Makes the asset the active stamp and records it at the given quickArt slot. A
		/// Decoration, or each state of a Character, first gets the background's PaletteLookup for
		/// all its frames; other asset types are left as they are.
		/// </summary>
		public void SetStamp(Asset a, int position)
		{
			PaintOptionToggle.UnsetButtons();
			_stampPainter.SetStamp(a);
			_paintBoardPainter = _stampPainter;

			if (a is Decoration)
			{
				(a as Decoration).SetPaletteForAllFrames(CurrentBackground.PaletteLookup);
			}
			else if (a is Character)
			{
				foreach (var state in (a as Character).States)
				{
					state.SetPaletteForAllFrames(CurrentBackground.PaletteLookup);
				}
			}

			StampsPalette.ActiveTool.SetAsset(a);
			CurrentBackground.quickArt.AddAssetAtPosition(a, position);
		}
		#endregion

		#region SNAP TO GRID TOGGLE CONTROLLER
		public void SetIsGridSnapped(bool isSnapped)
		{
			_isGridSnapped = isSnapped;
			PaintBoard.SetIsGridSnapped(_isGridSnapped);
		}
		#endregion

		#region ZOOM TOGGLE CONTROLLER
		public void SetIsZoomedIn(bool isZoomedIn)
		{
			_isZoomedIn = isZoomedIn;
			PaintBoard.SetIsZoomed(_isZoomedIn);
		}
		#endregion

		#region COLOR TOOL CONTROLLER
		/// <summary>
		/// Live handler for brightness picks, and also the action replayed by PaletteChangeCommand.
		/// It writes the new palette choice into the active bay, moves the indicator, and passes
		/// the bay's block color and that choice to SwapPaletteChoice. Passing BlockColors to
		/// UpdateBlockColors copies the array onto itself, so that call only re-renders.
		/// </summary>
		private void AdjustForSpectrumSelection(byte positionInSet)
		{
			CurrentColorInfo.UpdateForPositionInSet(positionInSet);
			ColorRegister.UpdateActiveBay(CurrentColorInfo.paletteChoice);
			BrightnessSelector.MoveIndicator(positionInSet);
			_background.SwapPaletteChoice(ColorRegister.ActiveBay.BlockColor, CurrentColorInfo.paletteChoice);
			UpdateBlockColors(_background.BlockColors);
		}

		/// <summary>
		/// Hue version of the handler above: a new color set changes the brightness strip, so the
		/// spectrum is reloaded instead of moving the brightness indicator.
		/// </summary>
		private void AdjustForColorWheelSelection(byte colorSetIndex)
		{
			CurrentColorInfo.UpdateForColorSet(colorSetIndex);
			ColorRegister.UpdateActiveBay(CurrentColorInfo.paletteChoice);
			BrightnessSelector.ChangeSpectrumSet(CurrentColorInfo.spectrum);
			HueSelector.MoveIndicator(colorSetIndex);
			_background.SwapPaletteChoice(ColorRegister.ActiveBay.BlockColor, CurrentColorInfo.paletteChoice);
			UpdateBlockColors(_background.BlockColors);
		}

		/// <summary>
		/// HueSelector loads the result into an Alpha8 texture with one byte per column, so it
		/// needs divisions bytes.
		/// </summary>
		public byte[] SubdivideHuesIntoBytes(int divisions)
		{
			return ColorUtilities.SubdividePaletteIntoHues(divisions);
		}

		/// <summary>
		/// While the stamp painter is active, choosing a bay first switches back to pencil. The
		/// eraser bay hides the color palette, while any other bay shows it and moves both
		/// selectors to the bay's color. In both cases the active painter takes the bay's block
		/// color.
		/// </summary>
		public void OnRegisterChoiceSelected(int position)
		{
			var choice = ColorRegister.ActivateRegisterChoice(position);
			CurrentColorInfo.UpdateForPaletteChoice(choice.PaletteIndex);

			if (_paintBoardPainter == _stampPainter)
			{
				SetPaintOption(PaintOption.Mode.Pencil);
			}

			if (choice.IsEraser)
			{
				ColorPaletteGroup.Hide();
				_paintBoardPainter.SetActiveBlockColor(ColorRegister.ActiveBay.BlockColor);
			}
			else
			{
				ColorPaletteGroup.Show();
				BrightnessSelector.ChangeSpectrumSet(CurrentColorInfo.spectrum);
				BrightnessSelector.MoveIndicator(CurrentColorInfo.positionInSet);
				HueSelector.MoveIndicator(CurrentColorInfo.colorSetIndex);
				_paintBoardPainter.SetActiveBlockColor(ColorRegister.ActiveBay.BlockColor);
			}
		}

		public void OnSpectrumChoiceSelected(byte positionInSet)
		{
			AdjustForSpectrumSelection(positionInSet);
		}

		public void OnHueChoiceSelected(byte colorSetIndex)
		{
			AdjustForColorWheelSelection(colorSetIndex);
		}

		public Color32 GetColorFromMasterPalette(byte paletteIndex)
		{
			return ColorUtilities.AllPaletteColors[paletteIndex];
		}

		/// <summary>
		/// Runs on pointer-down on the brightness strip; the cached value becomes the command's
		/// starting value.
		/// </summary>
		public void OnSpectrumAdjustStart()
		{
			CachedPositionInSet = CurrentColorInfo.positionInSet;
		}

		/// <summary>
		/// The drag has already applied each value through OnSpectrumChoiceSelected, so the command
		/// is registered, not executed. Example: a drag from column 2 to column 5 records 2 and 5,
		/// with AdjustForSpectrumSelection as the action.
		/// </summary>
		public void OnSpectrumAdjustEnd(byte positionInSet)
		{
			var command = new PaletteChangeCommand(AdjustForSpectrumSelection, CachedPositionInSet, positionInSet);
			UndoRedo.Register(command);
		}

		public void OnHueAdjustStart()
		{
			CachedColorSetIndex = CurrentColorInfo.colorSetIndex;
		}

		/// <summary>
		/// Same pattern as the brightness drag, using the color set index cached at pointer-down.
		/// </summary>
		public void OnHueAdjustEnd(byte colorSetIndex)
		{
			var command = new PaletteChangeCommand(AdjustForColorWheelSelection, CachedColorSetIndex, colorSetIndex);
			UndoRedo.Register(command);
		}
		#endregion

		#region BRUSH SIZE CONTROLLER
		#endregion

		#region PAINT BOARD INPUT RECEIVER CONTROLLER
		public void OnPaintClick(int x, int y)
		{

		}

		/// <summary>
		/// Snapshot the board before the first cell is painted; OnPaintEnd pairs this before state
		/// with the current BlockColors in one command, so a whole stroke is one undo step.
		/// </summary>
		public void OnPaintStart(int x, int y)
		{
			Array.Copy(_background.BlockColors, PaintBoardCommandBuffer, _background.BlockColors.Length);
			_paintBoardPainter.StartPaintAtLocation(x, y);
			UpdateDisplays();
		}

		public void OnPaintEnd(int x, int y)
		{
			// The command gets the snapshot buffer and the live BlockColors array, with no copies
			// made here; it is registered without executing because the stroke has already
			// painted.
			ICommand command = new UpdatePaintBoardCommand(UpdateBlockColors, PaintBoardCommandBuffer, _background.BlockColors);
			UndoRedo.Register(command);
		}

		public void OnPaintDrag(int x, int y)
		{
			_paintBoardPainter.DragPaintAtLocation(x, y);
			UpdateDisplays();
		}

		/// <summary>
		/// Applies the final drag cell; the stroke's one undo step was registered at pointer-up
		/// (OnPaintEnd), which comes before the end of the drag.
		/// </summary>
		public void OnPaintDragEnd(int x, int y)
		{
			_paintBoardPainter.DragPaintAtLocation(x, y);
			UpdateDisplays();
		}
		#endregion

		#region ADJUSTMENT TOOLS CONTROLLER
		/// <summary>
		/// Snapshots the board, then Array.Clear sets every cell to 0; unlike a stroke, this
		/// command is executed before it is registered.
		/// </summary>
		public void OnDeletePressed()
		{
			PaintBoard.Shake();

			Array.Copy(_background.BlockColors, PaintBoardCommandBuffer, _background.BlockColors.Length);
			Array.Clear(_background.BlockColors, 0, _background.BlockColors.Length);
			ICommand command = new UpdatePaintBoardCommand(UpdateBlockColors, PaintBoardCommandBuffer, _background.BlockColors);
			command.Execute();
			UndoRedo.Register(command);
		}

		public void OnUndoPressed()
		{
			PaintBoard.Shake();
			UndoRedo.Undo();
		}

		public void OnRedoPressed()
		{
			PaintBoard.Shake();
			UndoRedo.Redo();
		}

		/// <summary>
		/// The clone goes to a static buffer on EditorMasterController, where OnPastePressed reads
		/// it.
		/// </summary>
		public void OnCopyPressed()
		{
			PaintBoard.Flash();
			EditorMasterController.BackgroundCopyBuffer = _background.Clone();
		}

		/// <summary>
		/// Zeroes both buffers and resets the texture to 169 by 169 ARGB32, so each share starts
		/// from empty buffers sized to the board.
		/// </summary>
		public void OnShare()
		{
			Array.Clear(ShareColorBuffer, 0, ShareColorBuffer.Length);
			Array.Clear(ShareByteBuffer, 0, ShareByteBuffer.Length);
			ShareTexture.Reinitialize(169, 169, TextureFormat.ARGB32, false);

			EditorMasterController.Share(CurrentAssetMetaData as BackgroundMetaData, ShareColorBuffer, ShareByteBuffer, ShareTexture, Share.Type.Background);
		}

		/// <summary>
		/// Nothing happens when the copy buffer is null or empty; otherwise the paste runs through
		/// UpdateBackground and is registered for undo.
		/// </summary>
		public void OnPastePressed()
		{
			if (EditorMasterController.BackgroundCopyBuffer == null) return;
			if (EditorMasterController.BackgroundCopyBuffer.IsEmpty()) return;

			ICommand command = new PasteBackgroundCommand(UpdateBackground, _background, EditorMasterController.BackgroundCopyBuffer);
			command.Execute();
			UndoRedo.Register(command);
		}

		public void OnNudgeUpPressed()
		{
			throw new NotImplementedException("Background editor does not support nudging");
		}
		public void OnNudgeRightPressed()
		{
			throw new NotImplementedException("Background editor does not support nudging");
		}
		public void OnNudgeDownPressed()
		{
			throw new NotImplementedException("Background editor does not support nudging");
		}
		public void OnNudgeLeftPressed()
		{
			throw new NotImplementedException("Background editor does not support nudging");
		}

		public void OnFlipHorizontalPressed()
		{
			throw new NotImplementedException("Background editor does not support flipping");
		}
		public void OnFlipVerticalPressed()
		{
			throw new NotImplementedException("Background editor does not support flipping");
		}

		/// <summary>
		/// Choosing a stamp deactivates the register and hides the palette; picking a bay later
		/// returns to pencil through OnRegisterChoiceSelected.
		/// </summary>
		public void OnStampSelected(ArtTool tool)
		{
			PaintOptionToggle.UnsetButtons();
			_stampPainter.SetStamp(tool.Asset);
			_paintBoardPainter = _stampPainter;
			ColorRegister.DeActivate();
			ColorPaletteGroup.Hide();
			StampsPalette.ActivateTool(tool);
		}
		#endregion
	}
}
