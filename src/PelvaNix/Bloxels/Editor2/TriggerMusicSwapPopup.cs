/*
 * Edits a change-music trigger block: a one-time-use toggle and a track picked from the music
 * library, shown by its title and art. Show hooks the toggle, runs base.Show, then starts the
 * library with this popup as its listener. Library callbacks store the chosen track's choice byte
 * and refresh the display. Hide replays the music saved by CacheCurrentMusic, or the editor music
 * if none was saved, then saves and unhooks the toggle.
 */
using System;
using PelvaNix.Bloxels.Library;
using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class TriggerMusicSwapPopup : ConfigPopupBase, IMusicLibraryListener
    {
        [Header("General")]
        [Space]
        [SerializeField] private Toggle _oneTimeUseToggle;
        [SerializeField] private TextMeshProUGUI _trackTitle;
        [SerializeField] private Image _trackArt;
        [SerializeField] private MusicLibrary _musicLibrary;

        /// <summary>
        /// Filled by CacheCurrentMusic. Hide plays it again, replacing whatever track or preview
        /// was playing last.
        /// </summary>
        public AudioClip SceneMusic { get; set; }

        private ChangeMusicTriggerData _musicTriggerData;

        public override void Show(GameEditorController.State gameEditorState, ConfigPopupTransitionData blockData,
                                  ITransitionListener transitionListener, Action saveCallback)
        {
            _musicTriggerData = blockData.block.triggerData as ChangeMusicTriggerData;
            _oneTimeUseToggle.onValueChanged.AddListener(HandleOneTimeUseChange);

            base.Show(gameEditorState, blockData, transitionListener, saveCallback);

            // The library is set up only after base.Show has run.
            _musicLibrary.Init(this, SoundManager.Instance);
            _musicLibrary.Show();
        }

        public override void Hide()
        {
            SoundManager.Instance.PlayMusic(SceneMusic ?? SoundManager.Instance.editorMusic);
            base.Hide();
            _saveCallback?.Invoke();
            _oneTimeUseToggle.onValueChanged.RemoveListener(HandleOneTimeUseChange);
        }

        private void HandleOneTimeUseChange(bool isOn)
        {
            _musicTriggerData.SetOneTimeUse(isOn);
        }

        protected override void InitializeFromCurrentBlockData()
        {
            // SetIsOnWithoutNotify keeps the load from firing HandleOneTimeUseChange and writing
            // the same value back.
            _oneTimeUseToggle.SetIsOnWithoutNotify(_musicTriggerData.IsOneTimeUse);

            byte musicChoice = _musicTriggerData.Params.musicChoice;
            // The stored byte is used as an index into Tracks, so musicChoice must be inside the
            // library's track range. A choice of 3 shows Tracks[3].
            TrackInfo track = _musicLibrary.Tracks[musicChoice];
            _trackArt.sprite = track.sprite;
            _trackTitle.SetText(track.title);
        }

        public void CacheCurrentMusic()
        {
            SceneMusic = SoundManager.Instance.currentActiveMusic;
        }

        public void OnTrackSelected(TrackInfo trackInfo)
        {
            _musicTriggerData.Params.musicChoice = trackInfo.choice;
            // Reads the params back so the art and title show the new track.
            InitializeFromCurrentBlockData();
        }

        public void OnTrackPreview(MusicLibraryItem libraryItem)
        {
            _musicLibrary.PreviewTrack(libraryItem);
        }

        public void OnStopPreview()
        {
            _musicLibrary.StopPreview();
        }

        /// <summary>
        /// Opening the library needs no extra work in this popup.
        /// </summary>
        public void OnMusicLibraryOpen() { }
    }
}
