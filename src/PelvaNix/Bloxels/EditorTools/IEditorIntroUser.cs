/*
 * Exposes the builder intro panel and creates it from a prefab under a container.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    public interface IEditorIntroUser
    {
        BuilderIntroPanel BuilderIntroPanel { get; }
        void InstantiateEditorIntroPanel(GameObject prefab, Transform container);
    }
}
