using System;
using DG.Tweening;
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PelvaNix.Bloxels.Editor2;

namespace PelvaNix.Bloxels.Gameplay
{
    /// <summary>
    /// A small map of the whole game with a marker where the camera is; the zoom toggle switches
    /// it between its normal and its enlarged scale.
    /// </summary>
    public class Minimap : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Image _map;
        [SerializeField] private RectTransform _cameraMarker;
        [SerializeField] private Vector3 _enlargedScale = new Vector3(2f, 2f, 1f);
        [SerializeField] private float _scaleDuration = 0.2f;

        private Func<Vector2> _normalizedCameraPosition;
        private bool _enlarged;
        private IMinimapListener _listener;

        /// <summary>
        /// As below, and a click on the map is reported to the listener (the game editor).
        /// </summary>
        public void Initialize(IMinimapListener listener, Game game, Func<Vector2> normalizedCameraPosition, Func<Game, Sprite> spawnMapSprite)
        {
            _listener = listener;
            Initialize(game, normalizedCameraPosition, spawnMapSprite);
        }

        /// <summary>
        /// normalizedCameraPosition gives the camera's place across the game, 0 to 1 on each axis;
        /// spawnMapSprite draws the game's map.
        /// </summary>
        public void Initialize(Game game, Func<Vector2> normalizedCameraPosition, Func<Game, Sprite> spawnMapSprite)
        {
            _normalizedCameraPosition = normalizedCameraPosition;
            UpdateMapVisuals(game, spawnMapSprite);
        }

        public void UpdateMapVisuals(Game game, Func<Game, Sprite> spawnMapSprite)
        {
            _map.sprite = spawnMapSprite(game);
        }

        public void ToggleTargetScale()
        {
            _enlarged = !_enlarged;
            transform.DOKill();
            transform.DOScale(_enlarged ? _enlargedScale : Vector3.one, _scaleDuration);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _listener?.OnMinimapClicked();
        }

        private void LateUpdate()
        {
            if (_normalizedCameraPosition == null || _cameraMarker == null)
                return;

            Vector2 position = _normalizedCameraPosition();
            position = new Vector2(Mathf.Clamp01(position.x), Mathf.Clamp01(position.y));
            _cameraMarker.anchorMin = position;
            _cameraMarker.anchorMax = position;
        }
    }
}
