// Stands in for Unity's obsolete UnityEngine.WWW: plain; it reads a local file (a path or a file:// URL)
// at once, which is what the scripts load through it.
using System;
using System.IO;

namespace UnityEngine
{
    public partial class WWW : IDisposable
    {
        public WWW(string url)
        {
            string path = url.StartsWith("file://", StringComparison.Ordinal) ? new Uri(url).LocalPath : url;
            bytes = File.Exists(path) ? File.ReadAllBytes(path) : Array.Empty<byte>();
        }

        public bool isDone => true;
        public byte[] bytes { get; }

        public void Dispose() { }
    }
}
