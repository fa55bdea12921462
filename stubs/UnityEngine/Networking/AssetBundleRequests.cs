// Stands in for Unity's asset bundle download (UnityWebRequestAssetBundle, DownloadHandlerAssetBundle):
// the bytes are fetched for real; no Unity bundle format is decoded. The stand-in bucket's bundles
// are text, one asset a line, "AudioClip NAME" or "Sprite NAME": the bundle then holds a silent
// one-second clip or a blank sprite under that name.
using System;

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

        /// <summary>The bundle once the bytes are in (made on first read, on the caller's thread).</summary>
        private AssetBundle assetBundle => data == null ? null : _assetBundle ?? (_assetBundle = Decode(text));

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            return (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
        }

        private static AssetBundle Decode(string listing)
        {
            var bundle = new AssetBundle();
            foreach (var line in listing.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var parts = line.Split(' ', 2);
                if (parts.Length < 2)
                {
                    continue;
                }
                if (parts[0] == "AudioClip")
                {
                    bundle.Add(parts[1], AudioClip.Create(parts[1], 44100, 1, 44100, false));
                }
                else if (parts[0] == "Sprite")
                {
                    var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
                    sprite.name = parts[1];
                    bundle.Add(parts[1], sprite);
                }
            }
            return bundle;
        }
    }
}
