/*
 * Connects the game editor's tool buttons and pointer edits to the current game's block map, the
 * tile loader and the shared editor state's undo history. UI events from UIGameEditorTools reach
 * handlers that are subscribed in OnEnable, and the mode toggles only take effect while the editor
 * is in Game mode. Each paint, erase or decoration call first records the touched coordinate's
 * earlier block or asset in a buffer. The pointer-up methods then pair those buffers with the
 * current values in a command, register it with the editor state and save. Copy, paste and move
 * work on the snapped viewport square of ViewSpanClose cells, keyed by local offsets from its
 * bottom-left cell.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Tweening;
using PelvaNix.Utilities.UI;
using DG.Tweening;

namespace PelvaNix.Bloxels.EditorTools
{
	public class GameEditorTools : MonoBehaviour
    {
        // Context
        private EditorState _editorState;

        [SerializeField] private GameEditor _gameEditor;
        [SerializeField] private ColorToolsController _colorTools;
        [SerializeField] private GameEditorNavigationController _navController;
        [SerializeField] private GameEditorTileLoader _tileLoader;
        [SerializeField] private GameConfigToolController _configController;

        [SerializeField] private UIGameEditorTools _uiController;
        [SerializeField] private RectTransform _viewportRect;

        [Space(1)]
        [Header("Move")]
        [SerializeField] private GameObject _blockMovePrefab;
        private UIBlockMove _currentBlockMover;

        [Space(1)]
        [Header("Copy and Paste")]
        private Dictionary<IntPoint2D, Block> _copyBlocksBuffer = new Dictionary<IntPoint2D, Block>(13 * 13);
        /// <summary>
        /// Refilled by PreparePaste with the viewport's current blocks just before a paste, and
        /// handed to the paste command alongside the copied blocks.
        /// </summary>
        private Dictionary<IntPoint2D, Block> _currentViewportBlocks = new Dictionary<IntPoint2D, Block>(13 * 13);

        [Space(1)]
        [Header("Undo")]
        private Dictionary<IntPoint2D, Block> _blockBuffer = new Dictionary<IntPoint2D, Block>(13 * 13);
        /// <summary>
        /// Values after the stroke, built at pointer up with exactly the keys of _blockBuffer.
        /// </summary>
        private Dictionary<IntPoint2D, Block> _newBlocksOnPointerUp = new Dictionary<IntPoint2D, Block>(13 * 13);

        /// <summary>
        /// Asset each coordinate held before the current stroke; coordinates without a block are
        /// not recorded.
        /// </summary>
        private Dictionary<IntPoint2D, Asset> _assetBuffer = new Dictionary<IntPoint2D, Asset>(13 * 13);
        private Dictionary<IntPoint2D, Asset> _newAssetsOnPointerUp = new Dictionary<IntPoint2D, Asset>(13 * 13);

        [Space(1)]
        [Header("Punch Scale")]
        private Transform _dummyTweenTransform;
        /// <summary>
        /// Created in InitForGame and dropped when the editor leaves Game mode;
        /// HandleRegisterSelect refills the list passed to its constructor before each Replay, so
        /// that same list instance has to be kept.
        /// </summary>
        private PunchScaleMultiple punch;
        private List<Transform> _tweenTransforms = new List<Transform>(8 * 8);
        private Dictionary<IntPoint2D, EditorBlockTile> _blocksForTweening = new Dictionary<IntPoint2D, EditorBlockTile>(8 * 8);

        private Initializer _editorInitializer;
        /// <summary>
        /// Ties this component's register-tap and editor-selection handlers to the editor state,
        /// and builds the punch tween when a game is initialised.
        /// </summary>
        private sealed class Initializer : EditorStateInitializer<GameEditorTools>
        {
            public Initializer(GameEditorTools container) : base(container)
            {
            }

            public override void Subscribe()
            {
                editorState.OnRegisterTapped += container.HandleRegisterSelect;
                editorState.OnEditorSelected += container.TryCleanUpPunchTween;
            }

            public override void Unsubscribe()
            {
                editorState.OnRegisterTapped -= container.HandleRegisterSelect;
                editorState.OnEditorSelected -= container.TryCleanUpPunchTween;
            }

            public override void InitForGame(Game game)
            {
                // Create small, dummy trnasform for tweening block background conforming
                container.CreatePunchTween();
            }
        }

        #region  init
        private void Awake()
        {
            _editorState = EditorState.Instance;
            // The initializer is created here because OnEnable uses it, and Unity calls Awake
            // before OnEnable.
            _editorInitializer = new Initializer(this);
        }

        private void OnEnable()
        {
            // Runs the initializer against the current editor state before subscribing to its
            // events.
            _editorInitializer.InitFromEditorState(_editorState);
            _editorInitializer.Subscribe();

            _uiController.OnSingleUseAction += HandleActionButton;

            _uiController.OnXRayPressed += PressXRay;
            _uiController.On8BitRelease += Release8Bit;

            _uiController.OnEraserPressed += ToggleEraser;
            _uiController.OnMovePressed += ToggleMove;
            _uiController.OnConfigPressed += ToggleConfig;
        }

        private void OnDisable()
        {
            // Removes the editor-state handlers and each UI handler that OnEnable added.
            _editorInitializer.Unsubscribe();

            _uiController.OnSingleUseAction -= HandleActionButton;

            _uiController.OnXRayPressed -= PressXRay;
            _uiController.On8BitRelease -= Release8Bit;

            _uiController.OnEraserPressed -= ToggleEraser;
            _uiController.OnMovePressed -= ToggleMove;
            _uiController.OnConfigPressed -= ToggleConfig;
        }
        #endregion

        #region Tweening
        private void CreatePunchTween()
        {
            // The dummy starts at 1/13 (about 0.0769) on each axis, and the punch vector of .077
            // is about the same size.
            _dummyTweenTransform = new GameObject().transform;
            _dummyTweenTransform.localScale = new Vector3(1f / 13f, 1f / 13f, 1f / 13f);
            punch = new PunchScaleMultiple(_dummyTweenTransform, new Vector3(.077f, .077f, .077f), _tweenTransforms);
        }

        private void TryCleanUpPunchTween()
        {
            // Keeps the tween while the editor stays in Game mode; the null check stops a second
            // destroy when another editor is selected again.
            if (_editorState.CurrentMode != EditorState.Mode.Game && _dummyTweenTransform != null)
            {
                Destroy(_dummyTweenTransform.gameObject);
                _dummyTweenTransform = null;
                punch = null;
            }
        }

        private void HandleRegisterSelect(byte option)
        {
            // With no loaded tiles there is nothing to highlight.
            if (_tileLoader.Tiles.Count == 0)
            {
                return;
            }

            _tweenTransforms.Clear(); // clear previous selection
            // Each entry is the first tile loaded at a viewport coordinate, and only tiles whose
            // blockColor equals the tapped option are collected.
            SetLocalViewportBlockData(_blocksForTweening);
            foreach (var kvp in _blocksForTweening)
            {
                var blockTile = kvp.Value;
                if (blockTile.blockColor == option)
                {
                    _tweenTransforms.Add(blockTile.Transform);
                }
            }

            if (_tweenTransforms.Count == 0)
            {
                return; // insufficient context to play a tween
            }

            // Replays the punch over 0.3 seconds on whatever transforms were just collected.
            punch.Replay(.3f);
        }

        /// <summary>
        /// Handles only the one-shot actions; the eraser, move and config tools arrive through
        /// their own events, and any other type is ignored here.
        /// </summary>
        private void HandleActionButton(AdjustmentTool tool)
        {
            switch (tool.type)
            {
                case AdjustmentTool.Type.Copy:
                    Copy();
                    break;
                case AdjustmentTool.Type.Paste:
                    PreparePaste();
                    break;
                case AdjustmentTool.Type.Undo:
                    _editorState.Undo();
                    break;
                case AdjustmentTool.Type.Redo:
                    _editorState.Redo();
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region User Input
        public void ToggleMove()
        {
            // Outside Game mode nothing happens, and in Move mode the call leaves the mode
            // unchanged instead of switching it off.
            if (_editorState.CurrentMode != EditorState.Mode.Game)
            {
                return;
            }

            if (_editorState.CurrentToolMode != EditorState.ToolMode.Move)
            {
                _editorState.SetToolMode(EditorState.ToolMode.Move);
            }
        }

        public void ToggleConfig()
        {
            if (_editorState.CurrentMode != EditorState.Mode.Game)
            {
                return;
            }

            if (_editorState.CurrentToolMode != EditorState.ToolMode.Config)
            {
                _editorState.SetToolMode(EditorState.ToolMode.Config);
            }
        }

        public void ToggleEraser()
        {
            if (_editorState.CurrentMode != EditorState.Mode.Game)
            {
                return;
            }

            if (_editorState.CurrentToolMode != EditorState.ToolMode.Eraser)
            {
                // Colour 0 is set first because SetBlockAtLocation(IntPoint2D) treats colour 0 as
                // removing the block.
                _editorState.SetToolColor(0);
                _editorState.SetToolMode(EditorState.ToolMode.Eraser);
            }
        }

        public void PressXRay()
        {
            _gameEditor.ShowMap();
        }

        public void Release8Bit()
        {
            _gameEditor.HideMap();
        }

        public void Copy()
        {
            // Overwrites the previous copy with the blocks in the current viewport.
            SetLocalViewportBlocks(_copyBlocksBuffer);
        }

        public void PreparePaste()
        {
            // The paste target is the bottom-left of the snapped view square at the moment of
            // pasting, not where the copy was taken.
            IntPoint2D bottomLeftCoordinate = _navController.CurrentViewCenterCoordinate.SnapToGridBottomLeft(_navController.ViewSpanClose);
            // Captures what the viewport holds now, before the command runs, so it can be given
            // the blocks the paste replaces.
            SetLocalViewportBlocks(_currentViewportBlocks);

            ICommand paste = new PasteBlocksCommand(Paste, _currentViewportBlocks, _copyBlocksBuffer, bottomLeftCoordinate);
            paste.Execute();
            _editorState.RegisterCommand(paste);
        }

        /// <summary>
        /// Clears the whole ViewSpanClose square and then places each block at its local key plus
        /// the bottom-left coordinate; with bottom-left (26,13), key (2,3) lands on (28,16). Cells
        /// missing from the blocks are left empty, tiles are only refreshed where the game reports
        /// a change, and one Save follows the whole batch.
        /// </summary>
        public void Paste(Dictionary<IntPoint2D, Block> blocks, IntPoint2D bottomLeftCoordinate)
        {
            // Clear all tiles in the viewport
            for (int x = bottomLeftCoordinate.x; x < bottomLeftCoordinate.x + _navController.ViewSpanClose; x++)
            {
                for (int y = bottomLeftCoordinate.y; y < bottomLeftCoordinate.y + _navController.ViewSpanClose; y++)
                {
                    IntPoint2D coordinate = new IntPoint2D(x, y);
                    // Tiles are only updated where a block was actually removed.
                    if (_editorState.CurrentGame.RemoveBlockAtLocation(coordinate))
                    {
                        _tileLoader.UpdateTileDataAtLocation(coordinate, null);
                    }
                }
            }

            // Paste copied tiles on to gamefield (add offset from the bottom left coordinate)
            foreach (KeyValuePair<IntPoint2D, Block> pair in blocks)
            {
                var targetCoordinate = pair.Key + bottomLeftCoordinate;
                var block = pair.Value;
                if (_editorState.CurrentGame.SetBlockAtLocation(targetCoordinate, block))
                {
                    _tileLoader.UpdateTileDataAtLocation(targetCoordinate, block);
                }
            }

            _gameEditor.Save();
        }

        /// <summary>
        /// Only the first touch of a coordinate in a stroke is kept, so repeated painting over one
        /// cell still records its pre-stroke block; when the cell is empty TryGetValue leaves null,
        /// which is stored as the earlier value.
        /// </summary>
        public void AddCoordinateToBlockBuffer(IntPoint2D coordinate)
        {
            if (_blockBuffer.ContainsKey(coordinate))
            {
                return;
            }

            Block block = null;
            _editorState.CurrentGame.Blocks.TryGetValue(coordinate, out block);
            _blockBuffer.Add(coordinate, block);
        }

        /// <summary>
        /// A coordinate without a block is not stored, so a later call in the same stroke checks it
        /// again.
        /// </summary>
        public void AddCoordinateToDecoBuffer(IntPoint2D coordinate)
        {
            if (_assetBuffer.ContainsKey(coordinate))
            {
                return;
            }

            Block block = null;
            if (_editorState.CurrentGame.Blocks.TryGetValue(coordinate, out block))
            {
                _assetBuffer[coordinate] = block.Asset;
            }
        }

        /// <summary>
        /// Reads the game's present block, or null, for every buffered coordinate to form the
        /// after-state. The command is registered but not executed, because the edits were already
        /// applied while the stroke ran, and the before-buffer is cleared for the next stroke.
        /// </summary>
        public void SetPointerUpBlockBuffer(int x, int y)
        {
            _newBlocksOnPointerUp.Clear();
            Dictionary<IntPoint2D, Block> existingBlocks = _editorState.CurrentGame.Blocks;
            foreach (KeyValuePair<IntPoint2D, Block> block in _blockBuffer)
            {
                var location = block.Key;
                Block newBlock = null;
                existingBlocks.TryGetValue(location, out newBlock);
                _newBlocksOnPointerUp.Add(location, newBlock);
            }

            ICommand setBlocks = new SetBlocksCommand(SetBlocksAtLocations, _blockBuffer, _newBlocksOnPointerUp);
            _blockBuffer.Clear();
            _editorState.RegisterCommand(setBlocks);
            _gameEditor.Save();
        }

        /// <summary>
        /// A coordinate whose block is gone at pointer up gets no after-value; the command is
        /// registered without executing, since the assets were already set during the stroke.
        /// </summary>
        public void SetPointerUpDecoBuffer(int x, int y)
        {
            foreach (KeyValuePair<IntPoint2D, Asset> asset in _assetBuffer)
            {
                var location = asset.Key;
                Block block = null;
                if (_editorState.CurrentGame.Blocks.TryGetValue(location, out block))
                {
                    _newAssetsOnPointerUp[location] = block.Asset;
                }
            }

            ICommand setAssets = new SetAssetsCommand(SetAssetsAtLocations, _assetBuffer, _newAssetsOnPointerUp);
            _editorState.RegisterCommand(setAssets);
            _assetBuffer.Clear();
            _newAssetsOnPointerUp.Clear();
            _gameEditor.Save();
        }

        /// <summary>
        /// A null value removes the block and any other value replaces it, so a single map can
        /// carry both restores and clears; SetBlocksCommand receives this method as its callback,
        /// and one Save follows the batch.
        /// </summary>
        public void SetBlocksAtLocations(Dictionary<IntPoint2D, Block> blocks)
        {
            foreach (KeyValuePair<IntPoint2D, Block> pair in blocks)
            {
                var coordinate = pair.Key;
                var block = pair.Value;

                if (block == null)
                {
                    if (_editorState.CurrentGame.RemoveBlockAtLocation(coordinate))
                    {
                        _tileLoader.UpdateTileDataAtLocation(coordinate, block);
                    }
                }
                else if (_editorState.CurrentGame.SetBlockAtLocation(coordinate, block))
                {
                    _tileLoader.UpdateTileDataAtLocation(coordinate, block);
                }
            }

            _gameEditor.Save();
        }

        /// <summary>
        /// Paints with the current colour tool, recording the cell's earlier block first; colour 0
        /// removes instead. The new block takes its decoration from DefaultAssets and its config
        /// options from _configController, both indexed by the colour. Only colour 7 also receives
        /// the game's character asset data, and every other colour passes null.
        /// </summary>
        public void SetBlockAtLocation(IntPoint2D coordinate)
        {
            AddCoordinateToBlockBuffer(coordinate);
            var color = _editorState.CurrentBlockColorTool;

            if (color == 0)
            {
                if (_editorState.CurrentGame.RemoveBlockAtLocation(coordinate))
                {
                    _tileLoader.UpdateTileDataAtLocation(coordinate, null);
                }
                return;
            }

            Block block = new Block(color, DefaultAssets.Instance.Decorations[(int)color]);
            block.configData = ConfigData.Create(color, _configController.configOptions[(int)_editorState.CurrentBlockColorTool], color == 7 ? _editorState.CurrentGame.AssetData.character : null);

            if (_editorState.CurrentGame.SetBlockAtLocation(coordinate, block))
            {
                _tileLoader.UpdateTileDataAtLocation(coordinate, block);
            }
        }

        /// <summary>
        /// Places a given block or, for null, removes the cell's block, recording the earlier block
        /// first; the tile receives the same value only when the game reports a change.
        /// </summary>
        public void SetBlockAtLocation(IntPoint2D coordinate, Block block)
        {
            AddCoordinateToBlockBuffer(coordinate);
            bool didSet = false;
            if (block == null)
            {
                didSet = _editorState.CurrentGame.RemoveBlockAtLocation(coordinate);
            }
            else
            {
                didSet = _editorState.CurrentGame.SetBlockAtLocation(coordinate, block);
            }

            if (didSet)
            {
                _tileLoader.UpdateTileDataAtLocation(coordinate, block);
            }
        }

        /// <summary>
        /// Applies each coordinate's asset, and where the game reports a change it unloads every
        /// tile at that spot rather than updating tile data; one Save follows the batch.
        /// </summary>
        public void SetAssetsAtLocations(Dictionary<IntPoint2D, Asset> assets)
        {
            foreach (KeyValuePair<IntPoint2D, Asset> setEvent in assets)
            {
                var coordinate = setEvent.Key;
                var asset = setEvent.Value;

                if (_editorState.CurrentGame.SetAssetAtLocation(coordinate, asset))
                {
                    _tileLoader.TryUnloadAllTilesAtLocation(coordinate, false);
                }
            }
            _gameEditor.Save();
        }

        /// <summary>
        /// Uses the asset currently chosen in the editor state.
        /// </summary>
        public void SetAssetAtLocation(IntPoint2D coordinate)
        {
            SetAssetAtLocation(coordinate, _editorState.CurrentAssetTool);
        }

        public void SetAssetAtLocation(IntPoint2D coordinate, Asset asset)
        {
            // Records the earlier asset before changing it, so SetPointerUpDecoBuffer can pair it
            // with the new one.
            AddCoordinateToDecoBuffer(coordinate);

            if (_editorState.CurrentGame.SetAssetAtLocation(coordinate, asset))
            {
                _tileLoader.TryUnloadAllTilesAtLocation(coordinate, false);
            }
        }

        public void RemoveBlockAtLocation(IntPoint2D coordinate)
        {
            // Records the earlier block so the removal becomes part of the stroke's undo command.
            AddCoordinateToBlockBuffer(coordinate);

            if (_editorState.CurrentGame.RemoveBlockAtLocation(coordinate))
            {
                _tileLoader.UpdateTileDataAtLocation(coordinate, null);
            }
        }

        /// <summary>
        /// Clears the map and fills it with the blocks inside the snapped view square, keyed by
        /// offset from the bottom-left; with bottom-left (26,13), the block at (27,15) is stored
        /// under (1,2). Empty cells are left out.
        /// </summary>
        private void SetLocalViewportBlocks(Dictionary<IntPoint2D, Block> blocks)
        {
            blocks.Clear();

            IntPoint2D bottomLeftCoordinate = _navController.CurrentViewCenterCoordinate.SnapToGridBottomLeft(_navController.ViewSpanClose);
            for (int x = bottomLeftCoordinate.x, xLocal = 0; x < bottomLeftCoordinate.x + _navController.ViewSpanClose; x++, xLocal++)
            {
                for (int y = bottomLeftCoordinate.y, yLocal = 0; y < bottomLeftCoordinate.y + _navController.ViewSpanClose; y++, yLocal++)
                {
                    IntPoint2D coordinate = new IntPoint2D(x, y);
                    Block block;

                    if (_editorState.CurrentGame.Blocks.TryGetValue(coordinate, out block))
                    {
                        blocks.Add(new IntPoint2D(xLocal, yLocal), block);
                    }
                }
            }
        }

        /// <summary>
        /// Same square walk as SetLocalViewportBlocks but reads the tile loader, keeping only the
        /// first tile in each coordinate's list.
        /// </summary>
        private void SetLocalViewportBlockData(Dictionary<IntPoint2D, EditorBlockTile> blocks)
        {
            blocks.Clear();

            IntPoint2D bottomLeftCoordinate = _navController.CurrentViewCenterCoordinate.SnapToGridBottomLeft(_navController.ViewSpanClose);
            for (int x = bottomLeftCoordinate.x, xLocal = 0; x < bottomLeftCoordinate.x + _navController.ViewSpanClose; x++, xLocal++)
            {
                for (int y = bottomLeftCoordinate.y, yLocal = 0; y < bottomLeftCoordinate.y + _navController.ViewSpanClose; y++, yLocal++)
                {
                    IntPoint2D coordinate = new IntPoint2D(x, y);
                    List<EditorBlockTile> tile;

                    if (_tileLoader.Tiles.TryGetValue(coordinate, out tile))
                    {
                        blocks.Add(new IntPoint2D(xLocal, yLocal), tile[0]);
                    }
                }
            }
        }
        #endregion

        #region Move Block
        /// <summary>
        /// Does nothing when the cell is empty. Otherwise it places a mover as the viewport's last
        /// child so it draws over the grid, sizes it to one 13th of the viewport per axis, and
        /// gives it a clone of the block and its origin. The block is then removed from the game
        /// and its tile so the origin shows empty while dragging; no Save or command is made here.
        /// </summary>
        public void CloneBlockAtLocation(IntPoint2D coordinate)
        {
            Block block;
            if (_editorState.CurrentGame.Blocks.TryGetValue(coordinate, out block))
            {
                GameObject moverPrefab = Instantiate(_blockMovePrefab, _viewportRect);
                moverPrefab.transform.SetAsLastSibling();
                var mousePosLocal = ConvertGameToLocalCoordinate(coordinate);

                _currentBlockMover = moverPrefab.GetComponent<UIBlockMove>();
                _currentBlockMover.Initialize
                (
                    block.Clone(),
                    mousePosLocal,
                    new Vector2(_viewportRect.rect.width / 13, _viewportRect.rect.height / 13),
                    coordinate
                );

                _editorState.CurrentGame.RemoveBlockAtLocation(coordinate);
                _tileLoader.UpdateTileDataAtLocation(coordinate, null);
            }
        }

        /// <summary>
        /// Ignored when no drag is in progress; otherwise moves the mover to the game coordinate
        /// converted to local cells.
        /// </summary>
        public void TryMoverAtLocation(IntPoint2D coordinate)
        {
            if (_currentBlockMover == null)
            {
                return;
            }

            var targetLocation = ConvertGameToLocalCoordinate(coordinate);
            _currentBlockMover.Move(targetLocation);
        }

        /// <summary>
        /// Dropping on the origin or on an occupied cell animates the mover back and puts the block
        /// back at its origin when the tween completes. The origin check is needed because
        /// CloneBlockAtLocation already removed that block, so ContainsKey alone would allow
        /// dropping there.
        /// </summary>
        public void TryDropMover(IntPoint2D destination)
        {
            if (_currentBlockMover == null)
            {
                return;
            }

            Block pickupBlock = _currentBlockMover.Block;
            IntPoint2D origin = _currentBlockMover.Origin;

            if (destination == origin || _editorState.CurrentGame.Blocks.ContainsKey(destination))
            {
                _currentBlockMover.BackToOriginalPositon().OnStart(() =>
                {
                    // Lock input
                    InputBlockingManager.Instance.RegisterBlock(this);
                })
                .OnComplete(() =>
                {
                    // Reset
                    _editorState.CurrentGame.SetBlockAtLocation(origin, pickupBlock);
                    _tileLoader.UpdateTileDataAtLocation(origin, pickupBlock);
                    Destroy(_currentBlockMover.gameObject);
                    _currentBlockMover = null;

                    // Unlock input
                    InputBlockingManager.Instance.UnregisterBlock(this);
                });
            }
            else
            {
                // A valid drop runs the move at once and registers it for undo, then discards the
                // mover.
                ICommand moveBlockCommand = new MoveBlockCommand(MoveBlockDataToLocation, destination, origin, pickupBlock);
                moveBlockCommand.Execute();
                _editorState.RegisterCommand(moveBlockCommand);
                Destroy(_currentBlockMover.gameObject);
                _currentBlockMover = null;
            }
        }

        /// <summary>
        /// Sets the destination before clearing the origin; TryDropMover only calls this with a
        /// destination different from the origin, so the removal never erases the block just
        /// placed.
        /// </summary>
        private void MoveBlockDataToLocation(IntPoint2D destination, IntPoint2D origin, Block pickupBlock)
        {
            _editorState.CurrentGame.SetBlockAtLocation(destination, pickupBlock);
            _editorState.CurrentGame.RemoveBlockAtLocation(origin);
            _tileLoader.UpdateTileDataAtLocation(destination, pickupBlock);
            _tileLoader.UpdateTileDataAtLocation(origin, null);
            _gameEditor.Save();
        }

        /// <summary>
        /// Works out to gameCoordinate minus the snapped bottom-left: with center (32,19),
        /// bottom-left (26,13) and game (28,16), delta is (4,3) and the result is (32-26-4,
        /// 19-13-3) = (2,3).
        /// </summary>
        public IntPoint2D ConvertGameToLocalCoordinate(IntPoint2D gameCoordinate)
        {
            var centerCoordinate = _navController.CurrentViewCenterCoordinate;
            var bottomLeft = centerCoordinate.SnapToGridBottomLeft(_navController.ViewSpanClose);
            var deltaX = centerCoordinate.x - gameCoordinate.x;
            var deltaY = centerCoordinate.y - gameCoordinate.y;
            return new IntPoint2D(centerCoordinate.x - bottomLeft.x - deltaX, centerCoordinate.y - bottomLeft.y - deltaY);
        }

        /// <summary>
        /// Returns a unit step along the dominant axis of coordinate minus the view center, with
        /// ties going to y; for a difference of (3,-5) the result is (0,-1). Unity's Mathf.Sign
        /// returns 1 for zero, so the center itself yields (0,1).
        /// </summary>
        public IntPoint2D GetDirectionFromCurrentCenter(IntPoint2D coordinate)
        {
            var centerCoordinate = _navController.CurrentViewCenterCoordinate;
            var direction = coordinate - centerCoordinate;
            var retVal = new IntPoint2D();

            if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
            {
                retVal = new IntPoint2D(Mathf.FloorToInt(Mathf.Sign(direction.x)), 0);
            }
            else
            {
                retVal = new IntPoint2D(0, Mathf.FloorToInt(Mathf.Sign(direction.y)));
            }

            return retVal;
        }
        #endregion
    }
}
