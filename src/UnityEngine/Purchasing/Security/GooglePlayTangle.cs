/*
 * Mirrors AppleTangle with its own encoded block, a 15-entry index array and key 92, and Data
 * returns the shared helper's result for them.
 */
using System;

namespace UnityEngine.Purchasing.Security {
    public class GooglePlayTangle
    {
        private static byte[] data = System.Convert.FromBase64String("nCzPnxCrm4QvLuNGFhyUc7OpGeu1CC9m0h1NGgIc44qKKeDi2LhnkVT+xDet92rr5NI2bMWw9VHEQEWSaKc/vnOaGk/yuiUomhjjf7AwNhtEDAEhJQoQqM3CPUvG0/mm9aZMz95dU1xs3l1WXt5dXVzMXYn5pNb5cdkuaUuNMHDFO4qEV9c9Dd8B5i0CkN/aLzwd82DLpgwu7pcI8QakBY8rdz7ZCI8eL9+N1WvQC8CVxGFP8GGLjAWO78ShETY1E9KjHfBA6eRHX8g+T4IuROMdqkZgVI/PEHUl2gF1zWeGBNZbCXf3+n1wA5Wlx1OLFiPJVq7AEPTM0m5HAXTvkCD2x0ps3l1+bFFaVXbaFNqrUV1dXVlcX5iFTl9ubsYC4V5fXVxd");
        /// <summary>
        /// Each of the 15 entries is at least its own position and at most 14, the last position.
        /// </summary>
        private static int[] order = new int[] { 8,3,2,9,13,9,11,10,12,10,11,11,13,13,14 };
        private static int key = 92;

        public static readonly bool IsPopulated = true;

        public static byte[] Data() {
        	if (IsPopulated == false)
        		return null;
            // This line is reached whenever IsPopulated keeps its initial value of true.
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
