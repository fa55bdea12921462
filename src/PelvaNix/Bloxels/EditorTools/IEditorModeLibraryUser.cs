/*
 * Exposes the editor mode library and builds it from a prefab inside a container.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    public interface IEditorModeLibraryUser
    {
        EditorModeLibrary EditorModeLibrary { get; }
        void InstantiateEditorModeLibrary(GameObject prefab, Transform container);
    }
}
