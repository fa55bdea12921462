/*
 * Runs the game settings screen for a single GameMetaData: it opens and closes the menu, sends
 * picks from the library overlay (hero, background) and from the music library into that metadata,
 * raises a change event, and saves the project through EditorState after each change. Initialize
 * must run before ShowMenu or any selection handler, because they all read _gameMetaData. While
 * the menu animates, the toolbar is moved between the editor container and the overlay container
 * so it stays usable above the blocking overlay. Input is blocked from the moment a library view
 * is picked until its download callback arrives.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Library;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities;
using System;
using UnityEngine;
using PelvaNix.Utilities.Rendering;

namespace PelvaNix.Bloxels.EditorTools
{
    /// <summary>
    /// Acts as the music library's listener: Awake passes this to MusicLibrary.Init, and the track
    /// selection and preview callbacks below come back through that interface.
    /// </summary>
    public sealed class GameSettingsController : MonoBehaviour, IMusicLibraryListener
    {
        public delegate void HandleCharacterChanged(Character character);
        public event HandleCharacterChanged OnCharacterSet;

        public delegate void HandleBackroundChanged(Background background);
        public event HandleBackroundChanged OnBackgroundSet;

        public delegate void HandleMusicChanged(TrackInfo music);
        public event HandleMusicChanged OnMusicSet;

        /// <summary>
        /// Assigned only when Initialize receives metadata that already has settings; when it
        /// creates new settings, they are stored on the metadata and this property keeps its
        /// earlier value.
        /// </summary>
        public GameSettings gameSettings { get; private set; }
        public MusicLibrary MusicLibrary { get => _musicLibrary; }
        /// <summary>
        /// Filled by CacheCurrentMusic with whatever SoundManager was playing when Initialize ran.
        /// </summary>
        public AudioClip SceneMusic { get; set; }

        private GameMetaData _gameMetaData;

        [SerializeField]
        private GameEditor _gameEditor = null;
        [SerializeField]
        private RectTransform _toolbarEditorContainer = null;
        [SerializeField]
        private RectTransform _toolbarOverlayContainer = null;
        [SerializeField]
        private GameSettingsMenu _menu = null;
        [SerializeField]
        private GameSettingsToolbar _toolbar = null;
        [SerializeField]
        private RectTransform _textInputRect = null;
        [SerializeField]
        private MusicLibrary _musicLibrary = null;

        private EditorState _editorState;

        private void Awake()
        {
            _editorState = EditorState.Instance;
            _musicLibrary.Init(this, SoundManager.Instance, null);
        }

        private void OnEnable()
        {
            // The text input starts hidden each time this component is enabled; only ShowMenu
            // turns it on.
            _textInputRect.gameObject.SetActive(false);
        }

        public void Initialize(GameMetaData gameMeta)
        {
            _gameMetaData = gameMeta;
            if (_gameMetaData.settings != null)
            {
                gameSettings = _gameMetaData.settings;
            }
            else
            {
                // Creates default settings (four zero values and the Platformer type), so the menu
                // can read Cartridge, CartridgeFillColor and CartridgePose without a null check.
                _gameMetaData.settings = new GameSettings(0, 0, 0, 0, GameSettings.Type.Platformer);
            }

			_toolbar.SetTitle(_gameMetaData.DisplayTitle);
            CacheCurrentMusic();
        }

        public void ToggleMenu()
        {
            // The menu's game object stays active until its closing fade completes, so a toggle
            // during the closing animation calls HideMenu again rather than reopening.
            if (_menu.gameObject.activeInHierarchy) 
            { 
                HideMenu(); 
            }
            else 
            { 
                ShowMenu(); 
            }
        }

        //Events for animation timing--this allows the interactable for toolbar to be above the blocking overlay and have state on top of it
      	public void HandleShowMenuStart()
        {
            ReparentToolbar(_toolbarOverlayContainer);      
        }
        public void HandleHideMenuComplete()
        {
            ReparentToolbar(_toolbarEditorContainer);
        }

        private void ReparentToolbar(RectTransform parent)
        {
            // SetParent keeps the world position, then the scale is reset, the toolbar is
            // stretched to the new parent's size, and the anchored position saved beforehand is
            // restored, so the toolbar looks the same in either container.
            var rect = (_toolbar.transform as RectTransform);
			Vector3 originalPosition = rect.anchoredPosition3D;
			rect.SetParent(parent, true);
	        // Moving it to the last sibling draws it above the other children of the new parent,
	        // including the overlay.
	        rect.SetAsLastSibling();
	        rect.localScale = Vector3.one;
	        Vector2 size = parent.rect.size;
	        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
	        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
	        rect.anchoredPosition3D = originalPosition;
        }

        public void ShowMenu()
        {
            // Show must come first: it activates the menu, whose OnEnable attaches the slider and
            // input listeners, so the values set in InitializeForMetaData reach the preview and
            // are saved.
            _menu.Show();
            _menu.InitializeForMetaData(_gameMetaData);
            _textInputRect.gameObject.SetActive(true);
        }

        public void HideMenu()
        {
            // Only the closing animation starts here; the menu's own fade-complete handler
            // deactivates it afterwards.
            _menu.DeActivateCurrentSettingSelector();
            _menu.Hide();
            _textInputRect.gameObject.SetActive(false);
            CloseAllPickers();
            _gameEditor.Save();
            SoundManager.Instance.PlayEditorMusic();
        }

        public void SetTitle(string title)
        {
            _toolbar.SetTitle(title);
            // Runs on every keystroke in the title field, so each edit updates the toolbar and
            // saves the project.
            _gameMetaData.title = title;
            SaveSettings();
        }

        public void SaveSettings()
        {
            _editorState.SaveCurrentProject();
        }

        public void OpenPickerForType(GameSettingSelector.GameSettingType type)
        {
            switch (type)
            {
                case GameSettingSelector.GameSettingType.Hero:
                    _musicLibrary.Hide();
                    // Hero and background share one callback, which tells them apart by the type
                    // of view it receives; the music library is hidden first so only one picker
                    // shows at a time.
                    LibraryOverlay.Show(AssetType.Character, GameSettingsController_HandleLibraryViewSelected, null, LibraryOverlay.CurrentCategory, TapOverlayEffect.None, Direction.Down, null);
                    break;
                case GameSettingSelector.GameSettingType.Background:
                    _musicLibrary.Hide();
                    LibraryOverlay.Show(AssetType.Background, GameSettingsController_HandleLibraryViewSelected, null, LibraryOverlay.CurrentCategory, TapOverlayEffect.None, Direction.Down, null);
                    break;
                case GameSettingSelector.GameSettingType.Music:
                    _musicLibrary.Show();
                    break;
                default:
                    throw new ArgumentException("Invalid setting type for picker: " + type);
            }
        }

        public void CloseAllPickers()
        {
            LibraryOverlay.Hide();
            _musicLibrary.Hide();
        }

        public void GameSettingsController_HandleLibraryViewSelected(ILibraryView view)
        {
            // The block is lifted only in HandleCharacterSelect or HandleBackgroundSelect, once
            // DownloadAsset calls back.
            InputBlockingManager.Instance.RegisterBlock(this);

            if (view is CharacterContentView)
            {
                CharacterContentView characterView = view as CharacterContentView;
                characterView.DownloadAsset(HandleCharacterSelect);
            }
            else if (view is BackgroundContentView)
            {
                BackgroundContentView backgroundView = view as BackgroundContentView;
                backgroundView.DownloadAsset(HandleBackgroundSelect);
            }
            else
            {
                throw new NotImplementedException("View select not implemented for view: " + view.GetType().Name);
            }
        }

        public void HandleCharacterSelect(CharacterMetaData metaData)
        {
            InputBlockingManager.Instance.UnregisterBlock(this);

            Character character = metaData.asset;
            // The character is written to three places — the metadata, the metadata's asset data,
            // and the editor's current game — so each of them holds the new hero.
            _gameMetaData.character = character;
            _gameMetaData.asset.AssetData.character = character;
            _editorState.CurrentGame.AssetData.character = character;
            OnCharacterSet?.Invoke(character);
            SaveSettings();
            // Rebuilds the pose slider range from the new character and refreshes the hero button
            // graphic.
            _menu.InitializeCartridge(character);
            _menu.DeActivateCurrentSettingSelector();
            LibraryOverlay.Hide();
        }

        public void HandleBackgroundSelect(BackgroundMetaData metaData)
        {
            InputBlockingManager.Instance.UnregisterBlock(this);

            Background background = metaData.asset;
            _menu.SetBackgroundGraphics(background);
            _menu.DeActivateCurrentSettingSelector();
            // Unlike the character, the background is stored only on the metadata's asset data.
            _gameMetaData.asset.AssetData.background = background;
            OnBackgroundSet?.Invoke(background);
            SaveSettings();
            LibraryOverlay.Hide();
        }

        public void CacheCurrentMusic()
        {
            SceneMusic = SoundManager.Instance.currentActiveMusic;
        }

        public void OnTrackSelected(TrackInfo trackInfo)
        {
            // Only the track's choice goes into the settings; the menu's OnMusicSet handler
            // updates the music button from the full TrackInfo.
            _gameMetaData.settings.SetMusic(trackInfo.choice);
            SaveSettings();
            _musicLibrary.Hide();
            OnMusicSet?.Invoke(trackInfo);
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
    }
}
