/*
 * Covers the properties resource at the address 1 Grove Street. The tests check its blip, marker
 * and help text, the menu and previewing an interior. They also cover buying, entering, leaving
 * and selling a flat, and knocking at a resident's door. OpenMenu, Knock and Press walk the menu
 * by sending key presses. After each enter, they wait for the next menu line, so every later
 * Expect only sees output printed after that line. The interior of a property is at -1000 -1000
 * -50, and Bob's flat puts him at -1010 -1000 -50.
 */
using Xunit;

namespace Solvario.Fivem.Tests
{
    [Collection("host")]
    public class PropertiesTests
    {
        /// <summary>
        /// The spot in front of the door where the property can be interacted with. It sits one
        /// unit off the address itself, which is at 100 -1900 24.
        /// </summary>
        private const string Door = "100 -1901 24";

        /// <summary>Opens the property menu at 1 Grove Street and walks it with the given key presses.</summary>
        private static void OpenMenu(Session s, int id, params string[] keys)
        {
            s.Send($"{id} pos {Door}");
            s.Send("wait 1"); // the nearest address is looked up twice a second
            s.Send($"{id} press E");
            s.Expect($"[{id}] properties: menu: \"1 Grove Street\"");
            // Keys other than enter are sent without waiting, so each of them must take effect
            // before the next enter is handled.
            Press(s, id, keys);
        }

        /// <summary>Knocks on Bob Stone's door through the visit menu, once the residents have loaded.</summary>
        private static void Knock(Session s)
        {
            // Down and enter reach the Visit Property submenu. Its only resident is Bob Stone, who
            // is selected by the final enter.
            OpenMenu(s, 1, "down", "enter");
            s.Expect("[1] properties: menu: \"Visit Property\" (~y~Knock on a residents door~s~): \"Bob Stone\" | \"~o~Go Back~s~\"");
            Press(s, 1, "enter");
        }

        private static void Press(Session s, int id, params string[] keys)
        {
            foreach (var key in keys)
            {
                s.Send($"{id} press {key}");
                if (key == "enter")
                {
                    // The enter just sent opens or changes a menu, or closes it, so the next menu
                    // line is awaited before the test moves on.
                    s.Expect($"[{id}] properties: menu: ");
                }
            }
        }

        [Fact]
        public void MarkerHelpAndMenuAtAnAddress()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            s.PlayAs(1, "Jane");
            s.Expect("[1] blip add ", "100.00 -1900.00 24.00 sprite=350 color=White name=Property");
            s.Send("1 pos 100 -1920 24");
            s.Expect("[1] marker VerticalCylinder 100.00 -1900.00 24.00");
            // At 20 units from the address the marker is drawn, but for one second no interaction
            // prompt appears. The prompt does appear once the player stands at Door.
            s.Absent(1, "[1] help Press ~INPUT_CONTEXT~ to interact");
            s.Send("1 pos " + Door);
            s.Expect("[1] help Press ~INPUT_CONTEXT~ to interact with this property");
            OpenMenu(s, 1);
            s.Expect("[1] properties: menu: \"1 Grove Street\" (Property Management): \"Available Properties\" [→→→] | \"Visit Property\" [→→→] | \"~r~Close Menu~s~\"");
            // From the first item, up wraps to Close Menu, so enter closes the menu.
            Press(s, 1, "up", "enter");
            s.Expect("[1] properties: menu: closed");
        }

        [Fact]
        public void PreviewBuyEnterAndExit()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            s.PlayAs(1, "Jane");
            OpenMenu(s, 1, "enter", "enter", "enter");
            s.Expect("[1] teleport -1000.00 -1000.00 -50.00");
            s.Expect("[1] help ~y~PROPERTY PREVIEW~s~ - Viewing property");
            // Pressing E during a preview returns the player to Door.
            s.Send("1 press E");
            s.Expect("[1] teleport 100.00 -1901.00 24.00");

            OpenMenu(s, 1, "enter", "enter", "down", "enter");
            // Before the purchase, the confirmation shows Flat A's price and what remains to be
            // paid.
            s.Expect("[1] properties: menu: \"Purchase Grove Flat A?\" (Price: $2,500 | Remaining: $2,500)");
            Press(s, 1, "enter");
            s.Expect("[1] notify ~g~Successfully purchased Grove Flat A~s~");
            s.Expect("[1] nui economy {\"type\":\"UPDATE_CASH\",\"cash\":2500.0}");
            // Once the flat is owned, the address blip becomes the blue Owned Property sprite.
            s.Expect("[1] blip add ", "100.00 -1900.00 24.00 sprite=40 color=Blue name=Owned Property");

