using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    /// <summary>
    /// The panel that holds an editor's brightness and hue selectors; hidden while the eraser bay
    /// is active.
    /// </summary>
    public sealed class ColorPaletteGroup : MonoBehaviour
    {
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
