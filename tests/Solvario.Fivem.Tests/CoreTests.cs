using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Solvario.Fivem.Tests
{
    /// <summary>
    /// Tests in this collection run one at a time, so the direct call to the fixed API port and the
    /// shared host output do not overlap with another test.
    /// </summary>
    [Collection("host")]
    public class CoreTests
    {
        [Fact]
        public void LoadsTheUsersCharactersAndSpawnLocations()
        {
            using var s = new Session();
            s.Send("connect " + Session.Alice);
            // Alice's characters arrive in the order John then Jane, and spawn location index 1 is
            // Legion Square.
            var data = s.Nui(1, "core", "CORE_SEND_CHARACTERS_AND_DATA");
            Assert.Equal(new[] { "John", "Jane" }, data["characters"].Select(c => (string)c["FirstName"]));
            Assert.Equal("Alice Admin", (string)data["user"]["Name"]);
            Assert.Equal("Legion Square", (string)data["spawnLocations"][1]["LocationName"]);
            s.Expect("[1] focus core true true");

            // Carol and Dana have no user record, so each gets CORE_NO_USER and a closed loading
            // screen; by connect order they are players 2 and 3.
            s.Send("connect Carol steam:110000100000099 license:carol");
            s.Nui(2, "core", "CORE_NO_USER");
            s.Expect("[2] loading screen closed");
            s.Send("connect Dana steam:110000100000003 license:dana");
            s.Nui(3, "core", "CORE_NO_USER");
            s.Expect("[3] focus core true true");
            s.Expect("[3] loading screen closed");
        }

        [Fact]
        public async Task CreatesEditsAndDeletesCharacters()
        {
            using var s = new Session();
            s.Connect(Session.Bob);
            // Bob asks to delete and rename character 2, which is Jane, one of Alice's characters.
            // The direct API read at the end still returns Jane, so neither request may take
            // effect.
            s.Send("1 serverevent PD:Client:Framework:DeleteCharacter [2]");
            s.Send("1 serverevent PD:Client:Framework:UpdateCharacter [\"edit\", [2, \"{\\\"firstName\\\":\\\"Mallory\\\"}\"]]");
            var zone = Environment.GetEnvironmentVariable("TZ");
            // Under Asia/Tokyo, nine hours ahead of UTC, a birth date handled as local midnight
            // would turn into 1995-04-01 in UTC. The check below requires 1995-04-02 to survive.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            // .NET caches the local time zone, so the cache is cleared after changing TZ and again
            // after restoring it.
            TimeZoneInfo.ClearCachedData();
            JToken nina;
            try
            {
                s.Post(1, "core", "createNewCharacter", new { firstName = "Nina", lastName = "Row", gender = "F", money = "200", deptId = "4", dob = "1995-04-02" });
                nina = s.Nui(1, "core", "CORE_SEND_CHARACTERS_AND_DATA")["characters"].Single(c => (string)c["FirstName"] == "Nina");
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
            Assert.Equal("1995-04-02", ((DateTime)nina["DateOfBirth"]).ToString("yyyy-MM-dd"));
            s.Expect("[1] nui core ", "Character successfully saved");

            // The edit finds the character by the id of the created record. The API log shows PUT
            // answered with 200, and the deletion below shows DELETE answered with 204.
            s.Post(1, "core", "editExistingChar", new { firstName = "Nina", lastName = "Lane", gender = "F", deptId = "4", dob = "1995-04-02", charid = (string)nina["CharacterId"] });
            Assert.Contains(s.Nui(1, "core", "CORE_SEND_CHARACTERS_AND_DATA")["characters"], c => (string)c["LastName"] == "Lane");
            s.ExpectApi($"PUT /api/character/update/{nina["CharacterId"]} 200");

            s.Post(1, "core", "deleteCharacter", new { charid = (string)nina["CharacterId"] });
            Assert.DoesNotContain(s.Nui(1, "core", "CORE_SEND_CHARACTERS_AND_DATA")["characters"], c => (string)c["FirstName"] == "Nina");
            s.Expect("[1] nui core ", "Character successfully deleted");
            s.ExpectApi($"DELETE /api/character/delete/{nina["CharacterId"]} 204");

            // Without lastName the creation fails, and the UI gets a FRAMEWORK_ERROR_MESSAGE.
            s.Post(1, "core", "createNewCharacter", new { firstName = "Nina", gender = "F", money = "200", deptId = "4", dob = "1995-04-02" });
            s.Nui(1, "core", "FRAMEWORK_ERROR_MESSAGE");

            using var http = new HttpClient();
            // The direct API read is made with the key header, and Jane must still be among user
            // 1's characters.
            http.DefaultRequestHeaders.Add("X-SELTARIA-FIVEMKEY", "local-dev-key");
            Assert.Contains("\"FirstName\":\"Jane\"", await http.GetStringAsync("http://127.0.0.1:5000/api/character/getUserCharacters/1"));
        }

        [Fact]
        public void PlayingAsACharacterReachesEveryResource()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            s.PlayAs(1, "Jane");
            // Playing as Jane sets player 1's CharacterId state to 2 and its CharacterName, hides
            // the core UI and sends her cash of 5000.
            s.Expect("[host] state player:1 CharacterId 2");
            s.Expect("[host] state player:1 CharacterName \"Jane Doe\"");
            s.Expect("[server] maintenance: ", "to CIV and Alice Admin C-101");
            s.Expect("[1] nui core ", "CORE_HIDE_UI");
            s.Expect("[1] nui economy ", "UPDATE_CASH", "5000");

            s.Send("1 nui chat chatResult {\"message\":\"hello\"}");
            s.Expect("[1] nui chat ", "Jane Doe", "hello");

            // Under de-DE the comma is the decimal separator. The teleport to 428.20 -984.50 29.70
            // shows the coordinate strings are still parsed and printed with a dot.
            Session.InCulture("de-DE", () => s.SwitchTo(1, "John", "428.2", "-984.5", "29.7"));
            s.Expect("[1] switch out");
            s.Expect("[1] teleport 428.20 -984.50 29.70");
        }

        [Fact]
        public void SpawningIntoAnOwnershipEntersTheProperty()
        {
            using var s = new Session();
            s.Connect(Session.Bob);
            var character = s.Character(1, "Bob");
            // Spawning with ownershipId 1 loads the grove_flat_b IPL and teleports to that
            // interior's coordinates.
            s.Post(1, "core", "spawnAsAt", new { json = character, ownershipId = "1" });
            s.Expect("[1] ipl load grove_flat_b");
            s.Expect("[1] teleport -1010.00 -1000.00 -50.00");
        }

        [Fact]
        public void SettingsOwnershipsAndClosing()
        {
            using var s = new Session();
            s.Connect(Session.Bob);
            // NUI posts carry booleans as strings. With cloud spawning saved as off, spawning Bob
            // at 10 20 30 must teleport there and write no switch out line.
            s.Post(1, "core", "saveSettings", new { cloud = "false", dark = "false" });
            s.Nui(1, "core", "CORE_HIDE_UI");
            s.Send("1 command framework");
            var data = s.Nui(1, "core", "CORE_SEND_CHARACTERS_AND_DATA");
            Assert.False((bool)data["settings"]["IsCloudSpawningEnabled"]);
            s.PlayAs(1, "Bob", "10", "20", "30");
            s.Expect("[1] teleport 10.00 20.00 30.00");
            Assert.DoesNotContain(s.Host.Output, l => l == "[1] switch out");

            // The ownerships listed for character 3 start with Grove Flat B.
            s.Post(1, "core", "getOwnershipsFor", new { charid = "3" });
            Assert.Equal("Grove Flat B", (string)s.Nui(1, "core", "CORE_SENT_OWNERSHIPS")["data"][0]["Property"]["PropertyName"]);
            s.Post(1, "core", "exitUI", new { });
            s.Nui(1, "core", "CORE_HIDE_UI");
            // forceQuit drops player 1 from the server.
            s.Post(1, "core", "forceQuit", new { });
            s.Expect("[server] drop 1 ");
        }

        [Fact]
        public void DobNeedsACharacter()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            s.Send("1 command dob");
            s.Expect("[1] nui chat ", "You must select a character");
            s.PlayAs(1, "Jane");
            // A spawn request with invalid JSON is logged and leaves Jane selected, as the /dob
            // answer after it shows.
            s.Post(1, "core", "spawnAsAt", new { json = "not json" });
            s.Expect("[1] core: Provided JSON could not be cast to type Character");
            s.Send("1 command dob");
            s.Expect("[1] nui chat ", "Jane Doe's date of birth is: 07/21/1992");
        }

        [Fact]
        public void AreaOfPatrolComesFromTheApi()
        {
            using var s = new Session();
            s.Send("connect " + Session.Alice);
            Assert.Equal("Los Santos", (string)s.Nui(1, "core", "AOP_UPDATE")["message"]);
        }

        [Fact]
        public void FrameworkMessagesUseTheirTemplates()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            // Template number 3 is sent with the FrameworkChatMsgRed template id, and the text
            // becomes the second arg.
            s.Send("1 event PD:Client:Framework:sendFrameworkMessageTemplate [3, \"Stop\"]");
            var message = s.Nui(1, "chat", "ON_MESSAGE")["message"];
            Assert.Equal("FrameworkChatMsgRed", (string)message["templateId"]);
            Assert.Equal("Stop", (string)message["args"][1]);
        }

        [Fact]
        public void AnswersOtherServerResources()
        {
            using var s = new Session();
            // The request carries callback id 7, which comes back with the Sultan vehicle found
            // for plate abc123.
            s.Send("server listen PD:Server:Framework:CB:GetVehicleByPlate");
            s.Send("server event PD:Server:Framework:GetVehicleByPlate [7, \"abc123\"]");
            s.Expect("[server] event PD:Server:Framework:CB:GetVehicleByPlate [7,", "Sultan");

            s.Send("server listen PD:Server:CB:Return");
            // GetCurrentAop answers through the PD:Server:CB:Return event with the caller's id g-1
            // and a list holding the area.
            s.Send("server event PD:Server:CB:GetCurrentAop [\"g-1\", []]");
            s.Expect("[server] event PD:Server:CB:Return [\"g-1\",[\"Los Santos\"]]");

            // StartPatrolLog for player 2 shows up as an API patrol start call.
            s.Send("server event PD:Server:Framework:StartPatrolLog [2]");
            s.ExpectApi("api patrol start 2 local-dev");
        }
    }
}
