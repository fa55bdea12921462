using System;

namespace PelvaNix.Bloxels.DataStructures
{
    [Serializable]
    public sealed class GameMetaData : AssetMetaData<Game>
    {
        public GameSettings settings;

        /// <summary>
        /// The game's hero, kept beside the game for its cartridge; it starts as the hero of the
        /// game's asset data.
        /// </summary>
        public Character character;

        public GameMetaData(string owner, Game game)
            : this(owner, new GameSettings(), game) { }

        public GameMetaData(string owner, GameSettings settings, Game game)
            : this("Untitled", owner, "", 0, "active", settings, game) { }

        public GameMetaData(string title, string owner, string serverId, int syncVersion, string status, GameSettings settings, Game game)
            : base(title, owner, serverId, syncVersion, status, game)
        {
            this.settings = settings;
            this.character = game.AssetData != null ? game.AssetData.character : null;
        }

        public GameMetaData(string title, string owner, string serverId, int syncVersion, string status, GameSettings settings, AssetMetaPackTag packTag, Game game)
            : base(title, owner, serverId, syncVersion, status, packTag, game)
        {
            this.settings = settings;
            this.character = game.AssetData != null ? game.AssetData.character : null;
        }

        /// <summary>
        /// Like the other asset kinds: " (Copy)" is appended, the server id, sync version and
        /// pack tag are dropped and the game is copied with a new id; the settings are copied.
        /// </summary>
        public override AssetMetaData<Game> Clone()
        {
            Game clone = this.asset.CopyWithNewID() as Game;
            return new GameMetaData(this.owner, settings != null ? settings.Clone() : new GameSettings(), clone)
            {
                Title = title + " (Copy)",
                status = this.status
            };
        }
    }
}
