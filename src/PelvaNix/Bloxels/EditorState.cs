/*
 * Holds the editor's session state in a ScriptableObject singleton that Instance loads from
 * Resources on first access: mode, tool mode, block color, palette choice, brush index, asset
 * tool, color palette, current project meta data and the active undo history. Most setters compare
 * the new value with the stored one, and only on a change store it and raise the matching event,
 * so listeners hear only real changes. OpenEditorForAsset stores the project, derives the mode
 * from the asset's runtime type, raises OnEditorSelected, then raises the one loaded event for
 * that asset type. Reset runs on both enable and disable, restores defaults and drops most
 * subscriptions, so listeners must subscribe again afterwards.
 */
using System;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EditorTools;

namespace PelvaNix.Bloxels {
	[CreateAssetMenu(menuName = "PelvaNix/Bloxels/EditorState")]
	public sealed class EditorState : ScriptableObject {
		public delegate void HandleBrushIndexChanged(int newIndex);
		public delegate void HandleQuickPaletteToolChange(Asset quickPaletteAsset);
		public delegate void HandleToolColorChanged(byte newColor);
		public delegate void HandleRegisterTapped(byte option);
		public delegate void HandlePaletteChoiceChanged(byte newPaletteChoice);
		public delegate void HandleToolModeChanged(ToolMode newMode);
		public delegate void HandleSplashPanelLoad(Mode mode);
		public delegate void HandleEditorSelected();
		public delegate void HandleAssetMetaDataLoaded<TAsset, TAssetMetaData>(TAssetMetaData asset)
			where TAsset : Asset
			where TAssetMetaData : AssetMetaData<TAsset>;
		public delegate void HandleAssetLoaded<T>(T asset) where T : Asset;
		public delegate void HandleUndo();
		public delegate void HandleRedo();

		public enum Mode {
			None = 0,
			Art = 1,
			Character = 2,
			Background = 3,
			Game = 4
		}

		public enum ToolMode : byte {
			None = 0,
			BlockColor = 1,
			Brush = 2,
			Asset = 3,
			Flood = 4,
			Eraser = 5,
			Move = 6,
			Config = 7
		}

		/// <summary>
		/// Cached by Instance; stays null until the first lookup succeeds.
		/// </summary>
		static EditorState _instance;


		public event HandleBrushIndexChanged OnBrushIndexChanged;
		public event HandleQuickPaletteToolChange OnQuickPaletteAssetChanged;
		public event HandleToolColorChanged OnToolColorChanged;
		public event HandleRegisterTapped OnRegisterTapped;
		public event HandlePaletteChoiceChanged OnPaletteChoiceChanged;
		public event HandleToolModeChanged OnToolModeChanged;
		public event HandleEditorSelected OnEditorSelected;
		public event HandleSplashPanelLoad OnSplashLoaded;

		public event HandleUndo OnUndo;
		public event HandleRedo OnRedo;

		public event HandleAssetMetaDataLoaded<Decoration, DecorationMetaData> OnDecorationMetaDataLoaded;
		public event HandleAssetMetaDataLoaded<Character, CharacterMetaData> OnCharacterMetaDataLoaded;
		public event HandleAssetMetaDataLoaded<Background, BackgroundMetaData> OnBackgroundMetaDataLoaded;
		public event HandleAssetMetaDataLoaded<Game, GameMetaData> OnGameMetaDataLoaded;

		public event HandleAssetLoaded<Decoration> OnDecorationLoaded;
		public event HandleAssetLoaded<Character> OnCharacterLoaded;
		public event HandleAssetLoaded<Background> OnBackgroundLoaded;
		public event HandleAssetLoaded<Game> OnGameLoaded;

		public Mode CurrentMode { get; private set; }
		public ToolMode CurrentToolMode { get; private set; }
		public byte CurrentBlockColorTool { get; private set; }
		public byte CurrentPaletteChoice { get; private set; }
		public Asset CurrentAssetTool { get; private set; }
		public int CurrentBrushIndex { get; private set; }
		public byte[] CurrentColorPalette { get; private set; }

		// Convenience Properties.
		public DecorationMetaData CurrentDecorationMetaData { get { return CurrentMetaData as DecorationMetaData; } }
		/// <summary>
		/// The as cast yields null when no project is set or the project is of another kind.
		/// </summary>
		public CharacterMetaData CurrentCharacterMetaData { get { return CurrentMetaData as CharacterMetaData; } }
		public BackgroundMetaData CurrentBackgroundMetaData { get { return CurrentMetaData as BackgroundMetaData; } }
		public GameMetaData CurrentGameMetaData { get { return CurrentMetaData as GameMetaData; } }

