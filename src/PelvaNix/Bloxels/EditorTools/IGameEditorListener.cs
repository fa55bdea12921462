/*
 * Exposes the game editor controller and handles test-play start and end, editor map creation,
 * which returns the map object, and map destruction.
 */
using PelvaNix.Bloxels.Editor2;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    public interface IGameEditorListener
    {
        GameEditorController GameEditorController { get; }
        void OnTestGameplayStart();
        void OnTestGameplayEnd();
        GameObject OnEditorMapInstantiate();
        void OnEditorMapDestroy();
    }
}
