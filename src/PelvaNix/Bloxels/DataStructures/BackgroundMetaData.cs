/*
 * Metadata for a Background: the constructors forward to AssetMetaData, and Clone produces a
 * separate copy that is not linked to the original on the server.
 */
using System;

namespace PelvaNix.Bloxels.DataStructures
{
	[Serializable]
	public sealed class BackgroundMetaData : AssetMetaData<Background>
	{
        public BackgroundMetaData(string owner, Background background)
			: this("Untitled", owner, "", 0, "active", background) { }

		public BackgroundMetaData(string title, string owner, string serverId, int syncVersion, string status, Background background) : base(title, owner, serverId, syncVersion, status, background) { }

		public BackgroundMetaData(string title, string owner, string serverId, int syncVersion, string status, AssetMetaPackTag packTag, Background background) : base(title, owner, serverId, syncVersion, status, packTag, background) { }

        public override AssetMetaData<Background> Clone()
        {
			// Example: the title "Forest" becomes "Forest (Copy)", and a null title gives "
			// (Copy)".
			string newTitle = title + " (Copy)";
            Background clone = this.asset.Clone();
            // The owner-only constructor resets serverId, syncVersion and packTag, so only the
            // title and status carry over, and the Background clone has a new id.
            return new BackgroundMetaData(this.owner, clone) { Title = newTitle, status = this.status };
        }
    }
}
