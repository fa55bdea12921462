/*
 * Heart toggle on a game card. Init takes the listener, the game id and the user's favorite ids,
 * and lights the heart when the id is among them. A click flips the internal state, reports a
 * favorite or unfavorite to the listener, and stops the heart from receiving raycasts until
 * ReEnableInteractivity is called. Its colour changes only through Activate and DeActivate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public class Favorite : MonoBehaviour
    {
        [SerializeField] private Image _image;
        [SerializeField] private Color _inactiveColor;
        [SerializeField] private Color _activeColor;
        [SerializeField] private UIInteractable _interactable;
        [SerializeField] private Graphic _raycasterGraphic;

        /// <summary>
        /// Decides whether the next click reports a favorite or an unfavorite.
        /// </summary>
        private bool _isActive;
        private IContentContainerListener _controller;
        private string _sharedGameMetaId;
        private HashSet<string> _currentUserFavorites;

        public void Init(IContentContainerListener listener, string sharedGameMetaId, HashSet<string> currentUserFavorites = null)
        {
            _controller = listener;
            _sharedGameMetaId = sharedGameMetaId;
            _currentUserFavorites = currentUserFavorites;
            TryActivate();
        }

        void OnEnable()
        {
            _interactable.OnClick += HandleInteraction;
        }

        void OnDisable()
        {
            _interactable.OnClick -= HandleInteraction;
        }

        private bool TryActivate()
        {
            // With no favorites, the heart is left as it is; a card reset through
            // ContentView.ResetToLoadingState has already been deactivated.
            if (_currentUserFavorites == null || _currentUserFavorites.Count == 0)
            {
                return false;
            }

            // Only switches the heart on; a game not in the set keeps whatever state it already
            // had.
            bool shouldEnable = _currentUserFavorites.Contains(_sharedGameMetaId);
            if (shouldEnable)
            {
                Activate();
            }
            return shouldEnable;
        }

        public void HandleInteraction()
        {

            // A heart that was never initialised has no listener or id, so clicks on it do
            // nothing.
            if (_controller == null || _sharedGameMetaId == null || _raycasterGraphic == null)
            {
                return;
            }

            _isActive = !_isActive;
            if (_isActive)
            {
                _controller.OnGameFavorited(_sharedGameMetaId);
            }
            else
            {
                _controller.OnGameUnFavorited(_sharedGameMetaId);
            }
            // Blocks further clicks on the heart until ReEnableInteractivity restores raycasts, so
            // one tap gives one listener call.
            _raycasterGraphic.raycastTarget = false;
        }

        public void Activate()
        {
            _isActive = true;
            _image.color = _activeColor;
        }

        public void DeActivate()
        {
            _isActive = false;
            _image.color = _inactiveColor;
        }

        public void ReEnableInteractivity()
        {
            _raycasterGraphic.raycastTarget = true;
        }

        public void Clear()
        {
            DeActivate();
        }
    }
}
