/*
 * Concrete pool for ArtContentView that adds nothing to its generic base.
 */
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.Library
{
    public sealed class ArtContentViewPool : ComponentPool<ArtContentView, ArtContentViewPool>
    {
    }
}
