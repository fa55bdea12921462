// Stands in for the ProCamera2D plug-in's camera controller (Com.LuisPedroFonseca.ProCamera2D.ProCamera2D): keeps
// the camera targets it is given and, each LateUpdate, centres the object on the exclusive target position or on
// the mean of its targets (with their offsets). No extensions, zoom or smoothing.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class CameraTarget
    {
        public Transform TargetTransform;
        public float TargetInfluenceH = 1f;
        public float TargetInfluenceV = 1f;
        public Vector2 TargetOffset;
    }

    public class ProCamera2D : MonoBehaviour
    {
        Camera _gameCamera;
        public List<CameraTarget> CameraTargets = new List<CameraTarget>();

        public Camera GameCamera
        {
            get
            {
                if (_gameCamera == null) _gameCamera = GetComponent<Camera>() ?? GetComponentInChildren<Camera>(true);
                return _gameCamera;
            }
        }

        public Vector2? ExclusiveTargetPosition { get; set; }

        /// <summary>
        /// duration is ignored here and in both removal methods, whereas the plug-in eases a
        /// target's influence in or out over that time.
        /// </summary>
        public CameraTarget AddCameraTarget(Transform targetTransform, float targetInfluenceH = 1f, float targetInfluenceV = 1f, float duration = 0f, Vector2 targetOffset = default(Vector2))
        {
            var target = new CameraTarget { TargetTransform = targetTransform, TargetInfluenceH = targetInfluenceH, TargetInfluenceV = targetInfluenceV, TargetOffset = targetOffset };
            CameraTargets.Add(target);
            return target;
        }

        public CameraTarget RemoveCameraTarget(Transform targetTransform, float duration = 0f)
        {
            int i = CameraTargets.FindIndex(t => t.TargetTransform == targetTransform);
            if (i < 0) return null;
            CameraTarget target = CameraTargets[i];
            CameraTargets.RemoveAt(i);
            return target;
        }

        public void RemoveAllCameraTargets(float duration = 0f)
        {
            CameraTargets.Clear();
        }

        public void MoveCameraInstantlyToPosition(Vector2 cameraPos)
        {
            transform.position = new Vector3(cameraPos.x, cameraPos.y, transform.position.z);
        }

        /// <summary>The plug-in resets its extensions' state here; this stand-in has none.</summary>
        public void ResetExtensions()
        {
        }

        void LateUpdate()
        {
            Vector2 position;
            if (ExclusiveTargetPosition.HasValue) position = ExclusiveTargetPosition.Value;
            else
            {
                Vector2 sum = Vector2.zero;
                int count = 0;
                foreach (CameraTarget target in CameraTargets)
                {
                    if (target.TargetTransform == null) continue;
                    // TargetInfluenceH and TargetInfluenceV are ignored, so every target weighs
                    // the same, unlike in the plug-in's weighted mean.
                    sum += (Vector2)target.TargetTransform.position + target.TargetOffset;
                    count++;
                }
                if (count == 0) return;
                position = sum / count;
            }
            MoveCameraInstantlyToPosition(position);
        }
    }
}
