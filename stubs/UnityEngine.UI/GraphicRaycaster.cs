// Stand-in for Unity's UnityEngine.UI.GraphicRaycaster: a component that can be switched on and
// off; no pointer is cast against the graphics.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public partial class GraphicRaycaster : EventSystems.UIBehaviour
    {
    }
}
