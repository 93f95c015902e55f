// Stand-in for FiveM and FXServer: runs the server and each connected player's client, frame by frame on one thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace FivemHost
{
    /// <summary>
    /// The host: reads server.cfg, loads the ensured resources' server side, lets players connect (each gets a client
    /// machine with the resources' client side), routes events, state and positions between machines as strings,
    /// and prints what a player would see. Usable as a library: Start, Send input lines, read Output / WaitFor.
    /// </summary>
    public sealed class Host : IDisposable
    {
        private const int FrameMilliseconds = 16;
        private const float ScopeDistance = 424f;

        /// <summary>GTA V control ids that each key has in the default keyboard layout.</summary>
        private static readonly Dictionary<string, int[]> Keys = new(StringComparer.OrdinalIgnoreCase)
        {
            ["E"] = new[] { 38, 51 },
            ["T"] = new[] { 245 },
            ["Y"] = new[] { 246 },
            ["N"] = new[] { 249 },
            ["up"] = new[] { 172, 27, 188 },
            ["down"] = new[] { 173, 187 },
            ["enter"] = new[] { 176, 18, 191, 201 },
            ["backspace"] = new[] { 177, 194, 202 },
        };

        private readonly ServerConfig _config;
        private readonly string _citizenFxFolder;
        private readonly List<string> _output = new();
        private readonly object _emitLock = new();
        private readonly ConcurrentQueue<string> _inbox = new();
        private readonly ConcurrentQueue<(int From, JsonObject Message)> _network = new();
        private readonly ConcurrentQueue<(JsonObject Request, TaskCompletionSource<JsonObject> Answer)> _httpRequests = new();
        private readonly Dictionary<int, TaskCompletionSource<JsonObject>> _httpPending = new();
        private readonly SortedDictionary<int, PlayerSlot> _players = new();
        private readonly Dictionary<string, Dictionary<string, string>> _states = new();
        private readonly HashSet<(int, int)> _inScope = new();
        private readonly List<ResourceManifest> _resources = new();
        private readonly TaskCompletionSource _stopped = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private MachineContext? _server;
        private HttpGateway? _http;
        private Thread? _thread;
        private volatile bool _stop;
        private DateTime _waitUntil = DateTime.MinValue;
        private int _nextPlayerId = 1;
        private int _nextHttpId = 1;

        private const int ServerSide = 0;

        /// <param name="serverCfgPath">server.cfg; resources are the folders resources/&lt;name&gt;/ beside it.</param>
        /// <param name="citizenFxFolder">Where the two CitizenFX.Core builds are (client/ and server/); default: citizenfx/ beside this assembly.</param>
        public Host(string serverCfgPath, string? citizenFxFolder = null)
        {
            _config = ServerConfig.Load(serverCfgPath);
            _citizenFxFolder = citizenFxFolder ?? FindCitizenFx();
        }

        /// <summary>Every line printed so far (a snapshot).</summary>
        public IReadOnlyList<string> Output
        {
            get
            {
                lock (_output)
                {
                    return _output.ToArray();
                }
            }
        }

        /// <summary>Raised for every printed line, in order.</summary>
        public event Action<string>? OnOutput;

        /// <summary>Completes when the host has stopped (quit or Dispose).</summary>
        public Task Stopped => _stopped.Task;

        public void Start()
        {
            if (_thread != null)
            {
                return;
            }

            _thread = new Thread(Run) { Name = "FiveM frames", IsBackground = true };
            _thread.Start();
        }

        /// <summary>Queues one console line (same syntax as the console). Returns the output count at that moment, for WaitFor's from.</summary>
        public int Send(string line)
        {
            int count;
            lock (_output)
            {
                count = _output.Count;
            }

            _inbox.Enqueue(line);
            return count;
        }

        /// <summary>Waits for a printed line (at index from or later) that matches; throws TimeoutException with the output's tail.</summary>
        public string WaitFor(Func<string, bool> match, TimeSpan timeout, int from = 0)
        {
            var deadline = DateTime.UtcNow + timeout;
            lock (_output)
            {
                var index = Math.Max(0, from);
                while (true)
                {
                    for (; index < _output.Count; index++)
                    {
                        if (match(_output[index]))
                        {
                            return _output[index];
                        }
                    }

                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        var tail = string.Join(Environment.NewLine, _output.Skip(Math.Max(0, _output.Count - 40)));
                        throw new TimeoutException($"no matching line within {timeout.TotalSeconds:0.#} s; last lines:{Environment.NewLine}{tail}");
                    }

                    Monitor.Wait(_output, left);
                }
            }
        }

        public void Dispose()
        {
            _stop = true;
            if (_thread != null && _thread != Thread.CurrentThread)
            {
                _thread.Join(TimeSpan.FromSeconds(15));
            }

            _http?.Dispose();
        }

        // ---- output --------------------------------------------------------------------------------------------------

        private void Emit(string line)
        {
            lock (_emitLock)
            {
                lock (_output)
                {
                    _output.Add(line);
                    Monitor.PulseAll(_output);
                }

                try
                {
                    OnOutput?.Invoke(line);
                }
                catch
                {
                    // a listener's failure is not the host's
                }
            }
        }

        private void Say(string text) => Emit("[host] " + text);

        private static string Number(double value) => value.ToString("F2", CultureInfo.InvariantCulture);

        private string FindCitizenFx()
        {
            var candidates = new[]
            {
                Path.Combine(AppContext.BaseDirectory, "citizenfx"),
                Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location) ?? ".", "citizenfx")
            };
            return candidates.FirstOrDefault(c => File.Exists(Path.Combine(c, "server", "CitizenFX.Core.dll"))) ?? candidates[0];
        }

        // ---- the frame loop ----------------------------------------------------------------------------------------

        private void Run()
        {
            try
            {
                Boot();
                var clock = Stopwatch.StartNew();
                var frame = 0L;
                while (!_stop)
                {
                    var started = clock.ElapsedMilliseconds;
                    Iterate(++frame);
                    // Every machine runs on this one thread, one after another, in fixed 16 ms
                    // frames. The server and the clients share one time base. On FXServer and
                    // FiveM, the server and each player's game run as separate processes on their
                    // own ticks.
                    var left = FrameMilliseconds - (int)(clock.ElapsedMilliseconds - started);
                    if (left > 0)
                    {
                        Thread.Sleep(left);
                    }
                }
            }
            catch (Exception e)
            {
                Say("stopped by an error: " + e);
            }
            finally
            {
                Shutdown();
                _stopped.TrySetResult();
            }
        }

        private void Boot()
        {
            Say($"server.cfg {Path.GetFullPath(_config.Path)}");
            var serverConfig = new JsonObject
            {
                ["role"] = "server",
                ["convars"] = Convars(false),
                ["aces"] = Aces(),
                ["principals"] = Principals(),
                ["states"] = new JsonObject()
            };
            _server = new MachineContext("server", Path.Combine(_citizenFxFolder, "server"), serverConfig, Emit,
                json => _network.Enqueue((ServerSide, JsonNode.Parse(json)!.AsObject())));

            var port = 30120;
            if (_config.Convars.TryGetValue("endpoint_add_tcp", out var endpoint) && int.TryParse(endpoint.Split(':').Last(), out var configured))
            {
                port = configured;
            }

            _http = new HttpGateway(port, (request, answer) => _httpRequests.Enqueue((request, answer)));
            try
            {
                _http.Start();
                Say($"http on http://127.0.0.1:{port}/");
            }
            catch (Exception e)
            {
                Say($"http on port {port} failed: {e.Message}");
            }

            foreach (var name in _config.Ensured)
            {
                var folder = Path.Combine(_config.Folder, "resources", name);
                if (!File.Exists(Path.Combine(folder, "fxmanifest.lua")))
                {
                    Say($"resource {name} not found (no {Path.Combine(folder, "fxmanifest.lua")})");
                    continue;
                }

                ResourceManifest manifest;
                try
                {
                    manifest = ResourceManifest.Load(name, folder);
                }
                catch (Exception e)
                {
                    Say($"resource {name}: cannot read fxmanifest.lua: {e.Message}");
                    continue;
                }

                _resources.Add(manifest);
                if (manifest.ServerScripts.Count > 0)
                {
                    _server.LoadResource(manifest, manifest.ServerScripts, manifest.ClientScripts, new[] { "**" }, "[host]");
                }

                Say($"started {name}");
                RouteAll();
            }

            Say("ready");
        }

        private void Iterate(long frame)
        {
            ProcessConsole();
            while (_httpRequests.TryDequeue(out var http))
            {
                var id = _nextHttpId++;
                _httpPending[id] = http.Answer;
                http.Request["rid"] = id;
                _server!.Receive(http.Request);
            }

            RouteAll();
            _server!.Frame();
            RouteAll();
            // Clients run in ascending player id order after the server, and messages are routed
            // after each machine's frame. So within a frame, a later client already sees what an
            // earlier one sent, which real networked clients would not.
            foreach (var player in _players.Values.Where(p => p.Client != null).ToList())
            {
                var started = Stopwatch.GetTimestamp();
                player.Client!.Frame();
                // The ping is this client's frame time in milliseconds, rounded up, so it is
                // usually 1 or a little more. It is not a network round trip, which is what
                // FXServer reports as a player's ping.
                player.PingMilliseconds = (int)Math.Ceiling(Stopwatch.GetElapsedTime(started).TotalMilliseconds);
                RouteAll();
            }

            // The server learns each ping only every 60th frame, so the value it holds can lag by
            // up to about a second.
            if (frame % 60 == 0)
            {
                foreach (var player in _players.Values.Where(p => p.Client != null))
                {
                    _server.Receive(new JsonObject { ["op"] = "ping", ["id"] = player.Id, ["ms"] = player.PingMilliseconds });
                }
            }
        }

        private void Shutdown()
        {
            try
            {
                _server?.Receive(new JsonObject { ["op"] = "stop" });
                foreach (var player in _players.Values)
                {
                    player.Client?.Unload();
                }

                _players.Clear();
                _server?.Unload();
            }
            catch (Exception e)
            {
                Say("shutdown: " + e.Message);
            }

            _http?.Dispose();
            Say("stopped");
        }

        // ---- console input -----------------------------------------------------------------------------------------

        /// <summary>One console line per frame, so that each input gets its own frame (a key press lasts one frame).</summary>
        private void ProcessConsole()
        {
            // Only one console line is taken per frame, and none while a wait is running. Input
            // therefore advances no faster than one line per 16 ms frame.
            if (DateTime.UtcNow < _waitUntil || !_inbox.TryDequeue(out var line))
            {
                return;
            }

            try
            {
                Process(line.Trim());
            }
            catch (Exception e)
            {
                Say($"input '{line}' failed: {e.Message}");
            }
        }

        private void Process(string line)
        {
            if (line.Length == 0 || line.StartsWith('#'))
            {
                return;
            }

            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words[0].ToLowerInvariant())
            {
                case "quit":
                    _stop = true;
                    return;
                case "wait" when words.Length >= 2:
                    _waitUntil = DateTime.UtcNow + TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture));
                    return;
                case "connect" when words.Length >= 2:
                    Connect(words[1], words.Skip(2).ToArray());
                    return;
                case "drop" when words.Length >= 2:
                    Drop(int.Parse(words[1]), words.Length > 2 ? Rest(line, 2) : "Disconnected.");
                    return;
                case "server" when words.Length >= 2:
                    ServerInput(line, words);
                    return;
            }

            if (int.TryParse(words[0], out var id) && words.Length >= 2)
            {
                if (!_players.TryGetValue(id, out var player) || player.Client == null)
                {
                    Say($"no connected player {id}");
                    return;
                }

                ClientInput(player, line, words);
                return;
            }

            Say($"unknown input: {line}");
        }

        /// <summary>The rest of the line after the first count words.</summary>
        private static string Rest(string line, int count)
        {
            var rest = line.TrimStart();
            for (var i = 0; i < count; i++)
            {
                var space = rest.IndexOf(' ');
                rest = space < 0 ? "" : rest[(space + 1)..].TrimStart();
            }

            return rest;
        }

        private static string JsonArgs(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return "[]";
            }

            var node = JsonNode.Parse(text);
            if (node is not JsonArray)
            {
                throw new FormatException("event arguments must be a JSON array");
            }

            return node.ToJsonString();
        }

        private void ServerInput(string line, string[] words)
        {
            switch (words[1].ToLowerInvariant())
            {
                case "event" when words.Length >= 3:
                    _server!.Receive(new JsonObject { ["op"] = "event", ["name"] = words[2], ["args"] = JsonArgs(Rest(line, 3)), ["source"] = 0 });
                    break;
                case "listen" when words.Length >= 3:
                    _server!.Receive(new JsonObject { ["op"] = "listen", ["name"] = words[2] });
                    break;
                default:
                    _server!.Receive(new JsonObject { ["op"] = "command", ["text"] = Rest(line, 1), ["source"] = 0 });
                    break;
            }
        }

        private void ClientInput(PlayerSlot player, string line, string[] words)
        {
            var client = player.Client!;
            switch (words[1].ToLowerInvariant())
            {
                case "pos" when words.Length >= 5:
                    var pos = new JsonObject
                    {
                        ["op"] = "pos",
                        ["x"] = float.Parse(words[2], CultureInfo.InvariantCulture),
                        ["y"] = float.Parse(words[3], CultureInfo.InvariantCulture),
                        ["z"] = float.Parse(words[4], CultureInfo.InvariantCulture)
                    };
                    if (words.Length >= 6)
                    {
                        pos["heading"] = float.Parse(words[5], CultureInfo.InvariantCulture);
                    }

                    client.Receive(pos);
                    break;
                case "vehicle" when words.Length == 3 && words[2].Equals("none", StringComparison.OrdinalIgnoreCase):
                    client.Receive(new JsonObject { ["op"] = "vehicle" });
                    break;
                case "vehicle" when words.Length >= 6:
                    client.Receive(new JsonObject { ["op"] = "vehicle", ["plate"] = words[2], ["model"] = words[3], ["class"] = words[4], ["colour"] = words[5] });
                    break;
                case "press" when words.Length >= 3:
                    if (!Keys.TryGetValue(words[2], out var controls))
                    {
                        Say($"unknown key {words[2]} (keys: {string.Join(", ", Keys.Keys)})");
                        break;
                    }

                    client.Receive(new JsonObject { ["op"] = "press", ["controls"] = new JsonArray(controls.Select(c => (JsonNode)c).ToArray()) });
                    break;
                case "nui" when words.Length >= 4:
                    var body = Rest(line, 4);
                    var parsed = JsonNode.Parse(string.IsNullOrWhiteSpace(body) ? "{}" : body);
                    if (parsed is not JsonObject)
                    {
                        throw new FormatException("the NUI body must be a JSON object");
                    }

                    client.Receive(new JsonObject { ["op"] = "nui", ["resource"] = words[2], ["callback"] = words[3], ["body"] = parsed.ToJsonString() });
                    break;
                case "command" when words.Length >= 3:
                    client.Receive(new JsonObject { ["op"] = "command", ["text"] = Rest(line, 2), ["source"] = 0 });
                    break;
                case "event" when words.Length >= 3:
                    client.Receive(new JsonObject { ["op"] = "event", ["name"] = words[2], ["args"] = JsonArgs(Rest(line, 3)), ["source"] = 0 });
                    break;
                case "serverevent" when words.Length >= 3:
                    _server!.Receive(new JsonObject { ["op"] = "event", ["name"] = words[2], ["args"] = JsonArgs(Rest(line, 3)), ["source"] = player.Id });
                    break;
                case "listen" when words.Length >= 3:
                    client.Receive(new JsonObject { ["op"] = "listen", ["name"] = words[2] });
                    break;
                case "hud" when words.Length >= 3:
                    client.Receive(new JsonObject { ["op"] = "hud", ["hidden"] = words[2].Equals("hidden", StringComparison.OrdinalIgnoreCase) });
                    break;
                case "pausemenu" when words.Length >= 3:
                    client.Receive(new JsonObject { ["op"] = "pausemenu", ["active"] = words[2].Equals("on", StringComparison.OrdinalIgnoreCase) });
                    break;
                default:
                    Say($"unknown client input: {line}");
                    break;
            }
        }

        // ---- players -----------------------------------------------------------------------------------------------

        private void Connect(string name, string[] identifiers)
        {
            // When no license identifier is given, one is made from the SHA-1 hex of the player
            // name. The same name always gets the same license. On FiveM, the license identifier
            // comes from the player's authenticated account, not from the name.
            if (!identifiers.Any(i => i.StartsWith("license:", StringComparison.OrdinalIgnoreCase)))
            {
                identifiers = identifiers.Append("license:" + Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(name))).ToLowerInvariant()).ToArray();
            }

            var player = new PlayerSlot { Id = _nextPlayerId++, Name = name, Identifiers = identifiers };
            _players[player.Id] = player;
            Say($"connecting {player.Id} {name}");
            _server!.Receive(new JsonObject
            {
                ["op"] = "connecting",
                ["id"] = player.Id,
                ["name"] = name,
                ["identifiers"] = new JsonArray(identifiers.Select(i => (JsonNode)i).ToArray()),
                ["endpoint"] = $"127.0.0.1:{50000 + player.Id}"
            });
        }

        /// <summary>The server accepted the connection: the player's client machine starts with every ensured resource's client side.</summary>
        private void Join(PlayerSlot player)
        {
            player.Joined = true;
            _server!.Receive(new JsonObject { ["op"] = "joined", ["id"] = player.Id });
            var states = new JsonObject();
            foreach (var bag in _states)
            {
                states[bag.Key] = new JsonObject(bag.Value.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode?)kv.Value)));
            }

            var config = new JsonObject
            {
                ["role"] = "client",
                ["id"] = player.Id,
                ["identifiers"] = new JsonArray(player.Identifiers.Select(i => (JsonNode)i).ToArray()),
                ["convars"] = Convars(true),
                ["aces"] = Aces(),
                ["principals"] = Principals(),
                ["self"] = PlayerJson(player),
                ["players"] = new JsonArray(_players.Values.Where(p => p.Client != null && p != player).Select(p => (JsonNode)PlayerJson(p)).ToArray()),
                ["states"] = states
            };
            var id = player.Id;
            player.Client = new MachineContext($"client {id}", Path.Combine(_citizenFxFolder, "client"), config, Emit,
                json => _network.Enqueue((id, JsonNode.Parse(json)!.AsObject())));
            foreach (var manifest in _resources.Where(r => r.ClientScripts.Count > 0))
            {
                player.Client.LoadResource(manifest, manifest.ClientScripts, manifest.ServerScripts, manifest.Files.Concat(manifest.ClientScripts), "[host]");
            }

            foreach (var other in _players.Values.Where(p => p.Client != null && p != player))
            {
                other.Client!.Receive(PlayerJson(player, "player"));
            }

            Say($"connected {player.Id} {player.Name}");
            CheckScope();
        }

        private JsonObject PlayerJson(PlayerSlot player, string? op = null)
        {
            var json = new JsonObject
            {
                ["id"] = player.Id,
                ["name"] = player.Name,
                ["x"] = player.X,
                ["y"] = player.Y,
                ["z"] = player.Z,
                ["heading"] = player.Heading,
                ["vehicle"] = player.Vehicle?.DeepClone(),
                ["decors"] = new JsonObject(player.Decors.Select(d => KeyValuePair.Create(d.Key, d.Value?.DeepClone())))
            };
            if (op != null)
            {
                json["op"] = op;
            }

            return json;
        }

        /// <summary>A player leaves (console drop, Player.Drop, quitting the game): playerDropped, removed everywhere.</summary>
        private void Drop(int id, string reason)
        {
            if (!_players.TryGetValue(id, out var player))
            {
                Say($"no player {id}");
                return;
            }

            Emit($"[server] drop {id} {reason}");
            _players.Remove(id);
            CheckScope();
            _server!.Receive(new JsonObject { ["op"] = "dropped", ["id"] = id, ["reason"] = reason });
            foreach (var other in _players.Values.Where(p => p.Client != null))
            {
                other.Client!.Receive(new JsonObject { ["op"] = "playerGone", ["id"] = id });
            }

            player.Client?.Unload();
            player.Client = null;
            _states.Remove($"player:{id}");
        }

        /// <summary>playerEnteredScope / playerLeftScope when two players come within 424 units or part.</summary>
        private void CheckScope()
        {
            var joined = _players.Values.Where(p => p.Client != null).ToList();
            var now = new HashSet<(int, int)>();
            foreach (var a in joined)
            {
                // Each unordered pair is tested once by taking only b with a larger id. The pair
                // is stored as (smaller id, larger id), so comparing it with _inScope works
                // regardless of order.
                foreach (var b in joined.Where(b => b.Id > a.Id))
                {
                    var dx = a.X - b.X;
                    var dy = a.Y - b.Y;
                    var dz = a.Z - b.Z;
                    if (Math.Sqrt(dx * dx + dy * dy + dz * dz) <= ScopeDistance)
                    {
                        now.Add((a.Id, b.Id));
                    }
                }
            }

            foreach (var pair in now.Except(_inScope).ToList())
            {
                ScopeEvent("playerEnteredScope", pair);
            }

            foreach (var pair in _inScope.Except(now).ToList())
            {
                ScopeEvent("playerLeftScope", pair);
            }

            _inScope.Clear();
            _inScope.UnionWith(now);
        }

        private void ScopeEvent(string name, (int A, int B) pair)
        {
            // Each scope change raises two server events, one from each player's point of view.
            // Player ids are sent as strings in the for and player fields.
            foreach (var (of, mover) in new[] { (pair.A, pair.B), (pair.B, pair.A) })
            {
                var args = new JsonArray(new JsonObject { ["for"] = of.ToString(), ["player"] = mover.ToString() });
                _server!.Receive(new JsonObject { ["op"] = "event", ["name"] = name, ["args"] = args.ToJsonString(), ["source"] = 0 });
            }
        }

        // ---- routing between machines --------------------------------------------------------------------------------

        private void RouteAll()
        {
            // At most 10000 queued messages are routed per call. Anything a machine enqueues
            // beyond that waits for the next RouteAll, which also stops messages that answer each
            // other endlessly from hanging the frame.
            for (var count = 0; count < 10000 && _network.TryDequeue(out var item); count++)
            {
                try
                {
                    Route(item.From, item.Message);
                }
                catch (Exception e)
                {
                    Say($"routing {item.Message.ToJsonString()} failed: {e.Message}");
                }
            }
        }

        private void Route(int from, JsonObject message)
        {
            var op = (string?)message["op"];
            if (from == ServerSide)
            {
                RouteFromServer(op, message);
                return;
            }

            if (!_players.TryGetValue(from, out var player) || player.Client == null)
            {
                // Messages from a player who was dropped or rejected after sending them are
                // discarded silently.
                return; // the player left meanwhile
            }

            switch (op)
            {
                case "serverEvent":
                    _server!.Receive(new JsonObject { ["op"] = "event", ["name"] = message["name"]?.DeepClone(), ["args"] = message["args"]?.DeepClone(), ["source"] = from });
                    break;
                case "serverCommand":
                    _server!.Receive(new JsonObject { ["op"] = "command", ["text"] = message["text"]?.DeepClone(), ["source"] = from });
                    break;
                case "state":
                    SetState(message, from);
                    break;
                case "ped":
                    // Position and vehicle reach the server and other clients only when a client
                    // reports its ped. There is no interpolation or culling by distance: every
                    // other joined client gets the full player record each time.
                    player.X = (double)message["x"]!;
                    player.Y = (double)message["y"]!;
                    player.Z = (double)message["z"]!;
                    player.Heading = (double)message["heading"]!;
                    player.Vehicle = message["vehicle"] as JsonObject;
                    _server!.Receive(new JsonObject { ["op"] = "ped", ["id"] = from, ["x"] = player.X, ["y"] = player.Y, ["z"] = player.Z, ["heading"] = player.Heading });
                    foreach (var other in _players.Values.Where(p => p.Client != null && p != player))
                    {
                        other.Client!.Receive(PlayerJson(player, "player"));
                    }

                    CheckScope();
                    break;
                case "decor":
                    player.Decors[(string)message["name"]!] = message["value"]?.DeepClone();
                    foreach (var other in _players.Values.Where(p => p.Client != null && p != player))
                    {
                        other.Client!.Receive(new JsonObject { ["op"] = "decor", ["id"] = from, ["name"] = message["name"]?.DeepClone(), ["value"] = message["value"]?.DeepClone() });
                    }

                    break;
                case "quit":
                    Drop(from, "Exiting");
                    break;
            }
        }

        private void RouteFromServer(string? op, JsonObject message)
        {
            // Messages without an id use 0, which never matches a player because ids start at 1.
            // So connectResult, drop and setPos without an id are ignored.
            var id = (int?)message["id"] ?? 0;
            _players.TryGetValue(id, out var player);
            switch (op)
            {
                case "clientEvent":
                    var target = (int)message["target"]!;
                    // A target of -1 sends the event to every joined client. Any other target
                    // reaches only that player, and nothing happens if they are not connected.
                    foreach (var client in _players.Values.Where(p => p.Client != null && (target == -1 || p.Id == target)))
                    {
                        client.Client!.Receive(new JsonObject { ["op"] = "event", ["name"] = message["name"]?.DeepClone(), ["args"] = message["args"]?.DeepClone(), ["source"] = 0 });
                    }

                    break;
                case "state":
                    SetState(message, ServerSide);
                    break;
                case "connectResult" when player != null:
                    if ((bool)message["accepted"]!)
                    {
                        Join(player);
                    }
                    else
                    {
                        Say($"rejected {id} {(string?)message["reason"]}");
                        _players.Remove(id);
                    }

                    break;
                case "drop" when player != null:
                    Drop(id, (string?)message["reason"] ?? "");
                    break;
                case "setPos" when player?.Client != null:
                    player.Client.Receive(new JsonObject { ["op"] = "setPos", ["x"] = message["x"]?.DeepClone(), ["y"] = message["y"]?.DeepClone(), ["z"] = message["z"]?.DeepClone() });
                    break;
                case "httpResponse":
                    var rid = (int)message["rid"]!;
                    if (_httpPending.Remove(rid, out var answer))
                    {
                        answer.TrySetResult(message);
                    }

                    break;
            }
        }

        /// <summary>A replicated state bag change: kept (for players joining later) and passed to the other machines.</summary>
        private void SetState(JsonObject message, int from)
        {
            var bag = (string)message["bag"]!;
            var key = (string)message["key"]!;
            // State bag values are passed as strings, not decoded into values, and a null value
            // deletes the key. Bags are kept per name, so a client joining later gets the current
            // contents in its config.
            var value = (string?)message["value"];
            if (!_states.TryGetValue(bag, out var values))
            {
                _states[bag] = values = new Dictionary<string, string>();
            }

            if (value == null)
            {
                values.Remove(key);
            }
            else
            {
                values[key] = value;
            }

            Say($"state {bag} {key} {value ?? "null"}");
            var forward = new JsonObject { ["op"] = "state", ["bag"] = bag, ["key"] = key, ["value"] = value };
            // A change that came from the server is not echoed back to it. A change from a client
            // goes to the server and to every other client, but not back to the sender.
            if (from != ServerSide)
            {
                _server!.Receive(forward);
            }

            foreach (var client in _players.Values.Where(p => p.Client != null && p.Id != from))
            {
                client.Client!.Receive((JsonObject)forward.DeepClone());
            }
        }

        // ---- configuration passed to machines ------------------------------------------------------------------------

        private JsonObject Convars(bool replicatedOnly)
        {
            var convars = new JsonObject();
            foreach (var convar in _config.Convars.Where(c => !replicatedOnly || _config.ReplicatedConvars.Contains(c.Key)))
            {
                convars[convar.Key] = convar.Value;
            }

            return convars;
        }

        private JsonArray Aces() =>
            new(_config.Aces.Select(a => (JsonNode)new JsonObject { ["principal"] = a.Principal, ["object"] = a.Object, ["allow"] = a.Allow }).ToArray());

        private JsonArray Principals() =>
            new(_config.Principals.Select(p => (JsonNode)new JsonObject { ["child"] = p.Child, ["parent"] = p.Parent }).ToArray());

        private sealed class PlayerSlot
        {
            public int Id;
            public string Name = "";
            public string[] Identifiers = Array.Empty<string>();
            public MachineContext? Client;
            public bool Joined;
            public double X;
            public double Y;
            /// <summary>
            /// A new player starts at 0, 0, 72 with heading 0 until its client reports a ped
            /// position. So two freshly joined players are at the same spot and come into scope at
            /// once.
            /// </summary>
            public double Z = 72;
            public double Heading;
            public JsonObject? Vehicle;
            public int PingMilliseconds;
            public readonly Dictionary<string, JsonNode?> Decors = new();
        }
    }
}
