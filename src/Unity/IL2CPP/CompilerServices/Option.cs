/*
 * Lists three check kinds numbered from 1: null checks, array bounds checks and divide-by-zero
 * checks.
 */
namespace Unity.IL2CPP.CompilerServices
{
    public enum Option
    {
        NullChecks = 1,
        ArrayBoundsChecks,
        DivideByZeroChecks
    }
}
