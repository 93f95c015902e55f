using Xunit;

namespace Solvario.Fivem.Tests
{
    [Collection("host")]
    public class LivemapTests
    {
        [Fact]
        public void PositionsAndDropsReachTheLiveMap()
        {
            using var s = new Session();
            s.ExpectApi("livemap connected local-dev");
            s.Connect(Session.Alice);
            s.Send("1 vehicle LIVE01 Sultan Sports MetallicRed");
            s.Send("1 pos 120 -900 30 90");
            var update = s.ExpectApi("\"vehiclePlate\":\"LIVE01\"", 90);
            Assert.Contains("\"userId\":1", update);
            // The heading is sent as 90 and is expected back as 270.
            Assert.Contains("\"heading\":270", update);
            s.Send("drop 1");
            Assert.Contains("\"userId\":1", s.ExpectApi("livemap drop players", 10));
        }
    }
}
