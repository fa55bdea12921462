/*
 * Serializable integer pair of grid dimensions; Area returns their product, x times y.
 */
using System;

namespace PelvaNix.Bloxels
{
	[Serializable]
	public struct GridSize
	{
		public int x;
		public int y;

		public GridSize(int _x, int _y)
		{
			x = _x;
			y = _y;
		}

		public int Area()
		{
			return x * y;
		}
	}
}