		/// <summary>
		/// These dereference CurrentMetaData, so they throw when no project has been set, unlike
		/// the meta data properties above.
		/// </summary>
		public Decoration CurrentDecoration { get { return CurrentMetaData.Asset as Decoration; } }
		public Character CurrentCharacter { get { return CurrentMetaData.Asset as Character; } }
		public Background CurrentBackground { get { return CurrentMetaData.Asset as Background; } }
		public Game CurrentGame { get { return CurrentMetaData.Asset as Game; } }

		/// <summary>
		/// Written by SetCurrentProject, but as a public field it can also be assigned directly.
		/// </summary>
		public IAssetMetaData CurrentMetaData;
		/// <summary>
		/// Only one step of history: SetToPreviousToolMode does not update this, so calling it
		/// twice does not toggle back.
		/// </summary>
		ToolMode _previousToolMode = ToolMode.None;
		UndoRedo _currentUndoRedo;

		public void OnEnable () {
			Reset();
		}

		public void OnDisable () {
			Reset();
		}

		public void Reset () {
			// Assigned directly here, whereas SetCurrentColorPalette stores the result of
			// ArrayUtilities.Copy.
			CurrentColorPalette = Frame.DefaultPaletteLookup;
			CurrentMode = Mode.None;
			CurrentToolMode = ToolMode.None;
			_previousToolMode = ToolMode.None;
			CurrentBlockColorTool = 0;
			CurrentPaletteChoice = 0;
			// The brush index defaults to 1, not 0.
			CurrentBrushIndex = 1;
			CurrentAssetTool = null;
			_currentUndoRedo = null;

			// OnSplashLoaded, OnUndo and OnRedo are not cleared here, so their subscribers survive
			// a Reset.
			OnToolModeChanged = null;
			OnToolColorChanged = null;
			OnBrushIndexChanged = null;
			OnPaletteChoiceChanged = null;
			OnQuickPaletteAssetChanged = null;
			OnRegisterTapped = null;
			OnEditorSelected = null;

			OnDecorationMetaDataLoaded = null;
			OnCharacterMetaDataLoaded = null;
			OnBackgroundMetaDataLoaded = null;
			OnGameMetaDataLoaded = null;
			OnDecorationLoaded = null;
			OnCharacterLoaded = null;
			OnBackgroundLoaded = null;
			OnGameLoaded = null;
		}

		public static EditorState Instance {
			get {
				// Unity's == also treats a destroyed object as null, so a destroyed instance is
				// loaded again.
				if (_instance == null) {
					_instance = LoadStateFromResources();
				}
				return _instance;
			}
		}

		static EditorState LoadStateFromResources () {
			// Resources.Load returns null when nothing is found at this path; Instance then
			// returns null and retries on the next access.
			return Resources.Load<EditorState>("ScriptableObjects/EditorState");
		}

		public void OpenSplashForMode (IAssetMetaData metaData) {
			// An asset type with no mapping gives Mode.None, which is still broadcast.
			CurrentMode = GetModeForAssetType(metaData.Asset.GetType());
			if (OnSplashLoaded != null) {
				OnSplashLoaded(CurrentMode);
			}
		}

		public void OpenEditorForAsset (IAssetMetaData metaData) {
			if (metaData == null) {
				throw new ArgumentNullException("Can't load null asset meta data.");
			}
			// The project is stored before any event fires, so handlers can read CurrentMetaData
			// and the Current* properties.
			SetCurrentProject(metaData);
			CurrentMode = GetModeForAssetType(metaData.Asset.GetType());
			if (OnEditorSelected != null) {
				OnEditorSelected();
			}
			// Runs after OnEditorSelected, so editor listeners are set up before the asset
			// arrives.
			LoadAsset(metaData);
		}

		public void SetCurrentProject (IAssetMetaData project) {
			CurrentMetaData = project;
		}

		void LoadAsset (IAssetMetaData metaData) {
			// Checks run in the order Decoration, Character, Background, Game; the first match
			// raises only its own event, and any other type raises nothing.
			Asset asset = metaData.Asset;

			Decoration decoration = asset as Decoration;
			if (decoration != null) {
				if (OnDecorationLoaded != null) {
					OnDecorationLoaded(decoration);
				}
				return;
			}

			Character character = asset as Character;
			if (character != null) {
				if (OnCharacterLoaded != null) {
					OnCharacterLoaded(character);
				}
				return;
			}

			Background background = asset as Background;
			if (background != null) {
				if (OnBackgroundLoaded != null) {
					OnBackgroundLoaded(background);
				}
				return;
			}

			Game game = asset as Game;
			if (game != null) {
				if (OnGameLoaded != null) {
					OnGameLoaded(game);
				}
			}
		}

