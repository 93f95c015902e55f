using System.Collections.Generic;

namespace Solvario.Fivem.Chat.Client
{
    /// <summary>
    /// Extensions for the chat resource.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// This is an extension for C# Dictionary's (any type). The method that coll this es used to return a vlaue from a dictionary string key.<br />
        /// This method is different than the default dictionary get method as it returns a default value if the key doesn't exist.<br />
        /// You can also specify what type of object you want to get back usinf generics if you want to cast it..
        /// </summary>
        /// <typeparam name="T">The type you expecting to get back.</typeparam>
        /// <param name="dict">The dictionary that is calling this method.</param>
        /// <param name="key">The string key of what you are trying find.</param>
        /// <param name="defaultVal">The default value if the key doesn't exist.</param>
        /// <returns></returns>
        public static T GetVal<T>(this IDictionary<string, object> dict, string key, T defaultVal)
        {
            // A missing key, a null value or a value of another type all return defaultVal,
            // because null never passes an is-check. So a type mismatch never throws.
            if (dict.ContainsKey(key) && dict[key] is T)
            {
                // The is-check above guarantees this cast succeeds.
                return (T)dict[key];
            }
            else
            {
                return defaultVal;
            }
        }

        /// <summary>
        /// Model for data.
        /// </summary>
        private class Data
        {
            public bool canceled { get; set; }
            public string message { get; set; }
        }
    }
}
