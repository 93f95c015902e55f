/*
 * Tracks a single server-wide priority: its owner, a cooldown timer after it ends, a staff hold
 * that blocks new ones, and a forced end once the owner has been disconnected too long. Every
 * deadline is a UTC tick count compared against DateTime.UtcNow.Ticks. Client events start,
 * transfer, end or hold the priority, and owner disconnects and reconnects also change the state.
 * Each of these changes ends by calling UpdateClientPriorityState, which sends the four state
 * values to clients. Display names come from a handle-to-name map pushed by another event, falling
 * back to the player's own name.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Server;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solvario.Fivem.Priority.Server
{
    public class Main : ServerCommonScript
    {
        /// <summary>
        /// Deadline of a staff hold; null means no hold, and while it lies in the future no
        /// priority can be started.
        /// </summary>
        internal long? _priorityHoldExpiresAt;
        /// <summary>
        /// Cooldown deadline set when a priority ends; a past value is left in place and simply no
        /// longer blocks starts.
        /// </summary>
        internal long? _priorityTimerExpiresAt;
        /// <summary>
        /// Non-null only while the owner is disconnected, which is also the condition that allows
        /// another player to take over ownership.
        /// </summary>
        internal long? _priorityForceEndAt;
        internal string _priorityOwnerName;
        /// <summary>
        /// Ownership is matched on the license identifier rather than the handle, so the same
        /// account is recognised when it drops and reconnects.
        /// </summary>
        internal string _priorityOwnerLicense;
        /// <summary>
        /// Keyed by server handle; replaced whole on every list update rather than merged.
        /// </summary>
        internal Dictionary<int, string> _playerNames = new Dictionary<int, string>();

        [Tick]
        internal async Task OnPriorityOwnerConnectedCheck()
        {
            // Example: the owner drops at time T, so this deadline is T+5 min; on the first tick
            // after that the priority ends and the cooldown runs until about T+25 min.
            if (_priorityForceEndAt != null && _priorityForceEndAt < DateTime.UtcNow.Ticks)
            {
                _priorityOwnerName = null;
                _priorityOwnerLicense = null;
                _priorityTimerExpiresAt = DateTime.UtcNow.AddMinutes(20).Ticks;
                _priorityForceEndAt = null;
                UpdateClientPriorityState();
            }
        }

        [EventHandler("PD:Server:Priority:Log")]
        internal void OnLog(string msg)
        {
            Debug.WriteLine(msg);
        }

        [EventHandler("PD:Server:UpdatedPlayerList")]
        internal void OnUpdatedPlayerList(string json)
        {
            // The incoming JSON replaces the map entirely, so names missing from it fall back to
            // player.Name.
            _playerNames = Json.Parse<Dictionary<int, string>>(json);
        }

        [EventHandler("playerDropped")]
        internal void OnPlayerDropped([FromSource] Player player, string reason)
        {
            // Only the owner's own disconnect starts the five-minute grace period; other players
            // leaving change nothing.
            if (_priorityOwnerName != null && _priorityOwnerLicense == player.Identifiers["license"])
            {
                _priorityForceEndAt = DateTime.UtcNow.AddMinutes(5).Ticks;
                UpdateClientPriorityState();
            }
        }

        [EventHandler("playerConnecting")]
        internal void OnPlayerConnecting([FromSource] Player player)
        {
            // The owner reconnecting within the grace period cancels the pending forced end,
            // keeping the priority alive.
            if (_priorityOwnerName != null && _priorityOwnerLicense == player.Identifiers["license"])
            {
                _priorityForceEndAt = null;
                UpdateClientPriorityState();
            }
        }

        [EventHandler("PD:Server:Priority:CharacterSelected")]
        internal void OnClientCharacterSelected([FromSource] Player player)
        {
            // Sends the current state only to this player, so a client that just picked a
            // character is synced without rebroadcasting to everyone.
            UpdateClientPriorityState(player);
        }

        [EventHandler("PD:Server:Priority:RequestHelp")]
        internal void OnClientRequestPriorityHelp([FromSource] Player player)
        {
            player.TriggerEvent("chat:addMessage", new
            {
                args = new[] { "[^1Priority^7] ^3Usage: /priority [start(s)|end(e) *f*|hold(h) <seconds>]" }
            });
        }

        [EventHandler("PD:Server:Priority:OnClientStart")]
        internal void OnClientStartPriority([FromSource] Player player)
        {
            // Checks run in order: an active priority, then an unexpired cooldown, then an
            // unexpired hold, each rejecting with its own message.
            if (_priorityOwnerName != null)
            {
                player.TriggerEvent("chat:addMessage", new { args = new[] { "[^1Priority^7] There is already an ongoing priority." } });
                return;
            }
            if (_priorityTimerExpiresAt != null)
            {
                if (_priorityTimerExpiresAt > DateTime.UtcNow.Ticks)
                {
                    player.TriggerEvent("chat:addMessage", new { args = new[] { "[^1Priority^7] There is currently an active priority timer." } });
                    return;
                }
            }
            if (_priorityHoldExpiresAt != null)
            {
                if (_priorityHoldExpiresAt > DateTime.UtcNow.Ticks)
                {
                    player.TriggerEvent("chat:addMessage", new { args = new[] { "[^1Priority^7] There is currently an active priority hold." } });
                    return;
                }
            }


            // The handle string is parsed to an int to match the map's keys.
            var pname = _playerNames.ContainsKey(int.Parse(player.Handle)) ? _playerNames[int.Parse(player.Handle)] : player.Name;
            Debug.WriteLine($"PRIORITY: {pname} ({player.Handle}) started a priority.");

            _priorityOwnerName = pname;
            _priorityOwnerLicense = player.Identifiers["license"];

            UpdateClientPriorityState();
        }

        [EventHandler("PD:Server:Priority:OnClientTransfer")]
        internal void OnClientTransferPriority([FromSource] Player player)
        {
            if (_priorityOwnerName == null)
            {
                player.TriggerEvent("chat:addMessage", new { args = new[] { "[^1Priority^7] There is no current active priority to transfer ownership for." } });
                return;
            }
            else if (_priorityForceEndAt == null)
            {
                player.TriggerEvent("chat:addMessage", new { args = new[] { "[^1Priority^7] The starter of the priority must be disconnected from the server in order to transfer ownership." } });
                return;
            }

            var pname = _playerNames.ContainsKey(int.Parse(player.Handle)) ? _playerNames[int.Parse(player.Handle)] : player.Name;
            Debug.WriteLine($"PRIORITY: {pname} ({player.Handle}) transferred the ownership of the current priority.");

            _priorityOwnerName = pname;
            _priorityOwnerLicense = player.Identifiers["license"];
            // Clearing the deadline stops the tick handler from ending the priority that was just
            // taken over.
            _priorityForceEndAt = null;

            UpdateClientPriorityState();
        }

        [EventHandler("PD:Server:Priority:OnClientEnd")]
        internal void OnClientEndPriority([FromSource] Player player, double timerDuration = 45)
        {
            if (_priorityOwnerName == null)
            {
                player.TriggerEvent("chat:addMessage", new { args = new[] { "[^1Priority^7] There is no current active priority to end." } });
                return;
            }
            else if (_priorityOwnerLicense != player.Identifiers["license"] && !API.IsPlayerAceAllowed(player.Handle, "vMenu.Staff"))
            {
                player.TriggerEvent("chat:addMessage", new { args = new[] { "[^1Priority^7] Only the starter of the priority may end the priority." } });
                return;
            }

            var pname = _playerNames.ContainsKey(int.Parse(player.Handle)) ? _playerNames[int.Parse(player.Handle)] : player.Name;
            Debug.WriteLine($"PRIORITY: {pname} ({player.Handle}) ended the current priority.");

            _priorityOwnerName = null;
            _priorityOwnerLicense = null;
            // Example: timerDuration 45 gives a cooldown ending 45 minutes from now, during which
            // starts are rejected.
            _priorityTimerExpiresAt = DateTime.UtcNow.AddMinutes(timerDuration).Ticks;

            UpdateClientPriorityState();
        }

        [EventHandler("PD:Server:Priority:OnClientHold")]
        internal void OnClientHoldPriority([FromSource] Player player, double holdDuration = 0)
        {
            if (!API.IsPlayerAceAllowed(player.Handle, "vMenu.Staff"))
            {
                player.TriggerEvent("chat:addMessage", new { args = new[] { "[^1Priority^7] You do not have access to this command." } });
                return;
            }

            // A duration of zero lifts the hold instead of creating one.
            if (holdDuration == 0)
            {
                _priorityHoldExpiresAt = null;
            }
            else
            {
                // Durations above 60 minutes are rejected before any state changes.
                if (holdDuration > 60)
                {
                    player.TriggerEvent("chat:addMessage", new { args = new[] { "[^1Priority^7] Priority hold duration must be between 0 and 60 minutes." } });
                    return;
                }

                _priorityHoldExpiresAt = DateTime.UtcNow.AddMinutes(holdDuration).Ticks;
            }

            var pname = _playerNames.ContainsKey(int.Parse(player.Handle)) ? _playerNames[int.Parse(player.Handle)] : player.Name;
            Debug.WriteLine($"PRIORITY: {pname} ({player.Handle}) created a priority hold for {holdDuration} minute(s).");

            // Any hold command, including lifting one, also clears the owner, cooldown and pending
            // forced end, ending any ongoing priority.
            _priorityOwnerName = null;
            _priorityOwnerLicense = null;
            _priorityTimerExpiresAt = null;
            _priorityForceEndAt = null;

            UpdateClientPriorityState();
        }

        /// <summary>
        /// With no player the state goes to all clients; with a player it goes only to that one.
        /// </summary>
        internal void UpdateClientPriorityState(Player player = null)
        {
            if (player == null)
            {
                // The four values are sent positionally, so their order must match the client
                // handler's parameters.
                BaseScript.TriggerClientEvent("PD:Client:Priority:OnStateUpdated", _priorityOwnerName, _priorityTimerExpiresAt, _priorityHoldExpiresAt, _priorityForceEndAt);
            }
            else
            {
                player.TriggerEvent("PD:Client:Priority:OnStateUpdated", _priorityOwnerName, _priorityTimerExpiresAt, _priorityHoldExpiresAt, _priorityForceEndAt);
            }
        }
    }
}
