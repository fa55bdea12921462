/*
 * Exposes the title screen and instantiates it from a prefab under a container.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    public interface IEditorTitleScreenUser
    {
        TitleScreen TitleScreen { get; }
        void InstantiateTitleScreen(GameObject prefab, Transform container);
    }
}
