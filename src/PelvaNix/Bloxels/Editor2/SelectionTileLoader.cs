/*
 * Builds and tracks the tiles of a selection, keyed by their cell in this loader's own grid, and
 * keeps bounds that other code reads through IWorldBoundsProvider. Each added tile is converted
 * from the game grid into local space, skipped if that cell already holds a tile, spawned under
 * the wrapper, marked in the SelectionMask and folded into the bounds. Tile renderers live under
 * an animated wrapper that a reusable tween moves for the paste effect. Clear tears down every
 * tile, resets bounds, wrapper positions and the mask, and is the only way bounds shrink.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class SelectionTileLoader : MonoBehaviour, IWorldBoundsProvider
    {
        public Transform Wrapper => _wrapper;

        public Vector3 WorldCenter => _boundsCenterTransform.position;

        public Vector2 Size { get; private set; }

        [SerializeField] GameObject _tilePrefab = default;

        /// <summary>
        /// Keyed by loader-local cell, so a cell holds at most one tile.
        /// </summary>
        Dictionary<IntPoint2D, SelectionTile> _localTiles = new Dictionary<IntPoint2D, SelectionTile>();
        [SerializeField] Transform _boundsCenterTransform = default;
        [SerializeField] Vector3 _tileOffset = default;
        [SerializeField] Transform _wrapper = default;
        [SerializeField] Transform _animatedWrapper = default;

        [SerializeField] FloatReference _pasteTransitionDuration = default;
        [SerializeField] Ease _pasteTransitionEasing = default;

        IntPoint2D _minCoordinate;
        IntPoint2D _maxCoordinate;

        [SerializeField] SelectionMask _mask = default;

        Tweener _pasteTween;

        void OnEnable()
        {
            _animatedWrapper.localPosition = _tileOffset;
            // The mask is offset opposite the tile z offset, along the z axis only.
            _mask.transform.localPosition = new Vector3(0, 0, -_tileOffset.z);

            // Built once and kept because SetAutoKill(false) stops DOTween from discarding it
            // after it finishes, so PlayPasteVFX can restart it.
            if (_pasteTween == null)
            {
                _pasteTween = _animatedWrapper
                    .DOLocalMove(new Vector3(0, 0, _tileOffset.z), _pasteTransitionDuration)
                    .SetAutoKill(false)
                    .SetEase(_pasteTransitionEasing)
                    .SetLoops(2, LoopType.Yoyo)
                    .Pause();
            }
        }

        public void Clear()
        {
            // destroy
            foreach (var kvpair in _localTiles)
            {
                var tile = kvpair.Value;
                // Must run before Destroy so the renderers moved to the animated wrapper are
                // destroyed with their tile.
                tile.Uninitialize();
                Destroy(tile.gameObject);
            }
            _localTiles.Clear();
            ClearBounds();

            // reset
            _wrapper.localPosition = Vector3.zero;
            _animatedWrapper.localPosition = _tileOffset;

            _mask.Disable();
        }

        public void PlayPasteVFX()
        {
            // Restart rewinds and plays the kept tween from its start.
            _pasteTween.Restart();
        }

        public void TryAddTileAtLocation(
            Transform _gameTileWrapper,
            IntPoint2D coordinate,
            Asset asset,
            byte blockColor
        ) {
            // convert to local space of this loader
            Vector3 _local = coordinate.ToLocalPosition(0, 0);
            Vector3 _world = _gameTileWrapper.TransformPoint(_local);
            IntPoint2D _localCoordinate = _wrapper.InverseTransformPoint(_world).FloorToPoint();

            // Duplicate cells are skipped and nothing else changes.
            if (_localTiles.ContainsKey(_localCoordinate)) return;

            SelectionTile _tile = Instantiate(_tilePrefab, _wrapper)
                .GetComponent<SelectionTile>();

            // The tile and mask get the game grid coordinate while the dictionary and bounds use
            // the local one.
            _tile.Initialize(_animatedWrapper, coordinate, asset, blockColor);
            _mask.ActivateLocation(coordinate);

            _localTiles.Add(_localCoordinate, _tile);
            UpdateBounds(_localCoordinate);
        }

        void ClearBounds()
        {
            _boundsCenterTransform.position = Vector3.zero;
            Size = Vector2.zero;

            // The min starts at the largest int and the max at the smallest, so the first added
            // cell becomes both.
            _minCoordinate = new IntPoint2D(int.MaxValue, int.MaxValue);
            _maxCoordinate = new IntPoint2D(int.MinValue, int.MinValue);
        }

        void UpdateBounds(IntPoint2D addedCoordinate)
        {
            int _x = addedCoordinate.x;
            int _y = addedCoordinate.y;

            if (_x < _minCoordinate.x) _minCoordinate.x = _x;
            if (_y < _minCoordinate.y) _minCoordinate.y = _y;

            if (_x > _maxCoordinate.x) _maxCoordinate.x = _x;
            if (_y > _maxCoordinate.y) _maxCoordinate.y = _y;

            // the position of a tile is its bottom left corner 
            Vector3 _localCenter = new Vector3(
                (_minCoordinate.x + _maxCoordinate.x + 1) * 0.5f,
                (_minCoordinate.y + _maxCoordinate.y + 1) * 0.5f,
                0
            );

            _boundsCenterTransform.position = _wrapper.TransformPoint(_localCenter);
            // Size is the difference of cell indices, so cells 2 to 4 give 2.
            Size = new Vector2(_maxCoordinate.x - _minCoordinate.x, _maxCoordinate.y - _minCoordinate.y);
        }
    }
}
