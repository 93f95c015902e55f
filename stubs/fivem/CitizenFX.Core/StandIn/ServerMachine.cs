// Stand-in for FXServer's player, connection and HTTP handling (server build only).
#if SERVER
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CitizenFX.Core.StandIn
{
    internal sealed class ServerPlayerData
    {
        public int Id;
        public string Name;
        public string[] Identifiers;
        public string EndPoint;
        public int Ping;
        public bool Joined;
        public int PedHandle;
        public Vector3 Position;
        public float Heading;
    }

    internal sealed partial class Machine
    {
        private int _nextServerHandle = 1;

        public Dictionary<int, ServerPlayerData> ServerPlayers { get; } = new Dictionary<int, ServerPlayerData>();

        public HashSet<string> PlayerPrincipals(int serverId)
        {
            return ServerPlayers.TryGetValue(serverId, out var data)
                ? Aces.Expand(serverId, data.Identifiers)
                : new HashSet<string> { "builtin.everyone" };
        }

        public IEnumerable<ServerPlayerData> JoinedPlayers => ServerPlayers.Values.Where(p => p.Joined).OrderBy(p => p.Id);

        partial void ReceiveServer(JObject message)
        {
            var id = (int?)message["id"] ?? 0;
            ServerPlayers.TryGetValue(id, out var player);
            switch ((string)message["op"])
            {
                case "connecting":
                    Connecting(id, (string)message["name"], message["identifiers"].Values<string>().ToArray(), (string)message["endpoint"]);
                    break;
                case "joined":
                    if (player != null)
                    {
                        player.Joined = true;
                        Dispatch("playerJoining", Marshal.Serialize(new object[] { id.ToString() }), id);
                    }

                    break;
                case "dropped":
                    if (player != null)
                    {
                        Dispatch("playerDropped", Marshal.Serialize(new object[] { (string)message["reason"] }), id);
                        ServerPlayers.Remove(id);
                    }

                    break;
                case "ped":
                    if (player != null)
                    {
                        player.Position = new Vector3((float)message["x"], (float)message["y"], (float)message["z"]);
                        player.Heading = (float)message["heading"];
                    }

                    break;
                case "ping":
                    if (player != null)
                    {
                        player.Ping = (int)message["ms"];
                    }

                    break;
                case "http":
                    HttpRequest(message);
                    break;
            }
        }

        /// <summary>playerConnecting with (name, setKickReason, deferrals); the answer goes to the host when decided.</summary>
        private void Connecting(int id, string name, string[] identifiers, string endPoint)
        {
            ServerPlayers[id] = new ServerPlayerData
            {
                Id = id,
                Name = name,
                Identifiers = identifiers,
                EndPoint = endPoint,
                PedHandle = _nextServerHandle++,
                Position = new Vector3(0f, 0f, 72f)
            };

            string kickReason = null;
            var deferred = false;
            var decided = false;

            void Decide(string reason)
            {
                if (decided)
                {
                    return;
                }

                decided = true;
                if (reason != null)
                {
                    ServerPlayers.Remove(id);
                }

                Send(new JObject { ["op"] = "connectResult", ["id"] = id, ["accepted"] = reason == null, ["reason"] = reason });
            }

            var setKickReason = new CallbackDelegate(args =>
            {
                kickReason = args.Length > 0 ? args[0]?.ToString() : null;
                return null;
            });
            var deferrals = new ScriptObject()
                .Function("defer", args =>
                {
                    deferred = true;
                    return null;
                })
                .Function("update", args =>
                {
                    Print($"deferral {id} {(args.Length > 0 ? args[0] : "")}");
                    return null;
                })
                .Function("presentCard", args => null)
                .Function("done", args =>
                {
                    var reason = args.Length > 0 ? args[0]?.ToString() : null;
                    Decide(string.IsNullOrEmpty(reason) ? null : reason);
                    return null;
                });

            var cancelled = RunIn(null, () => Dispatch("playerConnecting", Marshal.Serialize(new object[] { name, setKickReason, deferrals }), id));
            if (cancelled)
            {
                Decide(kickReason ?? "Connection was rejected by a resource.");
            }
            else if (!deferred)
            {
                Decide(null);
            }
        }

        /// <summary>Routes an HTTP request to the resource's SetHttpHandler handler with FiveM's request/response shape.</summary>
        private void HttpRequest(JObject message)
        {
            var requestId = (int)message["rid"];
            var resource = FindResource((string)message["resource"]);
            var status = 0;
            var finished = false;
            var body = "";
            JObject headers = new JObject();

            void Finish(int code)
            {
                if (finished)
                {
                    return;
                }

                finished = true;
                Send(new JObject { ["op"] = "httpResponse", ["rid"] = requestId, ["status"] = code, ["headers"] = headers, ["body"] = body });
            }

            if (resource?.HttpHandler == null)
            {
                body = "Not Found";
                Finish(404);
                return;
            }

            IDictionary<string, object> requestHeaders = new ExpandoObject();
            foreach (var header in (JObject)message["headers"])
            {
                requestHeaders[header.Key] = (string)header.Value;
            }

            var data = (string)message["body"] ?? "";
            var request = new ScriptObject()
                .Value("path", (string)message["path"])
                .Value("method", (string)message["method"])
                .Value("address", (string)message["address"])
                .Value("headers", requestHeaders)
                .Function("setDataHandler", args =>
                {
                    if (args.Length > 0 && args[0] is Delegate handler)
                    {
                        Enqueue(resource, () => Marshal.InvokeWithJson(handler, Marshal.Serialize(new object[] { data })));
                    }

                    return null;
                })
                .Function("setCancelHandler", args => null);
            var response = new ScriptObject()
                .Function("writeHead", args =>
                {
                    status = args.Length > 0 ? Convert.ToInt32(args[0]) : 200;
                    if (args.Length > 1 && args[1] != null)
                    {
                        headers = JObject.Parse(Marshal.SerializeValue(args[1]));
                    }

                    return null;
                })
                .Function("write", args =>
                {
                    body += args.Length > 0 ? args[0]?.ToString() : "";
                    return null;
                })
                .Function("send", args =>
                {
                    body += args.Length > 0 ? args[0]?.ToString() : "";
                    if (status == 0 && args.Length > 1 && args[1] != null)
                    {
                        status = Convert.ToInt32(args[1]);
                    }

                    Finish(status == 0 ? 200 : status);
                    return null;
                });

            try
            {
                RunIn(resource, () => resource.HttpHandler.DynamicInvoke(request, response));
            }
            catch (Exception e)
            {
                Error(resource, "HTTP handler", e);
                body = "Internal Server Error";
                Finish(500);
            }
        }
    }
}
#endif
