/*
 * Gives server scripts a shared base for callback round trips and player lookups. The constructor
 * subscribes to the server return event, so each answer is handed to _callbacks.Return with its id
 * and result list. That id is the one _callbacks.Add produced in TriggerClientCallback. Answers to
 * requests from clients or other resources go back as events carrying the requester's id, and the
 * identifier helpers read the player's identifier table and can prefix the type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CitizenFX.Core;
using Solvario.Fivem.Common.Server.Helpers;

namespace Solvario.Fivem.Common.Server
{
    public abstract class ServerCommonScript : BaseScript
    {
        protected static readonly HttpHelper _httpHelper = new HttpHelper();

        private readonly Callbacks _callbacks = new Callbacks();

        protected ServerCommonScript()
        {
            // Registered per instance, so each derived script routes answers into its own
            // _callbacks store.
            EventHandlers[Callbacks.ServerReturnEvent] += new Action<string, List<object>>(
                (guid, results) => _callbacks.Return(guid, results));
        }

        /// <summary>
        /// Asks the client handler of <paramref name="name"/> of one player; its answer runs <paramref name="callback"/>.
        /// </summary>
        public void TriggerClientCallback(Player player, string name, Delegate callback, params object[] args)
        {
            player.TriggerEvent(name, _callbacks.Add(callback), args.ToList());
        }

        /// <summary>
        /// Answers a callback a client asked of the server.
        /// </summary>
        public static void ReturnClientCallback(Player player, string guid, object result)
        {
            player.TriggerEvent(Callbacks.ClientReturnEvent, guid, result);
        }

        /// <summary>
        /// Answers a callback another server resource asked.
        /// </summary>
        public static void ReturnServerCallback(string guid, object result)
        {
            // The result is wrapped in a one-item list to match the List<object> signature that
            // the constructor's handler expects.
            TriggerEvent(Callbacks.ServerReturnEvent, guid, new List<object> { result });
        }

        public static string GetPlayerName(Player player)
        {
            // A Name state value, when not null, overrides the player's own name.
            return player.State.Get("Name") ?? player.Name;
        }

        public static string GetSteamId(Player player, bool withPrefix = true)
        {
            return GetIdentifier(player, "steam", withPrefix);
        }

        public static string GetDiscordId(Player player, bool withPrefix = true)
        {
            return GetIdentifier(player, "discord", withPrefix);
        }

        public static string GetLicenseId(Player player, bool withPrefix = true)
        {
            return GetIdentifier(player, "license", withPrefix);
        }

        private static string GetIdentifier(Player player, string type, bool withPrefix)
        {
            var id = player?.Identifiers[type];
            // A null player or null id gives null with no prefix; otherwise, with type "steam" and
            // id 123, the result is "steam:123".
            return id == null || !withPrefix ? id : $"{type}:{id}";
        }
    }
}
