/*
 * Each physics step, this builds a box around a DynamicEntity's ray origins, stretches it along
 * the entity's motion for that step, pads it, and then activates the DynamicColliderController on
 * every collider in the configured layers that the box overlaps. Awake caches the shared time
 * source that the fixed-step scan reads.
 */
using PelvaNix.Platformer2D;
using UnityEngine;
using Variables = PelvaNix.Utilities.Variables;
using Time = PelvaNix.Utilities.Time;

namespace PelvaNix.Bloxels.Gameplay.Collision
{
    using System.Diagnostics;

    public sealed class ColliderDetector : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField] private Variables.Collider2DArray _collisionResults;
        [SerializeField] private Variables.FloatReference _padding;
        [SerializeField] private Variables.LayerMaskVariable _layerMask;

        private Time.UnityTimeCache _unityTime;
        [SerializeField] private DynamicEntity _entity;

        private void Awake()
        {
            _unityTime = Time.UnityTimeCache.Instance;
        }

        private void FixedUpdate()
        {
            TryActivatingNearbyColliders();
        }

        private void TryActivatingNearbyColliders()
        {
            // Displacement for one fixed step; e.g. a velocity of (4, -2) with a 0.02 s step gives
            // (0.08, -0.04).
            var velocity = _entity.Velocity * _unityTime.fixedDeltaTime;

            var origins = _entity.Controller.RayOrigins;

            float minX = origins.bottomLeft.x + velocity.x;
            float maxX = origins.bottomRight.x + velocity.x;
            // Both edges already move by the displacement, and the leading edge moves by it again
            // plus 0.3, so zero x velocity widens the left side. E.g. with edges at 0 and 1 and an
            // x step of -0.2, minX is -0.7 and maxX is 0.8.
            if(velocity.x <= 0)
            {
                minX += velocity.x - 0.3f;
            }
            else
            {
                maxX += velocity.x + 0.3f;
            }

            float minY = origins.bottomLeft.y + velocity.y;
            float maxY = origins.topLeft.y + velocity.y;
            // Same as x but without the extra 0.3: moving down, minY gets the step twice.
            if(velocity.y <= 0)
            {
                minY += velocity.y;
            }
            else
            {
                maxY += velocity.y;
            }

            float padding = _padding;
            minX -= padding;
            minY -= padding;
            maxX += padding;
            maxY += padding;

            // OverlapBox takes a centre and a full size rather than corners.
            var midpoint = new Vector2(((maxX - minX) * 0.5f) + minX, ((maxY - minY) * 0.5f) + minY);
            var size = new Vector2(maxX - minX, maxY - minY);

            // Angle 0 keeps the box axis-aligned, and only colliders with z from -1 to 1 count.
            int count = Physics2D.OverlapBoxNonAlloc(midpoint, size, 0, _collisionResults, _layerMask.Value, -1f, 1f);

            for(int i = 0; i < count; i++)
            {
                // Expects each hit to carry a DynamicColliderController.
                _collisionResults[i].GetComponent<DynamicColliderController>().Activate();
            }
        }

        /// <summary>
        /// Calls compile away unless DEBUG_CC2D_RAYS is defined; the outline lasts one frame in the
        /// scene view.
        /// </summary>
        [Conditional("DEBUG_CC2D_RAYS")]
        public void DrawOverlapBox(float minX, float minY, float maxX, float maxY)
        {
            UnityEngine.Debug.DrawLine(new Vector2(minX, minY), new Vector2(maxX, minY), Color.magenta);
            UnityEngine.Debug.DrawLine(new Vector2(minX, minY), new Vector2(minX, maxY), Color.magenta);
            UnityEngine.Debug.DrawLine(new Vector2(maxX, maxY), new Vector2(maxX, minY), Color.magenta);
            UnityEngine.Debug.DrawLine(new Vector2(maxX, maxY), new Vector2(minX, maxY), Color.magenta);
        }

    }
}
