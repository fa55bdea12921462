using System;

namespace PelvaNix.Bloxels.DataStructures
{
    /// <summary>
    /// Makes the local ids of assets: positive, and random so that ids made in different sessions
    /// do not follow each other.
    /// </summary>
    public static class ID
    {
        private static readonly Random _random = new Random();
        private static readonly object _lock = new object();

        public static int Generate()
        {
            lock (_lock)
            {
                return _random.Next(1, int.MaxValue);
            }
        }
    }
}
