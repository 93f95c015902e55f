/*
 * Covers the commands that show a character's documents. /id prints the character's own name and
 * birth date. /showid and /showfakeid send a driver's licence to the nearest player or to a given
 * one, and /viewlastid reopens the last licence received. /showbadge shows a first responder's
 * badge. The tests check each error message that comes back when no character, licence or nearby
 * player is found.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Solvario.Fivem.Tests
{
    [Collection("host")]
    public class ShowIdTests
    {
        [Fact]
        public void IdShowsNameAndDateOfBirth()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            s.PlayAs(1, "Jane");
            s.Send("1 command id");
            // In the C# literal, \\n matches a backslash followed by n in the printed
            // notification.
            s.Expect("[1] notify ~o~Name: Jane Doe\\nDOB: 07/21/1992");
        }

        [Fact]
        public void ShowsTheLicenceToTheNearestOrGivenPlayer()
        {
            using var s = Session.TwoPlayers("Jane", "Bob");
            // With no target given, the nearest player gets the licence. Here that is Bob.
            s.Send("1 command showid");
            s.Expect("[1] notify ~o~Drivers License\\nName: Jane Doe");
            s.Expect("[1] anim random@atm_robbery@return_wallet_male return_wallet_positive_b_player");
            s.Expect("[server] showid: SHOWID: ", "has showed a driver's license to");
            var shown = s.Nui(2, "showid", "displayLicense");
            Assert.Equal("Jane", (string)shown["license"]["FirstName"]);
            Assert.False((bool)shown["isFake"]);
            // The player field holds the server id of the player who showed the licence.
            Assert.Equal(1, (int)shown["player"]);

            s.Send("2 command viewlastid");
            Assert.Equal("Jane", (string)s.Nui(2, "showid", "displayLicense")["license"]["FirstName"]);

            // Bob is moved far away, but an explicit target id still reaches him.
            s.Send("2 pos 500 500 72");
            s.Send("1 command showfakeid 2");
            var fake = s.Nui(2, "showid", "displayLicense");
            Assert.True((bool)fake["isFake"]);
            Assert.NotEqual("Jane", (string)fake["license"]["FirstName"]);

            // A CDL is put ahead of the driver's licence in Jane's list. Showing her id must still
            // send DL100001, so the licence is not simply the first entry in the list.
            var jane = JObject.Parse(s.Character(1, "Jane"));
            ((JArray)jane["Licenses"]).Insert(0, new JObject { ["CharacterId"] = 2, ["LicenseType"] = "CDL", ["DisplayId"] = "CDL900001", ["IssuedAt"] = "2020-01-01T00:00:00Z" });
            // The changed character is sent as one JSON string wrapped in an array.
            s.Send("1 event PD:Framework:CharacterChanged " + new JArray(jane.ToString(Formatting.None)).ToString(Formatting.None));
            s.Send("1 command showid 2");
            Assert.Equal("DL100001", (string)s.Nui(2, "showid", "displayLicense")["license"]["DisplayId"]);
        }

        [Fact]
        public void ShowIdChecks()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            s.Send("1 command viewlastid");
            // Before anyone has shown a licence, viewlastid opens the display with a null licence.
            s.Expect("[1] nui showid ", "\"license\":null");
            s.Send("1 command showid");
            s.Expect("[1] notify ~r~No one found to show your license to.");
            s.Connect(Session.Bob);
            s.Send("1 command showid");
            // Bob is now connected, but Alice plays no character yet.
            s.Expect("[1] notify ~r~Unable to find your character.");
            s.PlayAs(1, "John");
            s.Send("1 command showfakeid");
            s.Expect("[1] notify ~r~You do not have a Drivers License.");
            s.Send("2 pos 10 0 72");
            s.Send("1 command showid");
            // Bob is 10 units away and is not treated as near enough.
            s.Expect("[1] notify ~r~No one found to show your license to.");
        }

        [Fact]
        public void FirstRespondersShowTheirBadge()
        {
            using var s = Session.TwoPlayers("John", "Bob");
            // John's badge names him as Officer, and player 2 receives his unit number and rank.
            s.Send("1 command showbadge");
            s.Expect("[1] notify ~o~Badge: Officer John Law");
            var badge = s.Nui(2, "showid", "displayBadge")["badge"];
            Assert.Equal("1A-01", (string)badge["UnitNumber"]);
            Assert.Equal("Officer", (string)badge["Rank"]);
        }
    }
}
