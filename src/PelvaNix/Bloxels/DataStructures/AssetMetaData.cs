/*
 * Holds the bookkeeping that travels with one asset of type T: its title, server id, owner,
 * status, sync version and optional pack tag. The asset object itself is marked NonSerialized, so
 * only its internal id is persisted, and whoever restores this data has to attach the asset again.
 * Every constructor path runs the three-argument constructor first, and that constructor reads
 * asset.InternalId, so a null asset can't be passed. Subclasses supply Clone.
 */
using System;

using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
	[Serializable]
	public abstract class AssetMetaData<T> : IAssetMetaData, IUniqueLocalId where T : Asset
	{
		private const string INVALID_ID = "";
		public const string DEFAULT_TITLE = "Untitled";
		public const string DEFAULT_STATUS = "active";

		public string title;
		public string serverId;
		public string owner;
		public string status;
		[SerializeField]
		private int _assetInternalId;
		[SerializeField]
		private int syncVersion;
		[SerializeField]
		private AssetMetaPackTag packTag;
		[NonSerialized]
		public T asset;

		public abstract AssetMetaData<T> Clone();

		#region properties
		public string Title
		{
			get { return title; }
			set { title = value; }
		}

		public string DisplayTitle
		{
			get
			{
				// Null and empty titles both fall back to DEFAULT_TITLE, so an object built by the
				// three-argument constructor, which never sets title, displays as Untitled.
				if (!string.IsNullOrEmpty(title))
				{
					return title;
				}
				return DEFAULT_TITLE;
			}
		}

		public string ServerId
		{
			get { return serverId; }
		}

		public int InternalId
		{
			get { return _assetInternalId; }
		}

		public int SyncVersion
		{
			get { return syncVersion; }
			set { syncVersion = value; }
		}

		public AssetMetaPackTag PackTag
		{
			get { return packTag; }
			set { packTag = value; }
		}

		public Asset Asset
		{
			get { return asset; }
		}

		public bool HasPackTag
		{
			// A tag whose packServerId is null or empty counts as no tag at all.
			get { return packTag != null && !string.IsNullOrEmpty(packTag.packServerId); }
		}
		#endregion

		#region constructors
		protected AssetMetaData(string owner, T asset, string status = DEFAULT_STATUS)
		{
			this.serverId = INVALID_ID;
			this.owner = owner;
			this._assetInternalId = asset.InternalId;
			this.asset = asset;
			this.status = status;
			this.packTag = null;
		}

		protected AssetMetaData(string title, string owner, string serverId, int syncVersion, string status, T asset)
			: this(owner, asset, status)
		{
			// The chained constructor has already run, so these assignments overwrite the serverId
			// and packTag it set.
			this.title = title;
			this.serverId = serverId;
			this.syncVersion = syncVersion;
			this.packTag = null;
		}

		protected AssetMetaData(string title, string owner, string serverId, int syncVersion, string status, AssetMetaPackTag packTag, T asset)
			: this(owner, asset, status)
		{
			this.title = title;
			this.serverId = serverId;
			this.syncVersion = syncVersion;
			this.packTag = packTag;
		}
		#endregion
	}
}
