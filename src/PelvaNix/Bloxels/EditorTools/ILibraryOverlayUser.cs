/*
 * Exposes the library overlay and instantiates it from a prefab under a parent transform.
 */
using PelvaNix.Bloxels.Library;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    public interface ILibraryOverlayUser
    {
        LibraryOverlay LibraryOverlay { get; }
        void InstantiateLibraryOverlay(GameObject prefab, Transform parent);
    }
}
