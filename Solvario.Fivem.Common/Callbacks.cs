using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Solvario.Fivem.Common
{
    /// <summary>
    /// The callback protocol shared by both sides: a request is the event <c>name</c> with <c>(guid, List&lt;object&gt; args)</c>;
    /// the answer comes back as one return event carrying the guid and the result(s), and runs the delegate kept under that guid.
    /// </summary>
    public class Callbacks
    {
        public const string ClientReturnEvent = "PD:Client:CB:Return";
        public const string ServerReturnEvent = "PD:Server:CB:Return";

        private readonly Dictionary<string, Delegate> _pending = new Dictionary<string, Delegate>();

        public string Add(Delegate callback)
        {
            var guid = Guid.NewGuid().ToString();
            _pending[guid] = callback;
            return guid;
        }

        /// <summary>
        /// Invokes the callback kept under <paramref name="guid"/>, each result converted to its parameter's type.
        /// </summary>
        public void Return(string guid, IList<object> results)
        {
            if (guid == null || !_pending.TryGetValue(guid, out var callback))
            {
                return;
            }

            _pending.Remove(guid);
            var parameters = callback.GetType().GetMethod("Invoke").GetParameters();
            var args = parameters.Select((p, i) => Convert(i < results?.Count ? results[i] : null, p.ParameterType)).ToArray();
            callback.DynamicInvoke(args);
        }

        private static object Convert(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }

            return type.IsInstanceOfType(value) ? value : JToken.FromObject(value).ToObject(type);
        }
    }
}
