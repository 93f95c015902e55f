/*
 * A base for client scripts that exposes the local ped, player and vehicle and runs the
 * server-callback round trip. TriggerServerCallback stores the delegate in a Callbacks table under
 * a fresh guid and sends that guid with the arguments. The constructor's handler for the client
 * return event passes the server's answer back to the same table, and ReturnServerCallback answers
 * in the other direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CitizenFX.Core;
using CitizenFX.Core.Native;

namespace Solvario.Fivem.Common.Client
{
    public abstract class ClientCommonScript : BaseScript
    {
        private readonly Callbacks _callbacks = new Callbacks();

        public static Ped ClientPed => Game.PlayerPed;
        public static Player ClientPlayer => Game.Player;
        /// <summary>
        /// Null when there is no player ped, so callers must check the result before using it.
        /// </summary>
        public static Vehicle ClientCurrentVehicle => Game.PlayerPed?.CurrentVehicle;

        protected ClientCommonScript()
        {
            // Only one result reaches the stored callback, because the event's second argument is
            // wrapped as the sole list entry; any further callback parameters receive default
            // values.
            EventHandlers[Callbacks.ClientReturnEvent] += new Action<string, object>(
                (guid, result) => _callbacks.Return(guid, new List<object> { result }));
        }

        /// <summary>
        /// Asks the server's handler of <paramref name="name"/>; its answer runs <paramref name="callback"/>.
        /// </summary>
        public void TriggerServerCallback(string name, Delegate callback, params object[] args)
        {
            TriggerServerEvent(name, _callbacks.Add(callback), args.ToList());
        }

        /// <summary>
        /// Answers a callback the server asked of this client.
        /// </summary>
        public static void ReturnServerCallback(string guid, object[] results)
        {
            TriggerServerEvent(Callbacks.ServerReturnEvent, guid, results.ToList());
        }

        public static void SendNuiMessage(string json)
        {
            API.SendNuiMessage(json);
        }

        public static string GetPlayerName(Player player)
        {
            // The "Name" state-bag value takes priority over the player's own name whenever it is
            // set.
            return player.State.Get("Name") ?? player.Name;
        }
    }
}
