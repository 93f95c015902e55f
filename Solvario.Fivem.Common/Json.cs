using Newtonsoft.Json;

namespace Solvario.Fivem.Common
{
    public static class Json
    {
        public static T Parse<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string Stringify(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
