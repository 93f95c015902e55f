/*
 * Tracks who is connecting to and connected to the game server, mirrors that list into replicated
 * global state, and exposes console commands and a small HTTP API over it. A join first arrives as
 * a server-only NewConnection event that files a pending entry keyed by license. ProcessPlayer
 * then promotes it to a connected entry keyed by server handle, seeds the player's state bag and
 * adds the player to the global list. Drops, rekeys and name or department changes all edit the
 * same three dictionaries, so their order of updates matters. A once-a-minute tick publishes the
 * player count and expires stale pending entries.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Models;
using Solvario.Fivem.Common.Server;
using Solvario.Fivem.Common.Server.Models;
using Solvario.Fivem.Maintenance.Server.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Solvario.Fivem.Maintenance.Server
{
    public class Main : ServerCommonScript
    {
        /// <summary>
        /// Allowed client IPs for the HTTP handler, read once from the pipe-separated
        /// whitelisted_ips convar in the constructor, so later convar changes take no effect until
        /// restart.
        /// </summary>
        internal string[] _whitelistedIps;

        /// <summary>
        /// Defaults written into every processed player's state bag, all replicated, before Name
        /// and UserId are set from the connected entry.
        /// </summary>
        internal readonly IReadOnlyDictionary<string, object> INIT_PLAYER_STATE_BAG_KVPS = new Dictionary<string, object>()
        {
            { "Init", true },
            { "CharacterId", null },
            { "DepartmentId", null },
            { "PDCharacter", null },
            { "CharacterName", null },
            { "JobName", "Unemployed" },
            { "PDCharacterSet", true },

        };

        /// <summary>
        /// Source of the replicated Players global, keyed by numeric server id; every change here
        /// must be followed by UpdateGlobalPlayerList for clients to see it.
        /// </summary>
        internal readonly Dictionary<int, FivemPlayer> _fivemPlayers = new Dictionary<int, FivemPlayer>();
        /// <summary>
        /// Connected players keyed by server handle string; a license should appear under one
        /// handle only, which OnNewConnection and OnUpdatePlayer enforce by removing or rekeying
        /// older entries.
        /// </summary>
        internal readonly Dictionary<string, ConnectedPlayer> _players = new Dictionary<string, ConnectedPlayer>();
        /// <summary>
        /// Joins seen by OnNewConnection but not yet processed, keyed by license; entries leave
        /// through OnProcessPlayer, RemovePlayer or the five-minute expiry.
        /// </summary>
        internal readonly Dictionary<string, PendingPlayer> _pendingPlayers = new Dictionary<string, PendingPlayer>();

        public Main()
        {
            API.SetHttpHandler(new Action<dynamic, dynamic>(HandleHttpRequest));

            var whitelistedIps = API.GetConvar("whitelisted_ips", "");
            _whitelistedIps = whitelistedIps.Split('|');

            // Only seeds globals that are absent, so a script restart keeps values already present
            // in global state rather than overwriting them with empty ones.
            if (GlobalState.Get("Players") == null) { UpdateGlobalPlayerList(); }
            if (GlobalState.Get("PlayerCount") == null) { GlobalState.Set("PlayerCount", 0, true); }
        }

        [Command("playerlist")]
        internal void OnPlayerList([FromSource] Player source)
        {
            // A null source or handle "0" means the server console; any other handle is a real
            // player and is refused.
            var sourceHandle = source?.Handle;
            if (sourceHandle != null && sourceHandle != "0")
            {
                Debug.WriteLine($"MAINTENANCE: {GetPlayerNameInternal(sourceHandle)} ({sourceHandle}) attempted to use a console only command \"playerlist\".");
                return;
            }

            PlayerList();
        }

        [Command("kick")]
        internal void OnKick([FromSource] Player source, string[] args)
        {
            // PrepareModAction does the console check, argument parsing and target lookup,
            // returning null after it has already logged the reason.
            var request = PrepareModAction(source, "kick", args);
            if (request == null) { return; }

            var handle = request.Player.Handle;
            Debug.WriteLine($"MAINTENANCE: {GetPlayerNameInternal(handle)} ({handle}) was kicked via the console with reason:\n\n{request.Reason}.");
            request.Player.Drop(request.Reason);
        }

        [Command("ping")]
        internal void OnPing([FromSource] Player source, string[] args)
        {
            var request = PrepareModAction(source, "ping", args);
            if (request == null) { return; }

            var handle = request.Player.Handle;
            Debug.WriteLine($"MAINTENANCE: {GetPlayerNameInternal(handle)} ({handle}) has a ping of {request.Player.Ping}ms.");
        }

        #region Tasks

        [Tick]
        internal async Task PlayerCheckTick()
        {
            // Pending players are counted too, so the published count includes people still
            // loading in.
            GlobalState.Set("PlayerCount", _players.Count() + _pendingPlayers.Count(), true);

            if (_pendingPlayers.Count() > 0)
            {
                PendingPlayerChecks();
            }

            // Delaying inside the tick makes it run about once a minute, so a pending entry can
            // outlive the five-minute limit by up to roughly another minute.
            await Delay(60000);
        }

        #endregion

        #region Events

        [EventHandler("playerEnteredScope")]
        internal void OnPlayerEnteredScope(dynamic data) => ScopeChange(true, data);

        [EventHandler("playerLeftScope")]
        internal void OnPlayerLeftScope(dynamic data) => ScopeChange(false, data);

        /// <summary>
        /// Entry point of the join flow; it must run before PD:Server:Maintenance:ProcessPlayer for
        /// the same license or that player is dropped as not pending.
        /// </summary>
        [EventHandler("PD:Server:Maintenance:NewConnection")]
        internal void OnNewConnection([FromSource] Player source, string license, string name, int userId)
        {
            if (source != null && source.Handle != "0")
            {
                var sourceHandle = source.Handle;
                Debug.WriteLine($"MAINTENANCE: {GetPlayerNameInternal(sourceHandle)} ({sourceHandle}) attempted to trigger a server only event (PD:Server:Maintenance:NewConnection).");
                return;
            }

            // A connected entry with the same license means a stale session; it is fully removed,
            // including the patrol log end and global list removal in RemovePlayer, before the new
            // pending entry is filed.
            if (_players.Values.Any(i => i.License == license))
            {
                var matchedPlayer = _players.First(i => i.Value.License == license);
                var existingHandle = matchedPlayer.Key;
                Debug.WriteLine($"MAINTENANCE: {name} ({license}) is joining, but is already connected. Assuming player has crashed, removing existing player entry.");
                RemovePlayer(existingHandle, license);
            }

            if (_pendingPlayers.ContainsKey(license))
            {
                Debug.WriteLine($"MAINTENANCE: {name} ({license}) is joining, but is already pending. Overwriting existing pending entry.");
            }

            // Indexer assignment replaces any earlier pending entry for this license instead of
            // throwing on a duplicate key.
            _pendingPlayers[license] = new PendingPlayer
            {
                Name = name,
                UserId = userId,
                License = license,
            };
        }

        /// <summary>
        /// Second step of the join flow, raised by the joining player; it only succeeds when a
        /// pending entry exists for the player's license.
        /// </summary>
        [EventHandler("PD:Server:Maintenance:ProcessPlayer")]
        internal void OnProcessPlayer([FromSource] Player source)
        {
            var name = "";
            var handle = source.Handle;
            var license = source.GetLicenseId(false);
            var userId = 0;
            // Parses the handle up front; a non-numeric handle would throw here before any
            // dictionary is touched.
            var serverId = int.Parse(handle);

            if (_pendingPlayers.ContainsKey(license))
            {
                name = _pendingPlayers[license].Name;
                userId = _pendingPlayers[license].UserId;
            }
            else
            {
                Debug.WriteLine($"MAINTENANCE: {source.Name} ({handle}) connected, but their license was not pending. Disconnecting.");

                // Clears any connected entry for this license as well, so the next attempt starts
                // from a clean state after a fresh NewConnection.
                _pendingPlayers.Remove(license);
                if (_players.Any(i => i.Value.License == license)) { _players.Remove(_players.First(i => i.Value.License == license).Key); }
                source.Drop("Please close and re-open your game after you crash/disconnect, before reconnecting. Error Code: 8");

                return;
            }

            // Past the early return a pending entry always exists, so the conditionals below carry
            // over its session GUID and join time rather than generating new ones.
            if (!_players.ContainsKey(handle))
            {
                _players.Add(handle, new ConnectedPlayer
                {
                    Handle = handle,
                    Name = name.Trim(),
                    License = license,
                    UserId = userId,
                    IsStaff = API.IsPlayerAceAllowed(handle, "SeltaRia.Staff"),
                    SessionGuid = _pendingPlayers.ContainsKey(license) ? _pendingPlayers[license].SessionGuid : System.Guid.NewGuid(),
                    JoinedAt = _pendingPlayers.ContainsKey(license) ? _pendingPlayers[license].JoinedAt : DateTime.UtcNow,
                });
            }
            else
            {
                // Reuses the existing entry but refreshes user id, session, join time and staff
                // ace so it matches the pending record.
                Debug.WriteLine($"MAINTENANCE: {source.Name} ({handle}) is somehow already in the players list, not readding, just updating.");
                _players[handle].UserId = userId;
                _players[handle].SessionGuid = _pendingPlayers.ContainsKey(license) ? _pendingPlayers[license].SessionGuid : System.Guid.NewGuid();
                _players[handle].JoinedAt = _pendingPlayers.ContainsKey(license) ? _pendingPlayers[license].JoinedAt : DateTime.UtcNow;
                _players[handle].IsStaff = API.IsPlayerAceAllowed(handle, "SeltaRia.Staff");
            }

            var state = source.State;
            var model = _players[handle];

            // Defaults go first, then Name and UserId, so the real values are not overwritten by
            // the defaults.
            foreach (var item in INIT_PLAYER_STATE_BAG_KVPS)
            {
                state.Set(item.Key, item.Value, true);
            }

            state.Set("Name", model.Name, true);
            state.Set("UserId", model.UserId, true);

            source.TriggerEvent("PD:Client:SetPlayerName", model.Name);
            // The third argument is passed only here, on the initial load; OnUpdatePlayer raises
            // the same event without it.
            TriggerEvent("PD:Server:SetPlayerName", model.Name, handle, true);
            TriggerEvent("PD:Server:PlayerLoaded", serverId, model.IsStaff);

            UpdatePlayerInGlobalList(new FivemPlayer(serverId, model.Name, model.UserId, model.License, model.IsStaff));

            // The pending entry is removed only after its GUID and join time were copied above;
            // removing it earlier would make those fall back to new values.
            if (_pendingPlayers.ContainsKey(license)) { _pendingPlayers.Remove(license); }

            TriggerEvent("PD:Server:Framework:StartPatrolLog", model.UserId);

            Debug.WriteLine($"MAINTENANCE: {name} ({handle}) processed, marked as connected, and removed from pending list.");
        }

        /// <summary>
        /// Raised by the player when their character name or department changes; all four strings
        /// are trimmed and null becomes empty before comparison.
        /// </summary>
        [EventHandler("PD:Server:Maintenance:UpdatePlayer")]
        internal void OnUpdatePlayer([FromSource] Player source, int characterId, string newName, string newDept, string oldName, string oldDept)
        {
            if (source == null) { return; }

            var handle = source.Handle;
            var fixedNewName = (newName ?? "").Trim();
            var fixedOldName = (oldName ?? "").Trim();
            var fixedNewDept = (newDept ?? "").Trim();
            var fixedOldDept = (oldDept ?? "").Trim();

            Debug.WriteLine($"MAINTENANCE: {GetPlayerNameInternal(handle)} ({handle} / {source.Name}) changed department and name from {fixedOldDept} and {fixedOldName} to {fixedNewDept} and {fixedNewName}.");

            if (_players.ContainsKey(handle))
            {
                _players[handle].Name = fixedNewName;
                _players[handle].Department = fixedNewDept;
            }
            else
            {
                // The handle is unknown, so the player is looked up by license to carry over an
                // entry stored under an older handle.
                var license = source.GetLicenseId(false);
                var oldPlayerForSameLicense = _players.FirstOrDefault(i => i.Value.License == license).Value;
                if (oldPlayerForSameLicense != null)
                {
                    Debug.WriteLine($"MAINTENANCE: {GetPlayerNameInternal(handle)} ({handle}) changed department and name; their handle ({handle}) was not in the players list, but their license was (under {oldPlayerForSameLicense.Handle}). Updating player list entry.");
                    // The new entry is added before the old one is removed, and it reads UserId
                    // from the old entry while it still exists.
                    _players.Add(handle, new ConnectedPlayer
                    {
                        Handle = handle,
                        Name = fixedNewName,
                        Department = fixedNewDept,
                        License = license,
                        UserId = _players[oldPlayerForSameLicense.Handle].UserId,
                        IsStaff = oldPlayerForSameLicense.IsStaff,
                        SessionGuid = oldPlayerForSameLicense.SessionGuid,
                        JoinedAt = oldPlayerForSameLicense.JoinedAt,
                    });
                    _players.Remove(oldPlayerForSameLicense.Handle);
                }
                else
                {
                    Debug.WriteLine($"MAINTENANCE: {GetPlayerNameInternal(handle)} ({handle}) changed department and name, but they are not in the players list. Adding new entry.");
                    // A fresh entry has no user id, staff flag, session or join time, so those
                    // keep their model defaults.
                    _players.Add(handle, new ConnectedPlayer
                    {
                        Handle = handle,
                        Name = fixedNewName,
                        Department = fixedNewDept,
                        License = license,
                    });
                }
            }

            var model = _players[handle];

            // A patrol log event is only raised when the trimmed name or department actually
            // changed; e.g. old "Smith " and new "Smith" with the same department raise nothing.
            if (!fixedOldName.Equals(fixedNewName) || !fixedOldDept.Equals(fixedNewDept))
            {
                TriggerEvent("PD:Server:Framework:AddPatrolLogEvent", model.UserId, characterId);
            }

            source.State.Set("Name", model.Name, true);

            source.TriggerEvent("PD:Client:SetPlayerName", model.Name);
            TriggerEvent("PD:Server:SetPlayerName", model.Name, handle);

            var serverId = int.Parse(handle);
            UpdatePlayerInGlobalList(new FivemPlayer(serverId, model.Name, model.UserId, model.License, model.IsStaff));
        }

        [EventHandler("PD:Server:Maintenance:RemovePlayerFromQueue")]
        internal void OnRemovePlayer([FromSource] Player source, string handle)
        {
            if (source != null && source.Handle != "0")
            {
                var sourceHandle = source.Handle;
                Debug.WriteLine($"MAINTENANCE: {GetPlayerNameInternal(sourceHandle)} ({sourceHandle}) attempted to trigger a server only event (PD:Server:Maintenance:RemovePlayerFromQueue).");
                return;
            }

            RemovePlayer(handle);
        }

        /// <summary>
        /// Async void so the delay below does not block the event; the license is captured before
        /// waiting.
        /// </summary>
        [EventHandler("playerDropped")]
        internal async void OnPlayerDropped([FromSource] Player source, string reason)
        {
            var handle = source.Handle;
            Debug.WriteLine($"MAINTENANCE: Raw: {GetPlayerNameInternal(handle)} ({handle}) disconnected with reason: \"{reason}\"");

            // Prefers the stored license, falling back to reading it from the dropped player.
            var license = _players.ContainsKey(handle) ? _players[handle].License : ServerCommonScript.GetLicenseId(source, false);

            // During the three-second wait a reconnect with the same license may file a new
            // pending entry, which RemovePlayer then weighs against the connected one.
            await Delay(3000);
            RemovePlayer(handle, license);
        }

        #endregion

        #region Internal

        #region Global Player List

        /// <summary>
        /// Serialises the whole dictionary each time, so every add or remove republishes the full
        /// list, replicated to clients.
        /// </summary>
        internal void UpdateGlobalPlayerList()
        {
            GlobalState.Set("Players", Json.Stringify(_fivemPlayers), true);
        }

        internal void UpdatePlayerInGlobalList(FivemPlayer fivemPlayer)
        {
            _fivemPlayers[fivemPlayer.Handle] = fivemPlayer;
            UpdateGlobalPlayerList();
        }

        /// <summary>
        /// Takes the string handle and parses it; the global is republished only when something was
        /// actually removed.
        /// </summary>
        internal void RemovePlayerFromGlobalList(string serverId)
        {
            var id = int.Parse(serverId);
            if (_fivemPlayers.ContainsKey(id))
            {
                _fivemPlayers.Remove(id);
                UpdateGlobalPlayerList();
            }
        }

        #endregion

        #region Scopes

        /// <summary>
        /// Relays a scope change to the player named by scope.OG, passing scope.Mover's id, as
        /// either the Entered or Left client event.
        /// </summary>
        internal void ScopeChange(bool enter, dynamic data)
        {
            var scope = new Scope(data);
            var player = Players[int.Parse(scope.OG)];

            if (player != null) { player.TriggerEvent($"PD:Client:Player{(enter ? "Entered" : "Left")}Scope", int.Parse(scope.Mover)); }
        }

        #endregion

        #region Misc.

        /// <summary>
        /// Name lookup order: the global list, then the live player list by handle, else "Unknown
        /// Player"; a non-numeric id throws on the parse.
        /// </summary>
        internal string GetPlayerNameInternal(string serverId)
        {
            var id = int.Parse(serverId);
            return _fivemPlayers.ContainsKey(id) ? _fivemPlayers[id].Name : !Players.Any(i => i.Handle == serverId) ? "Unknown Player" : Players[id].Name;
        }

        internal void PendingPlayerChecks()
        {
            // Iterates over a copy so entries can be removed from the dictionary inside the loop.
            foreach (var record in _pendingPlayers.ToList())
            {
                var license = record.Key;
                var pending = record.Value;

                // Strictly more than five minutes; e.g. an entry whose join time is 5.5 minutes
                // old is removed, one at exactly 5 is kept.
                if (DateTime.UtcNow.Subtract(pending.JoinedAt).TotalMinutes > 5)
                {
                    Debug.WriteLine($"MAINTENANCE: {pending.Name} ({pending.License}) has been pending for more than 5 minutes. Removing from pending list ({pending.SessionGuid}).");
                    _pendingPlayers.Remove(license);
                }
            }
        }

        /// <summary>
        /// Resolves a disconnect against both dictionaries; without a license only the connected
        /// entry can be matched. In every branch the name is unset and the handle leaves the global
        /// list.
        /// </summary>
        internal void RemovePlayer(string handle, string license = null)
        {
            if (license != null && _pendingPlayers.ContainsKey(license))
            {
                var pending = _pendingPlayers[license];
                if (_players.ContainsKey(handle))
                {
                    var connected = _players[handle];
                    // Different session GUIDs mean the pending and connected entries come from
                    // different join attempts, so join times decide which one is newer.
                    if (connected.SessionGuid != pending.SessionGuid)
                    {
                        // Example: connected at 10:00 and pending at 10:05 means the pending one
                        // is the newer attempt, so only the connected entry goes.
                        if (connected.JoinedAt < pending.JoinedAt)
                        {
                            Debug.WriteLine($"MAINTENANCE: {pending.Name} ({pending.License}) disconnected, was marked as a player, is marked as pending, and has a GUID mismatch. They were most recently marked as pending, assuming crash and rejoin. Removing from players list but not pending list.");
                            _players.Remove(handle);
                        }
                        else
                        {
                            Debug.WriteLine($"MAINTENANCE: {pending.Name} ({pending.License}) disconnected, was marked as a player, is marked as pending, and has a GUID mismatch. They most recently marked as a player, assuming outdated pending log. Removing from pending list but not players list.");
                            _pendingPlayers.Remove(license);
                        }
                    }
                    else
                    {
                        Debug.WriteLine($"MAINTENANCE: {pending.Name} ({pending.License}) disconnected, was marked as a player, and is marked as pending. Assuming outdated pending log. Removing from pending list but not players list.");
                        _pendingPlayers.Remove(license);
                    }
                }
                else
                {
                    // Nothing is removed here; the pending entry is left for the rejoin or for the
                    // five-minute expiry in PendingPlayerChecks.
                    Debug.WriteLine($"MAINTENANCE: {pending.Name} ({pending.License}) disconnected, but is not marked as a player, and is marked as pending. Assuming crash while loading in, not removing from pending list.");
                }
            }
            else if (_players.ContainsKey(handle))
            {
                var player = _players[handle];
                // The patrol log is ended only on this path; the branches above that drop a
                // connected entry do not raise EndPatrolLog.
                TriggerEvent("PD:Server:Framework:EndPatrolLog", player.UserId);
                Debug.WriteLine($"MAINTENANCE: {player.Name} ({player.License}) disconnected, removing from players list.");
                _players.Remove(handle);
            }

            TriggerEvent("PD:Server:UnsetPlayerName", handle);
            RemovePlayerFromGlobalList(handle);
        }

        /// <summary>
        /// Shared by console moderation commands: returns null after logging when the caller is a
        /// player, no id is given, the id is not a connected handle, or the player is gone.
        /// </summary>
        internal ModRequest PrepareModAction(Player source, string command, string[] args)
        {
            var sourceHandle = source?.Handle;
            if (sourceHandle != null && sourceHandle != "0")
            {
                Debug.WriteLine($"MAINTENANCE: {GetPlayerNameInternal(sourceHandle)} ({sourceHandle}) attempted to trigger a console only command \"{command}\".");
                return null;
            }

            if (args.Count() == 0) { Debug.WriteLine($"MAINTENANCE: Not enough arguments, enter a Server ID (use playerlist for IDs)."); return null; }
            // The id must be a key in the connected list, so pending players or unlisted handles
            // cannot be targeted.
            if (!_players.ContainsKey(args[0])) { Debug.WriteLine($"MAINTENANCE: {args[0]} is not a valid Server ID (use playerlist for IDs)."); return null; }

            var player = Players[int.Parse(args[0])];
            if (player == null) { Debug.WriteLine($"MAINTENANCE: {args[0]} is a valid Server ID, but the associated player could not be found. They might have disconnected."); return null; }

            var reason = "No reason provided.";

            // Everything after the id becomes the reason; e.g. args "12 spamming chat" gives the
            // reason "spamming chat", and "12" alone keeps the default.
            args = args.Skip(1).ToArray();

            if (args.Count() != 0) { reason = string.Join(" ", args); }

            return new ModRequest(player, reason);
        }

        internal void PlayerList()
        {
            if (_players.Count() == 0 && _pendingPlayers.Count() == 0)
            {
                Debug.WriteLine($"MAINTENANCE: There are currently no players.");
                return;
            }

            // Counts connected players per department for the summary line, e.g. "3 Police, 1
            // Fire".
            var players = _players.GroupBy(i => i.Value.Department).Select(g => new { Department = g.Key, Count = g.Count() }).Where(d => d.Count > 0).ToList();

            Debug.WriteLine($"MAINTENANCE: There are currently {_players.Count()} active players, and {_pendingPlayers.Count()} pending players.\n{string.Join(", ", players.Select(d => $"{d.Count} {d.Department}"))}.");

            var playerDebug = "\n";
            var pendingDebug = "\n";

            if (_players.Count() > 0)
            {

                // Sorted by department so the listing groups players of the same department
                // together.
                foreach (var record in _players.OrderBy(i => i.Value.Department))
                {

                    var handle = record.Key;
                    // The live player is looked up for the platform name and ping, shown next to
                    // the tracked name.
                    var player = Players[int.Parse(handle)];
                    var model = record.Value;

                    playerDebug += $"[{model.Department}] {handle}: {model.Name} ({player.Name}) - Ping {player.Ping}ms - Connected for {Math.Round(DateTime.UtcNow.Subtract(model.JoinedAt).TotalMinutes)} minutes\n";
                }

                Debug.WriteLine($"\nActive Players: {playerDebug}");
            }

            if (_pendingPlayers.Count() > 0)
            {

                foreach (var record in _pendingPlayers)
                {

                    var license = record.Key;
                    var model = record.Value;

                    pendingDebug += $"{license}: {model.Name} - Pending for {Math.Round(DateTime.UtcNow.Subtract(model.JoinedAt).TotalMinutes)} minutes\n";
                }

                Debug.WriteLine($"\nPending Players: {pendingDebug}");
            }
        }

        /// <summary>
        /// Every request from an IP not in the whitelist gets 401; allowed requests are routed by
        /// method and path, and anything unmatched falls through to 404.
        /// </summary>
        internal void HandleHttpRequest(dynamic request, dynamic response)
        {
            var path = (string)request.path;
            var method = (string)request.method;
            // Port is stripped from the remote address before comparing it with the whitelist.
            string ip = GetApiClientIPAddress(request);

            if (!_whitelistedIps.Contains(ip))
            {
                Debug.WriteLine($"MAINTENANCE: Denied a HTTP request from {ip}.");
                response.writeHead(401);
                response.send("401");
                return;
            }

            switch (method)
            {

                case "GET":
                {

                    switch (path)
                    {

                        // Returns connected players only, reduced to handle, name, department,
                        // join time and staff flag; pending players and licenses are left out.
                        case "/players":
                        {
                            var activePlayers = new List<PlayerInfo>();

                            foreach (var connectedPlayer in _players.Values)
                            {
                                activePlayers.Add(new PlayerInfo
                                {
                                    Handle = connectedPlayer.Handle,
                                    Name = connectedPlayer.Name,
                                    Department = connectedPlayer.Department,
                                    JoinedAt = connectedPlayer.JoinedAt,
                                    IsStaff = connectedPlayer.IsStaff,
                                });
                            }

                            response.send(Json.Stringify(activePlayers), 200);
                            return;
                        }

                    }

                    break;

                }

                case "POST":
                {

                    switch (path)
                    {

                        case "/kickplayer":
                        {
                            // The body arrives later through this callback, so the response is
                            // written inside it.
                            request.setDataHandler(new Action<string>(body =>
                            {
                                var kickPlayer = Json.Parse<KickPlayer>(body);

                                // At least one of the two ids is required; the other may be empty.
                                if (String.IsNullOrEmpty(kickPlayer.DiscordId) && String.IsNullOrEmpty(kickPlayer.SteamId))
                                {
                                    response.writeHead(400);
                                    response.send("No discordId or steamId provided in request body.");
                                    return;
                                }

                                // Matches the first player whose Steam id or Discord id equals the
                                // given one, with a missing id compared as empty.
                                var player = Players.FirstOrDefault(p => p.GetSteamId(false) == (kickPlayer.SteamId ?? "") || p.GetDiscordId(false) == (kickPlayer.DiscordId ?? ""));
                                if (player == null)
                                {
                                    response.writeHead(400);
                                    response.send("Unable to locate target user.");
                                    return;
                                }
                                var handle = player.Handle;
                                Debug.WriteLine($"MAINTENANCE: {GetPlayerNameInternal(handle)} ({handle}/{kickPlayer.SteamId}/{kickPlayer.DiscordId}) was kicked via the API with reason:\n\n{kickPlayer.Reason}.");
                                player.Drop(kickPlayer.Reason);

                                // A successful kick answers 204 after dropping the player.
                                response.writeHead(204);
                                response.send("204");
                                return;
                            }));
                        
                            // Returns straight away so the request does not fall through to the
                            // 404 below while the body is still pending.
                            return;
                        }

                    }

                    break;

                }

            }

            response.writeHead(404);
            response.send("404");
        }

        #endregion

        #region Static

        /// <summary>
        /// Drops the text after the last colon, so "host:port" gives "host" and an address like
        /// "a:b:c:port" keeps "a:b:c".
        /// </summary>
        public static string GetApiClientIPAddress(dynamic request)
        {
            try
            {
                var ipAndPort = ((string)request.address).Split(':');
                return String.Join(":", ipAndPort.Take(ipAndPort.Length - 1));
            }
            catch
            {
                // Any failure reading or splitting the address yields an empty string.
                return "";
            }
        }

        #endregion

        #endregion

    }
}
