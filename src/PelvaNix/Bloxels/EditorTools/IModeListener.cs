/*
 * Receives mode changes either as a mode enum value or as an editor mode object.
 */
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.EditorTools
{
    public interface IModeListener
    {
        void OnModeChange(EditorState.Mode mode);
        void OnModeChange(IEditorMode<IAssetMetaData> editorMode);
    }
}
