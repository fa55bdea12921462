/*
 * Runs a popup that lists the tracks of a GameplayMusic asset. Init must run first because it
 * stores the sound manager and listener and creates the item list. Items are built on the first
 * Show, and each one reports clicks to the listener. PreviewTrack switches music to the chosen
 * track and marks only that item as previewing, and StopPreview restores the listener's scene
 * music. Hide animates the panel out, fades the overlay and stops any preview.
 */
using System.Collections;
using System.Collections.Generic;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Tweening;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace PelvaNix.Bloxels
{
    public sealed class MusicLibrary : MonoBehaviour
    {
        /// <summary>
        /// These sizes and positions apply only when _overrideAutoLayout is false, with one
        /// exception: Hide animates to _hiddenYPos in either case.
        /// </summary>
        [SerializeField] private Vector2 _containerSize = new Vector2(1059, 958);
        [SerializeField] private float _hiddenYPos = -1080;
        [SerializeField] private float _visibleYPos = 38;

        [Space]
        [Header("Positioning")]
        [SerializeField] private RectTransform _contentRect;
        [SerializeField] private LayoutElement _layoutElement;
        [SerializeField] private bool _overrideAutoLayout;
        
        [Space]
        [Header("Overlay")]
        [SerializeField] private Button _overlayButton;
        [SerializeField] private GraphicFadeTweenComponent _overlayFader;

        [Space]
        [Header("Tracks")]
        [SerializeField] private GameplayMusic _music;
        [SerializeField] private GameObject _container;
        [SerializeField] private RectTransform _contentContainer;
        [SerializeField] private GameObject _trackPrefab;
        [SerializeField] private Sprite _playIcon;
        [SerializeField] private Sprite _stopIcon;
        [SerializeField] private GameObject _buildingTracksLoader;

        private MusicLibraryItem _activeItem;
        private List<MusicLibraryItem> _libraryItems;
        private SoundManager _soundManager;
        private IMusicLibraryListener _controller;
        private bool _hasBuiltLibrary;

        public TrackInfo[] Tracks => _music.Tracks;

        public void Init(IMusicLibraryListener listener, SoundManager soundManager, RectTransform reparentContainer = null)
        {
            _soundManager = soundManager;
            _controller = listener;
            _overlayFader.Initialize();
            _libraryItems = new List<MusicLibraryItem>(Tracks.Length);

            // After reparenting, the local position and scale are reset so the library sits at the
            // container's origin at unit scale.
            if (reparentContainer != null)
            {
                transform.SetParent(reparentContainer);
                transform.localPosition = Vector3.zero;
                transform.localScale = Vector3.one;
            }
            
            // The coroutine waits until the end of the frame, then forces a canvas rebuild.
            if (!_overrideAutoLayout)
                StartCoroutine(AdjustContainerSizes());
        }

        void OnEnable()
        {
            // Show and Hide toggle enabled, so the overlay click hides the library only while the
            // component is enabled.
            _overlayButton.onClick.AddListener(Hide);
        }

        void OnDisable()
        {
            _overlayButton.onClick.RemoveListener(Hide);
        }

        private void BuildTracks()
        {
            // One item per track, in the order of Tracks, each reset to the local origin at unit
            // scale.
            foreach (var track in Tracks)
            {
                var trackInstance = Instantiate(_trackPrefab, _contentContainer);
                trackInstance.transform.localScale = Vector3.one;
                trackInstance.transform.localPosition = Vector3.zero;
                var item = trackInstance.GetComponent<MusicLibraryItem>();
                item.Init(_controller, track, _playIcon, _stopIcon);
                _libraryItems.Add(item);
            }

            ForceHeightAdjustment();
        }

        public void SelectTrack(TrackInfo trackInfo)
        {
            _controller.OnTrackSelected(trackInfo);
            Hide();
        }

        public void PreviewTrack(MusicLibraryItem libraryItem)
        {
            // The previous item is switched back first, so at most one item shows the stop icon.
            _activeItem?.DisablePreview();
            _activeItem = libraryItem;
            _activeItem.EnablePreview();
            _soundManager.PlayMusic(libraryItem.TrackInfo.choice);
        }

        public void StopPreview()
        {
            // This also works with no active item; the scene music is played either way.
            _activeItem?.DisablePreview();
            _activeItem = null;
            _soundManager.PlayMusic(_controller.SceneMusic);
        }

        IEnumerator AdjustContainerSizes()
        {
            yield return new WaitForEndOfFrame();
            Canvas.ForceUpdateCanvases();
        }

        public void ForceHeightAdjustment()
        {
            _contentContainer.GetComponent<GridLayoutGroup>().AdjustHeight();
        }

        public void Show()
        {
            // The container becomes inactive only when Hide's tween completes, so Show returns
            // here while that animation is still running.
            if (_container.activeSelf)
                return;

            if (!_overrideAutoLayout)
            {
                _contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _containerSize.x);
                _contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _containerSize.y);
            }

            _container.SetActive(true);
            enabled = true;

            if (!_overrideAutoLayout)
            {
                _contentRect.anchoredPosition = new Vector2(_contentRect.anchoredPosition.x, _hiddenYPos);
                _contentRect.DOAnchorPosY(_visibleYPos, UIAnimationManager.speedMedium);
            }

            // Items are built only once. BuildTracks runs synchronously, so the loader is shown
            // and hidden within the same call.
            if (!_hasBuiltLibrary)
            {
                _buildingTracksLoader.SetActive(true);
                BuildTracks();
                _hasBuiltLibrary = true;
                _buildingTracksLoader.SetActive(false);
            }

            _overlayFader.FadeIn(UIAnimationManager.speedMedium);
        }

        public void Hide()
        {
            enabled = false;
            // The container is deactivated only when the slide-out tween completes, so it stays
            // visible while it animates away.
            _contentRect.DOAnchorPosY(_hiddenYPos, UIAnimationManager.speedMedium).OnComplete(() => { _container.SetActive(false); });
            _overlayFader.FadeOut(UIAnimationManager.speedMedium);
            StopPreview();
            _soundManager.PlayMusic(_controller.SceneMusic);
        }
    }
}
