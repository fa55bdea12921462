// Stand-in for Unity's UnityEngine.UI mesh effects (BaseMeshEffect, Shadow, Outline) and
// VertexHelper: the effects keep their settings, the helper keeps the triangles as data; nothing is
// drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class VertexHelper : System.IDisposable
    {
        private readonly List<int> _indices = new List<int>();

        public int currentIndexCount => _indices.Count;

        public void Clear() => _indices.Clear();

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            _indices.Add(idx0);
            _indices.Add(idx1);
            _indices.Add(idx2);
        }

        public void Dispose() => Clear();
    }

    public abstract partial class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic => GetComponent<Graphic>();

        public abstract void ModifyMesh(VertexHelper vh);
    }

    public partial class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] private bool m_UseGraphicAlpha = true;

        public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
        public Vector2 effectDistance { get => m_EffectDistance; set => m_EffectDistance = value; }
        public bool useGraphicAlpha { get => m_UseGraphicAlpha; set => m_UseGraphicAlpha = value; }

        public override void ModifyMesh(VertexHelper vh) { }
    }

    public partial class Outline : Shadow { }
}
