// Stand-in for FiveM's CitizenFX.Core BaseScript, attributes, event handlers and exports (client and server builds): only the members this project calls.
using System;
using System.Threading.Tasks;
using CitizenFX.Core.StandIn;

namespace CitizenFX.Core
{
    /// <summary>A function reference received from an event, export or NUI: call it with any arguments.</summary>
    public delegate object CallbackDelegate(params object[] args);

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class EventHandlerAttribute : Attribute
    {
        public EventHandlerAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TickAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(string command)
        {
            Command = command;
        }

        public string Command { get; }

        public bool Restricted { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class FromSourceAttribute : Attribute
    {
    }

    public abstract class BaseScript
    {
        private readonly Resource _resource;

        protected BaseScript()
        {
            _resource = Machine.Current.CurrentResource;
            EventHandlers = new EventHandlerDictionary(_resource);
            Exports = new ExportDictionary(_resource);
            Players = new PlayerList();
        }

        protected EventHandlerDictionary EventHandlers { get; }

        protected ExportDictionary Exports { get; }

        protected PlayerList Players { get; }

#if CLIENT
        protected Player LocalPlayer => Game.Player;
#endif

        /// <summary>The global state bag (set on the server, replicated to clients).</summary>
        public static StateBag GlobalState { get; } = new StateBag("global");

        /// <summary>Functions run every frame; one is not called again while its last call's Task is still running.</summary>
        protected event Func<Task> Tick
        {
            add => Machine.Current.AddTick(_resource, value);
            remove => Machine.Current.RemoveTick(_resource, value);
        }

        public static Task Delay(int msecs) => Machine.Current.Delay(msecs);

        /// <summary>Triggers an event on this machine: every resource's handlers run now.</summary>
        public static void TriggerEvent(string eventName, params object[] args)
        {
            var machine = Machine.Current;
            var json = Marshal.Serialize(args);
            if (machine.OnFrameThread)
            {
                machine.Dispatch(eventName, json, 0);
            }
            else
            {
                machine.Enqueue(machine.CurrentResource, () => machine.Dispatch(eventName, json, 0)); // from another thread: next frame
            }
        }

#if CLIENT
        /// <summary>Triggers an event in every server resource, with this player as source.</summary>
        public static void TriggerServerEvent(string eventName, params object[] args)
        {
            Machine.Current.Send(new Newtonsoft.Json.Linq.JObject
            {
                ["op"] = "serverEvent",
                ["name"] = eventName,
                ["args"] = Marshal.Serialize(args)
            });
        }
#endif

#if SERVER
        /// <summary>Triggers an event on every player's client.</summary>
        public static void TriggerClientEvent(string eventName, params object[] args)
        {
            SendClientEvent(-1, eventName, args);
        }

        /// <summary>Triggers an event on one player's client.</summary>
        public static void TriggerClientEvent(Player player, string eventName, params object[] args)
        {
            SendClientEvent(int.Parse(player.Handle), eventName, args);
        }

        internal static void SendClientEvent(int target, string eventName, object[] args)
        {
            Machine.Current.Send(new Newtonsoft.Json.Linq.JObject
            {
                ["op"] = "clientEvent",
                ["target"] = target,
                ["name"] = eventName,
                ["args"] = Marshal.Serialize(args)
            });
        }
#endif

        /// <summary>Wires a script created by hand ([EventHandler], [Tick], [Command]) in the current resource.</summary>
        public static void RegisterScript(BaseScript script)
        {
            Machine.Current.RegisterScript(script, script._resource ?? Machine.Current.CurrentResource);
        }
    }

    /// <summary><c>EventHandlers["name"] += new Action&lt;...&gt;(...)</c>.</summary>
    public sealed class EventHandlerDictionary
    {
        private readonly Resource _resource;

        internal EventHandlerDictionary(Resource resource)
        {
            _resource = resource;
        }

        public EventHandlerEntry this[string eventName]
        {
            get => new EventHandlerEntry(_resource, eventName);
            set { }
        }
    }

    public sealed class EventHandlerEntry
    {
        private readonly Resource _resource;
        private readonly string _eventName;

        internal EventHandlerEntry(Resource resource, string eventName)
        {
            _resource = resource;
            _eventName = eventName;
        }

        public static EventHandlerEntry operator +(EventHandlerEntry entry, Delegate handler)
        {
            Machine.Current.AddHandler(entry._eventName, new HandlerEntry { Resource = entry._resource, Delegate = handler });
            return entry;
        }

        public static EventHandlerEntry operator -(EventHandlerEntry entry, Delegate handler)
        {
            Machine.Current.RemoveHandler(entry._eventName, entry._resource, handler);
            return entry;
        }
    }

    /// <summary><c>Exports.Add(name, delegate)</c> and <c>Exports["resource"].name(...)</c> (null when that resource has no exports).</summary>
    public sealed class ExportDictionary
    {
        private readonly Resource _resource;

        internal ExportDictionary(Resource resource)
        {
            _resource = resource;
        }

        public void Add(string name, Delegate method)
        {
            _resource.Exports[name] = method;
        }

        public dynamic this[string resourceName]
        {
            get
            {
                var resource = Machine.Current.FindResource(resourceName);
                return resource == null || resource.Exports.Count == 0 ? null : new ExportSet(resource);
            }
        }
    }
}
