// Stands in for Unity's 2D physics: Collider2D, BoxCollider2D, CircleCollider2D, PolygonCollider2D, Rigidbody2D,
// Collision2D, ContactPoint2D, ContactFilter2D, RaycastHit2D and Physics2D. Plain: queries (ray, line and box casts,
// overlaps) test enabled colliders' world axis-aligned bounds with layer masks; at each fixed step bodies move by their
// velocity (no gravity or other forces) and trigger/collision enter/stay/exit messages follow the overlap changes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Collider2D : Behaviour
    {
        Vector2 m_Offset;

        public Collider2D()
        {
            if (m_GameObject != null) m_GameObject.m_Transform.m_HasCollider = true;
        }

        public bool isTrigger { get; set; }
        public Vector2 offset { get => m_Offset; set { m_Offset = value; ShapeChanged(); } }

        /// <summary>Tells the physics stand-in's grid that this collider's shape changed.</summary>
        internal void ShapeChanged()
        {
            if (m_GameObject != null) Physics2D.s_Moved.Add(m_GameObject.m_Transform);
        }

        /// <summary>The grid cells this collider was filed under (min and max cell), or none.</summary>
        internal (int x0, int y0, int x1, int y1)? m_Cells;
        internal int m_QueryStamp;
        public bool usedByEffector { get; set; }
        public float density { get; set; } = 1f;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>(true);

        Bounds m_Bounds;
        Rect m_BoundsRect;
        int m_BoundsVersion = -1;
        Transform m_BoundsTransform;

        /// <summary>World axis-aligned bounds (z extent 0), kept until the transform or the shape changes.</summary>
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Matrix4x4 m = t.localToWorldMatrix;
                Rect r = LocalRect();
                if (m_BoundsVersion == t.m_WorldVersion && ReferenceEquals(m_BoundsTransform, t) && m_BoundsRect == r) return m_Bounds;
                Vector3 a = m.MultiplyPoint3x4(r.min), b = m.MultiplyPoint3x4(new Vector2(r.xMin, r.yMax));
                Vector3 c = m.MultiplyPoint3x4(r.max), d = m.MultiplyPoint3x4(new Vector2(r.xMax, r.yMin));
                Vector3 min = Vector3.Min(Vector3.Min(a, b), Vector3.Min(c, d)), max = Vector3.Max(Vector3.Max(a, b), Vector3.Max(c, d));
                m_Bounds = new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, m.m23), new Vector3(max.x - min.x, max.y - min.y, 0f));
                m_BoundsRect = r;
                m_BoundsVersion = t.m_WorldVersion;
                m_BoundsTransform = t;
                return m_Bounds;
            }
        }

        /// <summary>The shape's bounding rect in the collider's local space.</summary>
        internal virtual Rect LocalRect() => new Rect(offset, Vector2.zero);

        internal bool IsLive => !m_Destroyed && m_Enabled && gameObject.activeInHierarchy;

        /// <summary>
        /// Tests only the world bounds box, so a point in the corner of a circle's or polygon's
        /// bounding box counts as inside; Unity tests the collider's actual shape.
        /// </summary>
        public bool OverlapPoint(Vector2 point)
        {
            Bounds b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results) => Physics2D.OverlapCollider(this, contactFilter, results);
        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results) => Physics2D.OverlapCollider(this, contactFilter, results);
        public bool IsTouching(Collider2D collider) => collider != null && Physics2D.Touching(this, collider, 0f);
        public bool IsTouchingLayers(int layerMask = -1)
        {
            foreach (Collider2D other in Physics2D.LiveColliders())
                if (other != this && (layerMask & (1 << other.gameObject.layer)) != 0 && Physics2D.Touching(this, other, 0f)) return true;
            return false;
        }
        /// <summary>
        /// Returns a float taken from the closest points of the two bounds boxes, unlike Unity,
        /// whose Collider2D.Distance returns a ColliderDistance2D with points, a normal and an
        /// overlap flag.
        /// </summary>
        public float Distance(Collider2D collider) => Vector2.Distance(bounds.ClosestPoint(collider.bounds.center), collider.bounds.ClosestPoint(bounds.center));
    }

    public partial class BoxCollider2D : Collider2D
    {
        Vector2 m_Size = Vector2.one;
        float m_EdgeRadius;
        public Vector2 size { get => m_Size; set { m_Size = value; ShapeChanged(); } }
        public float edgeRadius { get => m_EdgeRadius; set { m_EdgeRadius = value; ShapeChanged(); } }
        public bool autoTiling { get; set; }
        internal override Rect LocalRect() =>
            new Rect(offset - size * 0.5f - Vector2.one * edgeRadius, size + Vector2.one * (2f * edgeRadius));
    }

    public partial class CircleCollider2D : Collider2D
    {
        float m_Radius = 0.5f;
        public float radius { get => m_Radius; set { m_Radius = value; ShapeChanged(); } }
        internal override Rect LocalRect() => new Rect(offset - Vector2.one * radius, Vector2.one * (2f * radius));
    }

    public partial class PolygonCollider2D : Collider2D
    {
        List<Vector2[]> m_Paths = new List<Vector2[]> { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };

        public int pathCount
        {
            get => m_Paths.Count;
            set
            {
                while (m_Paths.Count < value) m_Paths.Add(new Vector2[0]);
                if (m_Paths.Count > value) m_Paths.RemoveRange(value, m_Paths.Count - value);
            }
        }
        public Vector2[] points { get => pathCount > 0 ? (Vector2[])m_Paths[0].Clone() : new Vector2[0]; set => SetPath(0, value); }
        public Vector2[] GetPath(int index) => (Vector2[])m_Paths[index].Clone();
        public void SetPath(int index, Vector2[] points)
        {
            if (index >= m_Paths.Count) pathCount = index + 1;
            m_Paths[index] = (Vector2[])points.Clone();
            ShapeChanged();
        }
        public void SetPath(int index, List<Vector2> points) => SetPath(index, points.ToArray());
        public int GetTotalPointCount()
        {
            int n = 0;
            foreach (Vector2[] p in m_Paths) n += p.Length;
            return n;
        }
        internal override Rect LocalRect()
        {
            bool any = false;
            Vector2 min = Vector2.zero, max = Vector2.zero;
            foreach (Vector2[] path in m_Paths)
                foreach (Vector2 p in path)
                {
                    if (!any) { min = max = p; any = true; }
                    min = Vector2.Min(min, p);
                    max = Vector2.Max(max, p);
                }
            return new Rect(min + offset, max - min);
        }
    }

    public partial class EdgeCollider2D : Collider2D
    {
        Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        /// <summary>
        /// The getter hands out the stored array itself, so writing into its elements changes the
        /// shape without calling ShapeChanged; Unity's getter returns a copy.
        /// </summary>
        public Vector2[] points { get => m_Points; set { m_Points = value; ShapeChanged(); } }
        internal override Rect LocalRect()
        {
            Vector2 min = points[0], max = points[0];
            foreach (Vector2 p in points) { min = Vector2.Min(min, p); max = Vector2.Max(max, p); }
            return new Rect(min + offset, max - min);
        }
    }

    public sealed partial class Rigidbody2D : Component
    {
        Vector2? m_MoveTo;

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool simulated { get; set; } = true;
        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public bool useFullKinematicContacts { get; set; }
        public bool freezeRotation { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0f, 0f, value); }

        public void MovePosition(Vector2 position) => m_MoveTo = position;
        public void MoveRotation(float angle) => rotation = angle;
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic || mass <= 0f) return;
            velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
        }
        /// <summary>
        /// Does nothing in this stub, whereas in Unity a torque changes a dynamic body's angular
        /// velocity.
        /// </summary>
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force) { }
        /// <summary>
        /// Bodies never sleep here: Sleep and WakeUp do nothing and IsAwake always gives true,
        /// whereas Unity bodies can fall asleep at rest and report it.
        /// </summary>
        public void Sleep() { }
        public void WakeUp() { }
        public bool IsAwake() => true;
        public bool IsSleeping() => false;

        /// <summary>One fixed step: a pending MovePosition, else velocity, moves the body (constraints honoured).</summary>
        internal void Integrate(float dt)
        {
            if (!simulated || (constraints & RigidbodyConstraints2D.FreezePosition) == RigidbodyConstraints2D.FreezePosition && m_MoveTo == null) return;
            if (m_MoveTo.HasValue)
            {
                position = m_MoveTo.Value;
                m_MoveTo = null;
                return;
            }
            if (bodyType == RigidbodyType2D.Static || velocity == Vector2.zero) return;
            // The position only advances by velocity times the step. Gravity, gravityScale, drag
            // and angularVelocity are ignored, and colliding bodies pass through each other. Unity
            // applies gravity and drag to dynamic bodies and pushes colliding bodies apart.
            Vector2 v = velocity;
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0f;
            position += v * dt;
        }
    }

    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum CollisionDetectionMode2D { None = 0, Discrete = 0, Continuous = 1 }

    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezeRotation = 4,
        FreezePosition = 3,
        FreezeAll = 7,
    }

    public partial struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float separation { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public partial class Collision2D
    {
        internal ContactPoint2D[] m_Contacts = new ContactPoint2D[0];

        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Rigidbody2D otherRigidbody => otherCollider != null ? otherCollider.attachedRigidbody : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Vector2 relativeVelocity { get; internal set; }
        public bool enabled => true;
        public ContactPoint2D[] contacts => m_Contacts;
        public int contactCount => m_Contacts.Length;
        public ContactPoint2D GetContact(int index) => m_Contacts[index];
        public int GetContacts(ContactPoint2D[] contacts)
        {
            int n = Math.Min(contacts.Length, m_Contacts.Length);
            Array.Copy(m_Contacts, contacts, n);
            return n;
        }
    }

    [Serializable]
    public partial struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public bool useDepth;
        public bool useOutsideDepth;
        public bool useNormalAngle;
        public bool useOutsideNormalAngle;
        public LayerMask layerMask;
        public float minDepth;
        public float maxDepth;
        public float minNormalAngle;
        public float maxNormalAngle;

        public bool isFiltering => !useTriggers || useLayerMask || useDepth || useNormalAngle;

        public ContactFilter2D NoFilter()
        {
            useTriggers = true;
            useLayerMask = false;
            useDepth = false;
            useNormalAngle = false;
            layerMask = -1;
            return this;
        }
        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }
        public void ClearLayerMask() => useLayerMask = false;
        public void SetDepth(float minDepth, float maxDepth) { this.minDepth = minDepth; this.maxDepth = maxDepth; useDepth = true; }
        public void ClearDepth() => useDepth = false;
        public bool IsFilteringTrigger(Collider2D collider) => !useTriggers && collider.isTrigger;
        public bool IsFilteringLayerMask(GameObject obj) => useLayerMask && (layerMask.value & (1 << obj.layer)) == 0;
        public bool IsFilteringDepth(GameObject obj)
        {
            if (!useDepth) return false;
            float z = obj.transform.position.z;
            float min = minDepth, max = maxDepth;
            if (min > max) (min, max) = (max, min);
            bool inside = z >= min && z <= max;
            return useOutsideDepth ? inside : !inside;
        }
    }

    public partial struct RaycastHit2D
    {
        public Vector2 centroid { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get; set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static partial class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesStartInColliders { get; set; } = true;
        public static bool callbacksOnDisable { get; set; } = true;
        public static bool autoSimulation { get; set; } = true;
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static float defaultContactOffset { get; set; } = 0.01f;

        static readonly HashSet<(int, int)> s_Ignored = new HashSet<(int, int)>();
        static Dictionary<(Collider2D, Collider2D), bool> s_Contacts = new Dictionary<(Collider2D, Collider2D), bool>();

        internal static void ResetState()
        {
            s_Colliders = null;
            s_Grid.Clear();
            s_Large.Clear();
            s_Moved.Clear();
            s_Ignored.Clear();
            s_Contacts.Clear();
        }

        static (int, int) Key(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) => IgnoreCollision(collider1, collider2, true);
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null) return;
            if (ignore) s_Ignored.Add(Key(collider1, collider2));
            else s_Ignored.Remove(Key(collider1, collider2));
        }
        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2) => s_Ignored.Contains(Key(collider1, collider2));

        static List<Collider2D> s_Colliders;
        static int s_CollidersVersion = -1;

        /// <summary>The enabled colliders on active objects (gathered again only when the scene's structure changed).</summary>
        internal static List<Collider2D> LiveColliders()
        {
            if (s_Colliders != null && s_CollidersVersion == Engine.s_StructureVersion) return s_Colliders;
            s_CollidersVersion = Engine.s_StructureVersion;
            s_Colliders = GatherColliders();
            RebuildGrid();
            return s_Colliders;
        }

        // A uniform grid over the colliders' bounds keeps queries from testing every collider. Transforms that move
        // (or colliders whose shape changes) are noted in s_Moved and refiled before the next query.
        const float CellSize = 2f;
        const int MaxCellsPerCollider = 64;
        const int MaxCellsPerQuery = 256;
        static readonly Dictionary<(int, int), List<Collider2D>> s_Grid = new Dictionary<(int, int), List<Collider2D>>();
        static readonly List<Collider2D> s_Large = new List<Collider2D>();
        internal static readonly HashSet<Transform> s_Moved = new HashSet<Transform>();
        static int s_Stamp;

        static int Cell(float v) => (int)Math.Floor(v / CellSize);

        static void RebuildGrid()
        {
            s_Grid.Clear();
            s_Large.Clear();
            s_Moved.Clear();
            foreach (Collider2D c in s_Colliders) File(c);
        }

        static void File(Collider2D c)
        {
            Bounds b = c.bounds;
            int x0 = Cell(b.min.x), y0 = Cell(b.min.y), x1 = Cell(b.max.x), y1 = Cell(b.max.y);
            if ((long)(x1 - x0 + 1) * (y1 - y0 + 1) > MaxCellsPerCollider || float.IsNaN(b.center.x))
            {
                s_Large.Add(c);
                c.m_Cells = null;
                return;
            }
            c.m_Cells = (x0, y0, x1, y1);
            for (int x = x0; x <= x1; x++)
                for (int y = y0; y <= y1; y++)
                {
                    if (!s_Grid.TryGetValue((x, y), out var list)) s_Grid[(x, y)] = list = new List<Collider2D>();
                    list.Add(c);
                }
        }

        static void Unfile(Collider2D c)
        {
            if (c.m_Cells is (int x0, int y0, int x1, int y1))
            {
                for (int x = x0; x <= x1; x++)
                    for (int y = y0; y <= y1; y++)
                        if (s_Grid.TryGetValue((x, y), out var list)) list.Remove(c);
            }
            else s_Large.Remove(c);
        }

        /// <summary>Refiles the colliders of moved transforms (and their descendants') in the grid.</summary>
        static void SyncGrid()
        {
            LiveColliders();
            if (s_Moved.Count == 0) return;
            var moved = new List<Transform>(s_Moved);
            s_Moved.Clear();
            foreach (Transform t in moved)
            {
                if (t.m_Destroyed || t.m_GameObject == null) continue;
                foreach (Component comp in t.m_GameObject.m_Components)
                {
                    if (!(comp is Collider2D c) || !c.IsLive) continue;
                    Unfile(c);
                    File(c);
                }
            }
        }

        /// <summary>The colliders whose filed cells meet the area (each once), or all of them for a wide area.</summary>
        static List<Collider2D> Candidates(Vector2 min, Vector2 max)
        {
            SyncGrid();
            int x0 = Cell(min.x), y0 = Cell(min.y), x1 = Cell(max.x), y1 = Cell(max.y);
            if (float.IsInfinity(min.x) || float.IsInfinity(max.x) || float.IsInfinity(min.y) || float.IsInfinity(max.y)
                || (long)(x1 - x0 + 1) * (y1 - y0 + 1) > MaxCellsPerQuery)
                return s_Colliders;
            int stamp = ++s_Stamp;
            var result = new List<Collider2D>();
            foreach (Collider2D c in s_Large)
            {
                c.m_QueryStamp = stamp;
                result.Add(c);
            }
            for (int x = x0; x <= x1; x++)
                for (int y = y0; y <= y1; y++)
                {
                    if (!s_Grid.TryGetValue((x, y), out var list)) continue;
                    foreach (Collider2D c in list)
                    {
                        if (c.m_QueryStamp == stamp) continue;
                        c.m_QueryStamp = stamp;
                        result.Add(c);
                    }
                }
            return result;
        }

        static readonly List<Rigidbody2D> s_Rigidbodies = new List<Rigidbody2D>();
        static readonly List<Collider2D> s_BodyColliders = new List<Collider2D>();

        /// <summary>Gathers the live colliders, and with them the rigidbodies and the colliders attached to one.</summary>
        static List<Collider2D> GatherColliders()
        {
            var list = new List<Collider2D>();
            s_Rigidbodies.Clear();
            s_BodyColliders.Clear();
            foreach (GameObject go in Engine.LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                {
                    if (c is Collider2D col && col.IsLive)
                    {
                        list.Add(col);
                        if (col.attachedRigidbody != null) s_BodyColliders.Add(col);
                    }
                    else if (c is Rigidbody2D rb && !rb.m_Destroyed) s_Rigidbodies.Add(rb);
                }
            }
            return list;
        }

        static bool Passes(Collider2D c, int layerMask, float minDepth, float maxDepth)
        {
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            if (c.isTrigger && !queriesHitTriggers) return false;
            if (float.IsNegativeInfinity(minDepth) && float.IsPositiveInfinity(maxDepth)) return true;
            float z = c.bounds.center.z;
            return z >= minDepth && z <= maxDepth;
        }

        static bool Passes(Collider2D c, ContactFilter2D filter) =>
            !filter.IsFilteringTrigger(c) && !filter.IsFilteringLayerMask(c.gameObject) && !filter.IsFilteringDepth(c.gameObject);

        internal static bool Touching(Collider2D a, Collider2D b, float tolerance)
        {
            Bounds x = a.bounds, y = b.bounds;
            return x.min.x <= y.max.x + tolerance && x.max.x + tolerance >= y.min.x && x.min.y <= y.max.y + tolerance && x.max.y + tolerance >= y.min.y;
        }

        /// <summary>Ray against an axis-aligned box grown by half a box size (zero for a ray): entry distance and normal.</summary>
        static bool CastAgainst(Bounds b, Vector2 halfSize, Vector2 origin, Vector2 dir, float maxDistance, out float distance, out Vector2 normal)
        {
            Vector2 min = (Vector2)b.min - halfSize, max = (Vector2)b.max + halfSize;
            distance = 0f;
            normal = -dir;
            if (origin.x >= min.x && origin.x <= max.x && origin.y >= min.y && origin.y <= max.y) return queriesStartInColliders;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            Vector2 n = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = origin[axis], d = dir[axis], lo = min[axis], hi = max[axis];
                if (Math.Abs(d) < 1e-12f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                float sign = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1f; }
                if (t1 > tMin)
                {
                    tMin = t1;
                    n = Vector2.zero;
                    n[axis] = sign;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (tMin < 0f || tMin > maxDistance) return false;
            distance = tMin;
            normal = n;
            return true;
        }

        static List<RaycastHit2D> CastAll(Vector2 origin, Vector2 halfSize, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            if (float.IsInfinity(distance) || distance > 1e7f) distance = 1e7f;
            Vector2 end = origin + dir * distance;
            foreach (Collider2D c in Candidates(Vector2.Min(origin, end) - halfSize, Vector2.Max(origin, end) + halfSize))
            {
                if (!Passes(c, layerMask, minDepth, maxDepth)) continue;
                if (!CastAgainst(c.bounds, halfSize, origin, dir, distance, out float d, out Vector2 n)) continue;
                Vector2 centroid = origin + dir * d;
                Vector2 point = halfSize == Vector2.zero ? centroid : (Vector2)c.bounds.ClosestPoint(centroid);
                hits.Add(new RaycastHit2D { collider = c, distance = d, fraction = distance > 0f ? d / distance : 0f, normal = n, point = point, centroid = centroid });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static int Fill<T>(List<T> items, T[] results)
        {
            int n = Math.Min(items.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = items[i];
            return n;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            var hits = CastAll(origin, Vector2.zero, direction, distance, layerMask, minDepth, maxDepth);
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            CastAll(origin, Vector2.zero, direction, distance, layerMask, minDepth, maxDepth).ToArray();
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            Fill(CastAll(origin, Vector2.zero, direction, distance, layerMask, minDepth, maxDepth), results);

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            Raycast(start, end - start, (end - start).magnitude, layerMask, minDepth, maxDepth);
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            RaycastAll(start, end - start, (end - start).magnitude, layerMask, minDepth, maxDepth);
        public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            RaycastNonAlloc(start, end - start, results, (end - start).magnitude, layerMask, minDepth, maxDepth);

        /// <summary>
        /// The angle argument is ignored: the box stays axis-aligned and is swept against
        /// colliders' bounds boxes. Unity rotates the box and tests the actual shapes.
        /// </summary>
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            var hits = CastAll(origin, size * 0.5f, direction, distance, layerMask, minDepth, maxDepth);
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }
        public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            Fill(CastAll(origin, size * 0.5f, direction, distance, layerMask, minDepth, maxDepth), results);
        /// <summary>
        /// Sweeps the circle's bounding square, so its corners can hit colliders that Unity's
        /// circle sweep would miss.
        /// </summary>
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            BoxCast(origin, Vector2.one * (2f * radius), 0f, direction, distance, layerMask, minDepth, maxDepth);

        static List<Collider2D> OverlapArea(Vector2 min, Vector2 max, int layerMask, float minDepth, float maxDepth)
        {
            var list = new List<Collider2D>();
            foreach (Collider2D c in Candidates(min, max))
            {
                if (!Passes(c, layerMask, minDepth, maxDepth)) continue;
                Bounds b = c.bounds;
                if (b.min.x <= max.x && b.max.x >= min.x && b.min.y <= max.y && b.max.y >= min.y) list.Add(c);
            }
            return list;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            var list = OverlapArea(point, point, layerMask, minDepth, maxDepth);
            return list.Count > 0 ? list[0] : null;
        }
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            OverlapArea(point, point, layerMask, minDepth, maxDepth).ToArray();
        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            Fill(OverlapArea(point, point, layerMask, minDepth, maxDepth), results);
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            var list = OverlapArea(point - size * 0.5f, point + size * 0.5f, layerMask, minDepth, maxDepth);
            return list.Count > 0 ? list[0] : null;
        }
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            OverlapArea(point - size * 0.5f, point + size * 0.5f, layerMask, minDepth, maxDepth).ToArray();
        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            Fill(OverlapArea(point - size * 0.5f, point + size * 0.5f, layerMask, minDepth, maxDepth), results);
        /// <summary>
        /// Tests the circle's bounding square against bounds boxes, so it can report colliders that
        /// lie only in the square's corners, which Unity's circle test would not.
        /// </summary>
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            OverlapBox(point, Vector2.one * (2f * radius), 0f, layerMask, minDepth, maxDepth);
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            OverlapBoxNonAlloc(point, Vector2.one * (2f * radius), 0f, results, layerMask, minDepth, maxDepth);
        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers)
        {
            var list = OverlapArea(Vector2.Min(pointA, pointB), Vector2.Max(pointA, pointB), layerMask, float.NegativeInfinity, float.PositiveInfinity);
            return list.Count > 0 ? list[0] : null;
        }

        static List<Collider2D> Overlapping(Collider2D collider, ContactFilter2D contactFilter)
        {
            var list = new List<Collider2D>();
            if (collider == null || !collider.IsLive) return list;
            Bounds own = collider.bounds;
            foreach (Collider2D c in Candidates(own.min, own.max))
                if (c != collider && Passes(c, contactFilter) && !GetIgnoreCollision(collider, c) && Touching(collider, c, 0f)) list.Add(c);
            return list;
        }
        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results) => Fill(Overlapping(collider, contactFilter), results);
        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            results.AddRange(Overlapping(collider, contactFilter));
            return results.Count;
        }

        /// <summary>One fixed step: bodies move by velocity, then enter/stay/exit messages follow the overlap changes.</summary>
        internal static void Simulate()
        {
            if (!autoSimulation) return;
            LiveColliders();
            foreach (Rigidbody2D rb in s_Rigidbodies.ToArray())
                if (!rb.m_Destroyed) rb.Integrate(Time.fixedDeltaTime);
            LiveColliders();
            var now = new Dictionary<(Collider2D, Collider2D), bool>();
            foreach (Collider2D a in s_BodyColliders.ToArray())
            {
                Rigidbody2D ra = a.attachedRigidbody;
                Bounds ab = a.bounds;
                Vector2 margin = Vector2.one * defaultContactOffset;
                foreach (Collider2D b in Candidates((Vector2)ab.min - margin, (Vector2)ab.max + margin))
                {
                    if (b == a) continue;
                    Rigidbody2D rb = b.attachedRigidbody;
                    if (rb == ra) continue;
                    var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    if (now.ContainsKey(key)) continue;
                    if (!ra.simulated || (rb != null && !rb.simulated)) continue;
                    if (GetIgnoreCollision(a, b)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !Dynamic(ra) && !Dynamic(rb) && !ra.useFullKinematicContacts && !(rb != null && rb.useFullKinematicContacts)) continue;
                    // Touch is judged on bounds boxes, so two circles whose squares overlap get
                    // enter and stay messages that Unity would not send.
                    if (!Touching(a, b, trigger ? -1e-5f : defaultContactOffset)) continue;
                    now[key] = trigger;
                }
            }
            var previous = s_Contacts;
            s_Contacts = now;
            foreach (var kv in now)
                Notify(kv.Key.Item1, kv.Key.Item2, kv.Value, previous.ContainsKey(kv.Key) ? "Stay2D" : "Enter2D");
            foreach (var kv in previous)
            {
                if (now.ContainsKey(kv.Key)) continue;
                Collider2D a = kv.Key.Item1, b = kv.Key.Item2;
                // A collider destroyed while touching gives the other its exit, as a disabled one does.
                if (a.m_Destroyed && b.m_Destroyed) continue;
                if (!callbacksOnDisable && (!a.IsLive || !b.IsLive)) continue;
                Notify(a, b, kv.Value, "Exit2D");
            }
        }

        static bool Dynamic(Rigidbody2D rb) => rb != null && rb.bodyType == RigidbodyType2D.Dynamic;

        static void Notify(Collider2D a, Collider2D b, bool trigger, string phase)
        {
            Send(a, b, trigger, phase);
            Send(b, a, trigger, phase);
        }

        static void Send(Collider2D self, Collider2D other, bool trigger, string phase)
        {
            if (self.m_Destroyed || self.gameObject == null) return;
            object arg = other;
            if (!trigger)
            {
                Bounds sb = self.bounds, ob = other.bounds;
                Vector2 point = ob.ClosestPoint(sb.center);
                Vector2 delta = (Vector2)(sb.center - ob.center);
                Vector2 normal = Math.Abs(delta.x) * ob.size.y > Math.Abs(delta.y) * ob.size.x
                    ? new Vector2(Math.Sign(delta.x), 0f) : new Vector2(0f, Math.Sign(delta.y));
                Rigidbody2D rs = self.attachedRigidbody, ro = other.attachedRigidbody;
                // Builds one contact from the bounds alone: the point is the other box's closest
                // point to this box's centre, the normal is a single axis and separation stays 0.
                // Unity reports the contact points and separations of the actual shapes.
                arg = new Collision2D
                {
                    collider = other,
                    otherCollider = self,
                    relativeVelocity = (ro != null ? ro.velocity : Vector2.zero) - (rs != null ? rs.velocity : Vector2.zero),
                    m_Contacts = new[] { new ContactPoint2D { point = point, normal = normal, collider = other, otherCollider = self } },
                };
            }
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase;
            Engine.SendToBehaviours(self.gameObject, message, arg);
            Rigidbody2D body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) Engine.SendToBehaviours(body.gameObject, message, arg);
        }
    }
}
