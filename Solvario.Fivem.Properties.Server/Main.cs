/*
 * Server side of property visits. It records, per player handle, the ownership JSON of the
 * property that player is in, and relays a visitor's knock to the online owner and the owner's
 * answer back to the visitor. Entry is granted only when the owner accepts and is still recorded
 * inside a property, and the visitor is then sent that same ownership JSON to enter.
 */
using System.Collections.Generic;
using System.Linq;
using CitizenFX.Core;
using Solvario.Fivem.Common.Server;

namespace Solvario.Fivem.Framework.Properties.Server
{
    public class Main : ServerCommonScript
    {
        //                                    PlayerHandle  Ownership JSON
        internal readonly Dictionary<string, string> _currentOwnerships = new Dictionary<string, string>();

        [EventHandler("PD:Server:Properties:EnterProperty")]
        internal void OnEnterProperty([FromSource] Player player, string ownershipJson)
        {
            // Entering again overwrites the earlier entry, so each player has at most one current
            // property.
            _currentOwnerships[player.Handle] = ownershipJson;
        }

        [EventHandler("PD:Server:Properties:ExitProperty")]
        internal void OnExitProperty([FromSource] Player player)
        {
            _currentOwnerships.Remove(player.Handle);
        }

        [EventHandler("playerDropped")]
        internal void OnPlayerDropped([FromSource] Player player)
        {
            // Dropping clears the entry just as exiting does, so a disconnected owner can no
            // longer admit visitors.
            _currentOwnerships.Remove(player.Handle);
        }

        // A visitor knocks on the door of a character's property
        [EventHandler("PD:Server:Properties:RequestEntry")]
        internal void OnRequestEntry([FromSource] Player visitor, int ownerCharacterId)
        {
            // An unset CharacterId counts as 0, so an id of 0 matches the first player without
            // one; if several players share an id, only the first is used.
            var owner = Players.FirstOrDefault(p => (p.State.Get("CharacterId") ?? 0) == ownerCharacterId);
            if (owner == null)
            {
                visitor.TriggerEvent("PD:Client:Properties:EntryRequestResult", false, "No one is home.");
                return;
            }

            // The owner receives the visitor's server id as an int, so that the answer can name
            // the visitor in RespondToKnock.
            owner.TriggerEvent("PD:Client:Properties:KnockReceived", int.Parse(visitor.Handle), GetCharacterName(visitor));
            visitor.TriggerEvent("PD:Client:Properties:EntryRequestResult", true, "Someone heard your knock.");
        }

        // The owner answers the knock
        [EventHandler("PD:Server:Properties:RespondToKnock")]
        internal void OnRespondToKnock([FromSource] Player owner, int visitorServerId, bool accepted)
        {
            // A null visitor ends the call without sending a message to anyone.
            var visitor = Players[visitorServerId];
            if (visitor == null)
            {
                return;
            }

            var ownerName = GetCharacterName(owner);
            // The visitor hears the answer first, whether it was yes or no.
            visitor.TriggerEvent("PD:Client:Properties:KnockResponse", accepted, ownerName);
            if (!accepted)
            {
                return;
            }

            // Acceptance is not enough on its own: an owner who has left the property since the
            // knock has no entry here, and the visitor gets an error instead.
            if (!_currentOwnerships.TryGetValue(owner.Handle, out var ownershipJson))
            {
                visitor.TriggerEvent("PD:Client:Properties:KnockResponseError", $"{ownerName} is no longer in their property.");
                return;
            }

            owner.TriggerEvent("PD:Client:Properties:InviteAccepted", visitorServerId);
            owner.TriggerEvent("PD:Client:Properties:VisitorEntered", GetCharacterName(visitor));
            // The visitor enters with the owner's own ownership JSON, so both end up in the same
            // property.
            visitor.TriggerEvent("PD:Client:Properties:EnterProperty", ownershipJson);
        }

        internal static string GetCharacterName(Player player)
        {
            // Prefers the CharacterName state-bag value and falls back to the base class's player
            // name.
            return player.State.Get("CharacterName") ?? GetPlayerName(player);
        }
    }
}
