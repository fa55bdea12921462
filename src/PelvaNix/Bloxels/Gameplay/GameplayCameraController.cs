/*
 * Drives the camera zoom for NPC conversations using ProCamera2D targets and DOTween. Zooming in
 * adds the NPC transform as a camera target and tweens the orthographic size to 4 over 0.75
 * seconds. Zooming out removes that target and tweens back to the saved size. Each call kills both
 * tweens before starting its own, so only one zoom runs at a time. _isZoomedIn and the zoom-out
 * tween's state decide when the current size may be saved as the one to return to.
 */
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
        /// Captured on a zoom-in from rest, so zoom-out returns to the size in use before the
        /// conversation.
        /// </summary>
        private float _originalOrthoSize = 0;
        private float _zoomedInAmmount = 0;
        private float _zoomSpeed = 0;
        private Ease _zoomInEase = Ease.Unset;
        private Ease _zoomOutEase = Ease.Unset;
        private Tweener _zoomInTween = null;
        private Tweener _zoomOutTween = null;
        private bool _isZoomedIn = false;

        public Camera Camera => _camera;

        protected override void AwakeInit()
        {
            _cameraController = GetComponent<ProCamera2D>();
            _camera = _cameraController.GameCamera;
            _zoomedInAmmount = 4f;
            _zoomSpeed = 0.75f;
            _zoomInEase = Ease.OutCirc;
            _zoomOutEase = Ease.OutCirc;

            // This is only the starting value; each zoom-in from rest replaces it.
            _originalOrthoSize = _camera.orthographicSize;
        }

        private void OnDisable()
        {
            // Disabling stops a zoom part-way, and the camera keeps whatever size it had reached.
            KillActiveTweens();
        }

        public void ZoomInForNPC(Transform entityTransform)
        {
            _cameraController.AddCameraTarget(entityTransform, 1f, 1f, 0, new Vector2(0, 0));
            _cameraController.ResetExtensions();
            // Any running zoom is stopped, and the size is only read when no zoom is in place or
            // running, so a half-finished tween isn't taken as the original.
            bool zoomOutRunning = _zoomOutTween != null && _zoomOutTween.IsActive();
            KillActiveTweens();
            if (!_isZoomedIn && !zoomOutRunning)
            {
                _originalOrthoSize = _camera.orthographicSize;
            }
            _isZoomedIn = true;
            // For example, from size 6 the camera eases to 4 over 0.75 seconds, and 6 is kept for
            // the zoom-out.
            _zoomInTween = _camera.DOOrthoSize(_zoomedInAmmount, _zoomSpeed).SetEase(_zoomInEase);
            DOTween.Play(_zoomInTween);
        }

        public void ZoomOutForNPC(Transform entityTransform)
        {
            _cameraController.RemoveCameraTarget(entityTransform, 0f);
            KillActiveTweens();
            _isZoomedIn = false;
            // Called without a prior zoom-in, this returns to the size read in AwakeInit or at the
            // last zoom-in from rest.
            _zoomOutTween = _camera.DOOrthoSize(_originalOrthoSize, _zoomSpeed).SetEase(_zoomOutEase);
            DOTween.Play(_zoomOutTween);
        }

        private void KillActiveTweens()
        {
            // Killed tweens keep their references, so ZoomInForNPC uses IsActive rather than a
            // null check to tell whether a zoom-out is still running.
            if(_zoomInTween != null)
            {
                _zoomInTween.Kill();
            }
            if (_zoomOutTween != null)
            {
                _zoomOutTween.Kill();
            }
        }
    }
}
