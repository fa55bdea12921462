/*
 * Pool type for placeholders; all pooling behaviour comes from ComponentPool.
 */
using System;
using PelvaNix.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels.Library
{
    public sealed class LibraryContentViewPlaceholderPool : ComponentPool< LibraryContentViewPlaceholder, LibraryContentViewPlaceholderPool > { /* Type Only */ }
}
