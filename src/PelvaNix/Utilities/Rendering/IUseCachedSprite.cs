/*
 * Declares a single parameterless method, DeSpawnCachedSprite, for types that use cached sprites.
 */
namespace PelvaNix.Utilities.Rendering
{
    public interface IUseCachedSprite
    {
        void DeSpawnCachedSprite();
    }
}
