// Stands in for Unity's rendering components and assets: Renderer, SpriteRenderer, SpriteMask, MeshRenderer, MeshFilter,
// Mesh, Material, Shader and the enums they use. Plain: they keep their values; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        internal bool m_Enabled = true;
        Material[] m_Materials = new Material[0];

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>
        /// isVisible here is just enabled plus active in hierarchy, with no camera test; in Unity
        /// it means some camera sees the renderer.
        /// </summary>
        public bool isVisible => m_Enabled && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        /// <summary>
        /// sortingLayerName and sortingLayerID are separate values here, so setting one leaves the
        /// other as it was; in Unity each follows the other.
        /// </summary>
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set => m_Materials = new[] { value };
        }
        public Material material
        {
            get
            {
                if (m_Materials.Length > 0 && m_Materials[0] != null && !m_Materials[0].m_IsInstance)
                {
                    // The copy keeps the source's name; Unity adds " (Instance)" to the name of
                    // the per-renderer copy.
                    m_Materials[0] = new Material(m_Materials[0]) { m_IsInstance = true };
                }
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }
        /// <summary>
        /// materials gives the same uncopied materials as sharedMaterials; in Unity reading
        /// materials makes a copy of each one.
        /// </summary>
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
        /// <summary>
        /// The base renderer reports a zero-size box at its position; in Unity the bounds enclose
        /// the drawn geometry.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(m_Block);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_Block.CopyFrom(properties);
        readonly MaterialPropertyBlock m_Block = new MaterialPropertyBlock();
    }

    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                Bounds b = sprite.bounds;
                Vector3 s = transform.lossyScale;
                // Only the centre is transformed and the size is scaled, so rotation never widens
                // the box; in Unity the box grows to enclose a rotated sprite.
                return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))));
            }
        }
    }

    public partial class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
        public float alphaCutoff { get; set; } = 0.2f;
        public bool isCustomRangeActive { get; set; }
        public int frontSortingOrder { get; set; }
        public int backSortingOrder { get; set; }
    }

    public partial class MeshRenderer : Renderer { }

    public sealed partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// mesh gives the shared mesh itself; in Unity reading mesh first makes the filter its own
        /// copy.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public sealed partial class Mesh : Object
    {
        /// <summary>
        /// The mesh arrays are returned as stored, so writing into a returned array changes the
        /// mesh; in Unity these getters return copies.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public int subMeshCount { get; set; } = 1;
        public int vertexCount => vertices.Length;
        public Bounds bounds { get; set; }

        /// <summary>
        /// uv2, bounds and subMeshCount survive Clear here; in Unity Clear removes all vertex data.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; colors32 = new Color32[0]; triangles = new int[0]; normals = new Vector3[0]; }
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        /// <summary>
        /// Every channel other than 0 writes uv2, whereas Unity gives channels 2 and up their own
        /// arrays.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else uv2 = uvs.ToArray(); }
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public void SetColors(List<Color32> inColors) => colors32 = inColors.ToArray();
        /// <summary>
        /// The submesh index is ignored, so all submeshes share one index array; Unity also
        /// recalculates bounds when triangles are set, which happens here only through
        /// RecalculateBounds.
        /// </summary>
        public void SetTriangles(int[] tris, int submesh) => triangles = tris;
        public void SetTriangles(List<int> tris, int submesh) => triangles = tris.ToArray();
        public int[] GetTriangles(int submesh) => triangles;
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        /// <summary>
        /// Normals stay as they are here; Unity computes them from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();

        /// <summary>
        /// An unknown name still gives a new shader here; in Unity Find returns null when no shader
        /// has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name)
        {
            lock (s_PropertyIds)
            {
                if (!s_PropertyIds.TryGetValue(name, out int id)) s_PropertyIds[name] = id = s_PropertyIds.Count + 1;
                return id;
            }
        }
    }

    /// <summary>Material: a shader and named properties, kept as values.</summary>
    public partial class Material : Object
    {
        internal bool m_IsInstance;
        readonly MaterialPropertyBlock m_Properties = new MaterialPropertyBlock();

        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// mainTextureOffset and mainTextureScale are not copied here, so the copy starts at zero
        /// offset and unit scale.
        /// </summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Properties.CopyFrom(source.m_Properties);
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        /// <summary>
        /// These two are plain values here, not tied to _MainTex as in Unity.
        /// </summary>
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;

        /// <summary>
        /// A property counts here only once something has set it; in Unity it depends on the
        /// shader's declared properties.
        /// </summary>
        public bool HasProperty(string name) => m_Properties.Has(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => m_Properties.Has(nameID);
        public void SetColor(string name, Color value) => m_Properties.SetColor(name, value);
        public void SetColor(int nameID, Color value) => m_Properties.SetColor(nameID, value);
        public Color GetColor(string name) => m_Properties.GetColor(name);
        public Color GetColor(int nameID) => m_Properties.GetColor(nameID);
        public void SetFloat(string name, float value) => m_Properties.SetFloat(name, value);
        public void SetFloat(int nameID, float value) => m_Properties.SetFloat(nameID, value);
        public float GetFloat(string name) => m_Properties.GetFloat(name);
        public float GetFloat(int nameID) => m_Properties.GetFloat(nameID);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetVector(string name, Vector4 value) => m_Properties.SetVector(name, value);
        public void SetVector(int nameID, Vector4 value) => m_Properties.SetVector(nameID, value);
        public Vector4 GetVector(string name) => m_Properties.GetVector(name);
        public Vector4 GetVector(int nameID) => m_Properties.GetVector(nameID);
        public void SetTexture(string name, Texture value) => m_Properties.SetTexture(name, value);
        public void SetTexture(int nameID, Texture value) => m_Properties.SetTexture(nameID, value);
        public Texture GetTexture(string name) => m_Properties.GetTexture(name);
        public Texture GetTexture(int nameID) => m_Properties.GetTexture(nameID);
        public void SetMatrix(string name, Matrix4x4 value) => m_Properties.Set(Shader.PropertyToID(name), value);
        public void EnableKeyword(string keyword) => m_Properties.Set(Shader.PropertyToID("keyword:" + keyword), true);
        public void DisableKeyword(string keyword) => m_Properties.Set(Shader.PropertyToID("keyword:" + keyword), false);
        public bool IsKeywordEnabled(string keyword) => m_Properties.Get(Shader.PropertyToID("keyword:" + keyword)) is bool b && b;
        public void CopyPropertiesFromMaterial(Material mat) => m_Properties.CopyFrom(mat.m_Properties);

        internal override Object CloneForInstantiate() => new Material(this) { name = name + "(Clone)" };
    }

    public sealed partial class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();

        public bool isEmpty => m_Values.Count == 0;
        internal bool Has(int id) => m_Values.ContainsKey(id);
        internal object Get(int id) => m_Values.TryGetValue(id, out object v) ? v : null;
        internal void Set(int id, object value) => m_Values[id] = value;
        internal void CopyFrom(MaterialPropertyBlock other)
        {
            m_Values.Clear();
            foreach (var kv in other.m_Values) m_Values[kv.Key] = kv.Value;
        }

        public void Clear() => m_Values.Clear();
        public void SetColor(string name, Color value) => Set(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Set(nameID, value);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Get(nameID) is Color c ? c : Color.white;
        public void SetFloat(string name, float value) => Set(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => Set(nameID, value);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Get(nameID) is float f ? f : 0f;
        public void SetVector(string name, Vector4 value) => Set(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => Set(nameID, value);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => Get(nameID) is Vector4 v ? v : Vector4.zero;
        public void SetTexture(string name, Texture value) => Set(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => Set(nameID, value);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => Get(nameID) as Texture;
    }
}
