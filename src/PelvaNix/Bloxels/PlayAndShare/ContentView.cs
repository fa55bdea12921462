/*
 * Shows one shared game as a reusable card in the Play and Share list. Initialize fills the title,
 * author, play count, cover and favorite state from a SharedGameMeta. ResetToLoadingState turns
 * the card back into a loading placeholder with animated bars. Clicks go to the listener passed to
 * Initialize, but only while the card holds game data.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public class ContentView : MonoBehaviour
    {
        [SerializeField] private UIInteractable _interactable;
        [SerializeField] private Image _coverRenderer;
        [SerializeField] private TextMeshProUGUI _uiTextTitle;
        [SerializeField] private TextMeshProUGUI _uiTextOwner;
        [SerializeField] private TextMeshProUGUI _uiTextPlays;
        [SerializeField] private Material _colorReplacementMaterial;
        [SerializeField] private Favorite _favorite;
        [SerializeField] private Color _loadingColor;
        [SerializeField] private Sprite _loadingSprite;
        [SerializeField] private Animator _animator;
        [SerializeField] private GameObject[] _loadingBars;
        [SerializeField] private LoadingOverlay _loadingOverlay;
        [SerializeField] private RectTransform _rect;

        private Texture2D _texture;
        private SharedGameMeta _sharedGameMeta;
        /// <summary>
        /// Receives card clicks and is also handed to the Favorite, so favorite toggles reach the
        /// same listener.
        /// </summary>
        private IContentContainerListener _controller;

        private const string _createdBy = "Created by";
        private const string _plays = "plays";
        private const string _loading = "Loading...";

        public Favorite Favorite { get { return _favorite; } }
        public LoadingOverlay LoadingOverlay { get { return _loadingOverlay; } }
        public RectTransform Rect { get { return _rect; } }
        public SharedGameMeta SharedGameMeta { get { return _sharedGameMeta; } }

        void OnEnable()
        {
            _interactable.OnClick += HandleViewClicked;
        }

        void OnDisable()
        {
            _interactable.OnClick -= HandleViewClicked;
        }

        public void Initialize(SharedGameMeta sharedGameMeta, Sprite sprite, IContentContainerListener listener, HashSet<string> currentUserFavorites = null)
        {
            // Both fields must be set before SetupFavorite, which reads the listener and the game
            // id.
            _controller = listener;
            _sharedGameMeta = sharedGameMeta;

            SetupFavorite(currentUserFavorites);
            SetLoadingBarsActive(false);
            SetTitle(_sharedGameMeta.title);
            SetOwner(_sharedGameMeta.author);
            SetPlays(_sharedGameMeta.playCount);
            // Loaded covers use a white tint with the color-replacement material, while the
            // loading state uses its own tint and no material.
            SetCover(sprite, Color.white, _colorReplacementMaterial);
        }

        public void ResetToLoadingState()
        {
            // Clearing the metadata is what makes HandleViewClicked ignore clicks until Initialize
            // is called again.
            _sharedGameMeta = null;
            SetLoadingBarsActive(true);
            SetTitle(_loading);
            SetOwner(_loading);
            SetPlays(0);
            SetCover(_loadingSprite, _loadingColor, null);
            // A reused card must not keep the previous game's heart, and Favorite.Init only ever
            // switches the heart on, so the reset turns it off here.
            _favorite.DeActivate();
        }

        private void SetLoadingBarsActive(bool shouldShow)
        {
            foreach (GameObject loadingBar in _loadingBars)
            {
                loadingBar.SetActive(shouldShow);
            }
            // The animator runs only while the bars are shown, so a loaded card does not keep
            // animating.
            _animator.enabled = shouldShow;
        }

        private void SetupFavorite(HashSet<string> currentUserFavorites)
        {
            _favorite.Init(_controller, _sharedGameMeta._id, currentUserFavorites);
        }

        private void SetTitle(string title)
        {
            _uiTextTitle.SetText(title, true);
        }

        private void SetOwner(string owner)
        {
            _uiTextOwner.SetText(owner, true);
        }

        private void SetPlays(int playCount)
        {
            // For example, a play count of 42 shows as "42 plays", and the loading state shows "0
            // plays".
            _uiTextPlays.SetText(playCount + " " + _plays, true);
        }

        private void SetCover(Sprite sprite, Color tint, Material material)
        {
            _coverRenderer.color = tint;
            _coverRenderer.sprite = sprite;
            _coverRenderer.material = material;
        }

        private void HandleViewClicked()
        {
            // The metadata is null in the loading state, so taps on a placeholder card are
            // dropped.
            if (_sharedGameMeta == null)
            {
                return;
            }
            _controller.OnViewClicked(this);
        }
    }
}
