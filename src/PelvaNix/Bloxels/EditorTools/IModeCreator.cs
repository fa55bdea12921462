/*
 * Sets up character or decoration editing from the matching metadata type and shares a frame
 * texture byte buffer. It also builds a clearable container list and clears those containers.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.Variables;

namespace PelvaNix.Bloxels.EditorTools
{
    public interface IModeCreator
    {
        ByteArray FrameTextureBuffer { get; }
        void InitializeCharacterMode(CharacterMetaData meta);
        void InitializeDecorationMode(DecorationMetaData meta);
        void BuildClearableContainerList();
        void ClearContainers();
    }
}
