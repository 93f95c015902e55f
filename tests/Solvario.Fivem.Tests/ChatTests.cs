/*
 * Chat scenarios run through a Session. Each test writes console lines for player 1 or 2, such as
 * connect, key presses, NUI posts, commands, positions and raw events, then checks the host
 * output, whose lines are tagged with the player number, [server] or [host]. Session.TwoPlayers
 * with names puts players 1 and 2 into those characters, as the names in the expected messages
 * show. Without names, player 1 has no character until PlayAs. Expect and Absent are given a line
 * prefix followed by text fragments.
 */
using Xunit;

namespace Solvario.Fivem.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so no two chat tests drive the
    /// host at once.
    /// </summary>
    [Collection("host")]
    public class ChatTests
    {
        [Fact]
        public void TOpensTheChatWithItsSuggestions()
        {
            using var s = new Session();
            // Joining alone makes the chat NUI receive suggestion entries for /me and /settwotter,
            // each with empty args.
            s.Send("connect " + Session.Alice);
            s.Expect("[1] nui chat {\"type\":\"ON_SUGGESTION_ADD\",\"suggestion\":{\"name\":\"/me\",\"help\":\"/me waves\",\"args\":\"\"}}");
            s.Expect("[1] nui chat {\"type\":\"ON_SUGGESTION_ADD\",\"suggestion\":{\"name\":\"/settwotter\",\"help\":\"\",\"args\":\"\"}}");
            // T is pressed only after the suggestions are seen, so the ON_OPEN and focus lines
            // checked next come from the key press and not from joining.
            s.Send("1 press T");
            s.Expect("[1] nui chat {\"type\":\"ON_OPEN\"}");
            s.Expect("[1] focus chat true true");
        }

        [Fact]
        public void MessagesReachEveryoneUnderTheCharactersName()
        {
            using var s = Session.TwoPlayers();
            s.Send("1 nui chat chatResult {\"message\":\"anyone?\"}");
            // Player 1 has no character yet, so a chat message from them must not show up.
            s.Absent(1, "anyone?");
            s.PlayAs(1, "Jane");
            // ^1 is a chat colour code. The expected args hold "hi all" without it, under the
            // character's name rather than the user's.
            s.Send("1 nui chat chatResult {\"message\":\"^1hi all\"}");
            s.Expect("[2] nui chat ", "\"template\":\"chat\"", "[\"Jane Doe\",\"hi all\"]");
            s.Expect("[1] nui chat ", "[\"Jane Doe\",\"hi all\"]");
            // The server log line joins the user name, the character name in brackets and the
            // player number.
            s.Expect("[server] chat: PDCHAT: Alice Admin C-101 (Jane Doe) (1) - hi all");
            // A chatResult starting with a slash is handled as a command, here /dob for the
            // current character.
            s.Send("1 nui chat chatResult {\"message\":\"/dob\"}");
            s.Expect("[1] nui chat ", "Jane Doe's date of birth");
        }

        [Fact]
        public void MeAndOocReachPlayersNearby()
        {
            using var s = Session.TwoPlayers("Jane", "Bob");
            // /me and /mer reach player 2 while both stand where the session placed them. /ooc
            // below uses the user name instead of the character name.
            s.Send("1 command me waves");
            s.Expect("[2] nui chat ", "\"template\":\"me\"", "[\"Jane Doe\",\"waves\"]");
            s.Send("1 command mer bleeds");
            s.Expect("[2] nui chat ", "\"template\":\"mer\"", "bleeds");
            s.Send("1 command ooc brb");
            s.Expect("[2] nui chat ", "\"template\":\"ooc\"", "[\"Alice Admin C-101\",\"brb\"]");
            // Moving player 2 to 100 0 72 puts them out of reach of proximity messages, so the
            // next /me must reach player 1 and not player 2.
            s.Send("2 pos 100 0 72");
            s.Send("1 command me whispers");
            s.Expect("[1] nui chat ", "whispers");
            s.Absent(1, "[2] nui chat ", "whispers");
            // /gooc still reaches player 2 after the move, unlike /me.
            s.Send("1 command gooc hello all");
            s.Expect("[2] nui chat ", "\"template\":\"gooc\"", "hello all");
            s.Send("1 command clearchat");
            s.Expect("[1] nui chat {\"type\":\"ON_CLEAR\"}");
        }

        [Fact]
        public void RadioIsForFirstRespondersByJurisdiction()
        {
            using var s = Session.TwoPlayers("John", "Bob");
            // John is a first-responder character and Bob is not, so radio text in LS reaches
            // player 1 only.
            s.Send("1 command rt LS 10-8");
            s.Expect("[1] nui chat ", "\"color\":\"rt\"", "[\"John Law\",\"LS\",\"10-8\"]");
            s.Absent(1, "[2] nui chat ", "10-8");
            // BC is refused with a Blaine County message, so the chosen jurisdiction is checked
            // against the sender.
            s.Send("1 command rt BC 10-8");
            s.Expect("[1] nui chat ", "You must be in Blaine County");
            s.Send("1 command rt LS");
            s.Expect("[1] nui chat ", "No message content.");
            // "all" is not taken as a jurisdiction. The whole text becomes the message, and SW is
            // shown as the jurisdiction.
            s.Send("1 command rt all units");
            s.Expect("[1] nui chat ", "[\"John Law\",\"SW\",\"all units\"]");
            s.Send("2 command rt LS hello");
            s.Expect("[2] nui chat ", "You must select a first responder character before using RT.");
            // Raising the server event directly with character id 0 skips the command path, and it
            // is refused because the server has no such character for the sender.
            s.Send("2 serverevent PD:Server:Chat:RT [0, \"LS\", \"sneaky\"]");
            s.Expect("[2] nui chat ", "Server does not have a record of your character.");
        }

        [Fact]
        public void TwotterAndDarkWeb()
        {
            using var s = Session.TwoPlayers("John", "Bob");
            // The registered name comes back with 2 appended, both to the player and in the server
            // log.
            s.Send("2 command settwotter bobby");
            s.Expect("[2] nui chat ", "Twotter account information updated.");
            s.Expect("[server] chat: PDCHAT: Bob Builder C-102 (Bob Stone) (2) - registered Twotter name bobby2");
            s.Send("2 command twotter hello city");
            s.Expect("[1] nui chat ", "[\"[Twotter] bobby2\",\"hello city\"]");
            // Hiding Twotter on player 1 only stops what player 1 receives; the sender still gets
            // their own message.
            s.Send("1 command hidetwottermessages");
            s.Expect("[1] nui chat ", "Twotter messages are now hidden.");
            s.Send("2 command twotter again");
            s.Expect("[2] nui chat ", "again");
            s.Absent(1, "[1] nui chat ", "again");
            s.Send("2 command settwotter bad-name");
            s.Expect("[2] nui chat ", "Username should be alphanumberic and underscores only.");
            s.Send("2 command removetwotter");
            s.Expect("[2] nui chat ", "Twotter account deleted.");
            // With the custom name removed, messages use the default name Bob, and a second
            // removal reports that nothing was set.
            s.Send("2 command twotter default name");
            s.Expect("[2] nui chat ", "[\"[Twotter] Bob\",\"default name\"]");
            s.Send("2 command removetwotter");
            s.Expect("[2] nui chat ", "No custom Twotter name was set.");
            s.Send("2 command settwotter bobby");
            // Rob, another character of the same user, posts as the default Bob rather than
            // bobby2, and switching back restores bobby2, so the custom name is kept per
            // character.
            s.SwitchTo(2, "Rob");
            s.Send("2 command twotter from rob");
            s.Expect("[2] nui chat ", "[\"[Twotter] Bob\",\"from rob\"]");
            s.SwitchTo(2, "Bob");
            s.Send("2 command twotter from bob");
            s.Expect("[2] nui chat ", "[\"[Twotter] bobby2\",\"from bob\"]");

            // Dark Web registration needs a civilian, so John is refused. The 22-character name
            // below is over the 20 limit.
            s.Send("1 command setdw cop");
            s.Expect("[1] nui chat ", "You must have a civilian character selected on the framework to register for the dark web.");
            s.Send("2 command setdw averyveryverylongname1");
            s.Expect("[2] nui chat ", "Username cannot be above 20 characters.");
            s.Send("2 command setdw shadow");
            s.Expect("[server] chat: ", "registered Dark Web name shadow2");
            // Player 1 plays a non-civilian, and the dark web message must not reach them.
            s.Send("2 command dw psst");
            s.Expect("[2] nui chat ", "[\"[Dark Web] shadow2\",\"psst\"]");
            s.Absent(1, "[1] nui chat ", "psst");
        }

        [Fact]
        public void ChatEventsReachTheUi()
        {
            // Raw client events sent to player 1 become chat NUI messages, and the expected JSON
            // shows how each event's arguments are mapped.
            using var s = new Session();
            s.Connect(Session.Alice);
            // chatMessage takes author, colour and text. The colour is kept as the RGB array,
            // multiline is set true, and author and text become args.
            s.Send("1 event chatMessage [\"PD\", [255, 0, 0], \"red text\"]");
            s.Expect("[1] nui chat {\"type\":\"ON_MESSAGE\",\"message\":{\"color\":[255,0,0],\"multiline\":true,\"args\":[\"PD\",\"red text\"]}}");
            // An addMessage object comes through unchanged as the message.
            s.Send("1 event chat:addMessage [{\"args\": [\"plain\"]}]");
            s.Expect("[1] nui chat {\"type\":\"ON_MESSAGE\",\"message\":{\"args\":[\"plain\"]}}");
            // The single entry of the addSuggestions array is sent as one ON_SUGGESTION_ADD.
            s.Send("1 event chat:addSuggestions [[{\"name\": \"/x\", \"help\": \"y\"}]]");
            s.Expect("[1] nui chat {\"type\":\"ON_SUGGESTION_ADD\",\"suggestion\":{\"name\":\"/x\",\"help\":\"y\"}}");
            s.Send("1 event chat:removeSuggestion [\"/x\"]");
            s.Expect("[1] nui chat {\"type\":\"ON_SUGGESTION_REMOVE\",\"name\":\"/x\"}");
            s.Send("1 event chat:addTemplate [\"t1\", \"<b>{0}</b>\"]");
            s.Expect("[1] nui chat {\"type\":\"ON_TEMPLATE_ADD\",\"template\":{\"id\":\"t1\",\"html\":\"<b>{0}</b>\"}}");
        }
    }
}
