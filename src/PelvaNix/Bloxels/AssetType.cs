/*
 * Bit flags for asset kinds, so HotBar is 1|2 = 3 and All is 1|2|4|8 = 15.
 */
using System;

namespace PelvaNix.Bloxels
{
	[Flags]
	public enum AssetType 
	{
		None = 0,
		Decoration = 1,
		Character = 2,
		Background = 4,
		Game = 8,
		HotBar = Decoration | Character,
		All = Decoration | Character | Background | Game
	}
}
