using System.Collections.Generic;

namespace PelvaNix.Utilities.DotNetExtensions
{
    public static class HashSetExtensions
    {
        /// <summary>
        /// Adds each item to the set; items already in it stay as they are.
        /// </summary>
        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                set.Add(item);
            }
        }
    }
}