            OpenMenu(s, 1);
            s.Expect("[1] properties: menu: \"1 Grove Street\" (Property Management): \"Enter Your Property\"");
            Press(s, 1, "enter");
            s.Expect("[1] ipl load grove_flat_a");
            s.Expect("[1] teleport -1000.00 -1000.00 -50.00");
            s.Expect("[1] help Press ~INPUT_CONTEXT~ to exit the property");
            s.Send("1 press E");
            s.Expect("[1] ipl remove grove_flat_a");
            // Leaving the flat puts the player at the address itself, not at Door.
            s.Expect("[1] teleport 100.00 -1900.00 24.00");
        }

        [Fact]
        public void SellingAndTheCashCheck()
        {
            using var s = new Session();
            s.Connect(Session.Bob);
            s.PlayAs(1, "Bob");
            // Bob cannot afford the flat he tries to buy, so nothing is bought.
            OpenMenu(s, 1, "down", "down", "enter", "enter", "down", "enter");
            s.Expect("[1] notify ~r~Insufficient funds~s~");

            OpenMenu(s, 1, "down", "enter", "enter", "down", "enter");
            // $2,250 is 75% of an original price of $3,000. Bob's cash becomes $2,550, so he held
            // $300 before the sale.
            s.Expect("[1] properties: menu: \"Sell Grove Flat B?\" (You will receive $2,250 (75% of the original price))");
            Press(s, 1, "enter");
            s.Expect("[1] notify ~g~Successfully sold Grove Flat B for $2,250~s~");
            s.Expect("[1] nui economy {\"type\":\"UPDATE_CASH\",\"cash\":2550.0}");
            // The sale deletes ownership 1 through the API, which answers 204.
            s.ExpectApi("DELETE /api/property/ownership/1 204");
        }

        [Fact]
        public void KnockingAcceptedAndDenied()
        {
            using var s = Session.TwoPlayers();
            // Spawning with ownershipId 1 puts Bob inside the flat and hides player 1 from him.
            s.Post(2, "core", "spawnAsAt", new { json = s.Character(2, "Bob"), ownershipId = "1" });
            s.Expect("[2] teleport -1010.00 -1000.00 -50.00");
            s.Expect("[2] conceal 1 true");
            s.Send("2 pos -1005 -1000 -50"); // off the exit marker, whose help would hide the knock prompt
            s.PlayAs(1, "Jane");
            Knock(s);
            s.Expect("[1] notify ~y~Knocking at Bob Stone's door...~s~");
            s.Expect("[1] notify ~g~Someone heard your knock.~s~");
            s.Expect("[2] sound DOOR_BUZZ MP_PLAYER_APARTMENT");
            s.Expect("[2] help ~y~Jane Doe~s~ is at the door! Press ~g~Y~s~ to accept, or ~r~N~s~ to deny.");
            // N denies the knock. Y grants it: Jane is moved to Bob's spot inside and becomes
            // visible to him again.
            s.Send("2 press N");
            s.Expect("[1] notify ~r~Bob Stone denied you access to their home~s~");

            Knock(s);
            s.Expect("[2] help ~y~Jane Doe~s~ is at the door!");
            s.Send("2 press Y");
            s.Expect("[1] notify ~g~Bob Stone granted you access to their home!~s~");
            s.Expect("[2] notify ~g~Jane Doe has entered your property~s~");
            s.Expect("[1] teleport -1010.00 -1000.00 -50.00");
            s.Expect("[2] conceal 1 false");
        }

        [Fact]
        public void LeavingThePropertyShowsThosePlayersAgain()
        {
            using var s = Session.TwoPlayers();
            s.PlayAs(1, "Jane", "102", "-1902", "24");
            s.Post(2, "core", "spawnAsAt", new { json = s.Character(2, "Bob"), ownershipId = "1" });
            s.Expect("[2] conceal 1 true");
            s.Expect("[2] help Press ~INPUT_CONTEXT~ to exit the property");
            // Leaving the flat with E makes player 1 visible again before the exit teleport.
            s.Send("2 press E");
            s.Expect("[2] conceal 1 false");
            s.Expect("[2] teleport 100.00 -1900.00 24.00");
        }

        [Fact]
        public void KnockingWhenTheOwnerIsAway()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            s.PlayAs(1, "Jane");
            Knock(s);
            // Nobody is inside the flat, so the knock is not heard.
            s.Expect("[1] notify ~r~No one is home.~s~");

            s.Connect(Session.Bob);
            s.PlayAs(2, "Bob");
            Knock(s);
            s.Expect("[2] help ~y~Jane Doe~s~ is at the door!");
            s.Send("2 press Y");
            // Bob is connected but not inside the flat, so accepting the knock fails for Jane.
            s.Expect("[1] notify ~y~Bob Stone is no longer in their property. ~r~(Error visiting)");
        }
    }
}
