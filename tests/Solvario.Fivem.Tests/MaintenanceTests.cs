using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Solvario.Fivem.Tests
{
    [Collection("host")]
    public class MaintenanceTests
    {
        [Fact]
        public void TracksConnectionsAndRefusesWhatIsNotPending()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            // The last Send was the connect inside Connect, so this log line, the state line and
            // the patrol start must all follow that connect.
            s.Expect("[server] maintenance: MAINTENANCE: Alice Admin (1) processed, marked as connected, and removed from pending list.");
            s.Expect("[host] state player:1 UserId 1");
            s.ExpectApi("api patrol start 1 local-dev");
            // A client is not allowed to fire this event, so it is logged as an attempt and not
            // acted on. The same holds for RemovePlayerFromQueue below.
            s.Send("1 serverevent PD:Server:Maintenance:NewConnection [\"alice\", \"Fake\", 9]");
            s.Expect("[server] maintenance: ", "attempted to trigger a server only event (PD:Server:Maintenance:NewConnection)");
            s.Send("1 serverevent PD:Server:Maintenance:RemovePlayerFromQueue [\"1\"]");
            s.Expect("[server] maintenance: ", "attempted to trigger a server only event (PD:Server:Maintenance:RemovePlayerFromQueue)");
            s.Send("1 serverevent PD:Server:Maintenance:UpdatePlayer [2, \"Alice Admin C-101\", \"CIV\", \"Alice Admin 1A-01\", \"CIV\"]");
            s.ExpectApi("api patrol event 1 2 local-dev");
            // Player 1 is already marked as connected and is no longer pending, so ProcessPlayer
            // ends in a drop with error code 8.
            s.Send("1 serverevent PD:Server:Maintenance:ProcessPlayer []");
            s.Expect("[server] maintenance: ", "connected, but their license was not pending. Disconnecting.");
            s.Expect("[server] drop 1 ", "Error Code: 8");
        }

        [Fact]
        public void ConsoleCommandsOnlyFromTheConsole()
        {
            using var s = Session.TwoPlayers();
            s.Send("server playerlist");
            s.Expect("[server] maintenance: MAINTENANCE: There are currently 2 active players, and 0 pending players.");
            // Server id 2 is Bob, who TwoPlayers connects second.
            s.Send("server ping 2");
            s.Expect("[server] maintenance: MAINTENANCE: Bob Builder (2) has a ping of ");
            // When sent by a player, both kick and playerlist are logged as attempts and not run.
            s.Send("1 command kick 2");
            s.Expect("[server] maintenance: ", "(1) attempted to trigger a console only command \"kick\".");
            s.Send("1 command playerlist");
            s.Expect("[server] maintenance: ", "(1) attempted to use a console only command \"playerlist\".");
            // No connected player has server id 7, so the kick is refused and nobody is dropped.
            s.Send("server kick 7");
            s.Expect("[server] maintenance: MAINTENANCE: 7 is not a valid Server ID");
            s.Send("server kick 2 spamming");
            s.Expect("[server] drop 2 spamming");
            // The disconnect log line may come some time after the drop, so this waits up to 10
            // seconds. The patrol for user 2 must then end at the API.
            s.Expect(10, "[server] maintenance: MAINTENANCE: Bob Builder (bob) disconnected, removing from players list.");
            s.ExpectApi("api patrol end 2 local-dev");
        }

        [Fact]
        public async Task HttpPlayersAndKick()
        {
            using var s = Session.TwoPlayers();
            using var http = new HttpClient();
            var players = JArray.Parse(await http.GetStringAsync("http://127.0.0.1:30120/maintenance/players"));
            // The names come back in connection order, Alice first.
            Assert.Equal(new[] { "Alice Admin", "Bob Builder" }, players.Select(p => (string)p["Name"]));

            // Alice joins again as 3, then her old client (1) picks a character: her entry moves back to 1
            s.Connect(Session.Alice);
            s.Send("1 serverevent PD:Server:Maintenance:UpdatePlayer [2, \"Alice Admin C-101\", \"CIV\", \"\", \"\"]");
            s.Expect("[server] maintenance: ", "Updating player list entry.");
            players = JArray.Parse(await http.GetStringAsync("http://127.0.0.1:30120/maintenance/players"));
            // After the update, the entry with handle "1" exists again and is flagged as staff.
            Assert.True((bool)players.Single(p => (string)p["Handle"] == "1")["IsStaff"]);

            // Any path under /maintenance other than the known ones answers 404.
            Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("http://127.0.0.1:30120/maintenance/other")).StatusCode);
            // A body without a usable id is a bad request. A steamId alone is refused as well.
            Assert.Equal(HttpStatusCode.BadRequest, await Kick(http, "{\"reason\":\"x\"}"));
            Assert.Equal(HttpStatusCode.BadRequest, await Kick(http, "{\"steamId\":\"123\"}"));
            // Bob's discord id finds player 2: the endpoint answers 204 and drops him with the
            // given reason.
            Assert.Equal(HttpStatusCode.NoContent, await Kick(http, "{\"discordId\":\"100000000000000002\",\"reason\":\"bye\"}"));
            s.Expect("[server] drop 2 bye");

            // a caller whose address is not in whitelisted_ips
            using var other = new HttpClient(new SocketsHttpHandler
            {
                ConnectCallback = async (context, token) =>
                {
                    var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socket.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0));
                    await socket.ConnectAsync(context.DnsEndPoint.Host, context.DnsEndPoint.Port, token);
                    return new NetworkStream(socket, true);
                }
            });
            Assert.Equal(HttpStatusCode.Unauthorized, (await other.GetAsync("http://127.0.0.1:30120/maintenance/players")).StatusCode);
        }

        [Fact]
        public void ScopeChangesAreRelayed()
        {
            using var s = Session.TwoPlayers();
            // Player 1 subscribes to both scope events. Moving player 2 far away and then back
            // must fire one event each, naming server id 2.
            s.Send("1 listen PD:Client:PlayerLeftScope");
            s.Send("1 listen PD:Client:PlayerEnteredScope");
            s.Send("2 pos 1000 1000 72");
            s.Expect("[1] event PD:Client:PlayerLeftScope [2]");
            s.Send("2 pos 10 10 72");
            s.Expect("[1] event PD:Client:PlayerEnteredScope [2]");
        }

        /// <summary>
        /// Posts the body as JSON to the kick endpoint and returns only the status code, so callers
        /// can compare it directly.
        /// </summary>
        private static async Task<HttpStatusCode> Kick(HttpClient http, string body)
        {
            return (await http.PostAsync("http://127.0.0.1:30120/maintenance/kickplayer", new StringContent(body, Encoding.UTF8, "application/json"))).StatusCode;
        }
    }
}
