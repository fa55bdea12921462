/*
 * Static numeric helpers: exclusive range tests, tolerant float equality, the most frequent
 * element of a 1D or 2D array, integer medians found by sorting in place, and a bearing angle in
 * degrees. The methods share no state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.Bloxels
{
	public static class MathUtilities
	{
		/// <summary>
		/// Both bounds are exclusive, so IsBetween(5, 5, 10) is false.
		/// </summary>
		public static bool IsBetween( this int i, int start, int end ) { return i > start && i < end; }

		public static bool IsBetween( this float f, float start, float end ) { return f > start && f < end; }

		public static bool NearlyEqual( this float f, float other )
		{
			float absDiff = Mathf.Abs( f - other );

			if ( f == other ) { return true; }

			// When either value is zero or the gap is below this threshold, a relative ratio is
			// meaningless, so an absolute comparison is used instead.
			if ( f == 0f || other == 0f || absDiff < 1.17549435E-38f ) { return absDiff < 1.17549435E-38f; }

			// The relative tolerance is float's machine epsilon (float.Epsilon is the smallest
			// denormal, which would demand exact equality).
			return absDiff / ( Mathf.Abs( f ) + Mathf.Abs( other ) ) < 1.1920929E-07f;
		}

		/// <summary>
		/// Reading items[0] first makes an empty array throw. Ties go to the value that first
		/// reaches the highest count: in {a, b, b, a}, b reaches 2 first and a only equals it, so b
		/// is returned.
		/// </summary>
		public static T GetPrevalent<T>( T[] items )
		{
			var tabulation = new Dictionary<T, int>();
			int maxCount = 0;
			var prevalent = items[0];

			int arrayLength = items.Length;

			for ( var i = 0; i < arrayLength; i++ )
			{
				var item = items[i];

				if ( tabulation.ContainsKey( item ) ) { tabulation[item]++; }
				else { tabulation.Add( item, 1 ); }

				int currentCount = tabulation[item];

				if ( currentCount > maxCount )
				{
					maxCount = currentCount;
					prevalent = item;
				}
			}

			return prevalent;
		}

		public static T GetPrevalent<T>( T[,] items )
		{
			var tabulation = new Dictionary<T, int>();
			int maxCount = 0;
			var prevalent = items[0, 0];
			int x = items.GetLength( 0 );

			int y = items.GetLength( 1 );

			for ( var i = 0; i < y; i++ )
			{
				for ( var j = 0; j < x; j++ )
				{
					var item = items[j, i];

					if ( tabulation.ContainsKey( item ) ) { tabulation[item]++; }
					else { tabulation.Add( item, 1 ); }

					int currentCount = tabulation[item];

					if ( currentCount > maxCount )
					{
						maxCount = currentCount;
						prevalent = item;
					}
				}
			}

			return prevalent;
		}

		/// <summary>
		/// Sorts the caller's array in place. A reductionFactor above 1 first moves every
		/// reductionFactor-th value to the front and overwrites entries there: length 5 with factor
		/// 2 keeps indices 0, 2 and 4, so count is 3.
		/// </summary>
		public static int GetMedian( int[] values, int length, int reductionFactor = 1 )
		{
			int count = length;

			if ( reductionFactor > 1 )
			{
				var index = 0;

				for ( var i = 0; i < length; i++ )
				{
					if ( i % reductionFactor == 0 )
					{
						values[index] = values[i];
						index++;
					}
				}

				count = index;
			}

			System.Array.Sort( values, 0, count );

			int medianIndex = count / 2;

			// An even count averages the two middle values with integer division: sorted {1, 2, 4,
			// 5} gives (4 + 2) / 2 = 3.
			if ( count % 2 == 0 ) { return ( values[medianIndex] + values[medianIndex - 1] ) / 2; }

			return values[medianIndex];
		}

		public static short GetMedian( short[] values, int length )
		{
			System.Array.Sort( values, 0, length );

			int medianIndex = length / 2;

			return (short)( length % 2 != 0 ? values[medianIndex] : ( values[medianIndex] + values[medianIndex - 1] ) / 2 );
		}

		public static float FindDegree( int x, int y )
		{
			// Atan2 takes x first, so the angle runs from +y toward +x: (1, 0) gives 90 and (0,
			// -1) gives 180. (-1, 0) gives -90, which becomes 270 below, keeping results in [0,
			// 360).
			float value = (float)( Mathf.Atan2( x, y ) / System.Math.PI * 180f );

			if ( value < 0f ) { value += 360f; }

			return value;
		}
	}
}
