/*
 * Drives the /priority command through two players. The tests cover start, end, the cooldown and
 * holds, and the rule that only one priority runs at a time. They also check who may end a
 * priority, and how a starter's disconnect turns into a five-minute countdown that a return or a
 * transfer stops. Alice acts as staff: she may hold priorities and end Bob's. Bob may do neither.
 */
using Xunit;

namespace Solvario.Fivem.Tests
{
    [Collection("host")]
    public class PriorityTests
    {
        [Fact]
        public void PriorityCommandSendsTheServersEvents()
        {
            using var s = Session.TwoPlayers();
            s.PlayAs(2, "Bob");
            s.Expect("[2] notify Priority: ~g~Priorities available~s~");
            // The short argument s starts a priority, as the server log line shows. Further down,
            // e ends one.
            s.Send("2 command priority s");
            s.Expect("[server] priority: PRIORITY: Bob (2) started a priority.");
            s.Expect("[1] notify Priority: ~r~Priority in progress~s~ (Bob)");
            // With no argument, the command only prints its usage in chat.
            s.Send("2 command priority");
            s.Expect("[2] nui chat ", "Usage: /priority");
            s.Send("2 command priority end");
            // Ending a priority starts a 45-minute cooldown.
            s.Expect("[2] notify Priority: ~y~Priority cooldown~s~: 45 minute(s)");
            s.Send("1 command priority hold 10");
            s.Expect("[1] notify Priority: ~o~Priorities on hold~s~ for 10 minute(s)");
        }

        [Fact]
        public void OnePriorityAtATimeEndedByItsStarterOrStaff()
        {
            using var s = Session.TwoPlayers();
            s.Send("2 command priority start");
            s.Expect("[2] notify Priority: ~r~Priority in progress~s~");
            s.Send("1 command priority start");
            s.Expect("[1] nui chat ", "There is already an ongoing priority.");
            s.Send("1 command priority transfer");
            s.Expect("[1] nui chat ", "The starter of the priority must be disconnected");
            s.Send("1 command priority e");
            s.Expect("[server] priority: PRIORITY: Alice (1) ended the current priority.");
            s.Send("2 command priority start");
            // The cooldown set by the previous end blocks a new start.
            s.Expect("[2] nui chat ", "There is currently an active priority timer.");
            s.Send("2 command priority hold 5");
            s.Expect("[2] nui chat ", "You do not have access to this command.");
            // Holds accept 0 to 60 minutes. A hold of 0 makes priorities available again at once.
            s.Send("1 command priority hold 61");
            s.Expect("[1] nui chat ", "Priority hold duration must be between 0 and 60 minutes.");
            s.Send("1 command priority hold 0");
            s.Expect("[1] notify Priority: ~g~Priorities available~s~");
            s.Send("1 command priority start");
            s.Expect("[1] notify Priority: ~r~Priority in progress~s~ (Alice)");
            s.Send("2 command priority end");
            // Bob has no staff rights, so he cannot end Alice's priority.
            s.Expect("[2] nui chat ", "Only the starter of the priority may end the priority.");
        }

        [Fact]
        public void StartersDropEndsItUnlessTheyReturnOrHandItOver()
        {
            using var s = Session.TwoPlayers();
            s.Send("2 command priority start");
            s.Expect("[1] notify Priority: ~r~Priority in progress~s~ (Bob)");
            s.Send("drop 2");
            // Once the starter drops, the priority counts down five minutes before it ends.
            s.Expect("[1] notify Priority: ~r~Priority in progress~s~ (Bob, disconnected: ends in 5 minute(s))");
            // Bob reconnects and gets server id 3. The priority is credited to him again and the
            // countdown stops, so the drop below targets id 3.
            s.Send("connect " + Session.Bob);
            s.Expect("[1] notify Priority: ~r~Priority in progress~s~ (Bob)");
            s.Send("drop 3");
            s.Expect("[1] notify ", "disconnected: ends in 5 minute(s)");
            // The server's player list names player 1 Jane Doe, so the transfer below is logged
            // and shown under that name.
            s.Send("server event PD:Server:UpdatedPlayerList [\"{\\\"1\\\":\\\"Jane Doe\\\"}\"]");
            // A transfer is allowed only while the starter is disconnected. Earlier in this test
            // it was refused while Bob was online.
            s.Send("1 command priority transfer");
            s.Expect("[server] priority: PRIORITY: Jane Doe (1) transferred the ownership of the current priority.");
            s.Expect("[1] notify Priority: ~r~Priority in progress~s~ (Jane Doe)");
        }
    }
}
