using System;

namespace PelvaNix.Bloxels.DataStructures
{
    [Serializable]
    public sealed class GameMetaData : AssetMetaData<Game>
    {
        public GameSettings settings;

        public GameMetaData(string owner, Game game)
            : this(owner, new GameSettings(), game) { }

        public GameMetaData(string owner, GameSettings settings, Game game)
            : this("Untitled", owner, "", 0, "active", settings, game) { }

        public GameMetaData(string title, string owner, string serverId, int syncVersion, string status, GameSettings settings, Game game)
            : base(title, owner, serverId, syncVersion, status, game)
        {
            this.settings = settings;
        }

        public GameMetaData(string title, string owner, string serverId, int syncVersion, string status, GameSettings settings, AssetMetaPackTag packTag, Game game)
            : base(title, owner, serverId, syncVersion, status, packTag, game)
        {
            this.settings = settings;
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
