/*
 * Two enemy behaviours that carry nothing but their choice byte: 1 for the flyer and 0 for the
 * patroller. Clone makes a fresh default instance, and DeepEquals compares only choice, so any two
 * flyers are equal and a flyer never equals a patroller.
 */
using System;

namespace PelvaNix.Bloxels.DataStructures
{
	[Serializable]
	public class EnemyFlyer : ConfigData
	{
		public EnemyFlyer()
		{
			this.choice = 1;
		}

		public override ConfigData Clone()
		{
			return new EnemyFlyer();
		}

		public override bool DeepEquals(ConfigData other)
		{
			return other != null &&
			this != null &&
			other.choice == this.choice;
		}
	}

	[Serializable]
	public class EnemyPatroller : ConfigData
	{
		public EnemyPatroller()
		{
			this.choice = 0;
		}

		public override ConfigData Clone()
		{
			return new EnemyPatroller();
		}

		public override bool DeepEquals(ConfigData other)
		{
			return other != null &&
			this != null &&
			other.choice == this.choice;
		}
	}
}
