/*
 * Provides a typed lookup for string-keyed object dictionaries, returning the caller's default
 * when the key is absent or its value isn't of the requested type.
 */
using System.Collections.Generic;

namespace Solvario.Fivem.Core.Framework.Common
{
    public static class Utils
    {
        public static T GetVal<T>(this IDictionary<string, object> dict, string key, T defaultVal)
        {

            if (dict.ContainsKey(key))
            { 
                object val = dict[key];

                // No conversion is attempted: a stored null, or a boxed int read as long, fails
                // this check and yields defaultVal.
                if(val is T)
                {
                    return (T)val;
                }
            }
            
            return defaultVal;
        }
    }
}
