/*
 * Newtonsoft wrappers: Parse returns default(T) for a null or empty string and for malformed JSON
 * instead of throwing.
 */
using Newtonsoft.Json;

namespace Solvario.Fivem.Common
{
    public static class Json
    {
        public static T Parse<T>(string json)
        {
            try
            {
                return string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                return default;
            }
        }

        public static string Stringify(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
