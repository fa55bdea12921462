/*
 * Receives the paint option mode chosen by a toggle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    public interface IPaintOptionToggleListener
    {
        void SetPaintOption(PaintOption.Mode option);
    }
}
