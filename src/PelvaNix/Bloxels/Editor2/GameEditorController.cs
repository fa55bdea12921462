/*
 * Drives a tile editor for a 169x169 game map, with all editing state kept in the nested State
 * struct. The input receiver reports pointer down, hold and click. The handlers pick an action
 * from the current interaction type and change blocks, midground tiles, triggers or block config.
 * Each change updates the game data and the tile loader and, in most paths, registers an undo
 * entry. Hot bar tabs switch the persistent mode, while marquee selections lift tiles into a
 * separate selection loader. The class also autosaves, runs test gameplay with the editor canvas
 * hidden, and exports a PNG of the whole map for sharing.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.ErrorReporting;
using PelvaNix.Bloxels.Rendering;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities.Variables;
using PelvaNix.Utilities.UI;
using PelvaNix.Bloxels.Library;
using PelvaNix.Bloxels.Capture.Bloxels2;
using PelvaNix.Bloxels.Gameplay;
using static PelvaNix.Bloxels.Gameplay.HUD;
using PelvaNix.Bloxels.Gameplay.Rendering;
using PelvaNix.Bloxels.EditorTools;

namespace PelvaNix.Bloxels.Editor2
{
	public sealed partial class GameEditorController : MonoBehaviour, IEditor
		, IHotBarListener, IGameBlockColorToolsListener, IArtToolsListener, IHotBarTabListener, ITriggerToolsListener, IGameEditorInputListener, ICameraTransformProvider, ISecondaryToolsListener, ISecondaryToolActiveHoldListener, ISecondaryToolListener, ISecondaryToolClickToSelectListener, ISecondaryTooClickSingleUseListener, IMarqueeToggleListener, IGameEraserToolListener, IGlobalSettingsButtonListener
		, IMusicLibraryListener
		, IMinimapListener, IGameEditorMapListener, ICaptureModeListener
	{
		/// <summary>
		/// Chooses what pointer events do. Only BlockColor, Asset, Config, Midground and Triggers
		/// are recorded as State.mode. StartPosition and the marquee/move values are transient, and
		/// NotifyMarqueeToggleOff falls back from them to the stored mode.
		/// </summary>
		public enum InteractionType
		{
			None,
			BlockColor,
			Asset,
			StartPosition,
			Marquee,
			Move,
			Config,
			Midground,
			MidgroundMarquee,
			MidgroundMove,
			Triggers
		}
		
		/// <summary>
		/// Adapts two optional callbacks to ITransitionListener for the config popup. A null
		/// callback is skipped by the null-conditional invoke, so callers pass null for an event
		/// they don't need.
		/// </summary>
		private readonly struct ConfigTransitionListener : ITransitionListener
		{
			private readonly Action _showComplete;
			private readonly Action _hideComplete;

			public ConfigTransitionListener(Action showComplete, Action hideComplete)
			{
				_showComplete = showComplete;
				_hideComplete = hideComplete;
			}
			
			public void NotifyShowComplete() => _showComplete?.Invoke();

			public void NotifyHideComplete() => _hideComplete?.Invoke();
		}
		
		/// <summary>
		/// A value type, so GameState hands out a copy: assigning interactionType on that copy
		/// doesn't change the editor. The game, dictionaries and set it holds are still the same
		/// objects the editor edits.
		/// </summary>
		public struct State
		{
			public Game game;
			public GameMetaData gameMetaData;
			public string serverId;
			public int syncVersion;
			public AssetMetaPackTag packTag;
			public string gameTitle;
			public GameSettings gameSettings;
			public GameBlockColorTool activeColorTool;
			public EditorTriggerTool activeTriggerTool;
			public ArtTool artTool;
			/// <summary>
			/// Cleared on every pointer down. The paint methods skip a location already in the set,
			/// so a drag paints each cell once per gesture even if several hold events land on it.
			/// </summary>
			public HashSet<IntPoint2D> locationsTouchedByCurrentGesture;
			/// <summary>
			/// Keyed by each tile's location at selection time. Hit tests subtract moveTotalDelta
			/// to map a tapped cell back to these keys.
			/// </summary>
			public Dictionary<IntPoint2D, Block> selectedBlocks;
			public Dictionary<IntPoint2D, MidgroundTile> selectedMidgrounds;
			public IntPoint2D moveTotalDelta;
			/// <summary>
			/// Both start at int.MinValue in CreateDefault. A pointer down in Move or MidgroundMove
			/// overwrites them.
			/// </summary>
			public IntPoint2D moveSelectionStartLocation;
			public IntPoint2D moveTestLocationCamDelta;

			/// <summary>
			/// Throws if the dictionaries are null, which is why the state is built through
			/// CreateDefault and not with default(State).
			/// </summary>
			public bool SelectionActive => selectedBlocks.Count > 0 || selectedMidgrounds.Count > 0; 
			
			/// <summary>
			/// Only updated when interactionType actually changes. NotifyPointerDown reads it to
			/// drop a selection when the user leaves Marquee or MidgroundMarquee.
			/// </summary>
			public InteractionType previousInteractionType { get; private set; }

			public InteractionType mode { get; private set; }

			private InteractionType _interactionType;
			public InteractionType interactionType
			{
				get => _interactionType;
				// Example: with mode BlockColor, setting Marquee and then Move leaves mode at
				// BlockColor. Setting the same value twice returns early, so
				// previousInteractionType isn't overwritten with the current value.
				set
				{
					if(_interactionType == value)
					{
						return;
					}
					
					if(value == InteractionType.BlockColor
					   || value == InteractionType.Asset
					   || value == InteractionType.Config
					   || value == InteractionType.Midground
					   || value == InteractionType.Triggers)
					{
						//Enforce mode invariants. We're allowed to fall back from Move to Marquee, and Move/Marquee shouldn't ever set mode anyways. Same for start position
						mode = value;
					}
					
					// Recorded before the overwrite, so it holds the value that was just replaced.
					previousInteractionType = _interactionType;
					_interactionType = value;
				}
			}

			/// <summary>
			/// Sets interactionType through its setter, but the backing field already defaults to
			/// None, so the setter returns early and mode and previousInteractionType both stay
			/// None. The two dictionaries start with a capacity of 169 entries.
			/// </summary>
			public static State CreateDefault() => new State()
			{
				activeColorTool = null,
				activeTriggerTool = null,
				artTool = null,
				locationsTouchedByCurrentGesture = new HashSet<IntPoint2D>(),
				selectedBlocks = new Dictionary<IntPoint2D, Block>(169),
				selectedMidgrounds = new Dictionary<IntPoint2D, MidgroundTile>(169),
				moveTotalDelta = new IntPoint2D(0, 0),
				moveSelectionStartLocation = new IntPoint2D(int.MinValue, int.MinValue),
				moveTestLocationCamDelta = new IntPoint2D(int.MinValue, int.MinValue),
				interactionType = InteractionType.None
			};
		}
		[SerializeField]
		private BackgroundRenderer _backgroundRenderer;
		
		[SerializeField]
		private StartPositionMover _startPosMover;

		[SerializeField]
		private SelectionMover _selectionMover;

		[SerializeField]
		private GameEditorInputReceiver _input;

		[SerializeField]
		private HotBarController _hotBar;

		[SerializeField]
		private GameEditorTileLoader _tileLoader;

		[SerializeField]
		private SelectionTileLoader _selectionTileLoader;

		[SerializeField]
		private SecondaryToolContainer _secondaryTools;

		[SerializeField]
		private SelectionContextToolsContainer _selectionContextTools;

		[SerializeField]
		private GameEditorGlobalSettings _globalSettings;

		[SerializeField]
		private Button _buttonOpenPublishingSettings;

		[SerializeField]
		private GameEditorPublishingSettings _publishingSettings;

		[SerializeField]
		private Camera _camera;

		/// <summary>
		/// Every renderer is given the hero's first non-empty pose on load and the edited hero
		/// after a character lab confirm.
		/// </summary>
		[SerializeField]
		private EntityMeshRenderer[] _characterRenderers;

		/// <summary>
		/// Defaults to two thirds and is passed as the duration of every tint and background
		/// transition.
		/// </summary>
		[SerializeField]
		private FloatReference _hotModeTransitionDuration = new FloatReference(2f/3f);

		[SerializeField]
		private GameEditorPopupController _configPopupController;

		[SerializeField]
		private GameEditorPopupController _triggerPopupController;

		[SerializeField]
		private Button _testGameplayButton;

		[SerializeField]
		private EditorGameplayController _gameplayController;
		
		[SerializeField]
		private ManagedCanvas _editorCanvas;

		[SerializeField]
		private TMP_Text _titleText;

		[SerializeField]
		private UIGameCart _cartridge;

		[SerializeField]
		private ByteArray _captureColorBuffer;

		[SerializeField]
		private RectTransform _capturePopupContainer;
		
		[SerializeField]
		private PauseMenu _pauseMenu;
		
		[SerializeField]
		private RectTransform _hudItemContainer;
		
		[SerializeField]
		private GameObject _endTestPrefab;

		[SerializeField]
		private MusicLibrary _musicLibrary;

		[SerializeField]
		private Minimap _miniMap;

		[SerializeField]
		private Toggle _engineTypeToggle;

		[Space, Header("Audio Clips"), SerializeField]
		private AudioClip _mapOpenSfx;

		[SerializeField]
		private AudioClip _mapCloseSfx;
		
		[SerializeField]
		private AudioClip _mapHeroMoveSfx;

		[SerializeField]
		private TrackLoadingIndicator _trackLoadingIndicator;

		/// <summary>
		/// Replaced wholesale in LoadGame, so no selection or tool carries over between games.
		/// </summary>
		private State _state = State.CreateDefault();

		/// <summary>
		/// Cleared in LoadGame. Block and midground paints register here; start position moves,
		/// config edits and hero changes don't.
		/// </summary>
		private GameEditorUndoRedo _undoRedo = new GameEditorUndoRedo();

		private IGameEditorListener _controller;

		/// <summary>
		/// Each mode setup method tints the background with one of these: black for config and
		/// triggers, dark gray for block colors and midground, white for art.
		/// </summary>
		private Color _backgroundConfigModeTint = Color.black;

		private Color _backgroundTriggersModeTint = Color.black;

		private Color _backgroundBlockModeTint = new Color(0.25f, 0.25f, 0.25f, 1);

		private Color _backgroundNormalTint = Color.white;

		/// <summary>
		/// Each holds the last art tool index for its quick art list. It starts at -1, is passed to
		/// LoadArtState, and is replaced by the index that call returns.
		/// </summary>
		private int _artToolIndex = -1;
		private int _mgArtToolIndex = -1;

		#region Map Share
		private Texture2D mapBufferframeTexture; // individual room texture

		private Texture2D mapShareFinalTexture; // map texture
		
		private Texture2D mapShareBgTexture; // bg texture

		private byte[] mapTextureFrameBuffer; // 13x13

		private Color32[] mapColorBuffer; // 2197x2197

		private byte[] mapBgColorBuffer; // 169x169
		#endregion

		public State GameState => _state;

		/// <summary>
		/// True while the editor canvas is disabled, which PlayGame does for the length of a test
		/// and OnExitTestComplete undoes.
		/// </summary>
		public bool IsTesting => !_editorCanvas.enabled;

		/// <summary>
		/// Set at the very end of Initialize. Until then the focus and pause handlers don't
		/// autosave; OnDisable doesn't check it.
		/// </summary>
		public bool IsInitialized { get; private set; }

		/// <summary>
		/// Unity message; the editor saves only when focus is lost, not when it returns.
		/// </summary>
		public void OnApplicationFocus(bool hasFocus)
		{
			if(!IsInitialized)
			{
				return;
			}
			
			if(!hasFocus)
			{
				SaveGame();
			}
		}

		public void OnApplicationPause(bool isPaused)
		{
			if(!IsInitialized)
			{
				return;
			}
			
			if(isPaused)
			{
				SaveGame();
			}
		}

		public ArtTool ActiveTool => _state.artTool;

		public GameObject ArtToolsContainer => _hotBar.gameObject;

		public Transform CameraTransform => _camera.transform;

		[field: SerializeField]
		public AudioClip SceneMusic { get; set; }

		/// <summary>
		/// Releases both movers, returns the block tint to normal and saves. Unlike the focus and
		/// pause handlers, this path saves even before Initialize.
		/// </summary>
		private void OnDisable()
		{
			_startPosMover.DeInitialize();
			_selectionMover.DeInitialize();
			BlockColorTintShifter.Instance.ActivateNormal(_hotModeTransitionDuration);
			SaveGame();
		}

		public Minimap Minimap => _miniMap;

		public Toggle EngineTypeToggle => _engineTypeToggle;

		/// <summary>
		/// Non-null only while the map overlay is open. OnMinimapClicked sets it, and
		/// OnMinimapClicked and OnEditorMapDismiss clear it.
		/// </summary>
		public GameEditorMap GameEditorMap { private set; get; }

		public RectTransform RootContainer { private set; get; }

		/// <summary>
		/// A factory supplied by the owner. OnCapturePressed calls it each time, and its result may
		/// be null.
		/// </summary>
		public Func<Bloxels2CaptureManager> OnCaptureClicked { get; private set; }

		public Bloxels2CaptureManager CaptureManager { get; private set; }

		/// <summary>
		/// Wires the buttons and gives each sub-component this controller as its listener. It then
		/// caches the current music, starts in block mode and allocates the map share buffers,
		/// marking the editor initialized only after all of that. The music library receives
		/// RootContainer, which is only set when the four-argument overload is used.
		/// </summary>
		public void Initialize(IGameEditorListener listener)
		{
			_controller = listener;
			
			_buttonOpenPublishingSettings.onClick.AddListener(ShowPublishingSettings);
			_testGameplayButton.onClick.AddListener(PlayGame);

			_hotBar.Initialize(this);
			_input.Initialize(this);
			_secondaryTools.Initialize(this);
			_selectionContextTools.Initialize(this, _selectionTileLoader);
			_globalSettings.Initialize(this);
			_startPosMover.Initialize(this);
			_selectionMover.Initialize(this);
			_musicLibrary.Init(this, SoundManager.Instance, RootContainer);
			
			// The cached clip is what test gameplay and track selection later restart.
			CacheCurrentMusic();

			SetUpBlockMode();
			InitMapShareDependencies();
			IsInitialized = true;
		}

		/// <summary>
		/// Sets the canvas camera, root container and capture factory before delegating, so the
		/// music library sees the root container.
		/// </summary>
		public void Initialize(IGameEditorListener listener, Camera camera, RectTransform rootContainer, Func<Bloxels2CaptureManager> onCaptureClicked)
		{
			_editorCanvas.Canvas.worldCamera = camera;
			RootContainer = rootContainer;
			OnCaptureClicked = onCaptureClicked;

			Initialize(listener);
		}

		/// <summary>
		/// All textures use Alpha8, one byte per pixel, holding a palette index. The final texture
		/// is 169 frames of 13 pixels per side, so 2197x2197, matching mapColorBuffer.
		/// </summary>
		private void InitMapShareDependencies()
		{
			mapTextureFrameBuffer = new byte[169]; // 13x13 game grid array
			
			mapColorBuffer = new Color32[169 * 13 * 169 * 13];
			
			mapBgColorBuffer = new byte[169 * 169]; // whole bg buffer on initialize

			// colors for mapping
			mapBufferframeTexture = new Texture2D(13, 13, TextureFormat.Alpha8, false);
			mapBufferframeTexture.wrapMode = TextureWrapMode.Clamp;
			mapBufferframeTexture.filterMode = FilterMode.Point;

			mapShareFinalTexture = new Texture2D(169 * mapBufferframeTexture.width, 169 * mapBufferframeTexture.height, TextureFormat.Alpha8, false);
			mapShareFinalTexture.wrapMode = TextureWrapMode.Clamp;
			mapShareFinalTexture.filterMode = FilterMode.Point;

			mapShareBgTexture = new Texture2D(169, 169, TextureFormat.Alpha8, false);
			mapShareBgTexture.filterMode = FilterMode.Point;
			mapShareBgTexture.wrapMode = TextureWrapMode.Clamp;
		}
		
		/// <summary>
		/// Clears undo history and both tile loaders before rebuilding State from the metadata, so
		/// nothing from a previous game remains visible or undoable.
		/// </summary>
		public void LoadGame(GameMetaData metaData, bool isNewGame)
		{
			// Lets error reports carry the id of the game being edited.
			ExceptionHandler.LastKnownGameId = metaData.ServerId;
			_undoRedo.Clear();

			_selectionTileLoader.Clear();
			_tileLoader.Clear();

			_state = State.CreateDefault();
			_state.gameMetaData = metaData;
			_state.game = metaData.asset;
			_state.gameTitle = metaData.title;
			_state.gameSettings = metaData.settings;
			_state.serverId = metaData.serverId;
			_state.syncVersion = metaData.SyncVersion;
			_state.packTag = metaData.PackTag;
			
			Decoration mockHeroDecoration;

			Character.AnimationStates phase;
			// Falls back to the default character's art when the game's hero has no non-empty
			// pose.
			if(!_state.game.AssetData.character.GetFirstNonemptyState(out mockHeroDecoration, out phase))
			{
				//We now have an invariant that characters must always have a pose with actual art. If the hero doesn't have a pose, use the null hero. No way to commit a corrupt game to the editor.
				DefaultAssets.Instance.DefaultCharacter.GetFirstNonemptyState(out mockHeroDecoration, out phase);
			}

			foreach(var renderer in _characterRenderers)
			{
				renderer.SetAsset(mockHeroDecoration, SyncAnimationPhase.ON);
			}

			// Only reads a sprite when the music index is within Tracks. Otherwise the display
			// gets a null sprite, for example when the index is 7 and only 5 tracks exist.
			var initialMusicSprite = default(Sprite);
			if (_musicLibrary.Tracks != null && _musicLibrary.Tracks.Length > (int) metaData.settings.GlobalMusic)
			{
				initialMusicSprite = _musicLibrary.Tracks[(int) metaData.settings.GlobalMusic].sprite;
			}

			_globalSettings.UpdateDisplay(_state.game.AssetData.character, _state.game.AssetData.background, initialMusicSprite);

			// Takes the start cell's local position with a 0.5, 0.5 offset and keeps the camera's
			// existing z, so only the view's x and y move.
			var startPos = _state.game.playerStartCoordinate.ToLocalPosition(0.5f, 0.5f);
			CameraTransform.localPosition = new Vector3(startPos.x, startPos.y, CameraTransform.localPosition.z);

			// Backing data must be set before LoadTilesImmediately, so the first tiles drawn
			// reflect this game.
			_tileLoader.InitializeBackingData(_state.game.Blocks);
			_tileLoader.InitializeMidgroundData(_state.game.Midground);
			_tileLoader.enabled = true;
			_tileLoader.LoadTilesImmediately();

			_startPosMover.SetTrackedTransformPosition(startPos);

			_backgroundRenderer.Initialize(_state.game.AssetData.background);

			_titleText.SetText(metaData.title);

			_cartridge.Initialize(_state.gameSettings.Cartridge, _state.gameSettings.CartridgeFillColor, _state.game.AssetData.character.GetPose(_state.gameSettings.CartridgePose));

			// New games open on the block color tab; existing games open on the art tab.
			var firstHotBarTabLoaded = isNewGame ? HotBarTab.Type.BlockColors : HotBarTab.Type.Art;
			_hotBar.PostInitForLoadedGame();
			_hotBar.SelectTab(firstHotBarTabLoaded);
			
			_artToolIndex = _hotBar.LoadArtState(_state.game.AssetData.quickArt.Assets, _artToolIndex);

			_miniMap.Initialize(this, metaData.asset, GetNormalizedCameraPositionInWrapper, SpriteProvider.Instance.SpawnGameMapSprite);

			// Runs the atlas update at the end of this frame, after the tiles and minimap sprites
			// above have been spawned. The 0 time is ignored in this mode.
			StartCoroutine(
				Wait(0.0f, 
					SpriteProvider.Instance.ForceUpdateAllAtlases, 
					endOfFrame:true)
			);
		}
		
		// This is to either wait one frame to run an action or keep it on the same frame (for atlas updates)
		private System.Collections.IEnumerator Wait( float time, Action action, bool endOfFrame = false )
		{
			// When endOfFrame is true, the time argument plays no part.
			if (endOfFrame)
			{
				yield return new WaitForEndOfFrame();
			}
			else
			{
				yield return new WaitForSeconds(time);
			}
			action();
		}

		/// <summary>
		/// Divides the camera's wrapper-space position by the 169-cell map size to get 0..1
		/// coordinates. For example, x 84.5 gives 0.5.
		/// </summary>
		public Vector2 GetNormalizedCameraPositionInWrapper()
		{
			var cameraPositionInWrapperSpace = _tileLoader.Wrapper.InverseTransformPoint(_tileLoader.LoadingTargetTransform.position);
			
			return new Vector2(cameraPositionInWrapperSpace.x / 169f, cameraPositionInWrapperSpace.y / 169f);
		}

		/// <summary>
		/// Closes any marquee first. The callback writes every edited field back into state,
		/// refreshes the title and cartridge, and saves; OnShareGameMap is passed as the share
		/// action.
		/// </summary>
		private void ShowPublishingSettings()
		{
			NotifyMarqueeToggleOff();
			// Engine type travels to the dialog as a byte and is cast back to GameSettings.Type
			// when applied.
			var currentData = new GameEditorPublishingSettings.Data(_state.gameTitle, _state.gameSettings.CartridgePose, _state.gameSettings.Cartridge, _state.gameSettings.CartridgeFillColor, (byte)_state.gameSettings.EngineType);
			_publishingSettings.Show(currentData, _state.game.AssetData.character, modifiedData =>
			{
				_state.gameTitle = modifiedData.title;
				_state.gameSettings.SetPose(modifiedData.heroPose);
				_state.gameSettings.SetCartridge(modifiedData.cartridgeType);
				_state.gameSettings.SetFillColor(modifiedData.cartridgeLabelColor);
				_state.gameSettings.EngineType = (GameSettings.Type)modifiedData.engineType;
				_titleText.SetText(modifiedData.title);
				_cartridge.Initialize(modifiedData.cartridgeType, modifiedData.cartridgeLabelColor, _state.game.AssetData.character.GetPose(modifiedData.heroPose));
				SaveGame();
			}, OnShareGameMap);
		}

		/// <summary>
		/// Clears all three buffers, has the game draw palette-index textures into them, then
		/// converts each index byte into its palette color. The result is written as a PNG named
		/// after the game title plus "-Map.png" in the share directory and handed to the
		/// notification center for sharing.
		/// </summary>
		public void OnShareGameMap()
		{
			// Reset all textures, buffers, etc.

			Array.Clear(mapColorBuffer, 0, mapColorBuffer.Length);
			Array.Clear(mapBgColorBuffer, 0, mapBgColorBuffer.Length);
			Array.Clear(mapTextureFrameBuffer, 0, mapTextureFrameBuffer.Length);

			_state.gameMetaData.asset.CreateMapTextureFull(mapTextureFrameBuffer, mapBgColorBuffer,
				mapBufferframeTexture, mapShareBgTexture, mapShareFinalTexture);

			var mapSize = new IntPoint2D(mapShareFinalTexture.width, mapShareFinalTexture.height);

			// get map data
			var _finalMapData = mapShareFinalTexture.GetRawTextureData();

			// Alpha8 means one byte per pixel, so the raw data has 2197x2197 entries, one per slot
			// of mapColorBuffer.
			for (int i = 0; i < _finalMapData.Length; i++)
			{
				mapColorBuffer[i] = ColorUtilities.AllPaletteColors[_finalMapData[i]];
			}

			// Switches the texture to RGBA32 so SetPixels32 can store full colors. It must come
			// after the raw index data has been read.
			mapShareFinalTexture.Reinitialize(mapSize.x, mapSize.y, TextureFormat.RGBA32, false);
			mapShareFinalTexture.SetPixels32(mapColorBuffer);

			if (!Directory.Exists(EditorMasterController.ShareDirectory))
			{
				Directory.CreateDirectory(EditorMasterController.ShareDirectory);
			}
			
			// Game Final Map Texture 
			var finalMapPath = EditorMasterController.ShareDirectory + "/" + _state.gameMetaData.title +
			                         "-Map.png";

			File.WriteAllBytes(finalMapPath, mapShareFinalTexture.EncodeToPNG());

			SingletonComponent<NotificationCenter>.Instance.ShareGameMap(_state.gameMetaData.title,
				finalMapPath, Share.Type.GameEditorMap);
		}

		/// <summary>
		/// Destroys any open map before instantiating a new one, so only one is kept. A pending
		/// StartPosition drag is reset to None, which leaves mode unchanged.
		/// </summary>
		public void OnMinimapClicked()
		{
			NotifyMarqueeToggleOff();
			if(GameEditorMap != null)
			{
				_controller.OnEditorMapDestroy();
				GameEditorMap = null;
			}

			if(_state.interactionType == InteractionType.StartPosition)
			{
				_state.interactionType = InteractionType.None;
			}
			
			GameEditorMap = _controller.OnEditorMapInstantiate().GetComponent<GameEditorMap>();
			GameEditorMap.Initialize(this, _state.game, SpriteProvider.Instance);
			
			SoundManager.PlayOneShot(_mapOpenSfx);
		}

		public void NotifySecondaryToolPointerDown(SecondaryToolActiveHold tool)
		{
			Debug.Log("Pointer down: " + tool.Type);
		}

		public void NotifySecondaryToolPointerUp(SecondaryToolActiveHold tool)
		{
			Debug.Log("Pointer up: " + tool.Type);
		}

		/// <summary>
		/// Only the Capture type reacts. The current selection is dropped before the capture
		/// manager is requested.
		/// </summary>
		public void NotifySecondaryToolSelected(SecondaryToolClickToSelect tool)
		{
			if(tool.Type == SecondaryTool.SelectType.Capture)
			{
				DropAndClearSelection();
				OnCapturePressed();
			}
		}

		public void NotifySecondaryToolClickSingleUse(SecondaryToolClickSingleUse tool)
		{
			// Rebuilds every tile from game data, because undo and redo change the game without
			// telling the loader which cells moved.
			void RefreshTileLoader()
			{
				_tileLoader.Clear();
				_tileLoader.InitializeBackingData(_state.game.Blocks);
				_tileLoader.InitializeMidgroundData(_state.game.Midground);
				_tileLoader.enabled = true;
				_tileLoader.LoadTilesImmediately();
			}
			
			switch(tool.Type)
			{
				case SecondaryTool.SingleUseType.Undo:
					// The loader is only rebuilt when Undo or Redo reports that it applied
					// something.
					if(_undoRedo.Undo())
					{
						RefreshTileLoader();
					}
					break;
				case SecondaryTool.SingleUseType.Redo:
					if(_undoRedo.Redo())
					{
						RefreshTileLoader();
					}
					break;
				case SecondaryTool.SingleUseType.Duplicate:
					// The paste effect plays regardless. Blocks or midgrounds are stamped
					// according to whether the current interaction is a block or midground
					// marquee/move.
					_selectionTileLoader.PlayPasteVFX();
					if(_state.interactionType == InteractionType.Marquee || _state.interactionType == InteractionType.Move)
					{
						StampBlocksFromSelection();
					}
					else if(_state.interactionType == InteractionType.MidgroundMarquee || _state.interactionType == InteractionType.MidgroundMove)
					{
						StampMidgroundsFromSelection();
					}
					break;
			}
		}

		/// <summary>
		/// Marquee values don't change mode, so turning the toggle off can return to the mode that
		/// was active before.
		/// </summary>
		public void NotifyMarqueeToggleOn()
		{
			_hotBar.ExpandMarqueeMenu();

			if (_state.interactionType == InteractionType.Midground)
			{
				_state.interactionType = InteractionType.MidgroundMarquee;

			}
			else
			{
				_state.interactionType = InteractionType.Marquee;
			}
		}

		/// <summary>
		/// Drops the selection, returns to the stored mode and refreshes the minimap, since
		/// dropping can put tiles back into the map.
		/// </summary>
		public void NotifyMarqueeToggleOff()
		{
			_hotBar.CollapseMarqueeMenu();
			DropAndClearSelection();
			_state.interactionType = _state.mode;
			_miniMap.UpdateMapVisuals(_state.game, SpriteProvider.Instance.SpawnGameMapSprite);
		}

		public void NotifyEraserToggle(bool isActive)
		{
			if(isActive)
			{
				TurnOnEraser();
			}
			else
			{
				TurnOffEraser();
			}
		}

		/// <summary>
		/// On the block color tab the eraser selects the None color tool, which makes painting
		/// place a null block. On the midground tab it switches to Midground interaction and
		/// deselects the art tools.
		/// </summary>
		private void TurnOnEraser()
		{
			_hotBar.Eraser.Activate();
			switch (_hotBar.ActiveTab.HotType)
			{
				case HotBarTab.Type.BlockColors:
					NotifyGameBlockColorToolSelected(_hotBar.ColorTools.Colors[BlockColor.None]);
					break;

				case HotBarTab.Type.MidgroundArt:
					_state.interactionType = InteractionType.Midground;
					_hotBar.ArtTools.DeSelectAll();
					break;
			}
		}

		/// <summary>
		/// Turning the eraser off restores a painting tool: Green on the block color tab, the first
		/// art tool on the midground tab.
		/// </summary>
		private void TurnOffEraser()
		{
			_hotBar.Eraser.DeActivate();
			switch (_hotBar.ActiveTab.HotType)
			{
				case HotBarTab.Type.BlockColors:
					//Go back to tapping on a block
					NotifyGameBlockColorToolSelected(_hotBar.ColorTools.Colors[BlockColor.Green]);
					break;
				
				case HotBarTab.Type.MidgroundArt:
					NotifyArtToolSelected(_hotBar.ArtTools.GetByIndex(0));
					break;
			}
		}
		
		/// <summary>
		/// Every button first closes any marquee. An unhandled button type throws
		/// NotImplementedException.
		/// </summary>
		public void NotifyGlobalSettingsButtonClicked(GameEditorGlobalSettings.SettingsButton button)
		{
			NotifyMarqueeToggleOff();

			switch(button.type)
			{
				case GameEditorGlobalSettings.Type.Character:
					// The popup opens on the hero's start coordinate. While it is shown, the start
					// position handle is hidden, and the listener shows it again when the popup
					// hides.
					var fakeBlock = new Block((byte)BlockColor.Character, _state.game.AssetData.character, null, null);
					_configPopupController.SetCharacterLabHeaderText(true);
					// A temporary character (Purple) block wraps the hero so the character lab popup
					// can edit it. Its Asset is read back as the new character on confirm.
					if(_configPopupController.TryOpenPopupForBlock(_state,
						new ConfigPopupTransitionData(fakeBlock, _state.game.playerStartCoordinate, _camera),
						new ConfigTransitionListener(null, _startPosMover.ShowHandle), ()=>
						{
							var character = fakeBlock.Asset as Character;
							_state.game.AssetData.character = character;
							_globalSettings.UpdateDisplay(character);

							_cartridge.Initialize(_state.gameSettings.Cartridge, _state.gameSettings.CartridgeFillColor, _state.game.AssetData.character.GetPose(_state.gameSettings.CartridgePose));

							foreach(var renderer in _characterRenderers)
							{
								renderer.SetAsset(character, SyncAnimationPhase.ON);
							}
						}))
					{
						_startPosMover.HideHandle();
					}
					break;
				
				case GameEditorGlobalSettings.Type.Background:
					// After the chosen background downloads, it is stored in the game, shown in
					// the settings and rendered, then the library closes.
					LibraryOverlay.TryShow(AssetType.Background, (view) =>
					{
						var bgView = view as BackgroundContentView;
						bgView.DownloadAsset((data) =>
						{
							_state.game.AssetData.background = data.asset;
							_globalSettings.UpdateDisplay(data.asset);
							_backgroundRenderer.Initialize(data.asset);
							LibraryOverlay.Hide();
						});
					}, null, LibraryController.Category.MyStuff, TapOverlayEffect.DarkenedGrayscale, Direction.Down, null, null);
					break;

				case GameEditorGlobalSettings.Type.Music:
					_musicLibrary.Show();
					break;

				default:
					throw new NotImplementedException(string.Format("{0} not specified for type: {1}",
						nameof(NotifyGlobalSettingsButtonClicked), button.type));
			}
		}

		/// <summary>
		/// Setting Triggers also makes it the stored mode. BlockColor in the next method works the
		/// same way.
		/// </summary>
		public void NotifyTriggerToolSelected(EditorTriggerTool tool)
		{
			DropAndClearSelection();
			_state.interactionType = InteractionType.Triggers;
			_state.activeTriggerTool = tool;
			_hotBar.HandleTriggerToolSelected(tool);
		}

		public void NotifyGameBlockColorToolSelected(GameBlockColorTool tool)
		{
			DropAndClearSelection();
			_state.interactionType = InteractionType.BlockColor;
			_state.activeColorTool = tool;
			_hotBar.HandleBlockColorToolSelected(tool);
		}

		public void NotifyArtToolSelected(ArtTool tool, bool selectOnly = false)
		{
			DropAndClearSelection();

			// The library toggles when the tool is empty or already active and selectOnly is
			// false. Tapping the same filled tool twice opens the library; tapping a different
			// filled tool just selects it.
			var shouldToggleLibraryOverlay = !selectOnly && (tool.Asset == null || tool == _state.artTool);

			_state.artTool = tool;

			_hotBar.HandleArtToolSelected(tool, shouldToggleLibraryOverlay);

			// The index is remembered per list: Asset interaction stores into _artToolIndex,
			// Midground into _mgArtToolIndex. Any other interaction stores nothing.
			if(_state.interactionType == InteractionType.Asset)
			{
				_artToolIndex = tool.GetIndex();
			}else if (_state.interactionType == InteractionType.Midground)
			{
				_mgArtToolIndex = tool.GetIndex();
			}
		}

		/// <summary>
		/// Puts the asset into the quick art list that matches the current interaction and reloads
		/// the hot bar at that position. It then lifts the input block registered for the art
		/// tools.
		/// </summary>
		public void OnSetAsset(Asset asset, int position)
		{
			if(_state.interactionType == InteractionType.Asset)
			{
				_state.game.AssetData.quickArt.AddAssetAtPosition(asset, position);
				_artToolIndex = _hotBar.LoadArtState(_state.game.AssetData.quickArt.Assets, position);
			}else if (_state.interactionType == InteractionType.Midground)
			{
				_state.game.AssetData.mgQuickArt.AddAssetAtPosition(asset, position);
				_mgArtToolIndex = _hotBar.LoadArtState(_state.game.AssetData.mgQuickArt.Assets, position);
			}

			InputBlockingManager.Instance.UnregisterBlock(_hotBar.ArtTools);
		}

		public void NotifyHotBarTabSelected(HotBarTab tab)
		{
			DropAndClearSelection();
			if(tab.HotType != HotBarTab.Type.Art || tab.HotType != HotBarTab.Type.MidgroundArt)
			{
				if(_hotBar.ArtTools.LibraryVisible)
				{
					LibraryOverlay.Hide();
				}
			}
			
			// An unknown tab type logs and returns before HandleTabSelected, so the hot bar isn't
			// switched.
			switch(tab.HotType)
			{
				case HotBarTab.Type.BlockColors:
					SetUpBlockMode();
					break;

				case HotBarTab.Type.Art:
					SetUpArtMode();
					break;
				
				case HotBarTab.Type.Config:
					SetUpConfigMode();
					break;
				
				case HotBarTab.Type.MidgroundArt:
					SetUpMidgroundArtMode();
					break;

				case HotBarTab.Type.Triggers:
					SetupTriggersMode();
					break;
					
				default:
					Debug.LogError("NOT IMPLEMENTED: " + tab.HotType.ToString());
					return;
			}
			
			_hotBar.HandleTabSelected(tab);
		}

		/// <summary>
		/// Block mode is the only mode that adds the AR layer to the camera's culling mask; every
		/// other setup clears that bit.
		/// </summary>
		private void SetUpBlockMode()
		{
			BlockColorTintShifter.Instance.ActivateXRay(_hotModeTransitionDuration);
			_backgroundRenderer.Tint(_backgroundBlockModeTint, _hotModeTransitionDuration);
			// ORing in the bit makes the layer render. The other modes use AND with its complement
			// to hide it.
			_camera.cullingMask = _camera.cullingMask | (1<<(LayerMask.NameToLayer("AR")));

			_state.interactionType = InteractionType.BlockColor;

			TriggerableEditorTile.HideTriggerIndicators();
			ConfigurableEditorTile.HideConfigIndicators();
		}

		private void SetUpArtMode()
		{
			BlockColorTintShifter.Instance.ActivateNormal(_hotModeTransitionDuration);
			_backgroundRenderer.Tint(_backgroundNormalTint, _hotModeTransitionDuration);
			_camera.cullingMask = _camera.cullingMask & ~(1<<(LayerMask.NameToLayer("AR")));

			_state.interactionType = InteractionType.Asset;
			// Reloads the art quick list and keeps whatever index LoadArtState returns as the
			// current art selection.
			_artToolIndex = _hotBar.LoadArtState(_state.game.AssetData.quickArt.Assets, _artToolIndex);
			
			TriggerableEditorTile.HideTriggerIndicators();
			ConfigurableEditorTile.HideConfigIndicators();
		}
		
		private void SetUpMidgroundArtMode()
		{
			BlockColorTintShifter.Instance.ActivateMidground(_hotModeTransitionDuration);
			_backgroundRenderer.Tint(_backgroundBlockModeTint, _hotModeTransitionDuration);
			_camera.cullingMask = _camera.cullingMask & ~(1<<(LayerMask.NameToLayer("AR")));

			_state.interactionType = InteractionType.Midground;
			_mgArtToolIndex = _hotBar.LoadArtState(_state.game.AssetData.mgQuickArt.Assets, _mgArtToolIndex);
			
			TriggerableEditorTile.HideTriggerIndicators();
			ConfigurableEditorTile.HideConfigIndicators();
		}

		private void SetupTriggersMode()
		{
			BlockColorTintShifter.Instance.ActivateTriggers(_hotModeTransitionDuration);
			_backgroundRenderer.Tint(_backgroundTriggersModeTint, _hotModeTransitionDuration);
			_camera.cullingMask = _camera.cullingMask & ~(1<<(LayerMask.NameToLayer("AR")));

			_state.interactionType = InteractionType.Triggers;
			
			ConfigurableEditorTile.HideConfigIndicators();
			TriggerableEditorTile.ShowTriggerIndicators();

			StartCoroutine(WaitForEndOfFrameThenSelectTool());
		}

		private System.Collections.IEnumerator WaitForEndOfFrameThenSelectTool()
		{
			//Wait for the first frame so we don't potentially start/complete a tap gesture on the same frame as this:
			//tapping the triggers tab to display triggers, immediately creating a trigger
			yield return new WaitForEndOfFrame();
			NotifyTriggerToolSelected(_hotBar.TriggerTools.DefaultTriggerTool);
		}

		private void SetUpConfigMode()
		{
			BlockColorTintShifter.Instance.ActivateConfig(_hotModeTransitionDuration);
			_backgroundRenderer.Tint(_backgroundConfigModeTint, _hotModeTransitionDuration);
			_camera.cullingMask = _camera.cullingMask & ~(1<<(LayerMask.NameToLayer("AR")));
			
			_state.interactionType = InteractionType.Config;
			TriggerableEditorTile.HideTriggerIndicators();
			ConfigurableEditorTile.ShowConfigIndicators();
		}

		/// <summary>
		/// Maps the touch to a map cell, then may change the interaction. A touch on the start
		/// coordinate becomes StartPosition in any mode. In a marquee, a touch on a selected tile
		/// becomes a move. In a move, a touch off the selection falls back to the marquee and drops
		/// it. Example: a block selected at (5,5) and moved by (2,0) is hit by a touch at (7,5),
		/// since (7,5) minus (2,0) is (5,5).
		/// </summary>
		public void NotifyPointerDown(PointerEventData eventData)
		{
			_state.locationsTouchedByCurrentGesture.Clear();
			GetLocationInGameMap(eventData.position, out var localPos, out var location);

			if(location == _state.game.playerStartCoordinate)
			{
				_state.interactionType = InteractionType.StartPosition;
			}
			else if(_state.interactionType == InteractionType.Marquee && _state.selectedBlocks.ContainsKey(location - _state.moveTotalDelta))
			{
				_state.interactionType = InteractionType.Move;
			}
			else if(_state.interactionType == InteractionType.MidgroundMarquee && _state.selectedMidgrounds.ContainsKey(location - _state.moveTotalDelta))
			{
				_state.interactionType = InteractionType.MidgroundMove;
			}
			else if(_state.interactionType == InteractionType.Move && !_state.selectedBlocks.ContainsKey(location - _state.moveTotalDelta))
			{ 
				_state.interactionType = InteractionType.Marquee;
				DropAndClearSelection();
				TODO.Log("Return here so we don't immeditately begin a new selection. Should also do some state tracking here to prevent the selection from continuing on hold");
			}else if(_state.interactionType == InteractionType.MidgroundMove && !_state.selectedMidgrounds.ContainsKey(location - _state.moveTotalDelta))
			{
				_state.interactionType = InteractionType.MidgroundMarquee;
				DropAndClearSelection();
				TODO.Log("Return here so we don't immeditately begin a new selection. Should also do some state tracking here to prevent the selection from continuing on hold");
			}

			// Drops a block selection whenever the previous interaction was Marquee and this touch
			// didn't start a move, for example a touch on the start position. The next check does
			// the same for midgrounds.
			if(_state.interactionType != InteractionType.Move && _state.previousInteractionType == InteractionType.Marquee && _state.selectedBlocks.Count > 0)
			{
				DropAndClearSelection();
			}
			
			if(_state.interactionType != InteractionType.MidgroundMove && _state.previousInteractionType == InteractionType.MidgroundMarquee && _state.selectedMidgrounds.Count > 0)
			{
				DropAndClearSelection();
			}

			switch(_state.interactionType)
			{
				case InteractionType.BlockColor:
					// Falls back to the Green tool if none is active, so a first touch in block
					// mode always paints.
					if(_state.activeColorTool == null)
					{
						NotifyGameBlockColorToolSelected(_hotBar.ColorTools.Colors[BlockColor.Green]);
					}
					SetBlockAtLocationWithCurrentTool(location);
					_miniMap.UpdateMapVisuals(_state.game, SpriteProvider.Instance.SpawnGameMapSprite);
					break;
				
				case InteractionType.Asset:
					if(_state.artTool == null)
					{
						TODO.Log("Shake the art toolbar or something to teach people to make a selection to decorate.");
						return;
					}
					SetAssetAtLocationWithCurrentTool(location);
					break;
				
				case InteractionType.Midground:
					if (_state.artTool == null)
					{
						TODO.Log("Shake the art toolbar or something to teach people to make a selection to decorate midgrounds.");
						return;
					}
					SetMidgroundAssetAtLocationWithCurrentTool(location);
					break;
				
				// Hands the gesture to the start position mover and hides the selection mover
				// while the start position is dragged.
				case InteractionType.StartPosition:
					_selectionMover.StopTracking();
					_startPosMover.HandlePointerDown(localPos, location);
					_selectionMover.gameObject.SetActive(false);
					break;
				
				case InteractionType.Move:
				case InteractionType.MidgroundMove:
					// Records where the move began and the camera's cell offset from the start
					// coordinate. It then parents the start marker to the camera, hides it, and
					// lets the selection mover track the drag in the selection loader's space.
					if(_state.selectedBlocks.Count > 0 || _state.selectedMidgrounds.Count > 0)
					{
						_state.moveSelectionStartLocation = location;
						_state.moveTestLocationCamDelta = _camera.transform.localPosition.FloorToPoint() - _state.game.playerStartCoordinate;
						_startPosMover.ReparentTrackedTransformToCamera();
						_startPosMover.gameObject.SetActive(false);
						_selectionMover.gameObject.SetActive(true);
						_startPosMover.StopTracking();
						_selectionMover.HandlePointerDown(localPos, location, _selectionTileLoader.Wrapper);
						_selectionContextTools.HandleSelectionPointerDown();
					}
					break;
				
				case InteractionType.Marquee:
				case InteractionType.MidgroundMarquee:
					// Touching empty space in a marquee clears the old selection; the following
					// hold events build a new one.
					DropAndClearSelection();
					break;
				
				default:
					Debug.LogWarning("No interaction implementation specified, bailing: " + _state.interactionType.ToString());
					break;
		   }
		}
		
		/// <summary>
		/// Called repeatedly while the pointer is held, with the same cell mapping as pointer down.
		/// Each interaction continues the gesture that pointer down started.
		/// </summary>
		public void NotifyHold(PointerEventData eventData)
		{
			GetLocationInGameMap(eventData.position, out var localPos, out var location);
			
			switch(_state.interactionType)
			{
				case InteractionType.BlockColor:
					SetBlockAtLocationWithCurrentTool(location);
					_miniMap.UpdateMapVisuals(_state.game, SpriteProvider.Instance.SpawnGameMapSprite);
					break;
				case InteractionType.Asset:
					SetAssetAtLocationWithCurrentTool(location);
					break;
				case InteractionType.Midground:
					SetMidgroundAssetAtLocationWithCurrentTool(location);
					break;
				case InteractionType.StartPosition:
					// The start coordinate is written on every hold event and isn't registered
					// with undo.
					_state.game.playerStartCoordinate = location;
					_startPosMover.HandleHold(localPos, location);
					break;
				
				case InteractionType.Marquee:
					TryAddTileToSelection(location);
					break;
				
				case InteractionType.MidgroundMarquee:
					TryAddMidgroundTileToSelection(location);
					break;
					
				case InteractionType.Move:
				case InteractionType.MidgroundMove:
					_selectionMover.HandleHold(localPos, location);
					break;
			}
		}
		
		/// <summary>
		/// Only Config and Triggers act on a click; the other interactions work through pointer
		/// down and hold.
		/// </summary>
		public void NotifyPointerClick(PointerEventData eventData)
		{
			switch(_state.interactionType)
			{
				case InteractionType.Config:
					GetLocationInGameMap(eventData.position, out var localPos, out var configurableLocation);

					if(_state.game.Blocks.TryGetValue(configurableLocation, out var block))
					{
						// The popup edits a clone. The live tile is hidden once the popup opens,
						// redrawn from the clone when it hides, and on confirm the clone replaces
						// the block in game data. This edit isn't registered with undo.
						var clonedBlock = block.Clone();

						_configPopupController.SetCharacterLabHeaderText(false);
						if(_configPopupController.TryOpenPopupForBlock(_state,
							new ConfigPopupTransitionData(clonedBlock, configurableLocation, _camera),
							new ConfigTransitionListener(null, () => { _tileLoader.UpdateTileDataAtLocation(configurableLocation, clonedBlock); }),
							() =>
							{
								_state.game.RemoveBlockAtLocation(configurableLocation);
								_state.game.SetBlockAtLocation(configurableLocation, clonedBlock);
								_tileLoader.UpdateTileDataAtLocation(configurableLocation, clonedBlock);
							}))
						{
							_tileLoader.UpdateTileDataAtLocation(configurableLocation, null);
						}
					}
					break;
					case InteractionType.Triggers:

					// Reuses the localPos variable declared in the Config case, since every case
					// of a switch shares one scope.
					GetLocationInGameMap(eventData.position, out localPos, out var triggerableLocation);

					SetTriggerAtLocationWithCurrentTool(triggerableLocation);

					break;
			}
		}

		/// <summary>
		/// Resets both selections and the selection loader. A null or empty list just reports the
		/// selection as dropped; otherwise each location is re-added as a block only.
		/// </summary>
		private void SetSelection(List<IntPoint2D> locations)
		{
			_state.selectedBlocks.Clear();
			_state.selectedMidgrounds.Clear();
			_selectionTileLoader.Clear();

			if(locations == null || locations.Count == 0)
			{
				_selectionContextTools.HandleSelectionDropped();
				return;
			}

			foreach(var location in locations)
			{
				TryAddTileToSelection(location);
			}
			
			_selectionContextTools.HandleSelectionPointerUp();
		}

		private void TryAddTileToSelection(IntPoint2D location)
		{
			// Cells without a block and cells already selected are ignored, so repeated hold
			// events over one cell add it once.
			if(!_state.game.Blocks.TryGetValue(location, out var block) || _state.selectedBlocks.ContainsKey(location))
			{
				return;
			}

			if(_state.selectedBlocks.Count == 0)
			{
				//Selection is going from empty to non empty, want to show the context tools
				_selectionContextTools.HandleSelectionCreated();
				_selectionTileLoader.enabled = true;
				//If the bloxel eraser tool is on, going to want to snap the hotbar back to the marquee tab when a tile is erased
				//and the selection is created because it's such an effective workflow to select some stuff and then craft it into
				//a new selection and edit/relocate it
				if(_state.interactionType != InteractionType.Marquee)
				{
					_hotBar.SelectMarquee();
				}
			}

			_state.selectedBlocks.Add(location, block);
			// Only the loader's tile is cleared. The block stays in _state.game.Blocks, so game
			// data still contains it.
			_tileLoader.UpdateTileDataAtLocation(location, null); // wipe the block from the main game data while it's selected, but leave undo/redo behavior as is
			_selectionTileLoader.TryAddTileAtLocation(_tileLoader.Wrapper, location, block.Asset, block.blockColor);
		}
		
		private void TryAddMidgroundTileToSelection(IntPoint2D location)
		{
			if (!_state.game.Midground.TryGetValue(location, out var midground) || _state.selectedMidgrounds.ContainsKey(location))
			{
				return;
			}

			if (_state.selectedMidgrounds.Count == 0)
			{
				// Selection is going from empty to non empty, want to show the context tools
				_selectionContextTools.HandleSelectionCreated();
				_selectionTileLoader.enabled = true;
				//If the bloxel eraser tool is on, going to want to snap the hotbar back to the marquee tab when a tile is erased
				//and the selection is created because it's such an effective workflow to select some stuff and then craft it into
				//a new selection and edit/relocate it
				if(_state.interactionType != InteractionType.MidgroundMarquee)
				{
					_hotBar.SelectMarquee();
				}
			}

			_state.selectedMidgrounds.Add(location, midground);
			_tileLoader.UpdateMidgroundTileDataAtLocation(location, null); // wipe the midground from the main game data while it's selected, but leave undo/redo behavior as is
			// Midground selection tiles are rendered with the Ice block color byte.
			_selectionTileLoader.TryAddTileAtLocation(_tileLoader.Wrapper, location, midground.Asset, (byte)BlockColor.Ice);
		}
		
		/// <summary>
		/// Builds a fresh block from the tool's color, using the default decoration for that color
		/// and config data when the tool has a config type. The None color yields null, which
		/// erases. Undo and the loader are updated only when SetBlockAtLocation reports a change,
		/// with the displaced block recorded as the undo "before".
		/// </summary>
		private void SetBlockAtLocationWithCurrentTool(IntPoint2D location)
		{
			if(_state.activeColorTool == null || !_state.locationsTouchedByCurrentGesture.Add(location))
			{
				// Either there's no active tool (won't really be in this case at this point since initialize game prefs to eraser, but this is more of a safety catch) or we're trying to set a block that's between frames plotted already this gesture.
				return;
			}

			var color = _state.activeColorTool.BlockColor;
			var configType = _state.activeColorTool.ConfigType;

			ConfigData configData = null;
			if(configType != ConfigData.Type.None)
			{
				// Only a Pink block's config receives the game's hero character; other colors get
				// null.
				configData = ConfigData.Create(color, configType, color == BlockColor.Pink ? _state.game.AssetData.character : null);
			}

			var block = color == BlockColor.None
				? null
				: new Block((byte)color, DefaultAssets.Instance.Decorations[(byte)color], configData, null);

			if(_state.game.SetBlockAtLocation(location, block, out var oldBlock))
			{
				_undoRedo.RegisterBlockChange(location, oldBlock, block);
				_tileLoader.UpdateTileDataAtLocation(location, block);
			}
		}

		/// <summary>
		/// Only re-skins a cell that already holds a block. The clone keeps its color and config,
		/// and an empty cell is left unchanged.
		/// </summary>
		private void SetAssetAtLocationWithCurrentTool(IntPoint2D location)
		{
			if (_state.artTool == null || !_state.locationsTouchedByCurrentGesture.Add(location))
			{
				// Either there's no active factory tool so can't paint a decoration (won't really be in this case yet, but could be if we allow favoriting or using default factory decorations)
				// or we're trying to set a decoration between frames plotted already this gesture.
				return;
			}

			var asset = _state.artTool.Asset;
			if (asset is Decoration || asset is Character)
			{
				if (_state.game.Blocks.TryGetValue(location, out var existingBlock))
				{
					var replacementBlock = existingBlock.Clone();
					replacementBlock.Asset = _state.artTool.Asset;

					// A power-up (Pink) block whose config is PowerupCharacter also holds a character
					// reference. It is kept pointing at the new art so that the config and the
					// visuals stay in sync.
					if (replacementBlock.blockColor == (byte)BlockColor.Pink && replacementBlock.Asset is Character && replacementBlock.configData is PowerupCharacter)
					{
						((PowerupCharacter) replacementBlock.configData).character = replacementBlock.Asset as Character;
					}

					// Undo is registered with the original block and the clone, so undoing
					// restores the previous art.
					if (_state.game.SetBlockAtLocation(location, replacementBlock))
					{
						_undoRedo.RegisterBlockChange(location, existingBlock, replacementBlock);
						_tileLoader.UpdateTileDataAtLocation(location, replacementBlock);
					}
				}
			}
			else
			{
				Debug.LogWarning("Attempted to use decoration tool, nothing assigned.");
				// Attempted to use Decoration type but no decorations are assigned.
			}
		}
		/// <summary>
		/// Does nothing when the cell has no midground tile.
		/// </summary>
		private void RemoveMidGroundAssetAtCurrentLocation(IntPoint2D location)
		{
			if (_state.game.Midground.TryGetValue(location, out var oldMidground))
			{
				if (_state.game.RemoveMidgroundAtLocation(location))
				{
					// The undo entry for a removal records the cleared cell (null) as its "after"
					// value, as the game data and tile loader have it.
					_undoRedo.RegisterMidgroundChange(location, oldMidground, null);
					_tileLoader.UpdateMidgroundTileDataAtLocation(location, null);
				}
			}
		}
		
		/// <summary>
		/// Erases when the eraser is active; otherwise re-skins an existing tile's clone or creates
		/// a new tile. Either way the location must not have been touched earlier in this gesture,
		/// and an art tool must be set.
		/// </summary>
		private void SetMidgroundAssetAtLocationWithCurrentTool(IntPoint2D location)
		{
			if (_state.artTool == null || !_state.locationsTouchedByCurrentGesture.Add(location))
			{
				// Either there's no active factory tool so can't paint midground decorations (won't really be in this case yet, but could be if we allow favoriting or using default factory decorations)
				// or we're trying to set a midground decoration between frames plotted already this gesture.
				return;
			}
			
			// The eraser is active, so try deleting
			if (_hotBar.Eraser.IsActive)
			{
				RemoveMidGroundAssetAtCurrentLocation(location);
				return;
			}

			// Otherwise, try placing a decoration
			var asset = _state.artTool.Asset;
			if (asset is Decoration || asset is Character)
			{
				if (_state.game.Midground.TryGetValue(location, out var oldMidground))
				{
					var replacementTile = oldMidground.Clone();
					replacementTile.Asset = _state.artTool.Asset;

					if (_state.game.SetMidgroundAtLocation(location, replacementTile))
					{
						_undoRedo.RegisterMidgroundChange(location, oldMidground, replacementTile);
						_tileLoader.UpdateMidgroundTileDataAtLocation(location, replacementTile);
					}
				}
				else
				{
					var replacementTile = new MidgroundTile(_state.artTool.Asset);
					
					if (_state.game.SetMidgroundAtLocation(location, replacementTile))
					{
						// oldMidground is null here because TryGetValue failed, so undo records an
						// empty cell as the "before" value.
						_undoRedo.RegisterMidgroundChange(location, oldMidground, replacementTile);
						_tileLoader.UpdateMidgroundTileDataAtLocation(location, replacementTile);
					}
				}
			}
		}
		
		/// <summary>
		/// Adds a track id once and fetches its bundle only the first time it is added.
		/// </summary>
		private void UpdateMusicListAndDownload(byte musicChoice)
		{
			if(!_state.game.MusicTriggerTrackList.Contains(musicChoice))
			{
				_state.game.MusicTriggerTrackList.Add(musicChoice);
				ServicesManager.Instance.S3DataService.TryFetchMusicBundle(musicChoice, null);
			}
		}

		/// <summary>
		/// Clamps the local position to 0..168 before flooring, so touches off the map land on edge
		/// cells. For example, a local x of 200.3 becomes cell 168, and -4 becomes cell 0.
		/// </summary>
		private void GetLocationInGameMap(Vector2 screenPos, out Vector3 localPosition, out IntPoint2D location)
		{
			localPosition = screenPos.ToLocalPosition(_camera, _tileLoader.Wrapper)
				.Clamp(new Vector3(0, 0, 0), new Vector3(168, 168, 0));

			location = localPosition.FloorToPoint().ClampInclusiveMax(0, 0, 168, 168);
		}

		/// <summary>
		/// Passed to TryPlayTrack as the before-loading callback, showing the indicator with the
		/// global track's title. PostfetchMusicTracks hides it again.
		/// </summary>
		private void PrefetchMusicTracks()
		{
			Debug.Log("PrefetchMusicTracks");
			_trackLoadingIndicator.Initialize(this, S3DataService.MusicTracks[(int) _state.gameSettings.GlobalMusic].title, null).Show(shouldAnimate: false);
		}

		private void PostfetchMusicTracks()
		{
			Debug.Log("PostfetchMusicTracks");
			_trackLoadingIndicator.Hide(shouldAnimate: false);
		}

		/// <summary>
		/// Saves, closes any marquee and starts gameplay at the camera's cell with the editor
		/// canvas and tile loader hidden. The end-test button, pause quit, end flag, death cover
		/// and player death all route to EndTestGameplay, which unsubscribes every one of them.
		/// </summary>
		private void PlayGame()
		{
			SaveGame();
		
			_testGameplayButton.gameObject.SetActive(false);
			AnalyticsManager.BeginEditorGameplay();
			
			NotifyMarqueeToggleOff();
			_controller.OnTestGameplayStart();
			// Floors the camera's wrapper-space position, so gameplay starts in the cell at the
			// view's center.
			var camLocationInGameSpace = _tileLoader.Wrapper.InverseTransformPoint(CameraTransform.position);
			_gameplayController.StartTestGameplay(_state.gameMetaData, camLocationInGameSpace.FloorToPoint(), ElementType.GroupTopDownAll);
			_editorCanvas.enabled = false;
			_tileLoader.gameObject.SetActive(false);
			
			var endTestButton = Instantiate(_endTestPrefab, _hudItemContainer).GetComponent<UIInteractable>();
			endTestButton.transform.SetAsLastSibling();
			endTestButton.OnClick += EndTestGameplay;

			_pauseMenu.OnQuitSelected.AddListener(EndTestGameplay);

			_gameplayController.OnEndFlag += EndTestGameplay;
			_gameplayController.DeathTransition.OnCover.AddListener(EndTestGameplay);

			// Caches the editor music before the game's track starts, so OnExitTestComplete can
			// restore it.
			CacheCurrentMusic();

			var globalMusic = _state.gameSettings.GlobalMusic;
			// IsTesting is already true here, because the canvas was disabled above.
			ServicesManager.Instance.S3DataService.TryPlayTrack(globalMusic, IsTesting, PrefetchMusicTracks, PostfetchMusicTracks);
			_gameplayController.OnPlayerDeath += EndTestGameplay;
			
			// The tint mode is stored here and restored by UpdateFromPreviousMode in
			// EndTestGameplay.
			BlockColorTintShifter.Instance.SetPreviousMode();
			BlockColorTintShifter.Instance.ActivateNormal(_hotModeTransitionDuration);
			
			void EndTestGameplay()
			{
				_trackLoadingIndicator.Hide(shouldAnimate: true);
				BlockColorTintShifter.Instance.UpdateFromPreviousMode(_hotModeTransitionDuration);
				PrefsManager.IncrementGameEditCount();
				// The rating popup is offered only after at least five edit sessions and only when
				// the ratings manager allows it.
				if (RatingsManager.ShouldTryShowRatingPrompt() && PrefsManager.EditGameCount >= 5)
				{
					SingletonComponent<NotificationCenter>.Instance.ShowRatingPopup();
				}

				_gameplayController.OnPlayerDeath -= EndTestGameplay;
				_gameplayController.OnEndFlag -= EndTestGameplay;
				_gameplayController.DeathTransition.OnCover.RemoveListener(EndTestGameplay);
				
				endTestButton.OnClick -= EndTestGameplay;
				Destroy(endTestButton.gameObject);
				_pauseMenu.OnQuitSelected.RemoveListener(EndTestGameplay);

				var playerLocationInGameMap = _gameplayController.PlayerPosition.FloorToPoint();

				var newCameraPosition = playerLocationInGameMap.ToLocalPosition(0.5f, 0.5f);
				newCameraPosition.z = CameraTransform.localPosition.z;

				// Where the player stopped becomes the new start coordinate, and the camera moves
				// to that cell.
				_state.game.playerStartCoordinate = playerLocationInGameMap;

				// Subscribes before calling EndTestGameplay so the completion event isn't missed.
				// The handler removes itself once it runs.
				_gameplayController.OnTestExitComplete += OnExitTestComplete;
				_gameplayController.EndTestGameplay(newCameraPosition);

				void OnExitTestComplete()
				{
					_gameplayController.OnTestExitComplete -= OnExitTestComplete;

					_startPosMover.SetTrackedTransformPosition(newCameraPosition);
					CameraTransform.localPosition = newCameraPosition;
					
					_testGameplayButton.gameObject.SetActive(true);
					_editorCanvas.enabled = true;
					_tileLoader.gameObject.SetActive(true);
					AnalyticsManager.EndEditorGameplay();

					SingletonComponent<SoundManager>.Instance.PlayMusic(SceneMusic);
					_controller.OnTestGameplayEnd();
				}
			}
		}

		/// <summary>
		/// A null factory or a null result leaves CaptureManager null, and Init is skipped.
		/// </summary>
		public void OnCapturePressed()
		{
			CaptureManager = OnCaptureClicked?.Invoke();
			if (CaptureManager != null)
			{
				CaptureManager.Init(this);
			}
		}

		public void CacheCurrentMusic()
		{
			SceneMusic = SoundManager.Instance.currentActiveMusic;
		}
		
		
		/// <summary>
		/// Writes the choice into both the state settings and the metadata settings, fetches the
		/// track bundle, updates the music icon and restarts the cached scene music.
		/// </summary>
		public void OnTrackSelected(TrackInfo trackInfo)
		{
			_musicLibrary.Hide();
			_state.gameSettings.SetMusic(trackInfo.choice);
			_state.gameMetaData.settings.SetMusic(trackInfo.choice);
			ServicesManager.Instance.S3DataService.TryFetchMusicBundle(trackInfo.choice, null);
			_globalSettings.UpdateDisplay(_musicLibrary.Tracks[(int) trackInfo.choice].sprite);
			SingletonComponent<SoundManager>.Instance.PlayMusic(SceneMusic);
		}

		public void OnTrackPreview(MusicLibraryItem libraryItem)
		{
			_musicLibrary.PreviewTrack(libraryItem);
		}

		public void OnStopPreview()
		{
			_musicLibrary.StopPreview();
		}

		public void OnMusicLibraryOpen()
		{
			_musicLibrary.Show();
		}

		/// <summary>
		/// Without an active session it returns silently and the callback is never invoked. A save
		/// builds fresh metadata from state and marks it with status "active".
		/// </summary>
		public void SaveGame(Action<IAssetMetaData> callback = null)
		{
			if(!UserSessionPrefs.HasActiveSession())
			{
				return;
			}
			
			Debug.Log("<color=orange>SAVE GAME</color>");
			// Every save increments syncVersion, even if nothing changed. Autosaves on focus
			// loss, pause and disable all advance it.
			var metaToSave = new GameMetaData(_state.gameTitle, UserSessionPrefs.ActiveUser._id, _state.serverId, ++_state.syncVersion, "active", _state.gameSettings, _state.packTag, _state.game);
			// Stamps the running application version onto both the saved asset and the live game.
			metaToSave.asset.builtWithVersion = _state.game.builtWithVersion = Application.version;

			SingletonComponent<AssetManager>.Instance.Save(metaToSave, callback);
		}
		
		public void OnEditorMapDismiss()
		{
			_controller.OnEditorMapDestroy();
			GameEditorMap = null;
			
			SoundManager.PlayOneShot(_mapCloseSfx);
		}

		/// <summary>
		/// Centers the camera and start marker in a 13-cell block: x 2, y 3 gives (32.5, 45.5), and
		/// the start coordinate becomes (32, 45).
		/// </summary>
		private void UpdateHeroRoom(int x, int y)
		{
			var gridCoord = new Vector3((x + 0.5f) * 13f, (y + 0.5f) * 13f);
			_startPosMover.SetTrackedTransformPosition(gridCoord);
			CameraTransform.localPosition = new Vector3(gridCoord.x, gridCoord.y, CameraTransform.localPosition.z);
			_state.game.playerStartCoordinate = gridCoord.FloorToPoint();
		}

		/// <summary>
		/// Keeps map coordinates within 0..168. For example, -3 becomes 0 and 200 becomes 168.
		/// </summary>
		private void ValidateBounds(ref int x, ref int y)
		{
			x = Mathf.Clamp(x, 0, 168);
			y = Mathf.Clamp(y, 0, 168);
		}

		/// <summary>
		/// Click and drag end play the hero move sound; plain drag updates silently.
		/// </summary>
		public void OnEditorMapClick(int x, int y)
		{
			ValidateBounds(ref x, ref y);
			
			GameEditorMap.AdjustHero(x, y);
			UpdateHeroRoom(x, y);
			
			SoundManager.PlayOneShot(_mapHeroMoveSfx);
		}

		public void OnEditorMapDrag(int x, int y)
		{
			ValidateBounds(ref x, ref y);
			
			GameEditorMap.AdjustHero(x, y);
			UpdateHeroRoom(x, y);
		}

		public void OnEditorMapDragEnd(int x, int y)
		{
			ValidateBounds(ref x, ref y);

			GameEditorMap.AdjustHero(x, y);
			UpdateHeroRoom(x, y);
			
			SoundManager.PlayOneShot(_mapHeroMoveSfx);
		}

		/// <summary>
		/// Clamps the coordinates but only forwards the pointer state to the map's hero; the
		/// coordinates aren't used.
		/// </summary>
		public void OnEditorMapPointerDown(int x, int y)
		{
			ValidateBounds(ref x, ref y);
			
			GameEditorMap.NotifyHeroOfPointerDown();
		}

		public void OnEditorMapPointerUp(int x, int y)
		{
			ValidateBounds(ref x, ref y);
			
			GameEditorMap.NotifyHeroOfPointerUp();
		}
	}
}
