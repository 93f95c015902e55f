// Stand-in for FiveM's script runtime (client and server builds): the per-machine core that runs resources frame by frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace CitizenFX.Core.StandIn
{
    /// <summary>One loaded resource on this machine.</summary>
    internal sealed class Resource
    {
        public Resource(Machine machine, string name, string folder, string[] filePatterns)
        {
            Name = name;
            Folder = folder;
            FilePatterns = filePatterns;
            Sync = new ResourceSyncContext(machine, this);
        }

        public string Name { get; }
        public string Folder { get; }
        public string[] FilePatterns { get; }
        public ResourceSyncContext Sync { get; }
        public List<BaseScript> Scripts { get; } = new List<BaseScript>();
        public Dictionary<string, Delegate> Exports { get; } = new Dictionary<string, Delegate>();
        public Dictionary<string, string> Kvp { get; } = new Dictionary<string, string>();
        public HashSet<string> NuiCallbacks { get; } = new HashSet<string>();
        public Delegate HttpHandler { get; set; }
    }

    /// <summary>Posts async continuations of a resource to its machine's frame queue and restores the resource there.</summary>
    internal sealed class ResourceSyncContext : SynchronizationContext
    {
        private readonly Machine _machine;
        private readonly Resource _resource;

        public ResourceSyncContext(Machine machine, Resource resource)
        {
            _machine = machine;
            _resource = resource;
        }

        public override void Post(SendOrPostCallback d, object state) => _machine.Enqueue(_resource, () => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (_machine.OnFrameThread)
            {
                d(state);
                return;
            }

            using (var done = new ManualResetEventSlim())
            {
                _machine.Enqueue(_resource, () =>
                {
                    try { d(state); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    internal sealed class TickEntry
    {
        public Resource Resource;
        public Func<Task> Function;
        public Task Running;
    }

    internal sealed class HandlerEntry
    {
        public Resource Resource;
        public object Target;
        public MethodInfo Method;
        public Delegate Delegate;
    }

    internal sealed class CommandEntry
    {
        public Resource Resource;
        public string Name;
        public object Target;
        public MethodInfo Method;
        public bool Restricted;
    }

    /// <summary>The machine (the server, or one player's client) that this copy of the assembly runs.</summary>
    internal sealed partial class Machine
    {
        private static readonly AsyncLocal<Resource> CurrentResourceSlot = new AsyncLocal<Resource>();

        private readonly Action<string> _print;
        private readonly Action<string> _send;
        private readonly ConcurrentQueue<(Resource Resource, Action Action)> _queue = new ConcurrentQueue<(Resource, Action)>();
        private readonly List<(long Due, TaskCompletionSource<bool> Source)> _timers = new List<(long, TaskCompletionSource<bool>)>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly List<TickEntry> _ticks = new List<TickEntry>();
        private readonly object _printLock = new object();
        private Thread _frameThread;

        public static Machine Current { get; private set; }

        public Machine(JObject config, Action<string> print, Action<string> send)
        {
            _print = print;
            _send = send;
            IsServer = (string)config["role"] == "server";
            ServerId = (int?)config["id"] ?? 0;
            Convars = ((JObject)config["convars"] ?? new JObject()).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
            Aces = new AceTable((JArray)config["aces"], (JArray)config["principals"]);
            Current = this;
            _frameThread = Thread.CurrentThread;
            if (!IsServer)
            {
                InitClient(config);
            }

            foreach (var bag in (JObject)config["states"] ?? new JObject())
            {
                foreach (var entry in (JObject)bag.Value)
                {
                    SetStateValue(bag.Key, entry.Key, (string)entry.Value);
                }
            }
        }

        public bool IsServer { get; }
        public int ServerId { get; }
        public string Side => IsServer ? "server" : ServerId.ToString(CultureInfo.InvariantCulture);
        public Dictionary<string, string> Convars { get; }
        public AceTable Aces { get; }
        public List<Resource> Resources { get; } = new List<Resource>();
        public int FrameNumber { get; private set; }
        public int GameTime => (int)_clock.ElapsedMilliseconds;
        public bool OnFrameThread => Thread.CurrentThread == _frameThread;

        public Resource CurrentResource => CurrentResourceSlot.Value;

        public Resource FindResource(string name) => Resources.FirstOrDefault(r => r.Name == name);

        // ---- output -------------------------------------------------------------------------------------------

        /// <summary>Prints one line (or several) prefixed with this machine's side.</summary>
        public void Print(string text)
        {
            lock (_printLock)
            {
                foreach (var line in SplitLines(text))
                {
                    _print($"[{Side}] {line}");
                }
            }
        }

        /// <summary>Prints what a resource wrote, each line prefixed with the side and the resource.</summary>
        public void Log(Resource resource, string text)
        {
            var name = resource?.Name ?? "(runtime)";
            lock (_printLock)
            {
                foreach (var line in SplitLines(text ?? ""))
                {
                    _print($"[{Side}] {name}: {line}");
                }
            }
        }

        public void Error(Resource resource, string what, Exception exception)
        {
            while ((exception is TargetInvocationException || exception is AggregateException) && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }

            // the script's own frames only: the runtime's and reflection's frames say nothing to a resource's author
            var lines = exception.ToString().Replace("\r\n", "\n").Split('\n')
                .Where(l => !(l.StartsWith("   at CitizenFX.Core.StandIn.") || l.StartsWith("   at System.Reflection.") ||
                              l.StartsWith("   at InvokeStub_") || l.StartsWith("   at System.Threading.Tasks.Task.<>c.<ThrowAsync>") ||
                              l.StartsWith("   at System.RuntimeMethodHandle.") || l.StartsWith("   at System.Delegate.DynamicInvoke")));
            Log(resource, $"error in {what}: {string.Join("\n", lines)}");
        }

        private static IEnumerable<string> SplitLines(string text) => text.Replace("\r\n", "\n").Split('\n');

        /// <summary>Sends a message to the host (JSON object with an "op").</summary>
        public void Send(JObject message) => _send(message.ToString(Newtonsoft.Json.Formatting.None));

        public static string Number(float value) => value.ToString("F2", CultureInfo.InvariantCulture);

        public static string Bool(bool value) => value ? "true" : "false";

        // ---- running code in a resource ---------------------------------------------------------------------

        /// <summary>Runs code as the given resource: current resource and synchronization context set, restored after.</summary>
        public T RunIn<T>(Resource resource, Func<T> function)
        {
            var previousResource = CurrentResourceSlot.Value;
            var previousContext = SynchronizationContext.Current;
            CurrentResourceSlot.Value = resource;
            SynchronizationContext.SetSynchronizationContext(resource?.Sync);
            try
            {
                return function();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
                CurrentResourceSlot.Value = previousResource;
            }
        }

        /// <summary>Runs code as the resource, printing any exception instead of letting it through.</summary>
        public void RunGuarded(Resource resource, string what, Action action)
        {
            try
            {
                RunIn(resource, () =>
                {
                    action();
                    return 0;
                });
            }
            catch (Exception e)
            {
                Error(resource, what, e);
            }
        }

        /// <summary>Prints the exception of a returned Task when it fails.</summary>
        public void Observe(Resource resource, string what, object result)
        {
            if (result is Task task)
            {
                task.ContinueWith(t => Error(resource, what, t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        public void Enqueue(Resource resource, Action action) => _queue.Enqueue((resource, action));

        public Task Delay(int milliseconds)
        {
            var source = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_timers)
            {
                _timers.Add((GameTime + Math.Max(0, milliseconds), source));
            }

            return source.Task;
        }

        // ---- frames -------------------------------------------------------------------------------------------

        public void Frame()
        {
            _frameThread = Thread.CurrentThread;
            FrameNumber++;
            if (!IsServer)
            {
                BeginClientFrame();
            }

            CompleteTimers();
            Drain();
            RunTicks();
            Drain();
            if (!IsServer)
            {
                EndClientFrame();
            }
        }

        private void CompleteTimers()
        {
            var now = GameTime;
            List<TaskCompletionSource<bool>> due;
            lock (_timers)
            {
                due = _timers.Where(t => t.Due <= now).Select(t => t.Source).ToList();
                _timers.RemoveAll(t => t.Due <= now);
            }

            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            foreach (var source in due)
            {
                source.TrySetResult(true);
            }

            SynchronizationContext.SetSynchronizationContext(previous);
        }

        /// <summary>Runs what was posted to this machine (async continuations, deferred calls).</summary>
        public void Drain()
        {
            for (var count = 0; count < 100000 && _queue.TryDequeue(out var item); count++)
            {
                RunGuarded(item.Resource, "continuation", item.Action);
            }
        }

        public void AddTick(Resource resource, Func<Task> function)
        {
            if (function != null)
            {
                _ticks.Add(new TickEntry { Resource = resource, Function = function });
            }
        }

        public void RemoveTick(Resource resource, Func<Task> function)
        {
            var entry = _ticks.FirstOrDefault(t => t.Resource == resource && t.Function.Equals(function));
            if (entry != null)
            {
                _ticks.Remove(entry);
            }
        }

        private void RunTicks()
        {
            foreach (var tick in _ticks.ToArray())
            {
                if (!_ticks.Contains(tick))
                {
                    continue;
                }

                if (tick.Running != null)
                {
                    if (!tick.Running.IsCompleted)
                    {
                        continue;
                    }

                    if (tick.Running.IsFaulted)
                    {
                        Error(tick.Resource, $"tick {tick.Function.Method.Name}", tick.Running.Exception);
                    }

                    tick.Running = null;
                }

                try
                {
                    tick.Running = RunIn(tick.Resource, () => tick.Function());
                }
                catch (Exception e)
                {
                    Error(tick.Resource, $"tick {tick.Function.Method.Name}", e);
                }
            }
        }

        // ---- loading resources --------------------------------------------------------------------------------

        public void LoadResource(string name, string folder, IEnumerable<string> scriptAssemblies, IEnumerable<string> otherAssemblies, string[] filePatterns)
        {
            var resource = new Resource(this, name, folder, filePatterns);
            Resources.Add(resource);
            var assemblies = new List<Assembly>();
            foreach (var assemblyName in scriptAssemblies)
            {
                var assembly = LoadAssembly(resource, assemblyName);
                if (assembly != null)
                {
                    assemblies.Add(assembly);
                }
            }

            foreach (var assemblyName in otherAssemblies)
            {
                var assembly = LoadAssembly(resource, assemblyName);
                if (assembly != null && assembly.GetReferencedAssemblies().Any(r => r.Name == "CitizenFX.Core"))
                {
                    assemblies.Add(assembly);
                }
            }

            foreach (var type in assemblies.Distinct().SelectMany(LoadableTypes))
            {
                if (type.IsAbstract || !typeof(BaseScript).IsAssignableFrom(type))
                {
                    continue;
                }

                RunGuarded(resource, $"creating {type.FullName}", () =>
                {
                    var script = (BaseScript)Activator.CreateInstance(type, true);
                    RegisterScript(script, resource);
                });
            }

            RunGuarded(resource, "start", () =>
            {
                var args = Marshal.Serialize(new object[] { name });
                Dispatch("onResourceStart", args, 0);
                Dispatch(IsServer ? "onServerResourceStart" : "onClientResourceStart", args, 0);
            });
        }

        private Assembly LoadAssembly(Resource resource, string assemblyName)
        {
            try
            {
                return Assembly.Load(new AssemblyName(assemblyName));
            }
            catch (Exception e)
            {
                Error(resource, $"loading {assemblyName}", e);
                return null;
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>Wires a script's [EventHandler], [Tick] and [Command] methods (public or not, inherited too).</summary>
        public void RegisterScript(BaseScript script, Resource resource)
        {
            if (resource == null || resource.Scripts.Contains(script))
            {
                return;
            }

            resource.Scripts.Add(script);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var seen = new HashSet<MethodInfo>();
            for (var type = script.GetType(); type != null && type != typeof(BaseScript); type = type.BaseType)
            {
                foreach (var method in type.GetMethods(flags))
                {
                    if (!seen.Add(method.GetBaseDefinition()))
                    {
                        continue; // already wired through its most derived override (attributes are read with inheritance)
                    }

                    foreach (var attribute in method.GetCustomAttributes<EventHandlerAttribute>())
                    {
                        AddHandler(attribute.Name, new HandlerEntry { Resource = resource, Target = script, Method = method });
                    }

                    if (method.GetCustomAttribute<TickAttribute>() != null)
                    {
                        var tick = method.ReturnType == typeof(Task) && method.GetParameters().Length == 0
                            ? (Func<Task>)Delegate.CreateDelegate(typeof(Func<Task>), script, method)
                            : () => method.Invoke(script, null) as Task ?? Task.CompletedTask;
                        AddTick(resource, tick);
                    }

                    foreach (var attribute in method.GetCustomAttributes<CommandAttribute>())
                    {
                        Commands[attribute.Command.ToLowerInvariant()] = new CommandEntry
                        {
                            Resource = resource,
                            Name = attribute.Command,
                            Target = script,
                            Method = method,
                            Restricted = attribute.Restricted
                        };
                    }
                }
            }
        }

        // ---- messages from the host ---------------------------------------------------------------------------

        public void Receive(JObject message)
        {
            _frameThread = Thread.CurrentThread;
            switch ((string)message["op"])
            {
                case "load":
                    LoadResource((string)message["resource"], (string)message["folder"],
                        message["scripts"].Values<string>(), message["dependencies"].Values<string>(),
                        message["files"].Values<string>().ToArray());
                    break;
                case "event":
                    Dispatch((string)message["name"], (string)message["args"], (int?)message["source"] ?? 0);
                    break;
                case "command":
                    ExecuteCommand((string)message["text"], (int?)message["source"] ?? 0);
                    break;
                case "listen":
                    Listened.Add((string)message["name"]);
                    Print($"listening to {(string)message["name"]}");
                    break;
                case "state":
                    SetStateValue((string)message["bag"], (string)message["key"], (string)message["value"]);
                    break;
                case "stop":
                    // In this stub only onResourceStop is dispatched, and the resources stay
                    // loaded with their handlers and ticks, unlike FiveM, which unloads a stopped
                    // resource.
                    foreach (var resource in Resources.ToArray())
                    {
                        Dispatch("onResourceStop", Marshal.Serialize(new object[] { resource.Name }), 0);
                    }

                    break;
                default:
                    if (IsServer)
                    {
                        ReceiveServer(message);
                    }
                    else
                    {
                        ReceiveClient(message);
                    }

                    break;
            }
        }

        partial void InitClient(JObject config);

        partial void BeginClientFrame();

        partial void EndClientFrame();

        partial void ReceiveClient(JObject message);

        partial void ReceiveServer(JObject message);
    }
}
