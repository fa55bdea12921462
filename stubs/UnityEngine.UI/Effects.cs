// Stand-in for Unity's UnityEngine.UI mesh effects (Shadow, Outline) and VertexHelper: the effects
// keep their settings; no mesh is built and nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class VertexHelper
    {
        public void Clear() { }
    }

    public partial class Shadow : UIBehaviour
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] private bool m_UseGraphicAlpha = true;

        public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
        public Vector2 effectDistance { get => m_EffectDistance; set => m_EffectDistance = value; }
        public bool useGraphicAlpha { get => m_UseGraphicAlpha; set => m_UseGraphicAlpha = value; }
    }

    public partial class Outline : Shadow { }
}
