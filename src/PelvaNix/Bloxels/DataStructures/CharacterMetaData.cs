/*
 * Metadata for a Character: the constructors forward to AssetMetaData, and Clone builds a copy of
 * both the metadata and the character that is not linked to the original on the server.
 */
using System;

namespace PelvaNix.Bloxels.DataStructures
{
	[Serializable]
	public sealed class CharacterMetaData : AssetMetaData<Character>
	{
		public CharacterMetaData(string owner, Character character)
			: this("Untitled", owner, "", 0, "active", character) { }

		public CharacterMetaData(string title, string owner, string serverId, int syncVersion, string status, Character character) : base(title, owner, serverId, syncVersion, status, character) { }

		public CharacterMetaData(string title, string owner, string serverId, int syncVersion, string status, AssetMetaPackTag packTag, Character character) : base(title, owner, serverId, syncVersion, status, packTag, character) { }

		public override AssetMetaData<Character> Clone()
		{
			string newTitle = title + " (Copy)";
			// CopyWithNewID builds a new Character with a generated id and copied states and
			// config. The owner-only constructor below then resets serverId, syncVersion and
			// packTag.
			Character clone = this.asset.CopyWithNewID() as Character;
			return new CharacterMetaData(this.owner, clone) { Title = newTitle, status = this.status };
		}
	}
}
