// Stand-in for FiveM's CitizenFX.Core.Native.API (client and server builds): only the natives this project calls, each doing its work on the in-memory world.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CitizenFX.Core.StandIn;

namespace CitizenFX.Core.Native
{
    public static class API
    {
        private static Machine M => Machine.Current;

        private static Resource Current => M.CurrentResource ?? throw new InvalidOperationException("not called from a resource");

        // ---- both sides ------------------------------------------------------------------------------------------

        public static string GetCurrentResourceName() => M.CurrentResource?.Name ?? "";

        /// <summary>A convar from server.cfg; a client sees only the replicated ones (setr).</summary>
        public static string GetConvar(string varName, string defaultValue) =>
            M.Convars.TryGetValue(varName, out var value) ? value : defaultValue;

        /// <summary>GTA's joaat hash of the lower-cased name.</summary>
        public static uint GetHashKey(string model) => Joaat.Hash(model);

        public static string GetResourceKvpString(string key) => Current.Kvp.TryGetValue(key, out var value) ? value : null;

        public static void SetResourceKvp(string key, string value) => Current.Kvp[key] = value;

        public static void DeleteResourceKvp(string key) => Current.Kvp.Remove(key);

        public static bool WasEventCanceled() => M.WasEventCanceled();

        public static void CancelEvent() => M.CancelEvent();

