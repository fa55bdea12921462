/*
 * Shows a minimap of a game with a box marking the player's view. Each frame a delegate supplies
 * the view's normalized position on the map. The box is placed there, and the map container scales
 * and slides toward that point. Initialize must run before Update can work. It stores the
 * delegate, swaps in a new map sprite, sizes the box to the screen's aspect ratio, places
 * everything at once and enables the component.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Image = UnityEngine.UI.Image;

using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class InteractiveMap : MonoBehaviour
    {
        [SerializeField]
        private Image _map;
        [SerializeField]
        private RectTransform _mapContainer;
        [SerializeField]
        private RectTransform _viewIndicatorTransform;
        /// <summary>
        /// Multiplied by Time.deltaTime to give the lerp factor each frame, so larger values reach
        /// the target faster.
        /// </summary>
        [SerializeField]
        private float _scaleInterpolationSpeed = 5f;

        private Func<Vector2> _getViewNormalizedPositionFunc;

        /// <summary>
        /// The inspector range keeps both scales at 1 or more, so the divisor in the offset math is
        /// never zero.
        /// </summary>
        [SerializeField]
        [Range(1f, 13f)]
        private float _minScale;
        [SerializeField]
        [Range(1f, 13f)]
        private float _maxScale;

        /// <summary>
        /// Scale the container is moving toward; ToggleTargetScale swaps it between the min and max
        /// values.
        /// </summary>
        private float _targetMapScale = 4f;
        /// <summary>
        /// The indicator's position in map pixels; the offset math centres the view on this point.
        /// </summary>
        private Vector2 _targetAnchoredPosition;

        void Reset()
        {
            // Leaves a fresh component disabled, so Update cannot call the position delegate
            // before Initialize sets it.
            enabled = false;
        }

        void Update()
        {
            UpdateViewPosition();
            UpdateMapScaleAndPosition();
        }

        private void OnDestroy()
        {
            SpriteProvider.Instance.DespawnGameMapSprite(_map);
        }

        public void Initialize(Game game, Func<Vector2> getViewNormalizedPositionFunc, Func<Game, Sprite> mapSpawnAction)
        {
            // The box keeps its height and takes the screen's aspect ratio: a 1920x1080 screen and
            // a 50 pixel high box give a width of about 88.9.
            float hwRatio = (float)Screen.width / (float)Screen.height;
            float newSizeX = _viewIndicatorTransform.rect.size.y * hwRatio;
            _viewIndicatorTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newSizeX);

            _getViewNormalizedPositionFunc = getViewNormalizedPositionFunc;

            // The previous map sprite goes back to SpriteProvider before the new one is created.
            // OnDestroy does the same at teardown.
            SpriteProvider.Instance.DespawnGameMapSprite(_map);
            _map.sprite = mapSpawnAction(game);
            _targetMapScale = _maxScale;

            // Passing true uses a lerp factor of 1, so the map appears at full scale and offset
            // with no animation.
            UpdateMapScaleAndPosition(true);

            enabled = true;
        }

        public void SetNormalizedPositionFunction(Func<Vector2> normalizedPositionFunc)
        {
            _getViewNormalizedPositionFunc = normalizedPositionFunc;
        }

        public void ToggleTargetScale()
        {
            // Compares the target with the max value using an approximate test. At max it switches
            // to min; any other value switches to max.
            bool isMax = PelvaNix.Utilities.Math.ApproximatelyEqual(_maxScale, _targetMapScale);
            _targetMapScale = isMax ? _minScale : _maxScale;
        }

        private void UpdateViewPosition()
        {
            Vector2 normalizedPosition = _getViewNormalizedPositionFunc();
            // Multiplies the normalized position by the map's size in pixels: (0.25, 0.5) on a
            // 200x100 map gives (50, 50).
            normalizedPosition.Scale(_map.rectTransform.rect.size);
            _viewIndicatorTransform.anchoredPosition = _targetAnchoredPosition = normalizedPosition;
        }


        private void UpdateMapScaleAndPosition(bool immediate = false)
        {
            float lerpFactor = immediate ? 1f : (Time.deltaTime * _scaleInterpolationSpeed);

            //Interpolate to the target scale;
            Vector3 currentScale = _mapContainer.localScale;
            // The container scales the same on all three axes toward the target scale.
            _mapContainer.localScale = Vector3.Lerp(currentScale, new Vector3(_targetMapScale, _targetMapScale, _targetMapScale), lerpFactor);

            //Interpolate the anchored position
            Vector2 mapExtents= _map.rectTransform.rect.size * 0.5f;
            Vector2 deltaFromCenter = mapExtents - _targetAnchoredPosition;
            Vector2 currentTargetOffset = deltaFromCenter * _targetMapScale;

            // Multiplied by the target scale on the line above, the net offset is delta × (scale −
            // 1) / scale. At scale 4 that is 0.75 of the delta, and at scale 1 it is zero, so the
            // map stays centred.
            float offsetFactor = (_targetMapScale - 1f) / (_targetMapScale * _targetMapScale);

            currentTargetOffset *= offsetFactor;

            // Pushes the offset further along its own direction by half the view box's size in map
            // space. The push is scaled by how far the target sits from the centre, so a centred
            // target gets none.
            Vector2 viewExtentsAdjustment = currentTargetOffset.normalized;
            var viewExtents = 0.5f * RectTransformUtility.CalculateRelativeRectTransformBounds(_map.rectTransform, _viewIndicatorTransform).size;
            viewExtentsAdjustment.Scale(viewExtents);

            // Example: a 200x100 map with its target at (0, 50) gives a delta of (100, 0) and a
            // ratio of 1. The offset is 75 in x, and half the box's width is added to it.
            Vector2 deltaRatio = new Vector2(deltaFromCenter.x / mapExtents.x, deltaFromCenter.y / mapExtents.y);
            float magnitude = deltaRatio.magnitude;
            viewExtentsAdjustment *= magnitude;

            currentTargetOffset += viewExtentsAdjustment;
            _map.rectTransform.anchoredPosition = Vector2.Lerp(_map.rectTransform.anchoredPosition, currentTargetOffset, lerpFactor);
        }
    }
}
