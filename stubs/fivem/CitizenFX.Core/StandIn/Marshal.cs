// Stand-in for FiveM's argument marshalling (client and server builds): JSON on every trigger, converted per handler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CitizenFX.Core.StandIn
{
    /// <summary>A function or object that was passed by reference; events carry its id.</summary>
    internal sealed class Reference
    {
        public Resource Resource;
        public Delegate Function;
        public object Object;
    }

    internal static class Marshal
    {
        public const string FunctionMarker = "__cfx_functionReference";
        public const string ObjectMarker = "__cfx_localObject";

        private static readonly Dictionary<int, Reference> References = new Dictionary<int, Reference>();
        private static int _nextReference;

        /// <summary>
        /// Arguments go through Newtonsoft JSON in this stub, whereas FiveM packs event arguments
        /// with MsgPack, so the types a handler receives can differ from the real runtime: a
        /// Vector3 travels as a three-number array, and a delegate or ScriptObject as a one-key
        /// object holding an id from the local References table.
        /// </summary>
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new ReferenceConverter(), new Vector3Converter() }
        });

        // ---- serializing -----------------------------------------------------------------------------------------

        public static string Serialize(object[] args) => SerializeValue(args ?? new object[0]);

        public static string SerializeValue(object value)
        {
            using (var writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                Serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static JArray ParseArray(string json)
        {
            var token = Parse(json);
            return token as JArray ?? new JArray();
        }

        public static JToken Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return JValue.CreateNull();
            }

            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(reader);
            }
        }

        private static int AddReference(Reference reference)
        {
            lock (References)
            {
                References[++_nextReference] = reference;
                return _nextReference;
            }
        }

        private static Reference FindReference(JToken id)
        {
            lock (References)
            {
                return id != null && id.Type == JTokenType.Integer && References.TryGetValue((int)id, out var reference) ? reference : null;
            }
        }

        private sealed class ReferenceConverter : JsonConverter
        {
            public override bool CanRead => false;

            public override bool CanConvert(Type objectType) => typeof(Delegate).IsAssignableFrom(objectType) || objectType == typeof(ScriptObject);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var resource = Machine.Current?.CurrentResource;
                writer.WriteStartObject();
                if (value is Delegate function)
                {
                    writer.WritePropertyName(FunctionMarker);
                    writer.WriteValue(AddReference(new Reference { Resource = resource, Function = function }));
                }
                else
                {
                    writer.WritePropertyName(ObjectMarker);
                    writer.WriteValue(AddReference(new Reference { Resource = resource, Object = value }));
                }

                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
                throw new NotSupportedException();
        }

        private sealed class Vector3Converter : JsonConverter<Vector3>
        {
            public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
            {
                writer.WriteStartArray();
                writer.WriteValue(value.X);
                writer.WriteValue(value.Y);
                writer.WriteValue(value.Z);
                writer.WriteEndArray();
            }

            public override Vector3 ReadJson(JsonReader reader, Type objectType, Vector3 existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                var token = JToken.ReadFrom(reader);
                if (token is JArray array && array.Count >= 3)
                {
                    return new Vector3((float)array[0], (float)array[1], (float)array[2]);
                }

                return token is JObject o ? new Vector3((float?)o["X"] ?? 0f, (float?)o["Y"] ?? 0f, (float?)o["Z"] ?? 0f) : Vector3.Zero;
            }
        }

        // ---- converting ------------------------------------------------------------------------------------------

        /// <summary>Converts a JSON value to a handler's parameter type, as FiveM converts its event arguments.</summary>
        public static object ToType(JToken token, Type type)
        {
            if (type == typeof(object))
            {
                return ToDynamic(token);
            }

            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            if (token is JObject marked && (marked[FunctionMarker] != null || marked[ObjectMarker] != null))
            {
                var value = ToDynamic(token);
                if (type.IsInstanceOfType(value))
                {
                    return value;
                }

                if (value is CallbackDelegate callback && typeof(Delegate).IsAssignableFrom(type))
                {
                    return WrapCallback(callback, type);
                }

                return null;
            }

            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                return ToType(token, underlying);
            }

            if (type == typeof(string))
            {
                return token is JValue plain ? Convert.ToString(plain.Value, CultureInfo.InvariantCulture) : token.ToString(Formatting.None);
            }

            if (type.IsEnum)
            {
                return token.Type == JTokenType.String
                    ? Enum.Parse(type, (string)token, true)
                    : Enum.ToObject(type, Convert.ChangeType(((JValue)token).Value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
            }

            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(((JValue)token).Value, type, CultureInfo.InvariantCulture);
            }

            if (type == typeof(ExpandoObject) || type == typeof(IDictionary<string, object>) || type == typeof(IDictionary))
            {
                return ToDynamic(token);
            }

            if (type == typeof(List<object>) || type == typeof(IList<object>) || type == typeof(IEnumerable<object>) ||
                type == typeof(IList) || type == typeof(IEnumerable) || type == typeof(ICollection<object>))
            {
                return token is JArray ? ToDynamic(token) : new List<object> { ToDynamic(token) };
            }

            if (type.IsArray && token is JArray array)
            {
                var element = type.GetElementType();
                var result = Array.CreateInstance(element, array.Count);
                for (var i = 0; i < array.Count; i++)
                {
                    result.SetValue(ToType(array[i], element), i);
                }

                return result;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && token is JArray items)
            {
                var list = (IList)Activator.CreateInstance(type);
                var element = type.GetGenericArguments()[0];
                foreach (var item in items)
                {
                    list.Add(ToType(item, element));
                }

                return list;
            }

            return token.ToObject(type, Serializer);
        }

        /// <summary>The form FiveM gives to dynamic/object parameters: ExpandoObject, List&lt;object&gt;, primitives, callbacks.</summary>
        public static object ToDynamic(JToken token)
        {
            switch (token?.Type)
            {
                case null:
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Object:
                    var o = (JObject)token;
                    var functionId = o[FunctionMarker];
                    if (functionId != null)
                    {
                        var function = FindReference(functionId);
                        return MakeCallback(function, (string)functionId);
                    }

                    var objectId = o[ObjectMarker];
                    if (objectId != null)
                    {
                        return FindReference(objectId)?.Object;
                    }

                    IDictionary<string, object> expando = new ExpandoObject();
                    foreach (var property in o.Properties())
                    {
                        expando[property.Name] = ToDynamic(property.Value);
                    }

                    return expando;
                case JTokenType.Array:
                    return token.Select(ToDynamic).ToList();
                case JTokenType.Integer:
                    var number = ((JValue)token).Value;
                    if (number is long l && l >= int.MinValue && l <= int.MaxValue)
                    {
                        return (int)l;
                    }

                    return number is System.Numerics.BigInteger ? (object)(double)token : Convert.ToInt64(number, CultureInfo.InvariantCulture);
                case JTokenType.Float:
                    return (double)token;
                case JTokenType.Boolean:
                    return (bool)token;
                default:
                    return Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>A callable for a function reference: arguments and result go through JSON like an event.</summary>
        private static CallbackDelegate MakeCallback(Reference reference, string id)
        {
            return args =>
            {
                var machine = Machine.Current;
                if (reference?.Function == null)
                {
                    throw new InvalidOperationException($"function reference {id} is not callable here");
                }

                var json = Serialize(args);
                return machine.RunIn(reference.Resource, () =>
                {
                    var result = InvokeWithJson(reference.Function, json);
                    return result == null ? null : ToDynamic(Parse(SerializeValue(result)));
                });
            };
        }

        /// <summary>Calls a delegate with a JSON argument array converted to its parameter types.</summary>
        public static object InvokeWithJson(Delegate function, string argsJson)
        {
            var args = ParseArray(argsJson);
            var parameters = function.Method.GetParameters();
            if (function is CallbackDelegate || (parameters.Length == 1 && parameters[0].ParameterType == typeof(object[])))
            {
                return function.DynamicInvoke(new object[] { args.Select(ToDynamic).ToArray() });
            }

            var values = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                values[i] = i < args.Count
                    ? ToType(args[i], parameters[i].ParameterType)
                    : parameters[i].HasDefaultValue ? parameters[i].DefaultValue
                    : parameters[i].ParameterType.IsValueType ? Activator.CreateInstance(parameters[i].ParameterType) : null;
            }

            try
            {
                return function.DynamicInvoke(values);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static Delegate WrapCallback(CallbackDelegate callback, Type delegateType)
        {
            var invoke = delegateType.GetMethod("Invoke");
            var parameters = invoke.GetParameters().Select(p => System.Linq.Expressions.Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var array = System.Linq.Expressions.Expression.NewArrayInit(typeof(object),
                parameters.Select(p => System.Linq.Expressions.Expression.Convert(p, typeof(object))));
            System.Linq.Expressions.Expression body = System.Linq.Expressions.Expression.Invoke(System.Linq.Expressions.Expression.Constant(callback), array);
            if (invoke.ReturnType == typeof(void))
            {
                body = System.Linq.Expressions.Expression.Block(typeof(void), body);
            }
            else if (invoke.ReturnType != typeof(object))
            {
                body = System.Linq.Expressions.Expression.Convert(body, invoke.ReturnType);
            }

            return System.Linq.Expressions.Expression.Lambda(delegateType, body, parameters).Compile();
        }
    }

    /// <summary>An object handed to scripts as dynamic (deferrals, HTTP request and response): plain members and functions.</summary>
    internal sealed class ScriptObject : DynamicObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, Func<object[], object>> _functions = new Dictionary<string, Func<object[], object>>();

        public ScriptObject Value(string name, object value)
        {
            _values[name] = value;
            return this;
        }

        public ScriptObject Function(string name, Func<object[], object> function)
        {
            _functions[name] = function;
            return this;
        }

        public override IEnumerable<string> GetDynamicMemberNames() => _values.Keys.Concat(_functions.Keys);

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (_values.TryGetValue(binder.Name, out result))
            {
                return true;
            }

            if (_functions.TryGetValue(binder.Name, out var function))
            {
                result = new CallbackDelegate(args => function(args));
                return true;
            }

            result = null;
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            _values[binder.Name] = value;
            return true;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            if (_functions.TryGetValue(binder.Name, out var function))
            {
                result = function(args);
                return true;
            }

            result = null;
            return false;
        }
    }

    /// <summary>What <c>Exports["resource"]</c> gives: its exports, called like methods; arguments and results through JSON.</summary>
    internal sealed class ExportSet : DynamicObject
    {
        private readonly Resource _resource;

        public ExportSet(Resource resource)
        {
            _resource = resource;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            if (!_resource.Exports.TryGetValue(binder.Name, out var function))
            {
                throw new InvalidOperationException($"No such export {binder.Name} in resource {_resource.Name}");
            }

            var json = Marshal.Serialize(args);
            result = Machine.Current.RunIn(_resource, () =>
            {
                var value = Marshal.InvokeWithJson(function, json);
                return value == null ? null : Marshal.ToDynamic(Marshal.Parse(Marshal.SerializeValue(value)));
            });
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (_resource.Exports.TryGetValue(binder.Name, out var function))
            {
                result = new CallbackDelegate(args => Marshal.InvokeWithJson(function, Marshal.Serialize(args)));
                return true;
            }

            result = null;
            return false;
        }
    }
}
