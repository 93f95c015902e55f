/*
 * Runs the client side of a FiveM chat by turning game events, commands and server events into
 * typed JSON messages that SendNuiMessage passes to an NUI chat page. Each frame, ChatTick sends
 * the command suggestions once and opens the input when T is pressed, handing the page keyboard
 * and mouse focus. The page's chatResult callback closes the input again, then either runs a slash
 * command locally or forwards plain text to the server. The emote, OOC, radio (RT), Twotter and
 * dark web commands send server events, most of them only after checking the character set by
 * PD:Framework:CharacterChanged. That character, the per-character Twotter and dark web names kept
 * in resource KVP, and the two hide toggles are shared state that the incoming-message handlers
 * read before showing anything.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Client;
using Solvario.Fivem.Core.Models;
using Solvario.Fivem.Chat.Client.Models;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace Solvario.Fivem.Chat.Client
{
    /// <summary>
    /// Holds all chat state for the local client; command and event methods are attached through
    /// their attributes, and the Twotter and dark web receivers through EventHandlers in the
    /// constructor.
    /// </summary>
    public class Main : ClientCommonScript
    {
        /// <summary>
        /// Set before the suggestion work runs, so an exception during loading is not retried on
        /// every following frame.
        /// </summary>
        internal bool _chatHasInit = false;
        /// <summary>
        /// True while the NUI input is open; ChatTick sets it and NUI_OnChatResult clears it, so
        /// ON_OPEN is not sent again until the page reports a result.
        /// </summary>
        internal bool _chatActive = false;

        /// <summary>
        /// These toggles filter incoming posts in DarkWebMessage and TwotterMessage, and while a
        /// toggle is on, the matching register and remove commands refuse to run.
        /// </summary>
        internal bool _hideDarkWebMessages = false;
        internal bool _hideTwotterMessages = false;

        /// <summary>
        /// Starts as the player name and is replaced on character change by the stored
        /// registration, which is the chosen username with the character's UserId appended.
        /// </summary>
        internal string _twotterName;
        /// <summary>
        /// Has no default: it stays null until a name is registered or loaded, and DarkWebMessage
        /// shows nothing while it is empty.
        /// </summary>
        internal string _darkWebName;
        /// <summary>
        /// Set by PD:Client:SetPlayerName; used as the author of plain chat text, with
        /// ClientPlayer.Name as the fallback while it is null.
        /// </summary>
        internal string _playerName;

        /// <summary>
        /// Null until the framework reports a character; most commands below refuse to run while it
        /// is null.
        /// </summary>
        internal Character _currentCharacter;
        /// <summary>
        /// Static list that ChatTick reads once, right after LoadSuggestions.Load runs.
        /// </summary>
        internal static List<ChatSuggestion> suggestions = new List<ChatSuggestion>();

        public Main()
        {
            // Both receivers filter posts against the local character and the hide toggles before
            // anything reaches the page.
            EventHandlers["darkWebMessage"] += new Action<string, string>(DarkWebMessage);
            EventHandlers["twotterMessage"] += new Action<string, string>(TwotterMessage);
            this._twotterName = LocalPlayer.Name;
            // Starts with focus released so the hidden chat page does not capture keyboard or
            // mouse input.
            API.SetNuiFocus(false, false);
            // Routes the page's chatResult post to NUI_OnChatResult, which closes the input and
            // acts on the typed text.
            RegisterNUICallback("chatResult", NUI_OnChatResult);
        }

        /// <summary>
        /// Runs every frame. It does the one-time suggestion setup and watches for the open key.
        /// </summary>
        [Tick]
        internal async Task ChatTick()
        {
            if (!_chatHasInit)
            {
                _chatHasInit = true;

                // Each loaded suggestion becomes an ON_SUGGESTION_ADD message with its command as
                // the name and its example as the help text.
                LoadSuggestions.Load();
                foreach (ChatSuggestion suggestion in suggestions)
                {
                    API.SendNuiMessage(Json.Stringify(new
                    {
                        type = "ON_SUGGESTION_ADD",
                        suggestion = new { name = suggestion.command, help = suggestion.example, args = "" }
                    }));
                }
                // Registered commands get a slash-prefixed suggestion only when the ACE check for
                // "command.<name>" passes, so the player is offered only commands they are allowed
                // to run.
                if (API.GetRegisteredCommands() != null)
                {
                    foreach (dynamic command in API.GetRegisteredCommands())
                    {
                        if (API.IsAceAllowed($"command.{command.name}"))
                        {
                            API.SendNuiMessage(Json.Stringify(new
                            {
                                type = "ON_SUGGESTION_ADD",
                                suggestion = new { name = $"/{command.name}", help = "", args = "" }
                            }));
                        }
                    }
                }
            }

            // Opens only from the closed state; IsKeyJustPressed fires once per press, not for
            // every frame the key is held.
            if (!_chatActive && Controls.IsKeyJustPressed(Controls.Keys.T))
            {
                _chatActive = true;
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "ON_OPEN"
                }));
                // Gives the page both keyboard and cursor; only NUI_OnChatResult releases them
                // again.
                API.SetNuiFocus(true, true);
            }
            
            // Completes at once, since nothing here waits; the tick simply returns each frame.
            await Task.FromResult(0);
        }

        [Command("me")]
        internal void OnMe(string[] args)
        {
            // Words are joined with single spaces; /me and /mer send the same server event and
            // differ only in the MeType value.
            TriggerServerEvent("PD:Server:Chat:Me", new object[]{string.Join(" ", args) , MeType.Me});
        }

        [Command("mer")]
        internal void OnMer(string[] args)
        {
            TriggerServerEvent("PD:Server:Chat:Me", new object[] { string.Join(" ", args), MeType.MeRed });
        }

        [Command("ooc")]
        internal void OnOoc(string[] args)
        {
            // The trailing flag is false here and true for /gooc; this flag is the only difference
            // between the two commands.
            TriggerServerEvent("PD:Server:Chat:Ooc", new object[] { string.Join(" ", args), false });
        }

        [Command("gooc")]
        internal void OnGooc(string[] args)
        {
            TriggerServerEvent("PD:Server:Chat:Ooc", new object[] { string.Join(" ", args), true });
        }

        [Command("clearchat")]
        internal void OnClearChat()
        {
            // Only the page's message list is cleared; nothing is sent to the server.
            API.SendNuiMessage(Json.Stringify(new
            {
                type = "ON_CLEAR"
            }));
        }

        /// <summary>
        /// Checks run in this order: a character is selected, its department type is 1–3, the ped
        /// exists, and there is text; the first three failures all show the same reply.
        /// </summary>
        [Command("rt")]
        internal void OnRt(string[] args)
        {
            if (this._currentCharacter == null)
            {
                TriggerEvent("chat:addMessage", new
                {
                    color = "true",
                    args = new[] { $"^8SYSTEM^r^0: You must select a first responder character before using RT." }
                });
                return;   
            }
            // Any department type outside 1..3 is rejected, for example a type of 0 or 4.
            if (_currentCharacter.Department.Type < 1 || _currentCharacter.Department.Type > 3)
            {
                TriggerEvent("chat:addMessage", new
                {
                    color = "true",
                    args = new[] { $"^8SYSTEM^r^0: You must select a first responder character before using RT." }
                });
                return;
            }
            if (!ClientPed.Exists())
            {
                TriggerEvent("chat:addMessage", new
                {
                    color = "true",
                    args = new[] { $"^8SYSTEM^r^0: You must select a first responder character before using RT." }
                });
                return;
            }
            if (args.Length == 0)
            {
                TriggerEvent("chat:addMessage", new
                {
                    color = "true",
                    args = new[] { $"^8SYSTEM^r^0: No message content." }
                });
                return;
            }

            // -1 means no dedicated channel; any first word other than LS or BC leaves it at -1
            // and stays in the message text.
            int jurisdiction = -1;
            // Upper-cased so "ls" and "bc" match as well.
            string jurisdictionArg = args[0].ToUpper();
            switch (jurisdictionArg)
            {
                case "LS":
                    // Los Santos is anywhere with Y up to 1950; for example, a player at Y = 2000
                    // is refused.
                    if (ClientPed.Position.Y > 1950)
                    {
                        TriggerEvent("chat:addMessage", new
                        {
                            color = "true",
                            args = new[] { $"^8SYSTEM^r^0: You must be in Los Santos to send a dedicated RT message to this channel." }
                        });
                        return;
                    }
                    jurisdiction = 0;
                    break;
                case "BC":
                    // Blaine County is anywhere with Y of 680 or more, so a player between Y 680
                    // and 1950 may use either channel.
                    if (ClientPed.Position.Y < 680)
                    {
                        TriggerEvent("chat:addMessage", new
                        {
                            color = "true",
                            args = new[] { $"^8SYSTEM^r^0: You must be in Blaine County to send a dedicated RT message to this channel." }
                        });
                        return;

                    }
                    jurisdiction = 1;
                    break;
            }

            if (jurisdiction >= 0)
            {
                // The channel word is dropped only when it matched; "/rt ls" with nothing after it
                // is refused here.
                args = args.Skip(1).ToArray();
                if (args.Length == 0)
                {
                    TriggerEvent("chat:addMessage", new
                    {
                        color = "true",
                        args = new[] { $"^8SYSTEM^r^0: No message content." }
                    });
                    return;
                }
            }


            // jurisdictionArg is sent even when jurisdiction is -1, where it is just the message's
            // first word; the receiving handler shows "SW" in that case.
            TriggerServerEvent("PD:Server:Chat:RT", new object[]
            {
                jurisdiction,
                jurisdictionArg,
                string.Join(" ", args)
            });
        }

        [Command("twotter")]
        internal void OnTwotterCommand(string[] args)
        {
            if (this._currentCharacter == null)
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "You must have a character selected on the framework to use twotter.");
                return;
            }
            if (args.Length == 0)
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "You must specify a message to send via twotter.");
                return;
            }

            // Posts under the current Twotter name, which is either the player name or the stored
            // registration.
            TriggerServerEvent("_chat:twotterMessageEntered", new object[] { this._twotterName, string.Join(" ", args) });
        }

        [Command("dw")]
        internal void OnDwCommand(string[] args)
        {
            // /dw is an alias that runs the same checks and sends the same event as /darkweb.
            OnDarkWebCommand(args);
        }

        /// <summary>
        /// The darkweb command.
        /// </summary>
        /// <param name="args">Arguments Passed.</param>
        [Command("darkweb")]
        internal void OnDarkWebCommand(string[] args)
        {
            if (this._currentCharacter == null)
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "You must have a character selected on the framework to use the dark web.");
                return;
            }
            if (args.Length == 0)
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "You must specify a message to send via the dark web.");
                return;
            }

            TriggerServerEvent("_chat:darkWebMessageEntered", new object[] { this._darkWebName, string.Join(" ", args) });
        }

        /// <summary>
        /// Sets the dark web account.
        /// </summary>
        /// <param name="args">Arguments Passed.</param>
        [Command("setdw")]
        internal void OnSetDarkWebCommand(string[] args)
        {
            // Only civilian characters may register; DarkWebMessage applies the same civilian rule
            // before showing posts.
            if (this._currentCharacter == null || _currentCharacter.Department.Type != (int)DepartmentType.Civ)
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "You must have a civilian character selected on the framework to register for the dark web.");
                return;
            }
            if (args.Length == 0 || string.IsNullOrEmpty(args[0]))
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "Invalid dark web registration. Usage: /setdw [username].");
                return;
            }
            if (_hideDarkWebMessages)
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "You cannot remove the dark web name with dark web messages disabled.");
                return;
            }
            string dwName = args[0];

            // The 20-character limit applies to the typed name before the UserId is appended.
            if (dwName.Length > 20)
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "Invalid dark web registration. Username cannot be above 20 characters.");
                return;
            }

            // char.IsLetterOrDigit accepts any Unicode letter or digit, so a name like "josé_1"
            // passes, not only ASCII.
            if (!dwName.All(c => char.IsLetterOrDigit(c) || c.Equals('_')))
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "Invalid dark web registration. Username should be alphanumberic and underscores only.");
                return;
            }

            // Stored per character id with the UserId appended, for example "ghost" with UserId 42
            // becomes "ghost42"; OnCharacterChanged reads this key back.
            API.SetResourceKvp($"PD_chat_darkweb_{_currentCharacter.CharacterId}", $"{dwName}{this._currentCharacter.UserId}");
            this._darkWebName = $"{dwName}{this._currentCharacter.UserId}";
            // The server receives the service label, the new name and the character's first and
            // last name.
            TriggerServerEvent("_chat:logRegistration", "Dark Web", this._darkWebName, $"{_currentCharacter.FirstName + " " + _currentCharacter.LastName}");
            TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 }, "Dark web account information updated.");
        }

        [Command("settwotter")]
        internal void OnSetTwotterCommand(string[] args)
        {
            if (this._currentCharacter == null)
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "You must have a character selected on the framework to register for twotter.");
                return;
            }
            if (args.Length == 0 || string.IsNullOrEmpty(args[0]))
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "Invalid Twotter registration. Usage: /settwotter [username].");
                return;
            }
            if (_hideTwotterMessages)
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "You cannot set the twotter name with twotter messages disabled.");
                return;
            }
            string twotterName = args[0];

            if (twotterName.Length > 20)
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "Invalid Twotter registration. Username cannot be above 20 characters.");
                return;
            }

            if (!twotterName.All(c => char.IsLetterOrDigit(c) || c.Equals('_')))
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "Invalid Twotter registration. Username should be alphanumberic and underscores only.");
                return;
            }

            // Same storage scheme as the dark web name: the key is per character id and the value
            // has the UserId appended.
            API.SetResourceKvp($"PD_chat_twotter_{_currentCharacter.CharacterId}", $"{twotterName}{this._currentCharacter.UserId}");
            this._twotterName = $"{twotterName}{this._currentCharacter.UserId}";
            TriggerServerEvent("_chat:logRegistration", "Twotter", this._twotterName, $"{_currentCharacter.FirstName + " " + _currentCharacter.LastName}");
            TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 }, "Twotter account information updated.");
        }

        [Command("removetwotter")]
        internal void RemoveTwotterCommand()
        {
            if (this._currentCharacter == null)
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "You must have a character selected on the framework to unregister for twotter.");
                return;
            }
            if (_hideTwotterMessages)
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "You cannot remove the twotter name with twotter messages disabled.");
                return;
            }

            // Removal needs a stored, non-empty value for this character; otherwise nothing is
            // deleted.
            if (string.IsNullOrEmpty(API.GetResourceKvpString($"PD_chat_twotter_{_currentCharacter.CharacterId}")))
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 }, "No custom Twotter name was set.");
                return;
            }

            API.DeleteResourceKvp($"PD_chat_twotter_{_currentCharacter.CharacterId}");
            TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 }, "Twotter account deleted.");
            // Reverts to the default the constructor uses, so Twotter posts carry the player name
            // again.
            this._twotterName = LocalPlayer.Name;
        }

        [Command("hidedarkwebmessages")]
        internal void HideDarkWebMessages()
        {
            if (this._currentCharacter != null)
            {
                // The toggle lives only in memory and applies while a character is selected; it is
                // not written to KVP.
                this._hideDarkWebMessages = !this._hideDarkWebMessages;
                if (_hideDarkWebMessages)
                {
                    TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 }, "Dark Web messages are now hidden.");
                }
                else
                {
                    TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 }, "Dark Web messages are now visible.");
                }
            }
            else
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "You must select a character through the framework in order to use Dark Web.");
            }
        }

        [Command("hidetwottermessages")]
        internal void HideTwotterMessages()
        {
            if (this._currentCharacter != null)
            {
                this._hideTwotterMessages = !this._hideTwotterMessages;
                if (_hideTwotterMessages)
                {
                    TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 }, "Twotter messages are now hidden.");
                }
                else
                {
                    TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 }, "Twotter messages are now visible.");
                }
            }
            else
            {
                TriggerEvent("chatMessage", "PD", new[] { 255, 0, 0 },
                    "You must select a character through the framework in order to use Twotter.");
            }
        }
        /// <summary>
        /// Empty text and text starting with "/" are dropped so typed commands are not echoed;
        /// color is indexed 0–2, so it needs at least three entries.
        /// </summary>
        [EventHandler("chatMessage")]
        internal void OnChatMessage(dynamic author, dynamic color, string text)
        {
            if (string.IsNullOrEmpty(text) || text.StartsWith("/")) return;

            API.SendNuiMessage(Json.Stringify(new
            {
                type = "ON_MESSAGE",
                message = new
                {
                    color = new[]
                    {
                        color[0],
                        color[1],
                        color[2]
                    },
                    multiline = true,
                    args = (author == "") ? new[] { text } : new[] { $"{author}", text }
                }
            }));
        }

        /// <summary>
        /// Passes the caller's message object to the page unchanged.
        /// </summary>
        [EventHandler("chat:addMessage")]
        internal void OnChatAddMessage(dynamic message)
        {
            API.SendNuiMessage(Json.Stringify(new
            {
                type = "ON_MESSAGE",
                message
            }));
        }

        [EventHandler("chat:addSuggestion")]
        internal void OnChatAddSuggestion(string name, dynamic help, dynamic args)
        {
            API.SendNuiMessage(Json.Stringify(new
            {
                type = "ON_SUGGESTION_ADD",
                suggestion = new
                {
                    name,
                    help,
                    args
                }
            }));
        }

        /// <summary>
        /// Each entry becomes its own ON_SUGGESTION_ADD message, the same shape the
        /// single-suggestion handler sends.
        /// </summary>
        [EventHandler("chat:addSuggestions")]
        internal void OnChatAddSuggestions(dynamic suggestions)
        {
            foreach (dynamic suggestion in suggestions)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "ON_SUGGESTION_ADD",
                    suggestion
                }));
            }
        }

        [EventHandler("chat:removeSuggestion")]
        internal void OnChatRemoveSuggestion(string name)
        {
            API.SendNuiMessage(Json.Stringify(new
            {
                type = "ON_SUGGESTION_REMOVE",
                name
            }));
        }

        [EventHandler("chat:addTemplate")]
        internal void OnChatAddTemplate(string id, string html)
        {
            API.SendNuiMessage(Json.Stringify(new
            {
                type = "ON_TEMPLATE_ADD",
                template = new
                {
                    id,
                    html
                }
            }));
        }

        /// <summary>
        /// Receiving side of /rt. It uses the same Y bands as the sender, so a player sees LS
        /// traffic at Y ≤ 1950, BC traffic at Y ≥ 680, and channel -1 traffic anywhere.
        /// </summary>
        [EventHandler("PD:Client:Chat:RT")]
        internal void OnRt(int jurisdiction, string jurisdictionArg, string sender, string words)
        {
            // Without a ped there is no position to test, so the message is dropped.
            if (!ClientPed.Exists())
            {
                return;
            }
            if ((jurisdiction == 0 && ClientPed.Position.Y <= 1950) ||
                (jurisdiction == 1 && ClientPed.Position.Y >= 680) ||
                jurisdiction == -1)
            {
                TriggerEvent("chat:addMessage", new
                {
                    color = "rt",
                    multiline = "true",
                    args = new[] { sender, jurisdiction >= 0 ? jurisdictionArg : "SW", words }
                });
            }
        }

        // ReSharper disable once UnusedMember.Global
        [EventHandler("PD:Client:SetPlayerName")]
        internal void OnSetPlayerName(string name) => _playerName = name;

        /// <summary>
        /// Parses the framework's character JSON and replaces the current character; on failure it
        /// logs the raw JSON and keeps the previous character.
        /// </summary>
        [EventHandler("PD:Framework:CharacterChanged")]
        internal void OnCharacterChanged(string json)
        {
            Character character = Json.Parse<Character>(json);

            if (character == null)
            {
                Debug.WriteLine("Provided JSON could not be cast to type Character");
                Debug.WriteLine(json ?? "");
                return;
            }

            this._currentCharacter = character;
            // The Twotter name falls back to the player name when nothing is stored; the dark web
            // name stays null, which hides dark web posts until one is registered.
            this._twotterName = API.GetResourceKvpString($"PD_chat_twotter_{character.CharacterId}") ?? LocalPlayer.Name;
            this._darkWebName = API.GetResourceKvpString($"PD_chat_darkweb_{character.CharacterId}");
        }

        [EventHandler("PD:Client:Chat:Relay:Me")]
        internal void OnRelayMe()
        {
            // Sends PD:Server:Me back to the server with no arguments.
            TriggerServerEvent("PD:Server:Me");
        }

        /// <summary>
        /// Shows a post only to civilian characters that have a dark web name and have not hidden
        /// these messages, using the RGB color 148, 0, 211.
        /// </summary>
        internal void DarkWebMessage(string characterName, string message)
        {
            if (this._currentCharacter != null && this._currentCharacter.Department.Type == (int)DepartmentType.Civ &&
                !string.IsNullOrEmpty(this._darkWebName) && !_hideDarkWebMessages)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "ON_MESSAGE",
                    message = new
                    {
                        color = new[] { 148, 0, 211 },
                        multiline = true,
                        args = new[] { "[Dark Web] " + characterName, message }
                    }
                }));
            }
        }

        /// <summary>
        /// Because _twotterName falls back to the player name, a selected character that has not
        /// hidden these messages is usually enough; no registration is needed.
        /// </summary>
        internal void TwotterMessage(string characterName, string message)
        {
            if (this._currentCharacter != null && !string.IsNullOrEmpty(this._twotterName) && !_hideTwotterMessages)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "ON_MESSAGE",
                    message = new
                    {
                        color = new[] { 0, 172, 238 },
                        multiline = true,
                        args = new[] { "[Twotter] " + characterName, message }
                    }
                }));
            }
        }

        /// <summary>
        /// Handles the NUI chat result.
        /// </summary>
        /// <param name="data">Data passed in from the event.</param>
        /// <param name="result">CallbackDelegate.</param>
        /// <returns>Returns CallbackDelegate.</returns>
        private CallbackDelegate NUI_OnChatResult(IDictionary<string, object> data, CallbackDelegate result)
        {
            // Closing comes first, so a cancelled or empty input still releases focus and lets
            // ChatTick open it again.
            this._chatActive = false;
            API.SetNuiFocus(false, false);

            // Reads the typed text and the cancel flag from the body the page posted.
            var message = data.GetVal("message", null as string);
            bool canceled = data.GetVal("canceled", false);

            if (!canceled && !string.IsNullOrEmpty(message))
            {
                // A leading slash runs the rest as a local command; for example, "/me waves" runs
                // "me waves", which reaches OnMe with ["waves"].
                if (message.Substring(0, 1) == "/")
                {
                    API.ExecuteCommand(message.Substring(1));
                }
                else
                {
                    // Plain text goes to the server under _playerName, or ClientPlayer.Name when
                    // that is null, with the color 0, 0, 255.
                    TriggerServerEvent("_chat:messageEntered", new object[]{this._playerName ?? ClientPlayer.Name, new[] {0, 0, 255},
                        message});
                }
            }

            // Answers the page's request with "ok" and returns the delegate, as the callback
            // signature requires.
            result("ok");
            return result;
        }

        /// <summary>
        /// Registers the NUI callback type, then listens for the matching "__cfx_nui:&lt;name&gt;"
        /// event; the ExpandoObject body can be cast because ExpandoObject implements
        /// IDictionary&lt;string, object&gt;.
        /// </summary>
        private void RegisterNUICallback(string msg, Func<IDictionary<string, object>, CallbackDelegate, CallbackDelegate> callback)
        {
            API.RegisterNuiCallbackType(msg);
            EventHandlers[$"__cfx_nui:{msg}"] += new Action<ExpandoObject, CallbackDelegate>((body, resultCallback) =>
                callback((IDictionary<string, object>)body, resultCallback));
        }

    }
}
