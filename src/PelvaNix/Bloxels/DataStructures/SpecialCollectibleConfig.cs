/*
 * Config for the item block's special collectible, identified by an ItemID string and a fixed
 * choice of 1. The parameterless constructor uses the enum name "Coin", and both equality and
 * cloning work on ItemID only.
 */
using System;

namespace PelvaNix.Bloxels.DataStructures
{
	[Serializable]
	public sealed class SpecialCollectibleConfig : ConfigData
	{
		public enum Choice : int
		{
			Coin,
			Key,
			NumOptions,

			Default = Coin
		}

		public string ItemID { get; private set; }

		public SpecialCollectibleConfig()
		{
			this.choice = 1;
			this.ItemID = Choice.Coin.ToString();
		}

		public SpecialCollectibleConfig(string itemID)
		{
			this.choice = 1;
			this.ItemID = itemID;
		}

		public void SetItem(string itemID)
		{
			this.ItemID = itemID;
		}

		public override bool DeepEquals(ConfigData other)
		{
			// The type test also rules out null, and the ItemID strings are compared ordinally,
			// including case.
			return other is SpecialCollectibleConfig &&
				((SpecialCollectibleConfig)other).ItemID == this.ItemID;
		}

		public override ConfigData Clone()
		{
			return new SpecialCollectibleConfig(this.ItemID);
		}
	}
}
