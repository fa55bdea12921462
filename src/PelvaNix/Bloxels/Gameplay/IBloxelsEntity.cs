/*
 * Provides paired setup and teardown: initialize against a gameplay controller, then uninitialize.
 */
namespace PelvaNix.Bloxels.Gameplay
{
    public interface IBloxelsEntity
    {
        void InitializeEntity(GameplayController controller);
        void UninitializeEntity();
    }
}
