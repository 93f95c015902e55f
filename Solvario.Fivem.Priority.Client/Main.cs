/*
 * Client side of the priority feature. The /priority command turns its first argument into exactly
 * one server event, a character change notifies the server, and each state update from the server
 * becomes one notification. The state shown depends on which arguments are set and which times are
 * still in the future; those times are compared with DateTime.UtcNow.Ticks, so the server must
 * send UTC ticks.
 */
using System;
using CitizenFX.Core;
using CitizenFX.Core.UI;

namespace Solvario.Fivem.Priority.Client
{
    public class Main : BaseScript
    {
        public Main()
        {
            TriggerEvent("chat:addSuggestion", "/priority", "Start, end, hold or take over a priority");
        }

        [Command("priority")]
        internal void OnPriorityCommand(string[] args)
        {
            // The action is matched case-insensitively by its full word or first letter; a call
            // with no arguments gives an empty action, which falls through to the help request.
            var action = args.Length > 0 ? args[0].ToLower() : "";
            if (action == "start" || action == "s")
            {
                TriggerServerEvent("PD:Server:Priority:OnClientStart");
            }
            else if (action == "end" || action == "e")
            {
                TriggerServerEvent("PD:Server:Priority:OnClientEnd");
            }
            else if ((action == "hold" || action == "h") && args.Length > 1 && double.TryParse(args[1], out var minutes))
            {
                // Reached only when a second argument parses as a double, so "/priority h abc" or
                // a bare "/priority h" falls through to the help request.
                TriggerServerEvent("PD:Server:Priority:OnClientHold", minutes);
            }
            else if (action == "transfer" || action == "t")
            {
                TriggerServerEvent("PD:Server:Priority:OnClientTransfer");
            }
            else
            {
                TriggerServerEvent("PD:Server:Priority:RequestHelp");
            }
        }

        [EventHandler("PD:Framework:CharacterChanged")]
        internal void OnCharacterChanged(string json)
        {
            // The character JSON is not read; the server is only told that a character was chosen.
            TriggerServerEvent("PD:Server:Priority:CharacterSelected");
        }

        [EventHandler("PD:Client:Priority:OnStateUpdated")]
        internal void OnStateUpdated(string ownerName, long? timerExpiresAt, long? holdExpiresAt, long? forceEndAt)
        {
            var now = DateTime.UtcNow.Ticks;
            string state;
            // A current owner overrides hold and cooldown; a set forceEndAt means the owner is
            // shown as disconnected, with the minutes left.
            if (ownerName != null)
            {
                state = forceEndAt != null
                    ? $"~r~Priority in progress~s~ ({ownerName}, disconnected: ends in {MinutesUntil(forceEndAt.Value)} minute(s))"
                    : $"~r~Priority in progress~s~ ({ownerName})";
            }
            else if (holdExpiresAt > now)
            {
                // A null holdExpiresAt makes the lifted comparison false, so a hold is shown only
                // while its end is still ahead, and a hold is checked before the cooldown.
                state = $"~o~Priorities on hold~s~ for {MinutesUntil(holdExpiresAt.Value)} minute(s)";
            }
            else if (timerExpiresAt > now)
            {
                state = $"~y~Priority cooldown~s~: {MinutesUntil(timerExpiresAt.Value)} minute(s)";
            }
            else
            {
                state = "~g~Priorities available~s~";
            }

            Screen.ShowNotification($"Priority: {state}");
        }

        internal static double MinutesUntil(long ticks)
        {
            // Rounded up, so 30 seconds left shows 1 minute and exactly 2 minutes shows 2; a time
            // already past gives zero or a negative count.
            return Math.Ceiling(TimeSpan.FromTicks(ticks - DateTime.UtcNow.Ticks).TotalMinutes);
        }
    }
}
