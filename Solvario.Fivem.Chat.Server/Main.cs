/*
 * Receives chat events from clients and sends them back out as chat messages, either to everyone,
 * to players within NEARBY_DISTANCE, or to first responders only. Character names arrive through
 * the store-character event and are kept per player handle in _characterNames until the unset
 * event removes them. Most handlers silently drop messages from players with no stored entry, so a
 * character must be stored first. Text in the chat, emote, OOC and RT paths passes through REGEX
 * before display, and each delivered message is written to the server log with the PDCHAT prefix.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Models;
using Solvario.Fivem.Common.Server;
using Solvario.Fivem.Chat.Server.Models;
using Debug = CitizenFX.Core.Debug;

namespace Solvario.Fivem.Chat.Server
{
    public class Main : ServerCommonScript
    {
        /// <summary>
        /// Distance in game world units, compared with DistanceTo. A player exactly 35 away gets
        /// nothing because the test is strictly less than.
        /// </summary>
        internal const int NEARBY_DISTANCE = 35;
        /// <summary>
        /// Matches a caret followed by one of 1-9, *, _, ~, = or r, so Replace turns "^1Hi^r there"
        /// into "Hi there". A "^0" is left in place.
        /// </summary>
        internal readonly Regex REGEX = new(@"\^[1-9*_~=r]");
        //                                      PlayerHandle  CharacterNames
        internal readonly Dictionary<int, CharacterNames> _characterNames = new();

        [SuppressMessage("ReSharper", "RedundantAssignment")]
        [EventHandler("_chat:messageEntered")]
        internal void OnChatMessageEntered([FromSource] Player player, string author, object color, string message)
        {
            // The handle arrives as a string, and int.Parse throws if it is not numeric.
            var sourceHandle = int.Parse(player.Handle);
            if (string.IsNullOrEmpty(author) || string.IsNullOrEmpty(message) || !_characterNames.ContainsKey(sourceHandle))
            {
                return;
            }

            // Another handler for this event may cancel it, and only an uncanceled message is
            // broadcast. It is shown under the stored character name rather than the supplied
            // author.
            if (API.WasEventCanceled() == false)
            {
                message = REGEX.Replace(message, "");
                // Goes to every client, not just to nearby ones.
                TriggerClientEvent("chat:addMessage", new
                {
                    template = "chat", multiline = "true", args = new[] { _characterNames[sourceHandle].FullName, message }
                });
                Debug.WriteLine($"PDCHAT: {GetPlayerName(player)} ({_characterNames[sourceHandle].FullName}) ({player.Handle}) - {message}");
            }
        }

        [EventHandler("_chat:twotterMessageEntered")]
        internal void OnTwotterMessageEntered([FromSource] Player player, string characterName, string message)
        {
            var sourceHandle = int.Parse(player.Handle);
            if (!_characterNames.ContainsKey(sourceHandle))
            {
                return;
            }

            // The displayed name comes from the caller's argument, not from _characterNames. The
            // dictionary only decides whether the message is sent.
            TriggerClientEvent("twotterMessage", characterName, $"{message}");
            Debug.WriteLine($"PDCHAT: {GetPlayerName(player)} ({_characterNames[sourceHandle].FullName}) ({player.Handle}) - /twotter {message}");
        }

        [EventHandler("_chat:darkWebMessageEntered")]
        internal void OnDarkWebMessageEntered([FromSource] Player player, string characterName, string message)
        {
            var sourceHandle = int.Parse(player.Handle);
            if (!_characterNames.ContainsKey(sourceHandle))
            {
                return;
            }

            TriggerClientEvent("darkWebMessage", characterName, $"{message}");
            Debug.WriteLine($"PDCHAT: {GetPlayerName(player)} ({_characterNames[sourceHandle].FullName}) ({player.Handle}) - /twotter {message}");
        }

        [EventHandler("_chat:logRegistration")]
        internal void OnLogRegistration([FromSource] Player player, string platform, string name, string characterName)
        {
            // Only writes to the log and does no lookup in _characterNames, so it works before a
            // character is stored.
            Debug.WriteLine($"PDCHAT: {GetPlayerName(player)} ({characterName}) ({player.Handle}) - registered {platform} name {name}");
        }

        [EventHandler("PD:Server:Chat:StoreCharacter")]
        internal void OnStoreCharacter([FromSource] Player player, string firstName, string lastName, int departmentType)
        {
            var sourceHandle = int.Parse(player.Handle);
            // Indexer assignment overwrites any earlier entry for the same handle, so reselecting
            // a character replaces the stored name.
            _characterNames[sourceHandle] = new CharacterNames
            {
                FirstName = firstName, LastName = lastName, DeptType = departmentType
            };
        }

        [EventHandler("PD:Server:UnsetPlayerName")]
        internal void OnUnsetPlayerName(string handle)
        {
            // The handle comes in as an argument rather than from the event source. A handle with
            // no entry is ignored.
            var playerHandle = int.Parse(handle);
            if (_characterNames.ContainsKey(playerHandle))
            {
                _characterNames.Remove(playerHandle);
            }
        }

        [EventHandler("PD:Server:Chat:Me")]
        internal void OnMe([FromSource] Player player, string words, MeType meType)
        {
            Me(player, words, meType);
        }

        [EventHandler("PD:Server:Chat:Ooc")]
        internal void OnOoc([FromSource] Player player, string words, bool isGlobal)
        {
            Ooc(player, words, isGlobal);
        }

        [EventHandler("PD:Server:Chat:RT")]
        internal void OnRt([FromSource] Player source, int jurisdiction, string jurisdictionArg, string words)
        {
            var sourceHandle = int.Parse(source.Handle);
            // Requires both a stored character and IsFirstResponder. Otherwise the sender gets a
            // system message instead of silence.
            if (!_characterNames.ContainsKey(sourceHandle) || !_characterNames[sourceHandle].IsFirstResponder)
            {
                source.TriggerEvent("chat:addMessage", new
                {
                    multiline = "true",
                    args = new[] { "^8SYSTEM^r^0: Server does not have a record of your character. Please reselect it in the framework." }
                });
                return;
            }

            words = REGEX.Replace(words, "");
            // Recipients are taken from the stored characters rather than from Players, so the
            // sender, being a first responder, also receives the message.
            foreach (var item in _characterNames)
            {
                var player = item.Key;
                var value = item.Value;
                if (value.IsFirstResponder)
                {
                    // The null-conditional operators skip the call when the handle lookup yields
                    // null.
                    Players?[player]?.TriggerEvent("PD:Client:Chat:RT", jurisdiction, jurisdictionArg, _characterNames[sourceHandle].FullName, words);
                }
            }
            Debug.WriteLine($"PDCHAT: {GetPlayerName(source)} ({_characterNames[sourceHandle].FullName}) ({source.Handle}) - /rt {words}");
        }

        /// <summary>
        /// Sends an emote to each loaded player within NEARBY_DISTANCE of the sender, which
        /// includes the sender at distance zero when loaded. After the loop, only the sender is
        /// sent the relay event.
        /// </summary>
        internal void Me([FromSource] Player source, string words, MeType meType = MeType.Me)
        {
            var sourceHandle = int.Parse(source.Handle);
            if (!_characterNames.ContainsKey(sourceHandle))
            {
                return;
            }

            words = REGEX.Replace(words, "");
            var src = source.Character.Position;
            var args = new[] { _characterNames[sourceHandle].FullName, words };
            // MeRed selects the mer template, and any other value, including Me, uses me. The
            // chosen name also appears in the log line.
            var template = meType == MeType.MeRed ? "mer" : "me";
            foreach (var serverPlayer in Players)
            {
                if (serverPlayer.IsLoaded() && serverPlayer.Character.Position.DistanceTo(src) < NEARBY_DISTANCE)
                {
                    serverPlayer.TriggerEvent("chat:addMessage", new
                    {
                        template,
                        multiline = "true",
                        args
                    });
                }
            }
            source.TriggerEvent("PD:Client:Chat:Relay:Me");

            Debug.WriteLine($"PDCHAT: {GetPlayerName(source)} ({_characterNames[sourceHandle].FullName}) ({source.Handle}) - /{template} {words}");
        }

        /// <summary>
        /// Unlike Me, this needs no stored character and labels the message with the name from
        /// GetPlayerName. When global, gooc goes to everyone; otherwise ooc goes to loaded players
        /// within NEARBY_DISTANCE.
        /// </summary>
        internal void Ooc([FromSource] Player source, string words, bool isGlobal = false)
        {
            words = REGEX.Replace(words, "");
            var playerName = GetPlayerName(source);
            var src = source.Character.Position;
            var args = new[] { playerName, words };
            if (isGlobal)
            {
                TriggerClientEvent("chat:addMessage", new
                {
                    template = "gooc", multiline = "true", args
                });
                Debug.WriteLine($"PDCHAT: {GetPlayerName(source)} ({source.Handle}) - /gooc {words}");
            }
            else
            {
                foreach (var serverPlayer in Players)
                {
                    if (serverPlayer.IsLoaded() && serverPlayer.Character.Position.DistanceTo(src) < NEARBY_DISTANCE)
                    {
                        serverPlayer.TriggerEvent("chat:addMessage", new
                        {
                            template = "ooc",
                            multiline = "true",
                            args
                        });
                    }
                }
                Debug.WriteLine($"PDCHAT: {GetPlayerName(source)} ({source.Handle}) - /ooc {words}");
            }
        }
    }
}