		public void SaveCurrentProject () {
			AssetManager.Instance.Save(CurrentMetaData, null);
		}

		public void SetPaletteChoiceForCurrentBlockTool (byte newChoice) {
			// A palette choice is ignored while CurrentBlockColorTool is 0.
			if (CurrentPaletteChoice == newChoice || CurrentBlockColorTool == 0) {
				return;
			}

			CurrentPaletteChoice = newChoice;
			if (OnPaletteChoiceChanged != null) {
				OnPaletteChoiceChanged(newChoice);
			}
		}

		public void SetCurrentColorPalette (byte[] palette) {
			// Contents are compared, so passing an equal palette skips the copy.
			if (ArrayUtilities.Matches(CurrentColorPalette, palette)) {
				return;
			}

			CurrentColorPalette = ArrayUtilities.Copy(palette);
		}

		public void SetAssetTool (Asset quickPaletteAsset) {
			// Casting to object compares references with the built-in operator, so no == overload
			// on Asset is used.
			if ((object)CurrentAssetTool == (object)quickPaletteAsset) {
				return;
			}

			CurrentAssetTool = quickPaletteAsset;
			if (OnQuickPaletteAssetChanged != null) {
				OnQuickPaletteAssetChanged(quickPaletteAsset);
			}
		}

		public void SetToolColor (byte color) {
			// Every nonzero tap raises OnRegisterTapped, even when the color is unchanged; 0 never
			// raises it but can still change the color below.
			if (color != 0) {
				if (OnRegisterTapped != null) {
					OnRegisterTapped(color);
				}
			}

			if (CurrentBlockColorTool == color) {
				return;
			}

			CurrentBlockColorTool = color;
			if (OnToolColorChanged != null) {
				OnToolColorChanged(color);
			}
		}

		public void SetToolMode (ToolMode mode) {
			if (CurrentToolMode == mode) {
				return;
			}

			// Previous mode is recorded only on a real change: going Brush to Eraser stores Brush,
			// and SetToPreviousToolMode then returns to Brush.
			_previousToolMode = CurrentToolMode;
			CurrentToolMode = mode;
			if (OnToolModeChanged != null) {
				OnToolModeChanged(mode);
			}
		}

		public void SetToPreviousToolMode () {
			if (CurrentToolMode == _previousToolMode) {
				return;
			}

			CurrentToolMode = _previousToolMode;
			if (OnToolModeChanged != null) {
				OnToolModeChanged(CurrentToolMode);
			}
		}

		public void SetBrushIndex (int newIndex) {
			if (CurrentBrushIndex == newIndex) {
				return;
			}

			CurrentBrushIndex = newIndex;
			if (OnBrushIndexChanged != null) {
				OnBrushIndexChanged(newIndex);
			}
		}

		public void SetUndoRedo (UndoRedo undoRedo) {
			_currentUndoRedo = undoRedo;
		}

		public void Undo () {
			// Expects SetUndoRedo to have supplied a history since the last Reset, which sets it
			// to null.
			if (_currentUndoRedo.CanUndo()) {
				// Listeners are told before the undo is applied, so they still see the earlier
				// state.
				if (OnUndo != null) {
					OnUndo();
				}
				_currentUndoRedo.Undo();
			}
		}

		public void Redo () {
			if (_currentUndoRedo.CanRedo()) {
				if (OnRedo != null) {
					// As with Undo, the event fires before the history changes anything.
					OnRedo();
				}
				_currentUndoRedo.Redo();
			}
		}

		public void RegisterCommand (ICommand command) {
			// With no history set, commands are silently dropped.
			if (_currentUndoRedo == null) {
				return;
			}

			_currentUndoRedo.Register(command);
		}

		/// <summary>
		/// Unlike GetModeForAssetType, any type other than Character, Background or Game, including
		/// Decoration and unrelated types, maps to Art; both compare exact types, so subclasses do
		/// not match.
		/// </summary>
		public static Mode GetModeForType (Type assetType) {
			if (assetType == typeof(Character)) {
				return Mode.Character;
			}
			if (assetType == typeof(Background)) {
				return Mode.Background;
			}
			if (assetType == typeof(Game)) {
				return Mode.Game;
			}
			// Default
			return Mode.Art;
		}

		static Mode GetModeForAssetType (Type assetType) {
			if (assetType == typeof(Decoration)) {
				return Mode.Art;
			}
			if (assetType == typeof(Character)) {
				return Mode.Character;
			}
			if (assetType == typeof(Background)) {
				return Mode.Background;
			}
			if (assetType == typeof(Game)) {
				return Mode.Game;
			}
			return Mode.None;
		}
	}
}
