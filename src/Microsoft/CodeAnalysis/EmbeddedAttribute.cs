/*
 * Declares an empty, internal, sealed attribute that carries no data and serves only as a marker.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
