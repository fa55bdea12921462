using System;

namespace PelvaNix.Utilities.DotNetExtensions
{
    public static class EnumExtensions<T> where T : struct, Enum
    {
        /// <summary>
        /// The enum value with the given number, named or not.
        /// </summary>
        public static T From(int value)
        {
            return (T)Enum.ToObject(typeof(T), value);
        }
    }
}
