/*
 * Identifies the pack an asset belongs to by name, server id and internal id. Equality and hashing
 * use only packServerId, while ordering uses only packName, so two tags can be equal yet sort
 * apart, or sort together yet be unequal.
 */
using System;

namespace PelvaNix.Bloxels.DataStructures
{
	[Serializable]
	public sealed class AssetMetaPackTag : IEquatable<AssetMetaPackTag>, IComparable<AssetMetaPackTag>, IUniqueLocalId
	{
		public string packName;
		public string packServerId;
		public int packInternalId;

		/// <summary>
		/// A single shared instance with public fields, so a change to its fields is seen by every
		/// holder of it.
		/// </summary>
		public static AssetMetaPackTag Empty = new AssetMetaPackTag("EMPTY", "EMPTY", int.MinValue);

		public int InternalId
		{
			get { return packInternalId; }
		}

		public AssetMetaPackTag(string packName, string packServerId, int packInternalId)
		{
			this.packName = packName;
			this.packServerId = packServerId;
			this.packInternalId = packInternalId;
		}

		/// <summary>
		/// Hashes by server id, the same field that equality compares.
		/// </summary>
		public override int GetHashCode()
		{
			return packServerId == null ? 0 : packServerId.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (!(obj is AssetMetaPackTag)) { return false; }

			return Equals((AssetMetaPackTag)obj);
		}

		public bool Equals(AssetMetaPackTag other)
		{
			return packServerId.Equals(other.packServerId);
		}

		public int CompareTo(AssetMetaPackTag other)
		{
			// Ordering uses string.CompareTo on packName, which compares by the current culture.
			return packName.CompareTo(other.packName);
		}
	}
}
