/*
 * A pooled grid cell that shows a background's thumbnail frame and title from a library query
 * result, and fetches the full background by its server id. Initialize fills the cell from the
 * response. Despawn returns it to its pool and releases the frame sprite. The image object is what
 * the details panel clones.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.DataStructures;
using System;

namespace PelvaNix.Bloxels.Library
{
    public sealed class BackgroundContentView : LibraryContentView<Background, BackgroundMetaData>, 
        IPooledComponent<BackgroundContentView, BackgroundContentViewPool>, IReturnToPool
    {
        [SerializeField] Image              _displayImage;
        [SerializeField] TMP_Text           _displayTitle;

        public override AssetType Type => AssetType.Background;
        public override GameObject DisplayContainer { get { return _displayImage.gameObject; } }

        public BackgroundContentViewPool Pool { get; set; }

        public override void Despawn()
        {
            base.Despawn();
            Pool.Despawn(this);
            SpriteProvider.Instance.DespawnBackgroundFrame(_displayImage);
            _displayTitle.SetText(string.Empty);
            // Clearing the id lets the same asset initialize this cell again after reuse, since
            // Initialize skips ids that already match.
            serverId = string.Empty;
        }

        public override void Initialize(LibraryQueryResponseData data)
        {
            // Re-initializing with the id already shown returns early, so the background frame
            // sprite is not spawned a second time for the same data.
            if (serverId == data._id)
            {
                return;
            }

            base.Initialize(data);
            var asBackground = data as LibraryQueryResponseBackground;
            // SpawnBackgroundFrame is paired with DespawnBackgroundFrame in Despawn.
            _displayImage.sprite = SpriteProvider.Instance.SpawnBackgroundFrame(asBackground.frame);
            _displayTitle.SetText(asBackground.title);
        }

        public override void DownloadAsset(Action<BackgroundMetaData> callback)
        {
            SingletonComponent<AssetManager>.Instance.GetBackground(ServerId, callback);
        }
    }

    public sealed class BackgroundContentViewPool : ComponentPool<BackgroundContentView, BackgroundContentViewPool>
    {

    }
}
