// Stands in for Unity's asset bundle download (UnityWebRequestAssetBundle, DownloadHandlerAssetBundle):
// the bytes are fetched for real, but no bundle format is decoded, so the bundle holds nothing.
namespace UnityEngine.Networking
{
    public static partial class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(), null);
        }
    }

    public sealed partial class DownloadHandlerAssetBundle : DownloadHandler
    {
        private AssetBundle _assetBundle;

        /// <summary>An empty bundle once the bytes are in (made on first read, on the caller's thread).</summary>
        private AssetBundle assetBundle => data == null ? null : _assetBundle ?? (_assetBundle = new AssetBundle());

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            return (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
        }
    }
}
