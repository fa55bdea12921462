/*
 * Shows a game's map sprite and routes grid cell and overlay input to an IGameEditorMapListener.
 * It also exposes hooks that move and animate the hero marker. Initialize spawns the map sprite,
 * wires the grid and overlay events to the listener, sets a 13 by 13 grid and sets up the hero
 * mover. The sprite provider passed to Initialize spawns the map sprite, and Rebuild and OnDestroy
 * hand it back before replacing or discarding it.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Library;
using PelvaNix.UI;
using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Editor2
{
    public class GameEditorMap : MonoBehaviour
    {
        #region SERIALIZED
        [SerializeField] private UITapOverlay _overlay = default;
        [SerializeField] private Image _map = default;
        [SerializeField] private GridInputReceiver _gridInput = default;
        [SerializeField] private GameEditorMapHeroMover _heroMover = default;
        #endregion

        private IGameEditorMapListener _controller;
        /// <summary>
        /// Kept from Initialize so Rebuild and OnDestroy despawn through the same provider that
        /// spawned the sprite.
        /// </summary>
        private SpriteProvider _spriteCreator;

        public void Initialize(
            IGameEditorMapListener listener,
            Game game,
            SpriteProvider spriteCreator)
        {
            _controller = listener;
            _spriteCreator = spriteCreator;
            _map.sprite = _spriteCreator.SpawnGameMapSprite(game);
            // Interactions are wired here and again in OnEnable, while OnDisable unwires them.
            SetupInteractions();
            _gridInput.SetGridSize(13, 13);
            _heroMover.Initialize(game, SpriteProvider.Instance);
        }

        public void Rebuild(Game game)
        {
            // Releases the current sprite first, so rebuilding for a new game does not leave the
            // old one spawned.
            _spriteCreator.DespawnGameMapSprite(_map);
            _map.sprite = _spriteCreator.SpawnGameMapSprite(game);
        }

        private void OnDestroy()
        {
            _spriteCreator.DespawnGameMapSprite(_map);
        }

        private void OnEnable()
        {
            // The first OnEnable runs before Initialize, when there is no listener to wire. On
            // later enables the unwire-then-wire pair attaches each handler exactly once.
            if (_controller != null)
            {
                DisableInteractions();
                SetupInteractions();
            }
        }

        private void OnDisable()
        {
            DisableInteractions();
        }


        #region HANDLE INPUT

        private void SetupInteractions()
        {
            // wire to map interactions
            _gridInput.OnGridCellPointerClick += _controller.OnEditorMapClick;
            _gridInput.OnGridCellDrag += _controller.OnEditorMapDrag;
            _gridInput.OnGridCellEndDrag += _controller.OnEditorMapDragEnd;
            _gridInput.OnGridCellPointerDown += _controller.OnEditorMapPointerDown;
            _gridInput.OnGridCellPointerUp += _controller.OnEditorMapPointerUp;
            _overlay.OnClick += _controller.OnEditorMapDismiss;
        }

        private void DisableInteractions()
        {
            // unwire map interactions
            _gridInput.OnGridCellPointerClick -= _controller.OnEditorMapClick;
            _gridInput.OnGridCellDrag -= _controller.OnEditorMapDrag;
            _gridInput.OnGridCellEndDrag -= _controller.OnEditorMapDragEnd;
            _gridInput.OnGridCellPointerDown -= _controller.OnEditorMapPointerDown;
            _gridInput.OnGridCellPointerUp -= _controller.OnEditorMapPointerUp;
            _overlay.OnClick -= _controller.OnEditorMapDismiss;
        }

        #endregion

        #region HERO MOVER

        public void AdjustHero(int x, int y)
        {
            _heroMover.MoveAnchoredPositionToMapLocation(x, y);
        }

        public void NotifyHeroOfPointerDown()
        {
            _heroMover.ExpandArrowsAndRun();
        }

        public void NotifyHeroOfPointerUp()
        {
            _heroMover.ContractArrowsAndIdle();
        }

        #endregion
    }
}
