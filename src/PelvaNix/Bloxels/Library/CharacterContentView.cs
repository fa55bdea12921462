/*
 * A pooled grid cell that shows a character's thumbnail frame and title from a library query
 * result, and fetches the full character by its server id. Initialize fills the cell from the
 * response, and Despawn returns it to its pool and releases the frame sprite. The image object is
 * what the details panel clones when this cell is selected.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.DataStructures;
using System;

namespace PelvaNix.Bloxels.Library
{
    public sealed class CharacterContentView : LibraryContentView<Character, CharacterMetaData>, 
        IPooledComponent<CharacterContentView, CharacterContentViewPool>, IReturnToPool
    {
        [SerializeField] Image              _displayImage;
        [SerializeField] TMP_Text           _displayTitle;

        public override AssetType Type => AssetType.Character;
        public override GameObject DisplayContainer { get { return _displayImage.gameObject; } }

        public CharacterContentViewPool Pool { get; set; }

        public override void Despawn()
        {
            base.Despawn();
            Pool.Despawn(this);
            SpriteProvider.Instance.DespawnFrame(_displayImage);
            _displayTitle.SetText(string.Empty);
            // Resetting the id means the next Initialize, even with the same asset, rebuilds the
            // cell.
            serverId = string.Empty;
        }

        public override void Initialize(LibraryQueryResponseData data)
        {
            // A matching id means this data is already displayed, so the frame is not spawned
            // again.
            if (serverId == data._id)
            {
                return;
            }

            base.Initialize(data);
            var asCharacter = data as LibraryQueryResponseCharacter;
            // SpawnFrame here is paired with DespawnFrame in Despawn. The background view uses its
            // own background-specific pair instead.
            _displayImage.sprite = SpriteProvider.Instance.SpawnFrame(asCharacter.frame);
            _displayTitle.SetText(asCharacter.title);
        }

        public override void DownloadAsset(Action<CharacterMetaData> callback)
        {
            SingletonComponent<AssetManager>.Instance.GetCharacter(ServerId, callback);
        }
	}

    public sealed class CharacterContentViewPool : ComponentPool<CharacterContentView, CharacterContentViewPool>
	{

	}
}
