/*
 * Finds the median of an int array, optionally sampling only every reductionFactor-th element, and
 * keeps shared single- and three-channel white and black scalars.
 */
using System;
using OpenCVForUnity.CoreModule;

namespace PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding
{
	public class BoardFinderUtilities
	{
		public static Scalar ZeroScalar = new Scalar(0);
		public static Scalar White1D = new Scalar(255);
		public static Scalar White3D = new Scalar(255, 255, 255);
		public static Scalar Black1D = new Scalar(0);
		public static Scalar Black3D = new Scalar(0, 0, 0);

		public static int GetMedianInt(int[] values, int length, int reductionFactor = 1)
		{
			int valuesCount = length;
			if (reductionFactor > 1)
			{
				int readIndex = 0;
				for (int writeIndex = 0; writeIndex < length; writeIndex++)
				{
					// Samples are packed into the front of values and that prefix is then sorted,
					// so the caller's array is reordered. Example: {9,1,5,3,7,2} with factor 2
					// keeps 9,5,7 and returns 7. Length must be at least 1.
					if (writeIndex % reductionFactor == 0)
					{
						values[readIndex] = values[writeIndex];
						readIndex++;

					}
				}
				valuesCount = readIndex;
			}
			Array.Sort(values, 0, valuesCount);
			int halfLength = valuesCount / 2;
			if (valuesCount % 2 == 0)
			{
				return (values[halfLength] + values[halfLength - 1]) / 2;
			}
			else
			{
				return values[halfLength];
			}
		}
	}
}
