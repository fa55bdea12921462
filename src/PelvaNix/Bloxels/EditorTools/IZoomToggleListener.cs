/*
 * Receives whether the view is zoomed in.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    public interface IZoomToggleListener
    {
        void SetIsZoomedIn(bool isZoomedIn);
    }
}
