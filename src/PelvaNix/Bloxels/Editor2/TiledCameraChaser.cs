/*
 * Keeps a repeating tiled transform under the camera by moving it in whole tile steps, so it never
 * sits more than half a tile from the camera along x or y. The camera position is taken into the
 * local space of a chosen parent, the gap is reduced one tile at a time, and only x and y of the
 * transform change.
 */
using UnityEngine;
using DG.Tweening;

using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.Editor2
{
    [System.Serializable]
    public class TiledCameraChaser
    {
        [SerializeField] Transform _tiledTransform = default;
        [SerializeField] Transform _relativeParent;
        /// <summary>
        /// Both components must be positive, since a zero or negative size keeps the loops below
        /// from ending.
        /// </summary>
        [SerializeField] IntPoint2D _tileSize = default;

        public void UpdatePosition(Vector3 cameraWorldPosition)
        {
            Vector3 _local = _relativeParent.InverseTransformPoint(cameraWorldPosition);
            Vector3 _localPosition = _tiledTransform.localPosition;

            Vector3 _difference = _local - _localPosition;

            Vector2 _targetOffset = new Vector2(0, 0);
            // A gap of exactly half a tile is left alone because the tests below are strict.
            Vector2 _threshold = new Vector2(_tileSize.x * 0.5f, _tileSize.y * 0.5f);
            // Example: tile width 10 and a gap of 23 go to 13 and then 3, shifting the transform
            // by 20.
            while (_difference.x > _threshold.x)
            {
                _difference.x -= _tileSize.x;
                _targetOffset.x += _tileSize.x;
            }
            while (_difference.x < -_threshold.x)
            {
                _difference.x += _tileSize.x;
                _targetOffset.x -= _tileSize.x;
            }
            while (_difference.y > _threshold.y)
            {
                _difference.y -= _tileSize.y;
                _targetOffset.y += _tileSize.y;
            }
            while (_difference.y < -_threshold.y)
            {
                _difference.y += _tileSize.y;
                _targetOffset.y -= _tileSize.y;
            }

            // z is kept so the tiled layer stays at its depth.
            _tiledTransform.localPosition = new Vector3(
                _localPosition.x + _targetOffset.x,
                _localPosition.y + _targetOffset.y,
                _localPosition.z
            );
        }
    }
}
