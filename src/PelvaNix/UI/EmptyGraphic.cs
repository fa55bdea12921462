/*
 * A UI Graphic whose mesh is always cleared, so it renders nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.UI
{
    public class EmptyGraphic : Graphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
