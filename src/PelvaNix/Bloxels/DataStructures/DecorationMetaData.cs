/*
 * Metadata wrapper that binds a Decoration to the shared AssetMetaData fields: title, owner,
 * server id, sync version, status and optional pack tag. The two-argument constructor supplies
 * defaults: title "Untitled", empty server id, sync version 0 and status "active".
 */
namespace PelvaNix.Bloxels.DataStructures
{
    /// <summary>
    /// An AssetMetaData implementation for Decorations.
    /// </summary>
    [System.Serializable]
    public sealed class DecorationMetaData : AssetMetaData<Decoration>
    {
        public DecorationMetaData(string owner, Decoration decoration)
            : this("Untitled", owner, string.Empty, 0, "active", decoration) { }

        public DecorationMetaData(string title, string owner, string serverId, int syncVersion, string status, Decoration decoration)
            : base(title, owner, serverId, syncVersion, status, decoration) { }

        public DecorationMetaData(string title, string owner, string serverId, int syncVersion, string status, AssetMetaPackTag packTag, Decoration decoration)
            : base(title, owner, serverId, syncVersion, status, packTag, decoration) { }

        public override AssetMetaData<Decoration> Clone()
        {
            // The decoration is copied with a new id, the title gains " (Copy)" (so "Tree" becomes
            // "Tree (Copy)") and status carries over. Server id and sync version fall back to the
            // two-argument defaults, and no pack tag is passed.
            string title = this.title + " (Copy)";
            Decoration decoration = this.asset.CopyWithNewID() as Decoration;

            return new DecorationMetaData(this.owner, decoration)
            {
                Title = title,
                status = this.status
            };
        }
    }
}
