/*
 * Checks the asset cache built over a JSON converter in a temp folder. An asset the converter
 * wrote is read only when first asked for by id. Later lookups return that same instance, and
 * Update and Remove replace or drop the cached entry.
 */
using System.IO;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.DataStructures.Serialization;
using Xunit;

namespace PelvaNix.Tests.Data
{
    /// <summary>
    /// Job 7: the asset cache reads an asset from disk on first use only, and takes updates and
    /// removals.
    /// </summary>
    public class AssetCacheTests
    {
        [Fact]
        public void CacheLoadsLazilyByIdAndUpdatesAndRemoves()
        {
            using var folder = new TempFolder();
            var converter = new JsonConverter<Decoration>(folder.Path, "Decorations");
            var decoration = Bloxels.DataStructures.Utilities.CreateRandomDecoration();
            converter.SerializeToFileSystem(decoration, decoration.InternalId.ToString());
            var cache = new AssetCache<Decoration>(converter);

            // Before any lookup the cache holds nothing, so building it reads no file.
            Assert.Empty(cache.GetAll());
            var loaded = cache.GetById(decoration.InternalId);
            Assert.True(decoration.DeepEquals(loaded, true));

            // With the file deleted, the same instance still comes back, so the second lookup
            // never goes to disk.
            File.Delete(converter.BuildFilePath(decoration.InternalId.ToString()));
            Assert.Same(loaded, cache.GetById(decoration.InternalId));

            var edited = new Decoration(decoration.InternalId, decoration.Frames, 9);
            cache.Update(edited);
            Assert.Same(edited, cache.GetById(decoration.InternalId));

            cache.Remove(edited);
            Assert.Null(cache.GetById(decoration.InternalId));
        }
    }
}
