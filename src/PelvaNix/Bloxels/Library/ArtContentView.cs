/*
 * Shows one decoration in the library as a pooled view. Initialize reads a decoration query
 * response, spawns a sprite from its frame and sets the title. DownloadAsset asks the asset
 * manager for the full art by server id. Despawn returns the view to its pool, releases the frame
 * sprite, and blanks the title and id.
 */
using PelvaNix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace PelvaNix.Bloxels.Library
{
    public sealed class ArtContentView : LibraryContentView<DataStructures.Decoration, DataStructures.DecorationMetaData>, IPooledComponent<ArtContentView,ArtContentViewPool>
    {

        [SerializeField] Image _displayImage;
        [SerializeField] TMP_Text _displayTitle;
        public override AssetType Type => AssetType.Decoration;

        public override GameObject DisplayContainer => _displayImage.gameObject;

        public ArtContentViewPool Pool { get; set; }

        public override void Despawn()
        {
            base.Despawn();
            Pool.Despawn(this);
            SpriteProvider.Instance.DespawnFrame(_displayImage);
            _displayTitle.SetText(string.Empty);
            // Clearing the id stops the early-out in Initialize from skipping a reused view that
            // is shown again for the same decoration.
            serverId = string.Empty;
        }

        public override void Initialize(LibraryQueryResponseData data)
        {
            // if we would be setting the exact same data, just early out
            if (serverId == data._id)
                return;
            base.Initialize(data);

            LibraryQueryResponseDecoration queryData = data as LibraryQueryResponseDecoration;
            Sprite sprite = SpriteProvider.Instance.SpawnFrame(queryData.frame);
            _displayImage.sprite = sprite;
            _displayTitle.SetText(queryData.title);
        }

        public override void DownloadAsset(Action<DataStructures.DecorationMetaData> callback)
        {
            SingletonComponent<AssetManager>.Instance.GetArt(ServerId, callback);
        }
    }
}
