// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic: colour, material, raycast
// target and the RectTransform; meshes are not built and nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : UIBehaviour
    {
        private static Material s_DefaultMaterial;

        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        /// <summary>Without a material of its own a graphic uses the shared default UI material.</summary>
        public virtual Material material
        {
            get => m_Material != null ? m_Material : (s_DefaultMaterial ?? (s_DefaultMaterial = new Material(Shader.Find("UI/Default"))));
            set => m_Material = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>Fills the mesh; nothing calls it here, as nothing is drawn.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }
}
