/*
 * Runs the level editor screen: it connects grid input, navigation, tile streaming, the overview
 * map and test play around the shared EditorState singleton. Enabling subscribes to button, zoom,
 * gameplay and editor-state events, and OnDisable removes the same handlers. A tool-mode change
 * clears the grid input listeners and attaches one tool's handlers. Zooming in fades out the map
 * and grid and starts tile streaming. Zooming out refreshes the map texture and fades it back.
 * Test play hides the editor canvas, blocks input during transitions, and moves the player start
 * to the last grounded position on exit.
 */
using DG.Tweening;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Bloxels.Gameplay;
using static PelvaNix.Bloxels.Gameplay.HUD;
using PelvaNix.Bloxels.Library;
using PelvaNix.UI;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Tweening;
using System;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels
{
	public sealed class GameEditor : MonoBehaviour
	{
		/// <summary>
		/// Signature shared by OnTestEnter and OnTestExit. They are raised at the end of
		/// HideForTestGameplay and ShowAfterTestGameplay, once the editor has hidden or restored
		/// its own UI.
		/// </summary>
		public delegate void HandleTest();
		public event HandleTest OnTestEnter;
		public event HandleTest OnTestExit;


		[Space()]
        [Header("Dependencies")]
        [SerializeField]
		GridInputReceiver _inputReceiver;
        
        public GridInputReceiver InputReceiver
        {
            get{
                return _inputReceiver;
            }
        }

		[SerializeField]
		GameEditorNavigationController _navController;

		[SerializeField]
		Image _gridImage; 

		[SerializeField]
		EditorGameplayController _gameplayController;

		[SerializeField]
		GameEditorTileLoader _tileLoader;


		/// <summary>
		/// Backing bytes for the Alpha8 map texture, one byte per pixel. InitMap uploads it once,
		/// and UpdateFullMapForCurrentGame refills it for the current game.
		/// </summary>
		[SerializeField]
		ByteArray _mapPixelBuffer;
		[SerializeField]
		Image _mapDisplay;


		[SerializeField]
		GameSettingsController _settingsController;

		[SerializeField]
		GameConfigToolController _configController;

		[SerializeField]
		GameQuickArtPanel _quickArtPanel;

		[SerializeField]
		GameEditorTools _gameEditorTools;


		[Space()]
        [Header("UI Buttons")]
		[SerializeField]
		Button _uiButtonZoomToggle;

		[SerializeField]
		Button _uiButtonTestToggle;

		[SerializeField]
		Button _uiButtonShiftUp;
		[SerializeField]
		Button _uiButtonShiftRight;
		[SerializeField]
		Button _uiButtonShiftDown;
		[SerializeField]
		Button _uiButtonShiftLeft;

		[SerializeField]
		RectTransform _viewportRect;

		/// <summary>
		/// Hidden while a Move-tool drag is in progress and shown again on pointer up. This only
		/// happens when zoomed in.
		/// </summary>
		[SerializeField]
		UIVisibilityEffect[] _itemsToHideForImmersive;

		/// <summary>
		/// Shown by ZoomIn and hidden when a zoom-out finishes. OnEnable hides them immediately
		/// because the editor starts zoomed out.
		/// </summary>
		[SerializeField]
		UIVisibilityEffect[] _itemsToHideForZoomOut;

		[SerializeField]
		PlayEditSwapButton _swapButton;
        
	    [SerializeField]
	    GameObject _characterLabSettingsPrefab;

		[SerializeField]
		SpriteRenderer _editorBackgroundDisplay;
		[SerializeField]
		BackgroundRenderer _editorBackgroundController;


		[SerializeField]
		GraphicFadeTweenComponent _mapFader;

		[SerializeField]
		GraphicFadeTweenComponent _gridFader;

		[SerializeField]
		CanvasGroupFadeTweenComponent _mapToolsFader;
		[SerializeField]
		CanvasGroupFadeTweenComponent _overlayToolsFader;
		[SerializeField]
		CanvasGroupFadeTweenComponent _ediorCanvasFader;



		/// <summary>
		/// Cached EditorState.Instance from Awake. Every game, tool-mode and save operation here
		/// goes through this reference.
		/// </summary>
		EditorState _editorState;
		/// <summary>
		/// Bridges EditorState events to SetGame and HandleToolModeChange. It is created in Awake
		/// and subscribed or unsubscribed with the component's enable state.
		/// </summary>
		Initializer _editorInitializer;

		private UndoRedo _undoRedo;

		/// <summary>
		/// True between Test and EndTest. ToggleTest reads it to pick which one to call. EndTest
		/// also runs from the gameplay controller's OnQuit, so it is cleared there as well.
		/// </summary>
		bool _testing;

		void Awake()
		{
			// Faders are initialized before anything else, because ResetNavigation in OnEnable
			// writes their target graphics and canvas groups directly.
			_mapFader.Initialize();
			_gridFader.Initialize();
			_mapToolsFader.Initialize();
			_overlayToolsFader.Initialize();
			_ediorCanvasFader.Initialize();

			_editorState = EditorState.Instance;
			_editorInitializer = new Initializer(this);

			// The tile loader's Awake is called explicitly here, so it is set up before this
			// component's OnEnable starts driving it.
			_tileLoader.Awake();

			// The map sprite must exist before OnEnable. ResetNavigation may zoom out, and that
			// reads _mapDisplay.sprite.texture.
			InitMap();
		}

		void OnEnable()
		{
			_editorBackgroundController.FadeSides(0.0f, 0.0f);

			// Tied to the editor canvas fade. The root canvas and its raycaster are switched off
			// only after fading out, and switched on as a fade-in starts so the fade is visible.
			_ediorCanvasFader.OnFadeOutComplete += DisableRootCanvas;
			_ediorCanvasFader.OnFadeInStart += EnableRootCanvas;

			_editorInitializer.InitFromEditorState(_editorState);
			_editorInitializer.Subscribe();

			_gameplayController.OnQuit += EndTest;

			//  BUTTONS
			_uiButtonZoomToggle.onClick.AddListener(ToggleZoom);
			_uiButtonTestToggle.onClick.AddListener(ToggleTest);
			// Each shift button moves the view one step along one axis. These are lambdas, so
			// OnDisable removes them with RemoveAllListeners rather than RemoveListener.
			_uiButtonShiftUp.onClick.AddListener(() => _navController.Shift(new IntPoint2D(0, 1)));
			_uiButtonShiftRight.onClick.AddListener(() => _navController.Shift(new IntPoint2D(1, 0)));
			_uiButtonShiftDown.onClick.AddListener(() => _navController.Shift(new IntPoint2D(0, -1)));
			_uiButtonShiftLeft.onClick.AddListener(() => _navController.Shift(new IntPoint2D(-1, 0)));

			//  EVENTS            
			_navController.OnZoomInStart += HandleZoomInStart;
			_navController.OnZoomInComplete += HandleZoomInComplete;
			_navController.OnZoomOutStart += HandleZoomOutStart;
			_navController.OnZoomOutComplete += HandleZoomOutComplete;
			_navController.OnCoordinateChangeComplete += HandleCenterCoordinateChange;

			_gameplayController.OnTestEnter += HideForTestGameplay;
			_gameplayController.OnTestExitComplete += ShowAfterTestGameplay;
            
            

			_settingsController.OnBackgroundSet += UpdateBackgroundDisplays;

			_editorState.OnRegisterTapped += HandleRegisterBay;


			Rect viewRect = _viewportRect.RectTransformToScreenRect(_inputReceiver.RootCanvas.worldCamera);
			_navController.InitializeCamera(viewRect);
			// A Unity orthographic size is half the camera's vertical world extent. This value
			// makes ViewSpanClose units fill exactly the viewport rect's height. Example: span 13,
			// Screen.height 1000, viewRect.height 500 gives 13·1000/1000 = 13, so the full camera
			// shows 26 units and the half-height viewport shows 13.
			_gameplayController.editorOrthoSize = _navController.ViewSpanClose * Screen.height / (2.0f * viewRect.height); 


			// Starts with block-color input listeners attached, whatever tool mode the editor
			// state holds.
			HandleToolModeChange(EditorState.ToolMode.BlockColor);

		    // Input is blocked from the start of each test transition until its completion event,
		    // in both directions. BlockInputForTestTransition registers this component and
		    // UnblockInputAfterTestTransition unregisters it.
		    _gameplayController.OnTestEnter += BlockInputForTestTransition;
		    _gameplayController.OnTestEnterComplete += UnblockInputAfterTestTransition;

		    _gameplayController.OnTestExit += BlockInputForTestTransition;
            _gameplayController.OnTestExitComplete += UnblockInputAfterTestTransition;
            _gameplayController.OnTestExitComplete += SoundManager.Instance.StopLoopingSound;
            
			// Starts every enable zoomed out, with the map and grid visible and the tool canvases
			// hidden.
			ResetNavigation();

			for(int i = 0; i < _itemsToHideForZoomOut.Length; i++){
				_itemsToHideForZoomOut[i].HideImmediate();
			}
			_swapButton.HideImmediate();

		}

		void OnDisable()
		{
			_ediorCanvasFader.OnFadeOutComplete -= DisableRootCanvas;
			_ediorCanvasFader.OnFadeInStart -= EnableRootCanvas;

			_editorInitializer.Unsubscribe();


			_gameplayController.OnQuit -= EndTest;


			// Drops whichever tool handlers the last Prime call attached, since those are not
			// tracked individually.
			_inputReceiver.ClearGridInputListeners();

			_uiButtonZoomToggle.onClick.RemoveListener(ToggleZoom);
			_uiButtonTestToggle.onClick.RemoveListener(ToggleTest);
			_uiButtonShiftUp.onClick.RemoveAllListeners();
			_uiButtonShiftRight.onClick.RemoveAllListeners();
			_uiButtonShiftDown.onClick.RemoveAllListeners();
			_uiButtonShiftLeft.onClick.RemoveAllListeners();

			_navController.OnZoomInStart -= HandleZoomInStart;
			_navController.OnZoomInComplete -= HandleZoomInComplete;
			_navController.OnZoomOutStart -= HandleZoomOutStart;
			_navController.OnZoomOutComplete -= HandleZoomOutComplete;

			_navController.OnCoordinateChangeComplete -= HandleCenterCoordinateChange;


			_gameplayController.OnTestEnter -= HideForTestGameplay;
			_gameplayController.OnTestExitComplete -= ShowAfterTestGameplay;


			_settingsController.OnBackgroundSet -= UpdateBackgroundDisplays;

			_editorState.OnRegisterTapped -= HandleRegisterBay;

			_configController.HideFlyout();

		    _gameplayController.OnTestEnter -= BlockInputForTestTransition;
		    _gameplayController.OnTestEnterComplete -= UnblockInputAfterTestTransition;

		    _gameplayController.OnTestExit -= BlockInputForTestTransition;
		    _gameplayController.OnTestExitComplete -= UnblockInputAfterTestTransition;
		    
		    _gameplayController.OnTestExitComplete -= SoundManager.Instance.StopLoopingSound;


            // Any exception from disabling the tile loader is logged as a warning instead of
            // propagating out of OnDisable.
            try
			{
				DisableTileLoader();
			}
			catch (Exception e)
			{
				Debug.LogWarning("<color=red><b>TODO: DUCTTAPE: references spread across heirarchy.</b></color> ERROR:\n" + e);
			}
		}

		void UpdateBackgroundDisplays(Background background)
		{
			// The background controller builds its sprite from the background first. The display
			// then copies that sprite, so the order matters.
			_editorBackgroundController.Initialize(background);
			_editorBackgroundDisplay.sprite = _editorBackgroundController.Sprite;
		}

		void HandleQuickArtAdd(QuickArtView view)
		{
			Save();
		}

		/// <summary>
		/// Any register tap switches to the block-color tool; the tapped color value is not used
		/// here.
		/// </summary>
		void HandleRegisterBay(byte color)
		{
			_editorState.SetToolMode(EditorState.ToolMode.BlockColor);
		}

		/// <summary>
		/// Modes other than these five leave the current grid listeners untouched.
		/// </summary>
		void HandleToolModeChange(EditorState.ToolMode mode)
		{
			if (mode == EditorState.ToolMode.BlockColor)
			{
				PrimeBlockTool();
			}
			else if (mode == EditorState.ToolMode.Asset)
			{
				PrimeAssetTool();
			}
			else if (mode == EditorState.ToolMode.Eraser)
			{
				PrimeEraseTool();
			}
			else if (mode == EditorState.ToolMode.Move)
			{
				PrimeMoveTool();
			}
			else if (mode == EditorState.ToolMode.Config)
			{
				PrimeConfigTool();
			}
		}

		public void HideQuickArt()
		{
			_quickArtPanel.Hide();
		}

		public void ShowQuickArt()
		{
			_quickArtPanel.Show();
		}

		//  Tool modes --------------------------------------------------------
		#region ToolModes
		private void PrimeBlockTool()
		{
			// Block tool: pointer down and hold both paint, so dragging a held pointer keeps
			// painting cells. Pointer up goes to the tools' block buffer.
			_inputReceiver.ClearGridInputListeners();
			_inputReceiver.OnGridCellPointerUp += _gameEditorTools.SetPointerUpBlockBuffer;
		    _inputReceiver.OnGridCellPointerDown += TryModifyGridCellWithBlock;
		    _inputReceiver.OnGridCellHold += TryModifyGridCellWithBlock;
		}
		private void PrimeAssetTool()
		{
			_inputReceiver.ClearGridInputListeners();
			// Same pattern as the block tool, but placing decorations and using the decoration
			// buffer on pointer up.
			_inputReceiver.OnGridCellPointerUp += _gameEditorTools.SetPointerUpDecoBuffer;
		    _inputReceiver.OnGridCellPointerDown += TryModifyGridCellWithDecoration;
		    _inputReceiver.OnGridCellHold += TryModifyGridCellWithDecoration;
		}
		private void PrimeEraseTool()
		{
			_inputReceiver.ClearGridInputListeners();
			_inputReceiver.OnGridCellPointerUp += _gameEditorTools.SetPointerUpBlockBuffer;
		    _inputReceiver.OnGridCellPointerDown += TryEraseGridCell;
            _inputReceiver.OnGridCellHold += TryEraseGridCell;
		}
		void PrimeMoveTool()
		{
			_inputReceiver.ClearGridInputListeners();
			// Move tool: pointer down hides the immersive UI and clones the block under the
			// pointer. Drag moves the clone. Pointer up restores the UI and drops the block.
			_inputReceiver.OnGridCellPointerUp += TurnOffImmersive;
			_inputReceiver.OnGridCellPointerDown += TurnOnImmersive;
			_inputReceiver.OnGridCellPointerDown += TryCloneBlock;
			_inputReceiver.OnGridCellDrag += TryMoveBlock;
			_inputReceiver.OnGridCellPointerUp += TryPlaceBlock;
		}
		void PrimeConfigTool()
		{
			_inputReceiver.ClearGridInputListeners();
			// The config tool reacts only to a full click, not to down, hold or drag.
			_inputReceiver.OnGridCellPointerClick += TryConfigClick;
		}
		#endregion ToolModes Priming


		internal void Save()
		{
            Debug.Log("<color=cyan>Save Game</color>");
			// Persists the current project through EditorState. Quick-art adds, config menus,
			// player moves and view-center changes all end here.
			_editorState.SaveCurrentProject();
		}

		/// <summary>
		/// The immersive show/hide handlers act only when zoomed in. Pressing on the zoomed-out map
		/// leaves the UI alone.
		/// </summary>
		void TurnOffImmersive(int x, int y)
		{
			if (!_navController.ZoomedIn)
				return;

			for (int i = 0; i < _itemsToHideForImmersive.Length; i++)
			{
				_itemsToHideForImmersive[i].Show();
			}
			_swapButton.Show(_gameplayController);
			_overlayToolsFader.FadeIn(0.2f);
		}
		void TurnOnImmersive(int x, int y)
		{
			if (!_navController.ZoomedIn)
				return;

			for (int i = 0; i < _itemsToHideForImmersive.Length; i++)
			{
				_itemsToHideForImmersive[i].Hide();
			}
			_swapButton.Hide();
			_overlayToolsFader.FadeOut(0.2f);
		}


		void TryCloneBlock(int x, int y)
		{
			if (!_navController.ZoomedIn)
				return;

			IntPoint2D coordinate = new IntPoint2D(x, y);
			_gameEditorTools.CloneBlockAtLocation(coordinate);
		}

		void TryMoveBlock(int x, int y)
		{
			if (!_navController.ZoomedIn)
				return;

			IntPoint2D coordinate = new IntPoint2D(x, y);
			_gameEditorTools.TryMoverAtLocation(coordinate);
		}

		void TryPlaceBlock(int x, int y)
		{
			if (!_navController.ZoomedIn)
				return;

			IntPoint2D placementCoordinate = new IntPoint2D(x, y);


			// Dropping outside the visible view first shifts the view one step toward the drop
			// point, using the direction the tools compute from the current center. The drop then
			// happens at the original coordinate.
			if (!_navController.ViewContainsCoordinate(placementCoordinate))
			{
				IntPoint2D direction = _gameEditorTools.GetDirectionFromCurrentCenter(placementCoordinate);
				_navController.Shift(direction);
			}
			_gameEditorTools.TryDropMover(new IntPoint2D(x, y));   
		}

		void TryEraseGridCell(int x, int y)
		{

			if (!_navController.ZoomedIn)
				return;

			IntPoint2D coordinate = new IntPoint2D(x, y);

			// Erasing is limited to cells inside the current view, so held input over off-view
			// cells does nothing.
			if (!_navController.ViewContainsCoordinate(coordinate))
				return;

			_gameEditorTools.RemoveBlockAtLocation(coordinate);
		}

		void TryModifyGridCellWithDecoration(int x, int y)
		{
			if (!_navController.ZoomedIn)
				return;

			// With the asset tool active but no asset chosen, taps are ignored.
			if (_editorState.CurrentAssetTool == null)
			    return;

			IntPoint2D coordinate = new IntPoint2D(x, y);

			if (!_navController.ViewContainsCoordinate(coordinate))
				return;

            _gameEditorTools.SetAssetAtLocation(coordinate);
            
		}


		void TryModifyGridCellWithBlock(int x, int y)
		{
			if (!_navController.ZoomedIn)
				return;

			IntPoint2D coordinate = new IntPoint2D(x, y);

			if (!_navController.ViewContainsCoordinate(coordinate))
				return;

			Block block;
			// White (story) blocks cannot be overwritten by block painting; the cell is left as
			// is.
			if (PositionContainsStoryBlock(coordinate, out block))
				return;
            
            _gameEditorTools.SetBlockAtLocation(coordinate);
        }
        
        private void TryConfigClick(int x, int y)
        {   
            
            if (!_navController.ZoomedIn)
                return;
            
            // Set asset
            Block existingBlock;    
            // Clicking an empty cell does nothing. Only an existing block has config.
            if (!_editorState.CurrentGame.Blocks.TryGetValue(new IntPoint2D(x,y), out existingBlock))
                return;

            switch ((BlockColor)existingBlock.blockColor)
            {
                case BlockColor.Purple:
                    // Only one character config menu can be open at a time; further purple clicks
                    // are ignored while one exists.
                    if (CharacterConfigDebugMenu.Instance != null)
                        return;
                    
                    var configMenu = CharacterConfigDebugMenu.CreateInstance(_characterLabSettingsPrefab);
                    Game game = _editorState.CurrentGame;
                    // The block is removed and set again so the game stores it with its new asset.
                    // The menu gets Save as its callback.
                    game.RemoveBlockAtLocation(new IntPoint2D(x,y));
                    Character character = existingBlock.Asset.CreateNewCharacter();
                    existingBlock.Asset = character;
                    game.SetBlockAtLocation(x, y, existingBlock);
                    configMenu.InitializeForEditor(character, Save);
                    break;
                
                case BlockColor.Pink:
                
                    if (existingBlock.configData is PowerupCharacter)
                    {
                        TapOverlayEffect effect = TapOverlayEffect.DarkenedGrayscale;
                        Direction toFlyoutDirection = Direction.Down;

                        
                        // Tool overlays fade out while the library is open. The close callback
                        // fades them back in.
                        _overlayToolsFader.FadeOut(0.2f);
                        LibraryOverlay.Show(AssetType.Character,
                                            view => {
                            
                                    if (view is CharacterContentView)
                                    {
                                        var characterView = (CharacterContentView)view;
                                        // The powerup is updated and saved only when the download
                                        // callback runs. The overlay is hidden right after the
                                        // download is requested.
                                        characterView.DownloadAsset(characterData =>
                                        {
                                            var powerupCharacter = existingBlock.configData as PowerupCharacter;
                                            powerupCharacter.SetCharacter(characterData.asset);
                                           
                                            Save();
                                        });
                                        LibraryOverlay.Hide();
                                    }
                                    else
                                    {
                                        throw new NotImplementedException("View select not implemented for view: " + view.GetType().Name);
                                    }
                                },
                                () => { _overlayToolsFader.FadeIn(0.2f); },
                                LibraryOverlay.CurrentCategory,
                                effect,
                                toFlyoutDirection);
                    }
                    
                    break;
                
                case BlockColor.White:
                    // Story text and end-flag blocks only log an error. Any other white-block
                    // config type throws.
                    if (existingBlock.configData is StoryText)
                        Debug.LogError("Not functional anymore, use the new editor. Tell your fellow humans.");
                    else if (existingBlock.configData is StoryEndFlag)
                    {
                        Debug.LogError("Not functional anymore, use the new editor. Tell your fellow humans.");   
                    }
                    else
                        throw new ArgumentException("Story block config type not supported: " + existingBlock.configData.GetType().Name);
                    break;
                
                default:
                    break;
            }       
        }
                
		/// <summary>
		/// Reports a block as a story block purely by its White color, returning it through block.
		/// Missing cells give false and null.
		/// </summary>
		bool PositionContainsStoryBlock(IntPoint2D coordinate, out Block block)
		{
			Block BlockAtPosition = null;
			_editorState.CurrentGame.Blocks.TryGetValue(coordinate, out BlockAtPosition);

			if (BlockAtPosition != null && BlockAtPosition.blockColor == (byte)BlockColor.White)
			{
				block = BlockAtPosition;
				return true;
			}

			else
			{
				block = null;
				return false;
			}
		}
        
		/// <summary>
		/// Like PositionContainsStoryBlock, but matches on a PowerupCharacter config instead of a
		/// color.
		/// </summary>
		bool PositionContainsPowerupCharacter(IntPoint2D coordinate, out Block block)
		{
			Block powerupCharacterBlockAtPosition = null;
            _editorState.CurrentGame.Blocks.TryGetValue(coordinate, out powerupCharacterBlockAtPosition);
            if (powerupCharacterBlockAtPosition != null && powerupCharacterBlockAtPosition.configData is PowerupCharacter)
			{
				block = powerupCharacterBlockAtPosition;
				return true;
			}

			else
			{
				block = null;
				return false;
			}
		}

		/// <summary>
		/// Writes a 13 by 13 capture centered on the current view center. With center (20,20), x
		/// and y run 0..12, so cells (14,14) through (26,26) are written.
		/// </summary>
		public void UpdateFromCapture(BlockColor[,] blockColors)
		{
			Decoration[] decorations = DefaultAssets.Instance.Decorations;

			int centerX = _navController.CurrentViewCenterCoordinate.x;
			int centerY = _navController.CurrentViewCenterCoordinate.y;

			for (int x = 0; x < 13; x++)
			{
				for (int y = 0; y < 13; y++)
				{
					IntPoint2D coordinate = new IntPoint2D(
						centerX - 6 + x,
						centerY - 6 + y);

					Block block = null;
					byte blockColor = (byte)blockColors[x, y];

					// Empty entries pass a null block, which clears that cell. Others get a
					// decoration and config data indexed by the color byte. Purple blocks also
					// receive the current game's character.
					if (blockColor != (byte)BlockColor.Empty)
					{
                        
						//              ----Handle special blocks----
						ConfigData configData = ConfigData.Create(
							blockColor: blockColor,
							option: _configController.configOptions[blockColor],
							character: (blockColor == (byte)BlockColor.Purple) ? _editorState.CurrentGame.AssetData.character : null);

                        block = new Block(blockColor, decorations[blockColor], configData);

                        
					}
                    _gameEditorTools.SetBlockAtLocation(coordinate, block);
				}
			}
			//  Based on Player position by convention
			_gameEditorTools.SetPointerUpBlockBuffer(centerX, centerY);
			ZoomIn();
		}

		public void SetUndoRedo()
		{
			// Replaces the undo history with a fresh one and registers it with the editor state.
			// Any earlier undo steps are dropped.
			_undoRedo = new UndoRedo();
			_editorState.SetUndoRedo(_undoRedo);
		}

		//  SET GAME ----------------------------------------------------------
		#region SetGame
		void SetGame(Game game)
		{
			SetUndoRedo();
			
			// Old tiles are cleared before the new game's asset is handed to the loader. The game
			// data itself is read from the editor state's current metadata.
			_tileLoader.Clear();          
			var metaData = _editorState.CurrentGameMetaData;

			_tileLoader.SetGame(metaData.asset);

			_settingsController.Initialize(metaData);

			UpdateFullMapForCurrentGame();

			UpdateBackgroundDisplays(metaData.asset.AssetData.background);

		 
			ResetNavigation();
		}

		void ResetNavigation()
		{
			// A zoomed-in view is zoomed out instantly first, which also refreshes the map
			// texture, before the camera position and scale are reset.
			if (_navController.ZoomedIn)
				ZoomOut(true);

			_navController.InitializePositionAndScale();


			_mapFader.TargetGraphic.SetAlpha(1.0f);
			_mapFader.TargetGraphic.enabled = true;

			_gridFader.TargetGraphic.SetAlpha(1.0f);
			_gridFader.TargetGraphic.enabled = true;

			// Tool canvases are made invisible and stop catching raycasts, matching the zoomed-out
			// state.
			_mapToolsFader.TargetCanvasGroup.alpha = 0;
			_mapToolsFader.TargetCanvasGroup.blocksRaycasts = false;
			_overlayToolsFader.TargetCanvasGroup.alpha = 0;
			_overlayToolsFader.TargetCanvasGroup.blocksRaycasts = false;
		}

		#endregion SetGame

		//  ZOOM --------------------------------------------------------------
		#region Zoom

		void ToggleZoom()
		{
			if (_navController.ZoomedIn)
				ZoomOut();
			else
				ZoomIn();
		}

		public void ZoomIn(bool immediate = false)
		{
			// Zooming in always centers on the player start's close-span cell, not on the previous
			// view position.
			IntPoint2D center = _editorState.CurrentGame.playerStartCoordinate.SnapToGridCenter(_navController.ViewSpanClose);
			_navController.GoToCoordinate(center, _navController.ViewSpanClose, immediate, immediate);

			for (int i = 0; i < _itemsToHideForZoomOut.Length; i++)
			{
				_itemsToHideForZoomOut[i].Show();
			}
			_swapButton.Show(_gameplayController);
		}

		void HandleZoomInStart(float transitionDuration)
		{
			
			// Tools fade in and the grid fades out over the navigation controller's transition
			// time. Streaming starts now so tiles can load during the move.
			_mapToolsFader.FadeIn(transitionDuration);
			_overlayToolsFader.FadeIn(transitionDuration);
			_gridFader.FadeOut(transitionDuration);

			_tileLoader.EnableStreaming();
		}

		void HandleZoomInComplete()
		{
			// The map fades only once the camera has arrived, uncovering the streamed tiles
			// beneath.
			_mapFader.FadeOut(0.5f);
			_tileLoader.EnableCamera();
		}

		void ZoomOut(bool immediate = false)
		{
			//  Update FULL map before fade, fixes minor block color difference when loading from overlay
			UpdateFullMapForCurrentGame();

			// An immediate zoom-out uses a zero-length map fade and moves the camera at once.
			// Otherwise the camera move waits for the map fade-in to finish.
			float fadeTime = (immediate) ? 0 : 0.5f;

			_mapFader.FadeIn(fadeTime);

			if (!immediate)
				_mapFader.OnFadeInComplete += HandleMapFadeInForZoom;
			else
			{
				_navController.GoToCoordinate(Game.CenterCoordinate, _navController.ViewSpanFar, true, true);
				for (int i = 0; i < _itemsToHideForZoomOut.Length; i++)
				{
					_itemsToHideForZoomOut[i].Hide();
				}
				_swapButton.Hide();
			}
		}

		void HandleMapFadeInForZoom()
		{
			_navController.GoToCoordinate(Game.CenterCoordinate, _navController.ViewSpanFar, false, false);
			for (int i = 0; i < _itemsToHideForZoomOut.Length; i++)
			{
				_itemsToHideForZoomOut[i].Hide();
			}
			_swapButton.Hide();
			// The handler unsubscribes itself, so it runs once per animated zoom-out.
			_mapFader.OnFadeInComplete -= HandleMapFadeInForZoom;
		}

		void HandleZoomOutStart(float transitionDuration)
		{
			
			_mapToolsFader.FadeOut(transitionDuration);
			_overlayToolsFader.FadeOut(transitionDuration);

			_gridFader.FadeIn(transitionDuration);
		}

		void HandleZoomOutComplete()
		{
			// Streaming, the tile camera and loaded tiles are dropped only after the zoom-out
			// finishes, while the map covers the view.
			DisableTileLoader();
		}

		void DisableTileLoader()
		{
			_tileLoader.DisableStreaming();
			_tileLoader.DisableCamera();
			_tileLoader.UnloadAllTiles();
		}

		//  This is for the HUD -----------------------------------------------
		public Vector2 GetPlayerStartAnchoredPositionInView()
		{
			IntPoint2D playerWorldCoordinate = _editorState.CurrentGame.playerStartCoordinate;
			float viewSpan = _navController.CurrentViewSpan;

			// Zoomed out, the player snaps to its close-span cell center in far-view coordinates.
			// Zoomed in, it is offset from its cell's bottom-left corner. Example: span 13 and
			// player (20,5) snapping to (13,0) gives (7,5). With a 650-wide grid, x = (7.5/13)·650
			// = 375, where the 0.5 centers the marker in the cell.
			IntPoint2D playerViewCoordinate = playerWorldCoordinate;
			if (!_navController.ZoomedIn)
			{
				playerViewCoordinate = playerViewCoordinate.SnapToGridCenter(_navController.ViewSpanClose);
			}
			else
			{
				IntPoint2D bottomLeft = playerWorldCoordinate.SnapToGridBottomLeft((int)viewSpan);
				playerViewCoordinate = playerWorldCoordinate - bottomLeft;
			}

			return new Vector2(((playerViewCoordinate.x + 0.5f) / viewSpan) * _inputReceiver.GridTransform.sizeDelta.x,
							   ((playerViewCoordinate.y + 0.5f) / viewSpan) * _inputReceiver.GridTransform.sizeDelta.y);
		}

		void HandleCenterCoordinateChange()
		{
			IntPoint2D playerCoordinate = _editorState.CurrentGame.playerStartCoordinate;

			IntPoint2D snapPlayerCoordinate = playerCoordinate.SnapToGridCenter(_navController.CurrentViewSpan);

			// Keeps the player's offset within its cell when the view moves. If player (20,5)
			// snaps to (19,6), the offset is (1,-1). A new center of (32,6) then puts the player
			// at (33,5).
			IntPoint2D offsetFromSnapped = playerCoordinate - snapPlayerCoordinate;

			_editorState.CurrentGame.playerStartCoordinate = _navController.CurrentViewCenterCoordinate + offsetFromSnapped;

			SetUndoRedo();

			Save();
		}

		public bool TryMovePlayer(UnityEngine.EventSystems.PointerEventData eventData, out Vector2 playerAnchoredPosInView)
		{
			playerAnchoredPosInView = new Vector2(0, 0);

			IntPoint2D worldCoordinate;
			_inputReceiver.GetGridCellFromPointerEvent(eventData, out worldCoordinate.x, out worldCoordinate.y);

			// The pointer cell is clamped into the current view bounds before any comparison.
			_navController.ClampCoordinateToViewBounds(ref worldCoordinate);

			IntPoint2D viewCoordinate;
			if (!_navController.ZoomedIn)
			{
				// Zoomed out, the player moves by whole close-span cells, keeping its offset
				// inside the cell. It returns false, without saving, when the pointer is still in
				// the player's current cell.
				IntPoint2D playerPosSnapped = worldCoordinate.SnapToGridBottomLeft(_navController.ViewSpanClose);

				IntPoint2D playerStartCoordinateSnapped = _editorState.CurrentGame.playerStartCoordinate.SnapToGridBottomLeft(_navController.ViewSpanClose);
				if (playerPosSnapped == playerStartCoordinateSnapped)
					return false;

				_editorState.CurrentGame.playerStartCoordinate += (playerPosSnapped - playerStartCoordinateSnapped);
				viewCoordinate = worldCoordinate.SnapToGridCenter(_navController.ViewSpanClose);
			}

			else
			{
				// Zoomed in, the player moves to the exact cell. Pointing at the current start
				// cell returns false with no save.
				if (_editorState.CurrentGame.playerStartCoordinate == worldCoordinate)
					return false;

				IntPoint2D playerPosSnapped = worldCoordinate.SnapToGridBottomLeft(_navController.CurrentViewSpan);
				viewCoordinate = worldCoordinate - playerPosSnapped;
				_editorState.CurrentGame.playerStartCoordinate = worldCoordinate;
			}

			playerAnchoredPosInView = new Vector2(((viewCoordinate.x + 0.5f) / _navController.CurrentViewSpan) * _inputReceiver.GridTransform.sizeDelta.x,
												  ((viewCoordinate.y + 0.5f) / _navController.CurrentViewSpan) * _inputReceiver.GridTransform.sizeDelta.y);

			Save();
			return true;
		}

		#endregion Zoom

		//  MAP ---------------------------------------------------------------
		#region Map

		void InitMap()
		{
			// Alpha8 with no mip chain: one byte per pixel. Point filtering keeps each map cell a
			// sharp square.
			var mapTex = new Texture2D(
				width: _navController.ViewSpanFar,
				height: _navController.ViewSpanFar,
				textureFormat: TextureFormat.Alpha8,
				mipChain: false);

			mapTex.filterMode = FilterMode.Point;

			//Just in case, clear the buffer:
			Array.Clear(_mapPixelBuffer, 0, _mapPixelBuffer.Value.Length);

			// The buffer is cleared first, so the texture starts with all bytes zero.
			mapTex.LoadRawTextureData(_mapPixelBuffer);
			mapTex.Apply();

			// Fixed 169 by 169 texture region centered on its pivot. At 13 pixels per unit, the
			// sprite is 13 units across.
			Sprite mapSprite = Sprite.Create(mapTex,
											 new Rect(0, 0, 169, 169),
											 new Vector2(0.5f, 0.5f),
											 13.0f);
		 
			_mapDisplay.sprite = mapSprite;
		}
        

		void UpdateFullMapForCurrentGame()
		{
			// The game writes its map pixels into the display texture using the shared buffer.
			_editorState.CurrentGame.SetMapTexturePixels(_mapDisplay.sprite.texture, _mapPixelBuffer);
		}

		public void HideMap()
		{
			_mapFader.FadeOut(0.35f);
		}

		public void ShowMap()
		{
			// The map is refreshed before fading in, so it reflects edits made while zoomed in.
			UpdateFullMapForCurrentGame();
			_mapFader.FadeIn(0.35f);
		}

		#endregion Map


		#region Testing

		void ToggleTest()
		{
			if (_testing)
				EndTest();
			else
				Test();
		}

		void Test()
		{
		    // Test play starts from the current view center, with the current game metadata, and
		    // plays the game's global music.
		    _gameplayController.StartTestGameplay(
                _editorState.CurrentGameMetaData, 
                _navController.CurrentViewCenterCoordinate, 
                ElementType.GroupTopDownAll);

		    SoundManager.Instance.PlayMusic(_editorState.CurrentGameMetaData.settings.GlobalMusic);

		    _testing = true;
        }

        void BlockInputForTestTransition()
	    {
            InputBlockingManager.Instance.RegisterBlock(this);
        }

	    void UnblockInputAfterTestTransition()
	    {
            InputBlockingManager.Instance.UnregisterBlock(this);
        }

        void EndTest()
		{
            _tileLoader.EnableStreaming();

			// The exit position is the last grounded player coordinate, clamped to 0..ViewSpanFar.
			// It becomes the new player start, and the gameplay controller returns to that
			// position's close-span cell.
			IntPoint2D lastGroundedCoordinate = _gameplayController.GetLastGroundedPlayerCoordinate();
			IntPoint2D clampedCoordinate = lastGroundedCoordinate.ClampExclusiveMax(0, 0, _navController.ViewSpanFar, _navController.ViewSpanFar);
			_editorState.CurrentGame.playerStartCoordinate = clampedCoordinate;
			IntPoint2D viewCoordinate = clampedCoordinate.SnapToGridCenter(_navController.ViewSpanClose);

			_gameplayController.EndTestGameplay(viewCoordinate);

			_editorBackgroundController.FadeSides(0.0f, 0.75f);
            
            
            SoundManager.Instance.PlayEditorMusic();

			_testing = false;
		}


		void HideForTestGameplay()
		{
		    // Tiles are unloaded and the editor canvas fades out over a third of a second before
		    // listeners hear OnTestEnter.
		    _tileLoader.DisableCamera();
            _tileLoader.DisableStreaming();
            _tileLoader.UnloadAllTiles();
			_ediorCanvasFader.FadeOut(0.333333f);

			_editorBackgroundController.FadeSides(1.0f, 0.75f);

			_quickArtPanel.Hide();

			if (OnTestEnter != null)
				OnTestEnter();
		}

		void DisableRootCanvas()
		{
			_inputReceiver.RootCanvas.enabled = false;
			_inputReceiver.RootCanvas.GetComponent<GraphicRaycaster>().enabled = false;
		}

		void EnableRootCanvas()
		{
			_inputReceiver.RootCanvas.enabled = true;
			_inputReceiver.RootCanvas.GetComponent<GraphicRaycaster>().enabled = true;
		}

		void ShowAfterTestGameplay()
		{
			// Jumps the camera to the player start's close-span cell with no animation and loads
			// its tiles at once. Then the editor canvas fades back in and OnTestExit is raised.
			IntPoint2D viewPosition = _editorState.CurrentGame.playerStartCoordinate.SnapToGridCenter(_navController.ViewSpanClose);
			_navController.GoToCoordinate(viewPosition, _navController.ViewSpanClose, true, true);
			_tileLoader.EnableCamera();
			_tileLoader.LoadTilesImmediately();
			_ediorCanvasFader.FadeIn(1.0f / 3.0f);

			_quickArtPanel.Show();

			if (OnTestExit != null)
				OnTestExit();
		}

		#endregion Testing

		#region EditorStateInitializer

		sealed class Initializer : EditorStateInitializer<GameEditor>
		{
			public Initializer(GameEditor container)
				: base(container)
			{}

			public override void Subscribe()
			{
				editorState.OnGameLoaded += container.SetGame;
				editorState.OnToolModeChanged += container.HandleToolModeChange;
			}

			public override void Unsubscribe()
			{
				editorState.OnGameLoaded -= container.SetGame;

				editorState.OnToolModeChanged -= container.HandleToolModeChange;
			}

			/// <summary>
			/// Loading a game this way also resets the tool to block color, which in turn primes
			/// the block input handlers.
			/// </summary>
			public override void InitForGame(Game game)
			{
				container.SetGame(game);
				container._editorState.SetToolMode(EditorState.ToolMode.BlockColor);
			}
		}

		#endregion EditorStateInitializer
    }
}
