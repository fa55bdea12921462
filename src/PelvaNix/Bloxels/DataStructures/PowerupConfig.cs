namespace PelvaNix.Bloxels.DataStructures
{
	/// <summary>
	/// The power-up kinds the power-up popup's radio buttons offer, in button order.
	/// </summary>
	public static class PowerupConfig
	{
		public enum Choice : int
		{
			Character,
			Health
		}
	}
}
