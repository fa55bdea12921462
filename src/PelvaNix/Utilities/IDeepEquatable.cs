/*
 * Declares a single comparison method, DeepEquals, against another value of type T.
 */
namespace PelvaNix.Utilities
{
    public interface IDeepEquatable<T>
    {
        bool DeepEquals(T other);
    }
}
