/*
 * Builds a small project folder, zips it with ZipUtility.ZipFolder into a ZipOutputStream and
 * extracts it with ZipUtility.Extract, then compares a text file and a binary file. It then writes
 * an in-memory zip with two entry names that climb out of the output folder and one plain name.
 * After extracting that zip from its bytes, only the plain entry may exist.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using PelvaNix.Utilities;
using Xunit;

namespace PelvaNix.Tests.Data
{
    /// <summary>
    /// Job 5: a folder zipped and extracted again, and entries that climb out of the output folder
    /// left out.
    /// </summary>
    public class ZipUtilityTests
    {
        [Fact]
        public void FolderZipsAndExtractsAndTraversalEntriesStayOut()
        {
            using var folder = new TempFolder();
            string root = Path.Combine(folder.Path, "project");
            Directory.CreateDirectory(Path.Combine(root, "art", "empty"));
            File.WriteAllText(Path.Combine(root, "game.json"), "{\"a\":1}");
            File.WriteAllBytes(Path.Combine(root, "art", "tree.dat"), new byte[] { 1, 2, 3, 250 });

            string zipPath = Path.Combine(folder.Path, "project.zip");
            using (var zipStream = new ZipOutputStream(File.Create(zipPath)))
            {
                // Root is passed both as the folder to walk and as the base, so entries are stored
                // relative to it, as output/game.json shows.
                ZipUtility.ZipFolder(root, root, zipStream);
            }

            string output = Path.Combine(folder.Path, "out");
            ZipUtility.Extract(zipPath, output);

            Assert.Equal("{\"a\":1}", File.ReadAllText(Path.Combine(output, "game.json")));
            Assert.Equal(new byte[] { 1, 2, 3, 250 }, File.ReadAllBytes(Path.Combine(output, "art", "tree.dat")));

            var evil = new MemoryStream();
            // With IsStreamOwner false, disposing the zip stream leaves the MemoryStream open, so
            // ToArray can still read the finished archive.
            using (var zipStream = new ZipOutputStream(evil) { IsStreamOwner = false })
            {
                foreach (var name in new[] { "../escaped.txt", "../out-side/sibling.txt", "inside.txt" })
                {
                    zipStream.PutNextEntry(new ZipEntry(name));
                    zipStream.Write(new byte[] { 42 }, 0, 1);
                }
            }

            ZipUtility.ExtractFromStream(evil.ToArray(), output);

            Assert.True(File.Exists(Path.Combine(output, "inside.txt")));
            // The out-side entry names a sibling folder whose name begins with out, so checking
            // plain names is not enough; both escaping names must be absent beside the output
            // folder.
            Assert.False(File.Exists(Path.Combine(folder.Path, "escaped.txt")));
            Assert.False(Directory.Exists(Path.Combine(folder.Path, "out-side")));
        }
    }
}
