using UnityEngine.UI;

namespace PelvaNix.UI
{
    /// <summary>
    /// A UI graphic drawn as a line (the paint board's edges); its callers set its colour and fade
    /// it.
    /// </summary>
    public class UILineRenderer : MaskableGraphic
    {
    }
}
