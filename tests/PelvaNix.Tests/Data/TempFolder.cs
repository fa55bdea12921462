using System;
using System.IO;

namespace PelvaNix.Tests.Data
{
    /// <summary>
    /// A fresh folder under the system temp folder, deleted with the test.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pelvanix-data-" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public void Dispose()
        {
            if (Directory.Exists(Path)) { Directory.Delete(Path, true); }
        }
    }
}