        /// <summary>Reads a file of a resource on this machine (a client only those its manifest lists in files or client scripts).</summary>
        public static string LoadResourceFile(string resourceName, string fileName)
        {
            var resource = M.FindResource(resourceName);
            if (resource == null || string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            var relative = fileName.Replace('\\', '/').TrimStart('/');
            if (!M.IsServer && !resource.FilePatterns.Any(p => GlobMatches(p, relative)))
            {
                return null;
            }

            var path = Path.GetFullPath(Path.Combine(resource.Folder, relative));
            return path.StartsWith(Path.GetFullPath(resource.Folder)) && File.Exists(path) ? File.ReadAllText(path) : null;
        }

        private static bool GlobMatches(string pattern, string path)
        {
            var regex = "^" + Regex.Escape(pattern.Replace('\\', '/').TrimStart('/'))
                .Replace(@"\*\*/", "(.*/)?").Replace(@"\*\*", ".*").Replace(@"\*", "[^/]*").Replace(@"\?", "[^/]") + "$";
            return Regex.IsMatch(path, regex, RegexOptions.IgnoreCase);
        }

        /// <summary>The commands registered on this machine, each with a name member.</summary>
        public static dynamic GetRegisteredCommands()
        {
            return M.Commands.Values.Select(c =>
            {
                IDictionary<string, object> command = new ExpandoObject();
                command["name"] = c.Name;
                command["resource"] = c.Resource.Name;
                command["arity"] = -1;
                return (object)command;
            }).ToList();
        }

        /// <summary>Runs a command as if typed in this machine's console.</summary>
        public static void ExecuteCommand(string commandString) => M.ExecuteCommand(commandString, M.IsServer ? 0 : M.ServerId);

#if SERVER
        // ---- server ----------------------------------------------------------------------------------------------

        /// <summary>ACE check for a player ("0" is the console, allowed everything).</summary>
        public static bool IsPlayerAceAllowed(string playerSrc, string aceObject)
        {
            if (playerSrc == "0")
            {
                return true;
            }

            return int.TryParse(playerSrc, out var id) && M.ServerPlayers.ContainsKey(id) && M.Aces.IsAllowed(M.PlayerPrincipals(id), aceObject);
        }

        /// <summary>Serves http://127.0.0.1:30120/&lt;resource&gt;/... with this handler (request, response).</summary>
        public static void SetHttpHandler(Delegate handler) => Current.HttpHandler = handler;
#endif

#if CLIENT
        // ---- client: NUI -----------------------------------------------------------------------------------------

        /// <summary>Sends a message to the resource's UI page: printed "[id] nui resource json".</summary>
        public static bool SendNuiMessage(string jsonString)
        {
            M.Print($"nui {GetCurrentResourceName()} {jsonString}");
            return true;
        }

        /// <summary>Gives the resource's UI the keyboard/mouse focus: printed "[id] focus resource bool bool".</summary>
        public static void SetNuiFocus(bool hasFocus, bool hasCursor)
        {
            M.Print($"focus {GetCurrentResourceName()} {Machine.Bool(hasFocus)} {Machine.Bool(hasCursor)}");
        }

        /// <summary>Lets the resource's UI post to this callback name (event __cfx_nui:name).</summary>
        public static void RegisterNuiCallbackType(string callbackType) => Current.NuiCallbacks.Add(callbackType);

        public static void ShutdownLoadingScreenNui() => M.Print("loading screen closed");

        // ---- client: player and permissions ----------------------------------------------------------------------

        public static int PlayerPedId() => M.Local.PedHandle;

        public static bool NetworkIsPlayerActive(int player) => M.PlayerByIndex(player) != null;

        /// <summary>ACE check for this client's player (command.* allowed unless denied).</summary>
        public static bool IsAceAllowed(string aceObject) => M.Aces.IsAllowed(M.LocalPrincipals(), aceObject);

        /// <summary>Closes the game: the player leaves the server.</summary>
        public static void ForceSocialClubUpdate()
        {
            M.Print("quit");
            M.Send(new Newtonsoft.Json.Linq.JObject { ["op"] = "quit" });
        }

        // ---- client: controls, HUD, screen -----------------------------------------------------------------------

        public static bool IsControlJustPressed(int inputGroup, int control) => M.IsJustPressed(control);

        public static bool IsDisabledControlJustPressed(int inputGroup, int control) => M.IsJustPressed(control);

        public static bool IsPauseMenuActive() => M.PauseMenuActive;

        public static bool IsHudHidden() => M.HudHidden;

        /// <summary>Fades the screen out over the duration: printed "[id] fade out".</summary>
        public static void DoScreenFadeOut(int duration)
        {
            M.FadedOut = true;
            M.FadeDoneAt = M.GameTime + Math.Max(1, duration);
            M.Print("fade out");
        }

        /// <summary>Fades the screen in over the duration: printed "[id] fade in".</summary>
        public static void DoScreenFadeIn(int duration)
        {
            M.FadedOut = false;
            M.FadeDoneAt = M.GameTime + Math.Max(1, duration);
            M.Print("fade in");
        }

        public static bool IsScreenFadedOut() => M.FadedOut && M.FadeDoneAt == 0;

        public static bool IsScreenFadedIn() => !M.FadedOut && M.FadeDoneAt == 0;

        /// <summary>Sets a stat (e.g. the wallet balance shown on the HUD).</summary>
        public static bool StatSetFloat(uint statName, float value, bool save)
        {
            M.Stats[statName] = value;
            return true;
        }

        // ---- client: streets ---------------------------------------------------------------------------------------

        private static readonly string[] Streets =
        {
            "Vespucci Blvd", "San Andreas Ave", "Strawberry Ave", "Davis Ave", "Grove St", "Forum Dr", "Innocence Blvd",
            "Elgin Ave", "Hawick Ave", "Alta St", "Power St", "Vinewood Blvd", "Mirror Park Blvd", "Route 68",
            "Great Ocean Hwy", "Senora Fwy", "Paleto Blvd", "Algonquin Blvd", "Joshua Rd", "Panorama Dr"
        };

        /// <summary>The street and crossing at a position: fixed per 200-unit cell of the map (hashes of the names).</summary>
        public static void GetStreetNameAtCoord(float x, float y, float z, ref uint streetName, ref uint crossingRoad)
        {
            var cellX = (int)Math.Floor(x / 200f);
            var cellY = (int)Math.Floor(y / 200f);
            var street = (int)((uint)(cellX * 73856093 ^ cellY * 19349663) % Streets.Length);
            var crossing = (street + 1 + (int)((uint)(cellX * 31 + cellY * 17) % (Streets.Length - 1))) % Streets.Length;
            streetName = Joaat.Hash(Streets[street]);
            crossingRoad = Joaat.Hash(Streets[crossing]);
        }

        public static string GetStreetNameFromHashKey(uint hash) => Streets.FirstOrDefault(s => Joaat.Hash(s) == hash) ?? "";

        // ---- client: entities, peds ------------------------------------------------------------------------------

        private static EntityData Entity(int handle) =>
            M.Entities.TryGetValue(handle, out var data) ? data : null;

        /// <summary>Registers a decorator name and type (1 float, 2 bool, 3 int) on this machine.</summary>
        public static void DecorRegister(string propertyName, int type) => M.DecorTypes.Add(propertyName);

        public static int DecorGetInt(int entity, string propertyName) =>
            Entity(entity) != null && Entity(entity).Decors.TryGetValue(propertyName, out var value) && value is int i ? i : 0;

        public static bool DecorGetBool(int entity, string propertyName) =>
            Entity(entity) != null && Entity(entity).Decors.TryGetValue(propertyName, out var value) && value is bool b && b;

        public static bool DecorSetInt(int entity, string propertyName, int value) => SetDecor(entity, propertyName, value);

        public static bool DecorSetBool(int entity, string propertyName, bool value) => SetDecor(entity, propertyName, value);

        /// <summary>Decorators live on the entity; those of the local player's ped are shared with the other clients.</summary>
        private static bool SetDecor(int entity, string propertyName, object value)
        {
            var data = Entity(entity);
            if (data == null || !M.DecorTypes.Contains(propertyName))
            {
                return false;
            }

            data.Decors[propertyName] = value;
            if (entity == M.Local.PedHandle)
            {
                M.Send(new Newtonsoft.Json.Linq.JObject { ["op"] = "decor", ["name"] = propertyName, ["value"] = Newtonsoft.Json.Linq.JToken.FromObject(value) });
            }

            return true;
        }

        /// <summary>Conceals another player from this one: printed "[id] conceal serverId bool" when it changes.</summary>
        public static void NetworkConcealPlayer(int player, bool toggle, bool allowDamagingWhileConcealed)
        {
            var data = M.PlayerByIndex(player);
            if (data == null || data.Concealed == toggle)
            {
                return;
            }

            data.Concealed = toggle;
            M.Print($"conceal {data.ServerId} {Machine.Bool(toggle)}");
        }

        public static bool NetworkIsPlayerConcealed(int player) => M.PlayerByIndex(player)?.Concealed ?? false;

        /// <summary>Ragdolls the ped for the longer of the two times.</summary>
        public static bool SetPedToRagdoll(int ped, int time1, int time2, int ragdollType, bool p4, bool p5, bool p6)
        {
            var data = Entity(ped);
            if (data == null || data.Kind != "ped")
            {
                return false;
            }

            data.RagdollUntil = M.GameTime + Math.Max(time1, time2);
            return true;
        }

        private static readonly int[] PedBones = { 0, 31086, 24818, 57005, 18905, 28422, 60309, 51826, 58271, 11816 };

        /// <summary>The index of a bone id in the ped's skeleton (-1 when the ped has no such bone).</summary>
        public static int GetPedBoneIndex(int ped, int boneId) =>
            Entity(ped)?.Kind == "ped" ? Array.IndexOf(PedBones, boneId) : -1;

        /// <summary>Attaches an entity to another: it follows that entity's position from then on.</summary>
        public static void AttachEntityToEntity(int entity1, int entity2, int boneIndex, float xPos, float yPos, float zPos,
            float xRot, float yRot, float zRot, bool p9, bool useSoftPinning, bool collision, bool isPed, int vertexIndex, bool fixedRot)
        {
            var data = Entity(entity1);
            if (data != null && Entity(entity2) != null && entity1 != entity2)
            {
                data.AttachedTo = entity2;
            }
        }

        // ---- client: headshots ---------------------------------------------------------------------------------------

        /// <summary>Starts a headshot of the ped; it is ready from the next frame.</summary>
        public static int RegisterPedheadshot(int ped)
        {
            if (Entity(ped)?.Kind != "ped")
            {
                return 0;
            }

            var handle = M.NextHeadshot++;
            M.Headshots[handle] = M.FrameNumber;
            return handle;
        }

        public static bool IsPedheadshotValid(int handle) => M.Headshots.ContainsKey(handle);

        public static bool IsPedheadshotReady(int handle) => M.Headshots.TryGetValue(handle, out var frame) && M.FrameNumber > frame;

        public static string GetPedheadshotTxdString(int handle) => IsPedheadshotReady(handle) ? $"pedmugshot_{handle:00}" : "";

        public static void UnregisterPedheadshot(int handle) => M.Headshots.Remove(handle);

        // ---- client: interiors and IPLs --------------------------------------------------------------------------

        /// <summary>Loads an interior map (IPL): printed "[id] ipl load name".</summary>
        public static void RequestIpl(string iplName)
        {
            if (M.Ipls.Add(iplName))
            {
                M.Print($"ipl load {iplName}");
            }
        }

        public static void RemoveIpl(string iplName)
        {
            if (M.Ipls.Remove(iplName))
            {
                M.Print($"ipl remove {iplName}");
            }
        }

        /// <summary>True while an interior (a requested IPL) is loaded for this player.</summary>
        public static bool IsInteriorScene() => M.Ipls.Count > 0;

        /// <summary>The interior id at a position: fixed per 10-unit cell, never 0.</summary>
        public static int GetInteriorAtCoords(float x, float y, float z)
        {
            var cell = $"{Math.Floor(x / 10f)}:{Math.Floor(y / 10f)}:{Math.Floor(z / 10f)}";
            return (int)(Joaat.Hash(cell) & 0x7FFFFFFF) | 1;
        }

        public static void RefreshInterior(int interiorId) => M.DisabledInteriors.Remove(interiorId);

        public static void DisableInterior(int interiorId, bool toggle)
        {
            if (toggle)
            {
                M.DisabledInteriors.Add(interiorId);
            }
            else
            {
                M.DisabledInteriors.Remove(interiorId);
            }
        }

        // ---- client: player switch ---------------------------------------------------------------------------------

        /// <summary>Moves the camera up into the clouds (the start of a cloud spawn): printed "[id] switch out".</summary>
        public static void SwitchOutPlayer(int ped, int flags, int switchType) => M.Print("switch out");

        /// <summary>Brings the camera back down to the ped: printed "[id] switch in".</summary>
        public static void SwitchInPlayer(int ped) => M.Print("switch in");
#endif
    }
}
