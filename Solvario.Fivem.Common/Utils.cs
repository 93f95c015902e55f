using System;
using System.Collections.Generic;
using System.Globalization;

namespace Solvario.Fivem.Common
{
    public static class Utils
    {
        /// <summary>
        /// Returns the value stored under <paramref name="key"/> converted to the default's type, or the default when it is missing.
        /// </summary>
        public static T GetValue<T>(IDictionary<string, object> dict, string key, T defaultValue)
        {
            if (dict == null || !dict.TryGetValue(key, out var value) || value == null)
            {
                return defaultValue;
            }

            if (typeof(T) == typeof(string))
            {
                return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
