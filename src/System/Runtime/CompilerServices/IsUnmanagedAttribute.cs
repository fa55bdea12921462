/*
 * Declares an empty, internal, sealed attribute in the System.Runtime.CompilerServices namespace.
 */
namespace System.Runtime.CompilerServices
{
    internal sealed class IsUnmanagedAttribute : Attribute
    {
    }
}
