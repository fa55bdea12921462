/*
 * Editor tile with no behavior beyond the shared EditorTile setup.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class NonConfigurableEditorTile : EditorTile
    {
        public NonConfigurableEditorTile()
        {
            
        }
    }
}
