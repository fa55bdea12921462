using UnityEngine;

namespace PelvaNix.Platformer2D
{
    /// <summary>
    /// Base of Controller2D: keeps the box collider the rays are cast from, the number and spacing
    /// of the horizontal and vertical rays, and the corner origins they start at. Horizontal rays
    /// are spread over the height (verticalRaySpacing apart) and vertical rays over the width
    /// (horizontalRaySpacing apart), as Controller2D steps them.
    /// </summary>
    public class RaycastController : MonoBehaviour
    {
        public struct RaycastOrigins
        {
            public Vector2 topLeft, topRight;
            public Vector2 bottomLeft, bottomRight;
        }

        /// <summary>
        /// Rays start this far inside the bounds, so a body flush against a surface still hits it.
        /// </summary>
        public float skinWidth = 0.015f;
        public int horizontalRayCount = 4;
        public int verticalRayCount = 4;
        public LayerMask collisionMask;
        public LayerMask oneWayPlatformMask;

        [HideInInspector] public float horizontalRaySpacing;
        [HideInInspector] public float verticalRaySpacing;
        [HideInInspector] public RaycastOrigins raycastOrigins;

        [SerializeField] private BoxCollider2D _boxCollider;

        public RaycastOrigins RayOrigins => raycastOrigins;

        /// <summary>
        /// The entity's own box, on this object or on its "Collision" child.
        /// </summary>
        public BoxCollider2D BoxCollider
        {
            get
            {
                if (_boxCollider == null)
                {
                    _boxCollider = GetComponent<BoxCollider2D>();
                    if (_boxCollider == null)
                    {
                        _boxCollider = transform.Find("Collision")?.GetComponent<BoxCollider2D>();
                    }
                    if (_boxCollider == null)
                    {
                        _boxCollider = GetComponentInChildren<BoxCollider2D>(true);
                    }
                }
                return _boxCollider;
            }
        }

        protected virtual void Awake()
        {
            UpdateRaycastOrigins();
        }

        /// <summary>
        /// Takes the collider's current world bounds, shrunk by the skin width on every side, and
        /// spreads the rays evenly between its corners.
        /// </summary>
        public void UpdateRaycastOrigins()
        {
            Bounds bounds = BoxCollider.bounds;
            bounds.Expand(skinWidth * -2f);

            raycastOrigins.bottomLeft = new Vector2(bounds.min.x, bounds.min.y);
            raycastOrigins.bottomRight = new Vector2(bounds.max.x, bounds.min.y);
            raycastOrigins.topLeft = new Vector2(bounds.min.x, bounds.max.y);
            raycastOrigins.topRight = new Vector2(bounds.max.x, bounds.max.y);

            horizontalRayCount = Mathf.Max(horizontalRayCount, 2);
            verticalRayCount = Mathf.Max(verticalRayCount, 2);
            verticalRaySpacing = bounds.size.y / (horizontalRayCount - 1);
            horizontalRaySpacing = bounds.size.x / (verticalRayCount - 1);
        }

        /// <summary>
        /// Resizes the box and sets the ray counts from its size, raysPerUnitSize rays per unit and
        /// at least two on each side.
        /// </summary>
        public void SetColliderSize(Vector2 size, Vector2 offset, int raysPerUnitSize)
        {
            BoxCollider.size = size;
            BoxCollider.offset = offset;
            horizontalRayCount = Mathf.Max(2, Mathf.CeilToInt(size.y * raysPerUnitSize));
            verticalRayCount = Mathf.Max(2, Mathf.CeilToInt(size.x * raysPerUnitSize));
            UpdateRaycastOrigins();
        }
    }
}
