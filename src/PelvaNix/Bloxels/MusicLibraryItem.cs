/*
 * Shows one track row with its cover and title. A select button reports the track to the listener,
 * and a preview button toggles between start-preview and stop-preview requests. EnablePreview and
 * DisablePreview swap the icon, color and position, and they also set the preview flag. Init must
 * run before either of them, because it captures the icon's rect and positions.
 */
using PelvaNix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels
{
    public class MusicLibraryItem : MonoBehaviour
    {
        [Space]
        [Header("Cover")]
        [SerializeField] private UIInteractable _selectButton;
        [SerializeField] private Image _image;
        [SerializeField] private TextMeshProUGUI _title;

        [Space]
        [Header("Preview")]
        [SerializeField] private UIInteractable _previewTrackButton;
        [SerializeField] private Image _previewIcon;
        [SerializeField] private Color _inActiveColor;
        [SerializeField] private Color _activeColor;

        private Sprite _playIcon;
        private Sprite _stopIcon;
        private RectTransform _previewIconRect;

        private Vector2 _initialPreviewIconPosition;
        private Vector2 _stopIconPosition;

        private TrackInfo _trackInfo;
        private IMusicLibraryListener _controller;

        private bool _isPreviewing;
        
        public TrackInfo TrackInfo => _trackInfo;

        /// <summary>
        /// Button events are handled only while the item is enabled.
        /// </summary>
        void OnEnable()
        {
            _selectButton.OnClick += HandleTrackSelected;
            _previewTrackButton.OnClick += HandlePreview;
        }

        void OnDisable()
        {
            _selectButton.OnClick -= HandleTrackSelected;
            _previewTrackButton.OnClick -= HandlePreview;
        }

        public void Init(IMusicLibraryListener listener, TrackInfo trackInfo, Sprite playIcon, Sprite stopIcon)
        {
            _playIcon = playIcon;
            _stopIcon = stopIcon;
            _controller = listener;
            _trackInfo = trackInfo;

            _image.sprite = _trackInfo.sprite;
            _title.SetText(_trackInfo.title);

            _previewIconRect = _previewIcon.GetComponent<RectTransform>();
            _initialPreviewIconPosition = _previewIconRect.anchoredPosition;
            // The stop icon sits 2 units left of the play icon's starting position, and both
            // positions are captured once here.
            _stopIconPosition = new Vector2(_previewIconRect.anchoredPosition.x - 2, _previewIconRect.anchoredPosition.y);
        }

        public void EnablePreview()
        {
            _isPreviewing = true;
            SwapPreviewIcons(_stopIcon, _activeColor);
            _previewIconRect.anchoredPosition = _stopIconPosition;
        }

        public void DisablePreview()
        {
            _isPreviewing = false;
            SwapPreviewIcons(_playIcon, _inActiveColor);
            _previewIconRect.anchoredPosition = _initialPreviewIconPosition;
        }

        private void SwapPreviewIcons(Sprite sprite, Color color)
        {
            _previewIcon.sprite = sprite;
            _previewIcon.color = color;
        }

        private void HandleTrackSelected()
        {
            _controller.OnTrackSelected(_trackInfo);
        }

        private void HandlePreview()
        {
            // _isPreviewing is also set by EnablePreview and DisablePreview, so it follows the icon
            // when another item's preview replaces this one or the library closes.
            _isPreviewing = !_isPreviewing;

            // The flag has already been flipped, so false means this click stops the preview and
            // true starts one.
            if (!_isPreviewing)
                _controller.OnStopPreview();
            else
                _controller.OnTrackPreview(this);
        }
    }
}
