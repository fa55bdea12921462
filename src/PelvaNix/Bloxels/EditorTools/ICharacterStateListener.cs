/*
 * Exposes a character state controller and receives the index of a chosen state.
 */
using PelvaNix.Bloxels.EditorTools.CharacterTools;

namespace PelvaNix.Bloxels.EditorTools
{
    public interface ICharacterStateListener
    {
        CharacterStateController CharacterStateController { get; }
        void OnStateSelect(int index);
    }
}
