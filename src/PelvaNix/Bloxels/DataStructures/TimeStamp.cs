using System;

namespace PelvaNix.Bloxels.DataStructures
{
    /// <summary>
    /// Modification times, in whole seconds since 1970-01-01 UTC.
    /// </summary>
    public static class TimeStamp
    {
        public static int Generate()
        {
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
