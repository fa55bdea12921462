/*
 * Runs the pixel paint board. Awake builds a grid of tile objects and the byte arrays behind them.
 * Input from a grid receiver and an adjustment tools controller then drives painting, nudging,
 * flipping, copy and paste. _blockColors holds one byte per cell: 0 is blank, and 1 to 8 name a
 * color bay whose palette color the tile shows. Board-wide edits build a new byte array, wrap the
 * old and new arrays in an UpdatePaintBoardCommand, run it and register it with the editor state,
 * while pointer-down and pointer-up bracket a drag stroke so the whole stroke becomes one command.
 * UpdateDisplay is the common sink: it redraws every tile, saves the project and raises
 * OnFrameTransform.
 */
using DG.Tweening;
using PelvaNix;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.UI;
using PelvaNix.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PixelEditorPaintBoard : UIMoveable
{
    /// <summary>
    /// Set by the first board to wake; a later board leaves it pointing at the first one.
    /// </summary>
    public static PixelEditorPaintBoard Instance;
    
    /// <summary>
    /// One tile per cell, indexed the same way as _blockColors, so tiles[i] shows byte i.
    /// </summary>
    public PixelEditorTile[] tiles; 

    [SerializeField] private GameObject tilePrefab;
    [SerializeField] private GridSize _size;
    /// <summary>
    /// Tiles are placed at index * (_tileSize + _tileGutter) + _boardGutter; with a tile gutter of
    /// 0 they touch, so column 2 sits at 2 * 64.75 + 10 = 139.5.
    /// </summary>
    private float _tileSize = 64.75f;
    private float _boardGutter = 10f;

    public GameObject tileOutput;

    [HideInInspector]
    public bool isPainting;
    private float _tileGutter = 0f;

    public Text uiTextCopied;
    public Text uiTextPasted;

    [SerializeField] private AdjustmentToolsController _toolsController;
    private Dictionary<AdjustmentTool.Type, Action> _toolActions;

    public GameObject uiPaintBoardToolsContainer;

    // Board Boundaries
    public UILineRenderer boundaryTop;
    public UILineRenderer boundaryRight;
    public UILineRenderer boundaryBottom;
    public UILineRenderer boundaryLeft;

    // Color Tools
    [SerializeField] private ColorToolsController _colorTools;

    [SerializeField] private GridInputReceiver _inputReceiver;

    private byte[] _blockColors; // The contents of the paint board.
    /// <summary>
    /// Scratch array: the board as it was when a stroke began, or the new contents built by a shift
    /// or flip.
    /// </summary>
    private byte[] _buffer;
    /// <summary>
    /// Filled by Copy and read by PreparePaste; it keeps its contents until the next Copy.
    /// </summary>
    private byte[] _copyBuffer;
    private byte[] _paletteBuffer;

    private EditorState _editorState;
    
    // Events

    public event HandleDrawAtLocation OnDrawAtLocation;
    /// <summary>
    /// Raised by UpdateDisplay with the whole board after each full redraw.
    /// </summary>
    public event HandleFrameTransform OnFrameTransform;
    // Delegates

    public delegate void HandleDrawAtLocation(byte index, byte blockColor);
    public delegate void HandleFrameTransform(byte[] blockColors);

    protected override void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        _editorState = EditorState.Instance;
        // The tile array and the board-sized byte arrays all take their length from _size, so they
        // match the grid BuildUI lays out.
        tiles = new PixelEditorTile[_size.Area()];
        _blockColors = new byte[_size.Area()];
        _buffer = new byte[_blockColors.Length];
        _copyBuffer = new byte[_buffer.Length];
        
        _paletteBuffer = Frame.DefaultPaletteLookup;

        // BuildUI fills tiles, so it has to run before anything reads them.
        BuildUI();

        uiTextCopied.enabled = false;
        uiTextPasted.enabled = false;

        // A fade to alpha 0 over zero time hides each boundary line, so Flash and FlashBoundary
        // start from invisible lines.
        boundaryTop.DOFade(0f, 0f);
        boundaryRight.DOFade(0f, 0f);
        boundaryBottom.DOFade(0f, 0f);
        boundaryLeft.DOFade(0f, 0f);
      
        // HandleAdjustmentToolAction looks tools up in this map, so a tool type with no entry here
        // throws KeyNotFoundException there.
        _toolActions = new Dictionary<AdjustmentTool.Type, Action>()
        {
            { AdjustmentTool.Type.Capture, Capture },
            { AdjustmentTool.Type.Copy, Copy },
            { AdjustmentTool.Type.Paste, PreparePaste },
            { AdjustmentTool.Type.Undo, _editorState.Undo },
            { AdjustmentTool.Type.Redo, _editorState.Redo },
            { AdjustmentTool.Type.NudgeDown, ShiftBlocksDown },
            { AdjustmentTool.Type.NudgeUp, ShiftBlocksUp },
            { AdjustmentTool.Type.NudgeLeft, ShiftBlocksLeft },
            { AdjustmentTool.Type.NudgeRight, ShiftBlocksRight },
            { AdjustmentTool.Type.FlipX, FlipBoardHorizontally },
            { AdjustmentTool.Type.FlipY, FlipBoardVertically }
        };
    }

    private void OnEnable()
    {
        // Each subscription is removed in OnDisable, so a disabled board neither paints nor runs
        // tools.
        _toolsController.OnAction += HandleAdjustmentToolAction;

        _inputReceiver.OnGridCellPointerClick += HandlePointerClick;
        _inputReceiver.OnGridCellPointerDown += HandlePointerDown;
        _inputReceiver.OnGridCellPointerUp += HandlePointerUp;
        _inputReceiver.OnGridCellDrag += HandleDrag;
    }

    private void OnDisable()
    {
        _toolsController.OnAction -= HandleAdjustmentToolAction;

        _inputReceiver.OnGridCellPointerClick -= HandlePointerClick;
        _inputReceiver.OnGridCellPointerDown -= HandlePointerDown;
        _inputReceiver.OnGridCellPointerUp -= HandlePointerUp;
        _inputReceiver.OnGridCellDrag -= HandleDrag;
    }

    public override Tweener Show()
    {
        // The adjustment tools are shown in every mode except Game.
        uiPaintBoardToolsContainer.SetActive(_editorState.CurrentMode != EditorState.Mode.Game);

        return base.Show();
    }

    public override Tweener Hide()
    {
        // Clears the copied and pasted labels so they are not still showing when the board comes
        // back.
        uiTextCopied.enabled = false;
        uiTextPasted.enabled = false;

        return base.Hide();
    }

    private void BuildUI()
    {
        int count = 0;

        // The outer loop walks rows and the inner loop walks columns, so the count rises along
        // a row first: cell (col 2, row 1) gets index 1*13+2 = 15 on a 13x13 grid.
        for (int row = 0; row < _size.x; row++)
        {
            for (int column = 0; column < _size.y; column++)
            {
                float xPos = column * (_tileSize + _tileGutter) + _boardGutter;
                float yPos = row * (_tileSize + _tileGutter) + _boardGutter;

                GameObject tileObj = Instantiate(tilePrefab);

                RectTransform tileRect = tileObj.GetComponent<RectTransform>();
                PixelEditorTile tile = tileObj.GetComponent<PixelEditorTile>();

                tileObj.transform.SetParent(tileOutput.transform);
                tileObj.transform.localScale = Vector3.one;
                tileObj.transform.localPosition = Vector3.zero;
                tileRect.sizeDelta = new Vector2(_tileSize, _tileSize);
                tileRect.anchoredPosition = new Vector2(xPos, yPos);

                // The tile keeps its flat index so PaintColor can write the matching byte in
                // _blockColors.
                tile.locationIndex = count;
                tiles[count] = tile;

                count++;
            }
        }
    }

    public void UpdateFromCapture(BlockColor[,] blockColors)
    {
        // The 2D capture is flattened to one byte per cell, and the bays are reset to the default
        // palette before the redraw, since UpdateDisplay reads bay colors.
        byte[] flatArray = ArrayUtilities.CreateFlatArrayFromBlockColors(blockColors);

        _colorTools.register.PopulateBays(Frame.DefaultPaletteLookup);
        UpdateDisplay(flatArray);

        if (_editorState.CurrentMode == EditorState.Mode.Art)
        {
            // In Art mode the timeline is refreshed after the redraw so it picks up the new board.
            AnimationTimeline.Instance.UpdateFrames();
        }
    }

    /// <summary>
    /// Loads blocks together with their palette and flashes the border; unlike PreparePaste, it
    /// registers no command.
    /// </summary>
    public void Paste(byte[] blockColors, byte[] palette)
    {
        UpdateDisplayAndPalette(blockColors, palette);
        Flash();
    }

    public void Capture()
    {

    }

    public void Copy()
    {
        // Snapshots the board into _copyBuffer and the current palette into _paletteBuffer, then
        // flashes all four borders as feedback.
        _blockColors.CopyTo(_copyBuffer, 0);
        _editorState.CurrentColorPalette.CopyTo(_paletteBuffer, 0);

        Flash();
    }

    public void PreparePaste()
    {
        // The copied blocks go in as one undo step, as the shifts and flips do.
        ICommand pasteCommand = new UpdatePaintBoardCommand(UpdateDisplay, _blockColors, _copyBuffer);
        pasteCommand.Execute();
        _editorState.RegisterCommand(pasteCommand);
    }

    public void Flash()
    {
        // Only the top line's color is saved, and every line is set back to that color when its
        // fade ends.
        Color cachedColor = boundaryTop.color;

        boundaryTop.color = Color.white;
        boundaryLeft.color = Color.white;
        boundaryRight.color = Color.white;
        boundaryBottom.color = Color.white;

        // Each line fades in over speedMedium, then out over speedMedium, then gets the saved
        // color back.
        boundaryTop.DOFade(1f, UIAnimationManager.speedMedium).OnComplete(() =>
        {
            boundaryTop.DOFade(0f, UIAnimationManager.speedMedium).OnComplete(() =>
            {
                boundaryTop.color = cachedColor;
            });
        });

        boundaryLeft.DOFade(1f, UIAnimationManager.speedMedium).OnComplete(() =>
        {
            boundaryLeft.DOFade(0f, UIAnimationManager.speedMedium).OnComplete(() =>
            {
                boundaryLeft.color = cachedColor;
            });
        });

        boundaryRight.DOFade(1f, UIAnimationManager.speedMedium).OnComplete(() =>
        {
            boundaryRight.DOFade(0f, UIAnimationManager.speedMedium).OnComplete(() =>
            {
                boundaryRight.color = cachedColor;
            });
        });

        boundaryBottom.DOFade(1f, UIAnimationManager.speedMedium).OnComplete(() =>
        {
            boundaryBottom.DOFade(0f, UIAnimationManager.speedMedium).OnComplete(() =>
            {
                boundaryBottom.color = cachedColor;
            });
        });
    }

    /// <summary>
    /// Fades one edge in and out without changing its color; the shifts call it to mark the edge
    /// that blocked a move.
    /// </summary>
    public void FlashBoundary(Direction direction)
    {
        UILineRenderer line = null;

        switch (direction)
        {
            case Direction.Up:
                line = boundaryTop;
                break;
            case Direction.Right:
                line = boundaryRight;
                break;
            case Direction.Down:
                line = boundaryBottom;
                break;
            case Direction.Left:
                line = boundaryLeft;
                break;
        }

        line.DOFade(1f, UIAnimationManager.speedMedium).OnComplete(() =>
        {
            line.DOFade(0f, UIAnimationManager.speedMedium);
        });
    }

    // Shifters

    public void ShiftBlocksRight()
    {
        const byte columnIndex = 12; // the rightmost column

        // A shift that would push a non-blank cell off the board is refused: the edge column is
        // checked first, and a hit plays a pop, flashes that edge and leaves the board unchanged.
        for (int i = 0; i < 13; i++)
        {
            byte index = (byte)ArrayUtilities.GetOneDimensionalIndex(columnIndex, i);
            if (_blockColors[index] != 0)
            {
                SoundManager.PlayOneShot(SingletonComponent<SoundManager>.Instance.popB);
                FlashBoundary(Direction.Right);
                return;
            }
        }

        // Play the "whoosh" sound for successful shifts
        SoundManager.PlayOneShot(SingletonComponent<SoundManager>.Instance.sweepA);

        BlockColor[,] blockColorArray = ArrayUtilities.CreateBlockColorArrayFromBytes(_blockColors, 13, 13);
        BlockColor[,] buffer = new BlockColor[13, 13];

        for (int y = 0; y < 13; y++)
        {
            for (int x = 0; x < 13; x++)
            {
                if (x == 0)
                {
                    buffer[x, y] = BlockColor.Blank;
                }
                else
                {
                    // Each cell takes the value of its left neighbour, so a block at x = 3 lands
                    // at x = 4 and column 0 fills with blanks.
                    buffer[x, y] = blockColorArray[x - 1, y];
                }
            }
        }

        PostShift(buffer);
    }

    public void ShiftBlocksLeft()
    {
        const byte columnIndex = 0;

        for (int i = 0; i < 13; i++)
        {
            byte index = (byte)ArrayUtilities.GetOneDimensionalIndex(columnIndex, i);
            if (_blockColors[index] != 0)
            {
                SoundManager.PlayOneShot(SingletonComponent<SoundManager>.Instance.popB);
                FlashBoundary(Direction.Left);
                return;
            }
        }

        // Play the "whoosh" sound for successful shifts
        SoundManager.PlayOneShot(SingletonComponent<SoundManager>.Instance.sweepA);

        BlockColor[,] blockColorArray = ArrayUtilities.CreateBlockColorArrayFromBytes(_blockColors, 13, 13);
        BlockColor[,] buffer = new BlockColor[13, 13];

        for (int y = 0; y < 13; y++)
        {
            for (int x = 0; x < 13; x++)
            {
                if (x == 12)
                {
                    buffer[x, y] = BlockColor.Blank;
                }
                else
                {
                    // Each cell takes the value of its right neighbour, so a block at x = 4 lands
                    // at x = 3 and column 12 fills with blanks.
                    buffer[x, y] = blockColorArray[x + 1, y];
                }
            }
        }

        PostShift(buffer);
    }

    public void ShiftBlocksUp()
    {
        const byte rowIndex = 12; // the top row

        for (int i = 0; i < 13; i++)
        {
            byte index = (byte)ArrayUtilities.GetOneDimensionalIndex(i, rowIndex);
            if (_blockColors[index] != 0)
            {
                SoundManager.PlayOneShot(SingletonComponent<SoundManager>.Instance.popB);
                FlashBoundary(Direction.Up);
                return;
            }
        }

        // Play the "whoosh" sound for successful shifts
        SoundManager.PlayOneShot(SingletonComponent<SoundManager>.Instance.sweepA);

        BlockColor[,] blockColorArray = ArrayUtilities.CreateBlockColorArrayFromBytes(_blockColors, 13, 13);
        BlockColor[,] buffer = new BlockColor[13, 13];

        for (int y = 0; y < 13; y++)
        {
            for (int x = 0; x < 13; x++)
            {
                if (y == 0)
                {
                    buffer[x, y] = BlockColor.Blank;
                }
                else
                {
                    // Row y takes row y - 1, so moving up raises y: a block at y = 5 lands at y =
                    // 6, and row 0 is blanked.
                    buffer[x, y] = blockColorArray[x, y - 1];
                }
            }
        }

        PostShift(buffer);
    }

    public void ShiftBlocksDown()
    {
        const byte rowIndex = 0; // the bottom row

        for (int i = 0; i < 13; i++)
        {
            byte index = (byte)ArrayUtilities.GetOneDimensionalIndex(i, rowIndex);
            if (_blockColors[index] != 0)
            {
                SoundManager.PlayOneShot(SingletonComponent<SoundManager>.Instance.popB);
                FlashBoundary(Direction.Down);
                return;
            }
        }

        // Play the "whoosh" sound for successful shifts
        SoundManager.PlayOneShot(SingletonComponent<SoundManager>.Instance.sweepA);

        BlockColor[,] blockColorArray = ArrayUtilities.CreateBlockColorArrayFromBytes(_blockColors, 13, 13);
        BlockColor[,] buffer = new BlockColor[13, 13];

        for (int y = 0; y < 13; y++)
        {
            for (int x = 0; x < 13; x++)
            {
                if (y == 12)
                {
                    buffer[x, y] = BlockColor.Blank;
                }
                else
                {
                    // Row y takes row y + 1, so a block at y = 5 lands at y = 4, and row 12 is
                    // blanked.
                    buffer[x, y] = blockColorArray[x, y + 1];
                }
            }
        }

        PostShift(buffer);
    }

    /// <summary>
    /// Flattens the shifted grid into a fresh _buffer and records the change as one command from
    /// the current board to the new one.
    /// </summary>
    private void PostShift(BlockColor[,] buffer)
    {
        _buffer = ArrayUtilities.CreateFlatArrayFromBlockColors(buffer);

        ICommand shiftCommand = new UpdatePaintBoardCommand(UpdateDisplay, _blockColors, _buffer);
        shiftCommand.Execute();

        _editorState.RegisterCommand(shiftCommand);
    }

    public void FlipBoardVertically()
    {
        SingletonComponent<SoundManager>.Instance.PlaySound(SingletonComponent<SoundManager>.Instance.flip);

        // The flip works on a copy, so _blockColors still holds the old board when the command is
        // built from both arrays.
        _blockColors.CopyTo(_buffer, 0);

        ArrayUtilities.FlipBlocksVertical(_buffer);

        ICommand flipCommand = new UpdatePaintBoardCommand(UpdateDisplay, _blockColors, _buffer);
        flipCommand.Execute();
        _editorState.RegisterCommand(flipCommand);
    }

    public void FlipBoardHorizontally()
    {
        SingletonComponent<SoundManager>.Instance.PlaySound(SingletonComponent<SoundManager>.Instance.flip);

        _blockColors.CopyTo(_buffer, 0);

        ArrayUtilities.FlipBlocksHorizontal(_buffer);

        ICommand flipCommand = new UpdatePaintBoardCommand(UpdateDisplay, _blockColors, _buffer);
        flipCommand.Execute();
        _editorState.RegisterCommand(flipCommand);
    }

    // Board UI

    public void UpdateDisplayAndPalette(byte[] blockColors, byte[] palette)
    {
        // The bays are filled and the active bay is set again before the redraw, because
        // UpdateDisplay takes tile colors from the bays.
        _colorTools.register.PopulateBays(palette);
        _colorTools.register.SetActiveBay(_colorTools.register.activeBay);
        UpdateDisplay(blockColors);
    }

    /// <summary>
    /// Recolors only the tiles whose byte equals blockColor, using palette entry paletteIndex; the
    /// bytes in _blockColors stay the same and nothing is saved.
    /// </summary>
    public void UpdatePalette(byte blockColor, byte paletteIndex)
    {
        foreach (PixelEditorTile tile in tiles)
        {
            BlockColor tileColor = tile.currentColor;

            if ((byte)tileColor != blockColor)
            {
                continue;
            }

            tile.ChangeColor(ColorUtilities.AllPaletteColors[paletteIndex]);
        }
    }

    public void UpdateDisplay(byte[] blockColors)
    {
        // The board now refers to the passed array itself, so later painting writes into that same
        // array.
        _blockColors = blockColors;

        // 169 is 13 * 13, the grid size the shifts and pointer handlers also use.
        int tileCount = 169;

        for (int i = 0; i < tileCount; i++)
        {
            PixelEditorTile tile = tiles[i];

            tile.currentColor = (BlockColor)_blockColors[i];
            // First pass: every tile records its byte and takes the fixed color for it.
            tile.ChangeColor(ColorUtilities.GetUnityColorFromBlockColor((BlockColor)_blockColors[i]));
        }

        // Second pass: bytes 1 to 8 are bay indices, so a tile holding 3 is repainted with the
        // palette color of bay 3.
        for (int colorBayIndex = 1; colorBayIndex < 9; colorBayIndex++)
        {      
            Color32 paletteColor = ColorUtilities.AllPaletteColors[_colorTools.GetOffsetColorIndexFromBay(colorBayIndex)];

            foreach (PixelEditorTile tile in tiles)
            {
                BlockColor tileColor = tile.currentColor;

                if ((byte)tileColor != colorBayIndex)
                {
                    continue;
                }

                tile.ChangeColor(paletteColor);
            }
        }

        // Every redraw saves the project before listeners hear of the new board.
        _editorState.SaveCurrentProject();
        OnFrameTransform?.Invoke(_blockColors);
    }

    public void PaintColor(PixelEditorTile tile)
    {
        // The current tool is a byte: 0 erases, and any other value is a bay index.
        BlockColor colorTool = (BlockColor)_editorState.CurrentBlockColorTool;

        // Skipping a tile that already has this color keeps a drag over same-colored cells from
        // replaying the sound or raising OnDrawAtLocation.
        if (tile.currentColor == colorTool)
        {
            return;
        }
            
        tile.currentColor = colorTool;

        if ((byte)colorTool != 0)
        {
            SoundManager.PlaySoundClip(SoundClip.drawOnBoard);
            tile.ChangeColor(ColorUtilities.AllPaletteColors[_colorTools.GetOffsetColorIndexFromBay((byte)colorTool)]);
        }
        else
        {
            SoundManager.PlayEventSound(SoundEvent.Erase);
            tile.ChangeColor(ColorUtilities.blockRGB[BlockColor.Blank]);
        }

        // The change goes straight into _blockColors with no save here; HandlePointerUp turns the
        // whole stroke into one command.
        _blockColors[tile.locationIndex] = (byte)tile.currentColor;

        // The flat index fits a byte, since a 13x13 board has indices 0 to 168.
        OnDrawAtLocation?.Invoke((byte)tile.locationIndex, (byte)tile.currentColor);
    }

    // Pointer Events

    void HandleAdjustmentToolAction(AdjustmentTool tool)
    {
        _toolActions[tool.type].Invoke();
    }

    private void HandlePointerDown(int x, int y)
    {
        // Snapshot of the board before the stroke; HandlePointerUp pairs it with the painted
        // board.
        _blockColors.CopyTo(_buffer, 0);
        // The pressed cell is painted now: a tap's click comes after pointer-up, which records the step.
        HandlePointerClick(x, y);
    }

    private void HandlePointerUp(int x, int y)
    {
        // Built from the snapshot and the painted board and run at once, so the display is redrawn
        // and saved when the pointer lifts.
        ICommand undoAction = new UpdatePaintBoardCommand(UpdateDisplay, _buffer, _blockColors);
        undoAction.Execute();

        _editorState.RegisterCommand(undoAction);
    }

    private void HandlePointerClick(int x, int y)
    {
        // Converts the receiver's cell coordinates to a flat index on a grid 13 cells wide.
        int flatIndex = new GridLocation(x, y).ToFlatIndex(13);
        PaintColor(tiles[flatIndex]);
    }

    private void HandleDrag(int x, int y)
    {
        // Dragging paints each cell the pointer passes over the same way a click does; repeat
        // passes over one cell stop at PaintColor's same-color check.
        int flatIndex = new GridLocation(x, y).ToFlatIndex(13);
        PaintColor(tiles[flatIndex]);
    }
}
