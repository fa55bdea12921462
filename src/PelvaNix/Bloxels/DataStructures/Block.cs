/*
 * Represents one placed block: a color byte, the id of the asset that decorates it, and optional
 * config and trigger data. The asset reference exists only at runtime, so after deserialization
 * only _decorationId remains and the asset has to be set again. Both the Asset setter and
 * SetToDefaultAsset keep the id in step with the asset. Equality compares color, decoration id and
 * both data objects deeply, while the hash uses only color and id.
 */
using System;

namespace PelvaNix.Bloxels.DataStructures
{
	[Serializable]
	public sealed class Block : IEquatable<Block>, PelvaNix.Utilities.IDeepEquatable<Block>, ICloneable<Block>, IAssetContainer, IUniqueLocalId
    {
		public byte blockColor;
		[UnityEngine.SerializeField]
		int _decorationId;
		#region runtime variables
		[NonSerialized]
        Asset _asset;
		#endregion

		public ConfigData configData;
		public TriggerData triggerData;

		/// <summary>
		/// A sentinel block with decoration id -1 and no asset.
		/// </summary>
		static public Block Invalid = new Block()
		{
			blockColor = 0,
			_decorationId = -1,
			_asset = null,
			configData = null,
			triggerData = null
		};

		#region properties
		public int InternalId
		{
			get { return _decorationId; }
			private set { _decorationId = value; }
		}

		public Asset Asset
		{
			get { return _asset; }
			set
			{
				// Keeps _decorationId in step with the asset; the id is read before the
				// assignment, so the value must not be null.
				_decorationId = value.InternalId;
				_asset = value;
			}
		}
		/// <summary>
		/// Enemy, power-up, story and item blocks are exactly the ones ConfigData.Create builds config for.
		/// </summary>
		public bool IsConfigurable
		{
			get
			{
				return blockColor == (byte)BlockType.Enemy ||
					blockColor == (byte)BlockType.Powerup ||
					blockColor == (byte)BlockType.Story ||
					blockColor == (byte)BlockType.Item;
			}
		}
        #endregion

        private Block () { }


		#region constructors
		public Block(byte blockColor, Asset asset, ConfigData configData = null, TriggerData triggerData = null)
		{
			this.blockColor = blockColor;
			this._asset = asset;
			this._decorationId = asset.InternalId;
			this.configData = configData;
			this.triggerData = triggerData;
		}
		#endregion

		#region IEquatable implmentation
		public override int GetHashCode()
		{
			// Example: blockColor 2 and id 5 give (493 + 2) * 29 + 5 = 14360. Config and trigger
			// data are left out of the hash, which stays consistent with Equals because equal
			// blocks always share color and id.
			return (17 * 29 + this.blockColor) * 29 + this._decorationId;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is Block)) { return false; }

			return Equals((Block)obj);
		}

		public bool Equals(Block block)
		{
			return DeepEquals(block);
		}

		public bool DeepEquals(Block other)
		{
			// Config and trigger data each count as equal when both are null or both are
			// deep-equal; one null and one set makes the blocks unequal.
			return this.blockColor == other.blockColor &&
				this._decorationId == other._decorationId &&
				((this.configData == null && other.configData == null) || (this.configData != null && other.configData != null && this.configData.DeepEquals(other.configData))) &&
				((this.triggerData == null && other.triggerData == null) || (this.triggerData != null && other.triggerData != null && this.triggerData.DeepEquals(other.triggerData)));
		}
		#endregion

		public override string ToString()
		{
			return string.Format("{0} : {1}, {2} : {3}.", "blockColor", blockColor, "_decorationId", _decorationId);
		}

		#region ICloneable implementation
		public Block Clone()
		{
			ConfigData config = null;
			if (this.configData != null)
			{
				config = this.configData.Clone();
			}
			TriggerData trigger = null;
			if (this.triggerData != null)
			{
				trigger = this.triggerData.Clone();
			}

			// The asset is cloned through CloneAsset, and the new block takes that clone's id.
			// Whether the copy keeps the decoration id therefore depends on the asset type:
			// Background.Clone generates a new id, while Character.Clone keeps the old one.
			return new Block(this.blockColor, this._asset.CloneAsset(), config, trigger);
		}
		#endregion

		#region utilities
		public void SetToDefaultAsset()
		{
			// Looks up DefaultAssets.Instance.Decorations by the numeric block color, so the color
			// must be a valid index into that collection.
			this.Asset = DefaultAssets.Instance.Decorations[(int)this.blockColor];
		}
		#endregion
	}
}
