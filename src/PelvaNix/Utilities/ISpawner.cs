/*
 * Declares a producer of T, and the out modifier makes it covariant in T.
 */
namespace PelvaNix.Utilities
{
    public interface ISpawner<out T>
    {
        T Spawn();
    }
}
