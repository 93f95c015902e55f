/*
 * Relays driver's license and badge showing between players on a FiveM server. Each chat command
 * sends the issuing client a target player number, or 0 when no valid one is given. The client
 * then raises a server display event carrying the document data. The server logs that event, using
 * names from the player list when it has them, and forwards it to the target's client.
 */
using System.Collections.Generic;
using CitizenFX.Core;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Server;

namespace Solvario.Fivem.ShowId.Server
{
    public class Main : ServerCommonScript
    {
        /// <summary>
        /// Keyed by numeric player handle and empty until the first player list update, so until
        /// then logs use each player's own name.
        /// </summary>
        internal Dictionary<int, string> _playerNames = new Dictionary<int, string>();

        [Command("showid")]
        internal void OnShowIdCommand([FromSource] Player src, string[] args)
        {
            if (src == null)
            {
                return;
            }
            
            // Only one argument that parses as an integer and resolves to a player counts. For
            // example, "/showid 7" sends 7 when player 7 exists, while "/showid", "/showid abc" or
            // an absent player sends 0.
            if (args.Length == 1 && args[0] != null && int.TryParse(args[0], out var target) && Players[target] != null)
            {
                src.TriggerEvent("PD:Client:ShowId:Display", target);
            }
            else
            {
                src.TriggerEvent("PD:Client:ShowId:Display", 0);
            }
        }

        [Command("showfakeid")]
        internal void OnShowFakeIdCommand([FromSource] Player src, string[] args)
        {
            if (src == null)
            {
                return;
            }
            
            if (args.Length == 1 && args[0] != null && int.TryParse(args[0], out var target) && Players[target] != null)
            {
                src.TriggerEvent("PD:Client:ShowId:DisplayFake", target);
            }
            else
            {
                src.TriggerEvent("PD:Client:ShowId:DisplayFake", 0);
            }
        }

        [Command("showbadge")]
        internal void OnShowBadgeCommand([FromSource] Player src, string[] args)
        {
            if (src == null)
            {
                return;
            }
            
            if (args.Length == 1 && args[0] != null && int.TryParse(args[0], out var target) && Players[target] != null)
            {
                src.TriggerEvent("PD:Client:ShowId:DisplayBadge", target);
            }
            else
            {
                src.TriggerEvent("PD:Client:ShowId:DisplayBadge", 0);
            }
        }
        
        [EventHandler("PD:Server:UpdatedPlayerList")]
        internal void OnUpdatedPlayerList(string json)
        {
            // Replaces the whole map rather than merging, so a player left out of the newest list
            // falls back to their own name in logs.
            _playerNames = Json.Parse<Dictionary<int, string>>(json);
        }

        [EventHandler("PD:Server:ShowId:Display")]
        internal void OnDisplayId([FromSource] Player player, int handle, string licenseObj, bool isFake)
        {
            // Drops the request when the handle resolves to no player.
            if (Players[handle] == null)
            {
                return;
            }

            // Handles are strings, so they are parsed to match the map's integer keys.
            var playerName = _playerNames.ContainsKey(int.Parse(player.Handle)) 
                ? _playerNames[int.Parse(player.Handle)]
                : player.Name;

            var targetName = _playerNames.ContainsKey(int.Parse(Players[handle].Handle))
                ? _playerNames[int.Parse(Players[handle].Handle)]
                : Players[handle].Name;
            
            Debug.WriteLine($"SHOWID: {playerName} ({player.Handle}) has showed a {(isFake ? "fake " : "")}driver's license to {targetName} ({Players[handle].Handle})");
            
            // Forwards the license data, the fake flag and the sender's handle, in that order.
            Players[handle].TriggerEvent("PD:Client:ShowId:DisplayId", licenseObj, isFake, player.Handle);
        }
        
        [EventHandler("PD:Server:ShowId:DisplayBadge")]
        internal void OnDisplayBadge([FromSource] Player player, int handle, string badgeObj)
        {
            if (Players[handle] == null)
            {
                return;
            }

            var playerName = _playerNames.ContainsKey(int.Parse(player.Handle)) 
                ? _playerNames[int.Parse(player.Handle)]
                : player.Name;

            var targetName = _playerNames.ContainsKey(int.Parse(Players[handle].Handle))
                ? _playerNames[int.Parse(Players[handle].Handle)]
                : Players[handle].Name;
            
            Debug.WriteLine($"SHOWID: {playerName} ({player.Handle}) has showed their badge to {targetName} ({Players[handle].Handle})");
            
            // Argument order differs from the license event: the sender's handle comes first, then
            // the badge data.
            Players[handle].TriggerEvent("PD:Client:ShowId:ShowBadge", player.Handle, badgeObj);
        }
    }
}
