/*
 * Paints a 169-by-169 background into a point-filtered Alpha8 texture shown in the input grid's
 * RawImage. Grid pointer events go to a brush, flood-fill or animated-decoration stamp handler,
 * chosen by the editor state's tool mode. Each stroke snapshots the block colors on pointer down.
 * On pointer up it wraps that snapshot and the live colors in a paint command built around
 * SetBlockColors, executes it and registers it with the editor state for undo and redo. Awake
 * builds the texture, initializer and undo stack that OnEnable then wires into the shared editor
 * state. Copy and paste pass through a static Background.
 */
using System;

using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using BackgroundUtilities = PelvaNix.Bloxels.DataStructures.Utilities;

namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class BackgroundEditor : MonoBehaviour
    {
        [Space()]
        [Header("Dependencies")]
        [SerializeField] private ByteArray _backgroundPixelBuffer;
        /// <summary>
        /// Pre-stroke copy of the block colors, filled on pointer down. It is sized width times
        /// height of the texture (169 * 169 = 28561), so the CopyTo into it needs BlockColors to be
        /// no longer than that.
        /// </summary>
        private         byte[]         _blockColorBacking;
        [SerializeField] private GridInputReceiver _inputReceiver;
        private         Texture2D      _displayTexture;
        [SerializeField] private BackgroundEditorTools _tools;
        [SerializeField] private ColorToolsController _colorTools;
        [SerializeField] private BackgroundQuickArtPanel _quickArtPanel;
        [SerializeField] private UIEditMetaController _metaEditor;

        /// <summary>
        /// Static clipboard shared by every instance: Copy replaces it and PreparePaste reads it.
        /// Awake resets it to a solid background, so a copy is lost whenever an editor awakes.
        /// </summary>
        private static Background BackgroundBuffer;

        public const int BRUSH_SIZES = 5;

        /// <summary>
        /// Timing state for multi-frame decoration stamps, reset on each new press and advanced
        /// while the pointer is held.
        /// </summary>
        private float _nextStampTime;
        private float _frameDuration;
        private int   _currentFrame;

        private Initializer        _editorInitializer;
        private EditorState        _editorState;
        private UndoRedo           _undoRedo;

        private void Awake()
        {
            // Alpha8 stores one byte per pixel, so the raw data for this texture is 28561 bytes.
            // Point filtering keeps each block's edges hard when scaled.
            _displayTexture = new       Texture2D(169, 169, TextureFormat.Alpha8, false)
                              {
                                  filterMode = FilterMode.Point,
                                  wrapMode   = TextureWrapMode.Clamp,
                              };

            _blockColorBacking = new byte[_displayTexture.width * _displayTexture.height];
            // The shared pixel buffer is zeroed before the first upload, so the texture starts
            // blank. LoadRawTextureData needs the buffer to hold at least width times height
            // bytes.
            Array.Clear((byte[])_backgroundPixelBuffer, 0, _backgroundPixelBuffer.Value.Length);

            _displayTexture.LoadRawTextureData((byte[])_backgroundPixelBuffer);
            _displayTexture.Apply();

            _inputReceiver.GridTransform.GetComponent<RawImage>().texture = _displayTexture;

            _editorInitializer = new    Initializer(this);
            _editorState = EditorState.Instance;
            _undoRedo    = new         UndoRedo();
            BackgroundBuffer = BackgroundUtilities.CreateSolidBackground(0, 0);
        }

        /// So we can reload this scene and have these values
        ///  reactivate ...
        private void OnEnable()
        {
            // The undo stack is handed to the editor state before the initializer reads that state
            // and subscribes to its events.
            _editorState.SetUndoRedo(_undoRedo);
            _editorInitializer.InitFromEditorState(_editorState);
            _editorInitializer.Subscribe();

            _inputReceiver.OnPointerUpEvent += HandlePointerUp;
            _inputReceiver.OnPointerDownEvent += HandlePointerDown;
        }

        /// These Disables/Enables are counter-intuitive, but necessary!!
        private void OnDisable()
        {
            _editorInitializer.Unsubscribe();

            _inputReceiver.OnPointerUpEvent -= HandlePointerUp;
            _inputReceiver.OnPointerDownEvent -= HandlePointerDown;
        }

        private void HandlePointerDown(  PointerEventData pointerData )
        {
            // Taken before any cell is painted, so pointer up still has the pre-stroke colors to
            // build the command from.
            _editorState.CurrentBackground.BlockColors.CopyTo( _blockColorBacking, 0 );
        }

        private void HandlePointerUp(PointerEventData pointerData)
        {
            // The command receives the snapshot as the earlier state and the live BlockColors
            // array, which the stroke has already changed, as the later one.
            ICommand command = new PaintBackgroundCommand( SetBlockColors, _blockColorBacking, _editorState.CurrentBackground.BlockColors );
            command.Execute();

            _editorState.RegisterCommand( command );
        }

        private void HandleToolSetup(EditorState.ToolMode mode)
        {
            // Flood goes to the flood handler and Asset to the decoration stamp. BlockColor and
            // every other mode, Eraser included, fall back to the brush.
            switch ( mode )
            {
                case EditorState.ToolMode.BlockColor:
                    PrimeBrushTool();
                    break;
                case EditorState.ToolMode.Brush:
                    PrimeBrushTool();
                    break;
                case EditorState.ToolMode.Asset:
                    PrimeAssetTool();
                    break;
                case EditorState.ToolMode.Flood:
                    PrimeFloodTool();
                    break;
                default:
                    PrimeBrushTool();
                    break;
            }
        }

        public void Copy()
        {
            BackgroundBuffer = _editorState.CurrentBackground.Clone();
        }

        public void PreparePaste()
        {
            ICommand command = new PasteBackgroundCommand( Paste, _editorState.CurrentBackground, BackgroundBuffer );
            command.Execute();

            _editorState.RegisterCommand(command);
        }

        public void Paste( Background background )
        {
            // Cloned arrays keep the current background from sharing storage with the clipboard,
            // so later painting does not change what a second paste would apply.
            _editorState.CurrentBackground.BlockColors       = (byte[])background.BlockColors.Clone();
            _editorState.CurrentBackground.PaletteLookup     = (byte[])background.PaletteLookup.Clone();
            _editorState.CurrentBackground.quickArt          = background.quickArt;
            _editorState.CurrentBackground.Width             = background.Width;
            _editorState.CurrentBackground.Height            = background.Height;

            // Refreshes the palette bays, the texture and the meta editor from the newly pasted
            // values.
            SetBackground(_editorState.CurrentBackground);
        }

        private void PrimeFloodTool()
        {
            // Clearing first leaves exactly one tool handler per grid event. Without it, each mode
            // switch would stack another handler on top of the old ones.
            _inputReceiver.ClearGridInputListeners();
            _inputReceiver.OnGridCellPointerDown += TryFloodFill;
            _inputReceiver.OnGridCellHold        += TryFloodFill;
        }

        private void PrimeBrushTool()
        {
            _inputReceiver.ClearGridInputListeners();
            _inputReceiver.OnGridCellPointerDown += TryModifyGridCellWithBrush;
            _inputReceiver.OnGridCellHold        += TryModifyGridCellWithBrush;
        }

        private void PrimeAssetTool()
        {
            _inputReceiver.ClearGridInputListeners();
            _inputReceiver.OnGridCellPointerDown += TryModifyGridCellWithDecoration;
            _inputReceiver.OnGridCellHold        += TryModifyGridCellWithDecoration;
        }

        private void Save()
        {
            Debug.Log("<color=magenta>Save Background</color>");
            _editorState.SaveCurrentProject();
        }

        private void SetBlockColors( byte[] blockColors )
        {
            // Writes into the existing array instead of replacing it, so any other reference to
            // CurrentBackground.BlockColors sees the new colors.
            blockColors.CopyTo( _editorState.CurrentBackground.BlockColors, 0 );

            UpdateDisplay();
            Save();
        }

        private void SetPaletteChoiceForActiveTool( byte newPaletteChoice )
        {
            // Rebinds the active block-color tool to the new palette entry, then redraws the
            // texture and the quick-art views to match.
            _editorState.CurrentBackground.SwapPaletteChoice( _editorState.CurrentBlockColorTool, newPaletteChoice );

            UpdateDisplay();
            _quickArtPanel.SwapPalettesForViews( _editorState.CurrentBlockColorTool, newPaletteChoice );

            Save();
        }

        public void TryFloodFill(int x, int y)
        {
            _editorState.CurrentBackground.FloodFill(_editorState.CurrentBlockColorTool, x, y);
        }

        private void TryModifyGridCellWithBrush(int x, int y)
        {
            _editorState.CurrentBackground.StampBrushAtLocation( _tools.CurrentBrush.offsets, _editorState.CurrentBlockColorTool, x, y );
            UpdateDisplay();
        }

        private void TryModifyGridCellWithDecoration(int x, int y)
        {
            // A Character stamps its first state; anything else is used as a Decoration.
            Decoration decoration = _editorState.CurrentAssetTool is Character
                              ? ( _editorState.CurrentAssetTool as Character ).States[0]
                              :  _editorState.CurrentAssetTool as Decoration;

            int numFrames = decoration.Frames.Length;

            // Single-frame decorations stamp the same frame on every press and hold call.
            if ( numFrames == 1 )
            {
                _editorState.CurrentBackground.StampFrameAtLocation(decoration.Frames[0], x, y);
                UpdateDisplay();

                return; //don't animate when a decoration is selected!
            }
            else
            {
                //should animate the stamp, need callse for doing the first visual stamp
                if(Mathf.Approximately(_inputReceiver.TimeOfLastPress, Time.time))
                {
                    // Runs on the press frame, when TimeOfLastPress equals Time.time. For example,
                    // FPS 4 gives 0.25 s per frame, so a press at 10.0 stamps frame 0 and
                    // schedules the next one for 10.25.
                    _frameDuration = 1.0f / decoration.FPS;
                    _nextStampTime = Time.time + _frameDuration;
                    _currentFrame = 0;

                    _editorState.CurrentBackground.StampFrameAtLocation(decoration.Frames[0], x, y);
                    UpdateDisplay();
                }
                //animate the stamp
                else
                {
                    // The next time is advanced from the scheduled time rather than from now, so
                    // late calls do not drift, and at most one frame is stamped per call. With 3
                    // frames, a call at 10.3 stamps frame 1 and schedules 10.5; after frame 2 the
                    // index wraps to 0.
                    if(Time.time >= _nextStampTime)
                    {
                        _nextStampTime += _frameDuration;
                        _currentFrame = ( _currentFrame + 1 ) % numFrames;

                        _editorState.CurrentBackground.StampFrameAtLocation( decoration.Frames[ _currentFrame ], x, y );
                        UpdateDisplay();
                    }
                }
            }
        }

        private void SetBackground( Background background )
        {
            // Rebuilds the color bays from the palette lookup, then reselects the active bay so
            // its selection reflects the new palette.
            _colorTools.register.PopulateBays(background.PaletteLookup);
            _colorTools.register.SetActiveBay(_colorTools.register.activeBay);
            
            UpdateDisplay();
            _metaEditor.Initialize();
        }

        private void UpdateDisplay()
        {
            // The background writes its raw bytes into the shared buffer, which is then uploaded.
            // Apply is what pushes the change to the GPU.
            _editorState.CurrentBackground.GetRawTextureData( _backgroundPixelBuffer.Value );

            _displayTexture.LoadRawTextureData( _backgroundPixelBuffer.Value );
            _displayTexture.Apply();
        }

        public void SnapToGrid( bool shouldSnap )
        {
            _inputReceiver.SetSnapToGrid( shouldSnap );
        }

        /// <summary>
        /// Binds editor-state events to this editor. OnEnable and OnDisable pair Subscribe and
        /// Unsubscribe, so handlers are not added twice across scene reloads.
        /// </summary>
        private sealed class Initializer : EditorStateInitializer<BackgroundEditor>
        {
            public Initializer( BackgroundEditor container ) : base( container ) { }

            public override void Subscribe()
            {
                editorState.OnBackgroundLoaded              += container.SetBackground;
                editorState.OnPaletteChoiceChanged          += container.SetPaletteChoiceForActiveTool;
                editorState.OnBrushIndexChanged             += container._tools.ChangeBrush;
                editorState.OnToolModeChanged               += container.HandleToolSetup;
            }

            public override void Unsubscribe()
            {
                editorState.OnBackgroundLoaded              -= container.SetBackground;
                editorState.OnPaletteChoiceChanged          -= container.SetPaletteChoiceForActiveTool;
                editorState.OnBrushIndexChanged             -= container._tools.ChangeBrush;
                editorState.OnToolModeChanged               -= container.HandleToolSetup;
            }

            /// <summary>
            /// Loading a background always returns the editor to the brush, both in the editor
            /// state and in the grid listeners.
            /// </summary>
            public override void InitForBackground(Background background)
            {
                container.SetBackground(background);
                container._editorState.SetToolMode(EditorState.ToolMode.Brush);
                container.PrimeBrushTool();
            }
        }
    }
}
