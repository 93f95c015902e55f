// Stand-in for FiveM's event, command and state bag runtime (client and server builds).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace CitizenFX.Core.StandIn
{
    internal sealed partial class Machine
    {
        private readonly Dictionary<string, List<HandlerEntry>> _handlers = new Dictionary<string, List<HandlerEntry>>();
        private readonly Stack<bool[]> _cancelFlags = new Stack<bool[]>();
        private readonly Dictionary<string, Dictionary<string, string>> _states = new Dictionary<string, Dictionary<string, string>>();

        public Dictionary<string, CommandEntry> Commands { get; } = new Dictionary<string, CommandEntry>();
        public HashSet<string> Listened { get; } = new HashSet<string>();

        // ---- events ----------------------------------------------------------------------------------------------

        public void AddHandler(string eventName, HandlerEntry entry)
        {
            if (!_handlers.TryGetValue(eventName, out var list))
            {
                _handlers[eventName] = list = new List<HandlerEntry>();
            }

            list.Add(entry);
        }

        public void RemoveHandler(string eventName, Resource resource, Delegate handler)
        {
            if (_handlers.TryGetValue(eventName, out var list))
            {
                list.RemoveAll(h => h.Resource == resource && h.Delegate != null && h.Delegate.Equals(handler));
            }
        }

        /// <summary>
        /// Runs every handler of the event on this machine (only those of one resource when given), with the arguments
        /// (a JSON array) converted to each handler's parameter types. Returns whether a handler cancelled it.
        /// </summary>
        public bool Dispatch(string eventName, string argsJson, int source, Resource only = null)
        {
            if (Listened.Contains(eventName))
            {
                Print($"event {eventName} {argsJson}");
            }

            if (!_handlers.TryGetValue(eventName, out var list) || list.Count == 0)
            {
                return false;
            }

            var args = Marshal.ParseArray(argsJson);
            var cancelled = new bool[1];
            _cancelFlags.Push(cancelled);
            try
            {
                foreach (var handler in list.ToArray())
                {
                    if (only != null && handler.Resource != only)
                    {
                        continue;
                    }

                    Invoke(handler, eventName, args, source);
                }
            }
            finally
            {
                _cancelFlags.Pop();
            }

            return cancelled[0];
        }

        public void CancelEvent()
        {
            if (_cancelFlags.Count > 0)
            {
                _cancelFlags.Peek()[0] = true;
            }
        }

        public bool WasEventCanceled() => _cancelFlags.Count > 0 && _cancelFlags.Peek()[0];

        private void Invoke(HandlerEntry handler, string eventName, JArray args, int source)
        {
            var method = handler.Method ?? handler.Delegate.Method;
            object[] values;
            try
            {
                values = BindArguments(method.GetParameters(), args, source);
            }
            catch (Exception e)
            {
                Error(handler.Resource, $"converting the arguments of {eventName} for {method.Name}", e);
                return;
            }

            RunGuarded(handler.Resource, $"handler of {eventName}", () =>
            {
                var result = handler.Delegate != null ? handler.Delegate.DynamicInvoke(values) : method.Invoke(handler.Target, values);
                Observe(handler.Resource, $"handler of {eventName}", result);
            });
        }

        /// <summary>Fills parameters from the event arguments: [FromSource] gets the source, missing trailing ones their defaults.</summary>
        private object[] BindArguments(ParameterInfo[] parameters, JArray args, int source)
        {
            var values = new object[parameters.Length];
            var next = 0;
            for (var i = 0; i < parameters.Length; i++)
            {
                var parameter = parameters[i];
                if (parameter.GetCustomAttribute<FromSourceAttribute>() != null)
                {
                    values[i] = SourceValue(parameter.ParameterType, source);
                    continue;
                }

                if (next < args.Count)
                {
                    values[i] = Marshal.ToType(args[next++], parameter.ParameterType);
                }
                else if (parameter.HasDefaultValue)
                {
                    values[i] = parameter.DefaultValue;
                }
                else
                {
                    values[i] = parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
                }
            }

            return values;
        }

        private object SourceValue(Type type, int source)
        {
            if (type == typeof(int))
            {
                return source;
            }

            if (type == typeof(string))
            {
                return source > 0 ? source.ToString() : null;
            }

#if SERVER
            if (type == typeof(Player))
            {
                return source > 0 && ServerPlayers.ContainsKey(source) ? new Player(source) : null;
            }
#endif
            return null;
        }

        // ---- commands --------------------------------------------------------------------------------------------

        /// <summary>Runs a command typed on this machine; on a client one it does not register goes to the server.</summary>
        public void ExecuteCommand(string text, int source)
        {
            var parts = (text ?? "").Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return;
            }

            var name = parts[0].TrimStart('/');
            var args = parts.Skip(1).ToArray();
            if (!Commands.TryGetValue(name.ToLowerInvariant(), out var command))
            {
                if (!IsServer)
                {
                    Send(new JObject { ["op"] = "serverCommand", ["text"] = text.Trim().TrimStart('/') });
                }
                else
                {
                    Print(source > 0 ? $"unknown command {name} (from {source})" : $"unknown command {name}");
                }

                return;
            }

            if (command.Restricted && !CommandAllowed(command.Name, source))
            {
                Print($"access denied for command {command.Name}");
                return;
            }

            var parameters = command.Method.GetParameters();
            var values = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                var type = parameters[i].ParameterType;
                if (parameters[i].GetCustomAttribute<FromSourceAttribute>() != null || type == typeof(int))
                {
                    values[i] = SourceValue(type, source);
                }
                else if (type == typeof(string[]))
                {
                    values[i] = args;
                }
                else if (type == typeof(List<object>))
                {
                    values[i] = args.Cast<object>().ToList();
                }
                else if (type == typeof(List<string>))
                {
                    values[i] = args.ToList();
                }
                else if (type == typeof(string))
                {
                    values[i] = text.Trim().TrimStart('/');
                }
                else
                {
                    values[i] = type.IsValueType ? Activator.CreateInstance(type) : null;
                }
            }

            RunGuarded(command.Resource, $"command {command.Name}", () =>
                Observe(command.Resource, $"command {command.Name}", command.Method.Invoke(command.Target, values)));
        }

        private bool CommandAllowed(string command, int source)
        {
#if SERVER
            return source == 0 || Aces.IsAllowed(PlayerPrincipals(source), "command." + command);
#else
            return Aces.IsAllowed(LocalPrincipals(), "command." + command);
#endif
        }

        // ---- state bags ------------------------------------------------------------------------------------------

        public string GetStateJson(string bag, string key)
        {
            return _states.TryGetValue(bag, out var values) && values.TryGetValue(key, out var json) ? json : null;
        }

        public void SetStateValue(string bag, string key, string json)
        {
            if (!_states.TryGetValue(bag, out var values))
            {
                _states[bag] = values = new Dictionary<string, string>();
            }

            if (json == null || json == "null")
            {
                values.Remove(key);
            }
            else
            {
                values[key] = json;
            }
        }

        /// <summary>Sets a state bag value; a replicated one goes to the host, which passes it to the other side.</summary>
        public void SetState(string bag, string key, object value, bool replicated)
        {
            var json = value == null ? null : Marshal.SerializeValue(value);
            SetStateValue(bag, key, json);
            if (replicated && CanReplicate(bag))
            {
                Send(new JObject { ["op"] = "state", ["bag"] = bag, ["key"] = key, ["value"] = json });
            }
        }

        private bool CanReplicate(string bag)
        {
            return IsServer ? bag == "global" || bag.StartsWith("player:") : bag == $"player:{ServerId}";
        }
    }
}
