// Stand-in for the FiveM client's game world (client build only): peds, vehicles, blips, markers, HUD, NUI, input.
#if CLIENT
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CitizenFX.Core.StandIn
{
    internal sealed class EntityData
    {
        public int Handle;
        public string Kind; // ped, vehicle, prop
        public Vector3 Position;
        public float Heading;
        public uint ModelHash;
        public string ModelName;
        public bool IsInvincible;
        public bool IsCollisionEnabled = true;
        public bool HasGravity = true;
        public int RagdollUntil;
        public int AttachedTo;
        public int VehicleHandle; // a ped's current vehicle
        public string Plate; // a vehicle's plate
        public VehicleClass Class;
        public VehicleColor Colour;
        public readonly Dictionary<string, object> Decors = new Dictionary<string, object>();
    }

    internal sealed class ClientPlayerData
    {
        public int ServerId;
        public int Index; // the client-side player handle
        public string Name;
        public int PedHandle;
        public bool Concealed;
    }

    internal sealed class BlipData
    {
        public int Handle;
        public Vector3 Position;
        public int Sprite = 1;
        public int Color;
        public float Scale = 1f;
        public bool IsShortRange;
        public string Name = "";
        public bool Changed = true;
        public bool Shown;
    }

    internal sealed partial class Machine
    {
        private int _nextHandle = 256;
        private int _nextPlayerIndex;
        private HashSet<int> _pendingControls = new HashSet<int>();
        private HashSet<int> _justPressed = new HashSet<int>();
        private string _helpThisFrame;
        private string _helpShown;
        private readonly List<string> _markersThisFrame = new List<string>();
        private List<string> _markersShown = new List<string>();
        private string[] _identifiers = new string[0];

        public Dictionary<int, EntityData> Entities { get; } = new Dictionary<int, EntityData>();
        public Dictionary<int, ClientPlayerData> ClientPlayers { get; } = new Dictionary<int, ClientPlayerData>();
        public Dictionary<int, BlipData> Blips { get; } = new Dictionary<int, BlipData>();
        public HashSet<string> DecorTypes { get; } = new HashSet<string>();
        public HashSet<string> Ipls { get; } = new HashSet<string>();
        public HashSet<int> DisabledInteriors { get; } = new HashSet<int>();
        public Dictionary<int, int> Headshots { get; } = new Dictionary<int, int>(); // handle -> frame registered
        public Dictionary<uint, float> Stats { get; } = new Dictionary<uint, float>();
        public int NextHeadshot = 1;
        public ClientPlayerData Local => ClientPlayers[ServerId];
        public EntityData LocalPed => Entities[Local.PedHandle];
        public bool HudHidden;
        public bool PauseMenuActive;
        public bool FadedOut;
        public int FadeDoneAt;

        public int NewHandle() => _nextHandle++;

        public HashSet<string> LocalPrincipals() => Aces.Expand(ServerId, _identifiers);

        partial void InitClient(JObject config)
        {
            _identifiers = config["identifiers"].Values<string>().ToArray();
            AddOrUpdatePlayer((JObject)config["self"]);
            foreach (JObject other in (JArray)config["players"])
            {
                AddOrUpdatePlayer(other);
            }
        }

        /// <summary>Adds or moves a player's ped (from the host: another player's position, vehicle and decorators).</summary>
        private void AddOrUpdatePlayer(JObject info)
        {
            var serverId = (int)info["id"];
            if (!ClientPlayers.TryGetValue(serverId, out var player))
            {
                var ped = new EntityData { Handle = NewHandle(), Kind = "ped", ModelName = "mp_m_freemode_01" };
                ped.ModelHash = Joaat.Hash(ped.ModelName);
                Entities[ped.Handle] = ped;
                ClientPlayers[serverId] = player = new ClientPlayerData
                {
                    ServerId = serverId,
                    Index = _nextPlayerIndex++,
                    Name = (string)info["name"],
                    PedHandle = ped.Handle
                };
            }

            var data = Entities[player.PedHandle];
            data.Position = new Vector3((float)info["x"], (float)info["y"], (float)info["z"]);
            data.Heading = (float?)info["heading"] ?? 0f;
            data.VehicleHandle = info["vehicle"] is JObject vehicle ? VehicleFor(vehicle) : 0;
            foreach (var decor in (JObject)info["decors"] ?? new JObject())
            {
                data.Decors[decor.Key] = Marshal.ToDynamic(decor.Value);
            }
        }

        /// <summary>The vehicle entity with that plate (players on the same plate share it), created or updated.</summary>
        private int VehicleFor(JObject vehicle)
        {
            var plate = (string)vehicle["plate"];
            var data = Entities.Values.FirstOrDefault(e => e.Kind == "vehicle" && e.Plate == plate);
            if (data == null)
            {
                data = new EntityData { Handle = NewHandle(), Kind = "vehicle", Plate = plate };
                Entities[data.Handle] = data;
            }

            data.ModelName = (string)vehicle["model"];
            data.ModelHash = Joaat.Hash(data.ModelName);
            data.Class = (VehicleClass)(int)vehicle["class"];
            data.Colour = (VehicleColor)(int)vehicle["colour"];
            return data.Handle;
        }

        public JObject VehicleJson(int handle)
        {
            if (handle == 0 || !Entities.TryGetValue(handle, out var v))
            {
                return null;
            }

            return new JObject { ["plate"] = v.Plate, ["model"] = v.ModelName, ["class"] = (int)v.Class, ["colour"] = (int)v.Colour };
        }

        /// <summary>Tells the host where the local ped is (it shares positions with every machine).</summary>
        public void ReportLocalPed()
        {
            var ped = LocalPed;
            Send(new JObject
            {
                ["op"] = "ped",
                ["x"] = ped.Position.X,
                ["y"] = ped.Position.Y,
                ["z"] = ped.Position.Z,
                ["heading"] = ped.Heading,
                ["vehicle"] = VehicleJson(ped.VehicleHandle)
            });
        }

        /// <summary>A script moved the local ped: the player sees a teleport.</summary>
        public void Teleport(Vector3 position)
        {
            LocalPed.Position = position;
            Print($"teleport {Number(position.X)} {Number(position.Y)} {Number(position.Z)}");
            ReportLocalPed();
        }

        partial void ReceiveClient(JObject message)
        {
            switch ((string)message["op"])
            {
                case "player":
                    AddOrUpdatePlayer(message);
                    break;
                case "playerGone":
                    if (ClientPlayers.TryGetValue((int)message["id"], out var gone))
                    {
                        Entities.Remove(gone.PedHandle);
                        ClientPlayers.Remove(gone.ServerId);
                    }

                    break;
                case "decor":
                    if (ClientPlayers.TryGetValue((int)message["id"], out var owner))
                    {
                        Entities[owner.PedHandle].Decors[(string)message["name"]] = Marshal.ToDynamic(message["value"]);
                    }

                    break;
                case "pos":
                    LocalPed.Position = new Vector3((float)message["x"], (float)message["y"], (float)message["z"]);
                    if (message["heading"] != null && message["heading"].Type != JTokenType.Null)
                    {
                        LocalPed.Heading = (float)message["heading"];
                    }

                    ReportLocalPed();
                    break;
                case "setPos":
                    Teleport(new Vector3((float)message["x"], (float)message["y"], (float)message["z"]));
                    break;
                case "vehicle":
                    if (message["plate"] == null)
                    {
                        LocalPed.VehicleHandle = 0;
                    }
                    else if (TryParse((string)message["class"], out VehicleClass vehicleClass) && TryParse((string)message["colour"], out VehicleColor colour))
                    {
                        LocalPed.VehicleHandle = VehicleFor(new JObject
                        {
                            ["plate"] = message["plate"],
                            ["model"] = message["model"],
                            ["class"] = (int)vehicleClass,
                            ["colour"] = (int)colour
                        });
                    }
                    else
                    {
                        Print($"unknown vehicle class or colour: {message["class"]} {message["colour"]} (names of VehicleClass / VehicleColor, or numbers)");
                        break;
                    }

                    ReportLocalPed();
                    break;
                case "press":
                    foreach (var control in message["controls"].Values<int>())
                    {
                        _pendingControls.Add(control);
                    }

                    break;
                case "hud":
                    HudHidden = (bool)message["hidden"];
                    break;
                case "pausemenu":
                    PauseMenuActive = (bool)message["active"];
                    break;
                case "nui":
                    NuiCallback((string)message["resource"], (string)message["callback"], (string)message["body"]);
                    break;
            }
        }

        /// <summary>What the resource's UI page posts: event __cfx_nui:name with (body, cb); the reply is printed.</summary>
        private void NuiCallback(string resourceName, string callback, string body)
        {
            var resource = FindResource(resourceName);
            if (resource == null || !resource.NuiCallbacks.Contains(callback))
            {
                Print($"nui-reply {resourceName} {callback} 404 (no such callback)");
                return;
            }

            var replied = false;
            var reply = new CallbackDelegate(args =>
            {
                if (!replied)
                {
                    replied = true;
                    Print($"nui-reply {resourceName} {callback} {Marshal.Serialize(args)}");
                }

                return null;
            });
            RunIn(resource, () => Dispatch($"__cfx_nui:{callback}", Marshal.Serialize(new object[] { Marshal.Parse(body), reply }), 0, resource));
        }

        private static bool TryParse<T>(string text, out T value) where T : struct
        {
            if (int.TryParse(text, out var number))
            {
                value = (T)Enum.ToObject(typeof(T), number);
                return true;
            }

            return Enum.TryParse(text, true, out value) && Enum.IsDefined(typeof(T), value);
        }

        public bool IsJustPressed(int control) => _justPressed.Contains(control);

        partial void BeginClientFrame()
        {
            _justPressed = _pendingControls;
            _pendingControls = new HashSet<int>();
            _helpThisFrame = null;
            _markersThisFrame.Clear();
            if (FadeDoneAt != 0 && GameTime >= FadeDoneAt)
            {
                FadeDoneAt = 0;
            }
        }

        /// <summary>After the frame: print help text, markers and blips when they changed.</summary>
        partial void EndClientFrame()
        {
            if (_helpThisFrame != _helpShown)
            {
                Print(_helpThisFrame == null ? "help -" : "help " + OneLine(_helpThisFrame));
                _helpShown = _helpThisFrame;
            }

            var markers = _markersThisFrame.Distinct().OrderBy(m => m, StringComparer.Ordinal).ToList();
            if (!markers.SequenceEqual(_markersShown))
            {
                if (markers.Count == 0)
                {
                    Print("marker -");
                }

                foreach (var marker in markers)
                {
                    Print("marker " + marker);
                }

                _markersShown = markers;
            }

            foreach (var blip in Blips.Values.Where(b => b.Changed).ToList())
            {
                blip.Changed = false;
                blip.Shown = true;
                var color = Enum.IsDefined(typeof(BlipColor), blip.Color) ? ((BlipColor)blip.Color).ToString() : blip.Color.ToString();
                Print($"blip add {blip.Handle} {Number(blip.Position.X)} {Number(blip.Position.Y)} {Number(blip.Position.Z)} sprite={blip.Sprite} color={color} name={blip.Name}");
            }
        }

        public void ShowHelp(string text) => _helpThisFrame = text;

        public void DrawMarker(MarkerType type, Vector3 position)
        {
            if (position.DistanceTo(LocalPed.Position) <= 50f)
            {
                _markersThisFrame.Add($"{type} {Number(position.X)} {Number(position.Y)} {Number(position.Z)}");
            }
        }

        public static string OneLine(string text) => (text ?? "").Replace("\r", "").Replace("\n", "\\n");

        public ClientPlayerData PlayerByIndex(int index) => ClientPlayers.Values.FirstOrDefault(p => p.Index == index);
    }
}
#endif
