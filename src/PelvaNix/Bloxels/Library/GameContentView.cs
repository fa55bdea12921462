/*
 * A pooled grid cell that shows a game as a cartridge with a title from a library query result,
 * and fetches the full game by its server id. Initialize fills the cartridge from the response's
 * cartridge, colour and frame. Despawn returns the cell to its pool and uninitializes the
 * cartridge. The cartridge object is what the details panel clones.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Editor2;
using PelvaNix.Utilities;
using System;

namespace PelvaNix.Bloxels.Library
{
    public sealed class GameContentView : LibraryContentView<Game, GameMetaData>, 
        IPooledComponent<GameContentView, GameContentViewPool>, IReturnToPool
    {
        [SerializeField] UIGameCart         _display;
        [SerializeField] TMP_Text           _displayTitle;

        public override AssetType Type => AssetType.Game;
        public override GameObject DisplayContainer { get { return _display.gameObject; } }

        public GameContentViewPool Pool { get; set; }

        public override void Despawn()
        {
            base.Despawn();
            Pool.Despawn(this);

            // The cartridge is uninitialized here so a reused cell does not keep the previous
            // game's cartridge, colour or frame.
            _display.UnInitialize();
            _displayTitle.SetText(string.Empty);
            // Clearing the id lets the same game initialize this cell again after reuse.
            serverId = string.Empty;
        }

        public override void Initialize(LibraryQueryResponseData data)
        {
            // A repeated call with the id already shown skips rebuilding the cartridge display.
            if (serverId == data._id)
            {
                return;
            }

            base.Initialize(data);
            var asGame = data as LibraryQueryResponseGame;
            _display.Initialize(asGame.cartridge, asGame.color, asGame.frame);
            _displayTitle.SetText(asGame.title);
        }

        public override void DownloadAsset(Action<GameMetaData> callback)
        {
            SingletonComponent<AssetManager>.Instance.GetGame(ServerId, callback);
        }

    }

    public sealed class GameContentViewPool : ComponentPool<GameContentView, GameContentViewPool>
    {

    }
}
