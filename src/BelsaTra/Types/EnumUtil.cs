using System;

namespace BelsaTra.Types
{
    public static class EnumUtil<T> where T : struct
    {
        /// <summary>
        /// The enum value with the number, or fallback when T defines no value with that number
        /// (for instance a stale number from the settings).
        /// </summary>
        public static T SafeCast(int value, T fallback)
        {
            if (Enum.IsDefined(typeof(T), value))
            {
                return (T)Enum.ToObject(typeof(T), value);
            }
            return fallback;
        }
    }
}
