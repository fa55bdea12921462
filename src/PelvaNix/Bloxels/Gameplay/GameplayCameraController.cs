using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using PelvaNix.Utilities;
using DG.Tweening;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class GameplayCameraController : SingletonComponent<GameplayCameraController>
    {
        private Camera _camera = null;
        private ProCamera2D _cameraController = null;
        /// <summary>
        /// Captured on each zoom-in, so zoom-out returns to the size in use before the
        /// conversation.
        /// </summary>
        private float _originalOrthoSize = 0;
        private float _zoomedInAmmount = 0;
        private float _zoomSpeed = 0;
        private Ease _zoomInEase = Ease.Unset;
        private Ease _zoomOutEase = Ease.Unset;
        private Tweener _zoomInTween = null;
        private Tweener _zoomOutTween = null;

        public Camera Camera => _camera;

        protected override void AwakeInit()
        {
            _cameraController = GetComponent<ProCamera2D>();
            _camera = _cameraController.GameCamera;
            _zoomedInAmmount = 4f;
            _zoomSpeed = 0.75f;
            _zoomInEase = Ease.OutCirc;
            _zoomOutEase = Ease.OutCirc;

            _originalOrthoSize = _camera.orthographicSize;
        }

        private void OnDisable()
        {
            KillActiveTweens();
        }

        public void ZoomInForNPC(Transform entityTransform)
        {
            // The character is added as a follow target before zooming, and extensions are reset
            // so they don't shift the framing.
            _cameraController.AddCameraTarget(entityTransform, 1f, 1f, 0, new Vector2(0, 0));
            _cameraController.ResetExtensions();
            // Any running zoom is stopped before the size is read, so a half-finished tween isn't
            // taken as the original.
            KillActiveTweens();
            // A second zoom-in before a zoom-out would record the zoomed size and lose the earlier
            // one.
            _originalOrthoSize = _camera.orthographicSize;
            _zoomInTween = _camera.DOOrthoSize(_zoomedInAmmount, _zoomSpeed).SetEase(_zoomInEase);
            DOTween.Play(_zoomInTween);
        }

        public void ZoomOutForNPC(Transform entityTransform)
        {
            _cameraController.RemoveCameraTarget(entityTransform, 0f);
            KillActiveTweens();
            // Zooms out to the size saved at the last zoom-in, over the same duration.
            _zoomOutTween = _camera.DOOrthoSize(_originalOrthoSize, _zoomSpeed).SetEase(_zoomOutEase);
            DOTween.Play(_zoomOutTween);
        }

        /// <summary>
        /// Kill only stops the tweens; the fields keep their references afterwards.
        /// </summary>
        private void KillActiveTweens()
        {
            if(_zoomInTween != null)
            {
                DOTween.Kill(_zoomInTween);
            }
            if (_zoomOutTween != null)
            {
                DOTween.Kill(_zoomOutTween);
            }
        }
    }
}
