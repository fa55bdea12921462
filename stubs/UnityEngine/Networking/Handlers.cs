// Stands in for Unity's upload and download handlers (UnityEngine.Networking): plain byte buffers.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }

        public void Dispose()
        {
        }
    }

    public sealed partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    /// <summary>Keeps the response body; text decodes it as UTF-8.</summary>
    public partial class DownloadHandler : IDisposable
    {
        private byte[] _data;

        public byte[] data => _data;
        public string text => _data == null ? string.Empty : Encoding.UTF8.GetString(_data);

        internal virtual void ReceiveData(byte[] body)
        {
            _data = body;
        }

        public void Dispose()
        {
        }
    }

    public sealed partial class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
