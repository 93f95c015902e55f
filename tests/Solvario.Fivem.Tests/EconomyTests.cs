/*
 * Economy scenarios: the cash HUD, bank accounts at an ATM, the checks on them, guards against
 * other players and raw events, map blips, salaries, giving cash, and cash changes raised by other
 * resources. Cash is traced through UPDATE_CASH messages, starting from 5000 for Jane and 300 for
 * Bob, so each expected value follows from the steps before it.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Solvario.Fivem.Tests
{
    [Collection("host")]
    public class EconomyTests
    {
        [Fact]
        public void CashDisplayFollowsTheHud()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            s.PlayAs(1, "Jane");
            s.Expect("[1] nui economy {\"type\":\"UPDATE_CASH\",\"cash\":5000.0}");
            s.Send("1 hud hidden");
            s.Expect("[1] nui economy {\"type\":\"TOGGLE_HUD\",\"show\":false}");
            s.Send("1 hud shown");
            s.Expect("[1] nui economy {\"type\":\"TOGGLE_HUD\",\"show\":true}");
            // The raw ToggleHUD event hides the HUD. PeekHUD shows it, and the hide that follows
            // is expected with 6 passed to Expect.
            s.Send("1 event PD:Client:Economy:ToggleHUD [false]");
            s.Expect("[1] nui economy {\"type\":\"TOGGLE_HUD\",\"show\":false}");
            s.Send("1 event PD:Client:Economy:PeekHUD []");
            s.Expect("[1] nui economy {\"type\":\"TOGGLE_HUD\",\"show\":true}");
            s.Expect(6, "[1] nui economy {\"type\":\"TOGGLE_HUD\",\"show\":false}");
        }

        [Fact]
        public void BankAccountsAtAnAtm()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            s.PlayAs(1, "Jane");
            // E does nothing away from an ATM. At 147.72 -1035.45 29.34 a help prompt appears, and
            // E then opens the bank UI with no accounts.
            s.Send("1 press E");
            s.Absent(1, "ECONOMY_ENABLE_MAIN_UI");
            s.Send("1 pos 147.72 -1035.45 29.34");
            s.Expect("[1] help Press ~y~E ~w~to access this ATM.");
            s.Send("1 press E");
            Assert.Empty(s.Nui(1, "economy", "ECONOMY_ENABLE_MAIN_UI")["bankAccounts"]);
            s.Expect("[1] focus economy true true");

            // A deposit of 1000 at location 40 opens a FLEECA account and lowers cash from 5000 to
            // 4000.
            s.Post(1, "economy", "CreateAccount", new { name = "Savings", initDeposit = 1000, closestLoc = 40 });
            var account = s.Nui(1, "economy", "ECONOMY_ENABLE_MAIN_UI")["bankAccounts"][0];
            Assert.Equal("FLEECA", (string)account["FinancialInstitution"]);
            s.Expect("[1] nui economy {\"type\":\"UPDATE_CASH\",\"cash\":4000.0}");

            // Under de-DE, where the dot groups thousands, 500.5 must still be read as five
            // hundred and a half. The balance becomes 1000 + 500.5 = 1500.5 and cash becomes 4000
            // - 500.5 = 3499.5.
            Session.InCulture("de-DE", () =>
            {
                s.Post(1, "economy", "DepositCash", new { id = 1, amount = 500.5 });
                Assert.Equal(1500.5, (double)s.Nui(1, "economy", "ECONOMY_ENABLE_MAIN_UI")["bankAccounts"][0]["Balance"]);
            });
            s.Expect("[1] nui economy {\"type\":\"UPDATE_CASH\",\"cash\":3499.5}");
            // Withdrawing 200 leaves a balance of 1300.5 and raises cash to 3699.5.
            s.Post(1, "economy", "WithdrawCash", new { id = 1, amount = 200 });
            Assert.Equal(1300.5, (double)s.Nui(1, "economy", "ECONOMY_ENABLE_MAIN_UI")["bankAccounts"][0]["Balance"]);
            s.Expect("[1] nui economy {\"type\":\"UPDATE_CASH\",\"cash\":3699.5}");
            s.Post(1, "economy", "EditAccount", new { name = "Rainy day", id = 1 });
            Assert.Equal("Rainy day", (string)s.Nui(1, "economy", "ECONOMY_ENABLE_MAIN_UI")["bankAccounts"][0]["AccountName"]);
            // Closing the account pays out its 1300.5, so cash returns to 3699.5 + 1300.5 = 5000.
            s.Post(1, "economy", "DeleteAccount", new { id = 1 });
            Assert.Empty(s.Nui(1, "economy", "ECONOMY_ENABLE_MAIN_UI")["bankAccounts"]);
            s.Expect("[1] nui economy {\"type\":\"UPDATE_CASH\",\"cash\":5000.0}");

            s.Post(1, "economy", "closeUI", new { });
            s.Expect("[1] nui economy {\"type\":\"ECONOMY_DISABLE_UI\"}");
            s.Expect("[1] focus economy false false");
        }

        [Fact]
        public async Task BankChecks()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            s.PlayAs(1, "Jane");
            s.Send("1 pos 147.72 -1035.45 29.34");
            s.Expect("[1] help ");
            s.Send("1 press E");
            s.Nui(1, "economy", "ECONOMY_ENABLE_MAIN_UI");

            // Each creation here is refused: an empty name, an empty deposit, a 9000 deposit above
            // the 5000 cash, and a 33-character name over the 32 limit.
            s.Post(1, "economy", "CreateAccount", new { name = "", initDeposit = 10, closestLoc = 40 });
            s.Expect("[1] nui economy ", "There was an error creating your bank account");
            s.Post(1, "economy", "CreateAccount", new { name = "Empty Deposit", initDeposit = "", closestLoc = "53" });
            s.Expect("[1] nui economy ", "There was an error creating your bank account");
            s.Post(1, "economy", "CreateAccount", new { name = "Big", initDeposit = 9000, closestLoc = 40 });
            s.Expect("[1] nui economy ", "You do not have enough cash right now to make this deposit.");
            s.Post(1, "economy", "CreateAccount", new { name = new string('x', 33), initDeposit = 10, closestLoc = 40 });
            s.Expect("[1] nui economy ", "32 characters or less");

            // The account Small holds 100 and leaves Jane 4900 cash. The next requests try a 101
            // withdrawal, then empty amounts and empty ids.
            s.Post(1, "economy", "CreateAccount", new { name = "Small", initDeposit = 100, closestLoc = 40 });
            s.Nui(1, "economy", "ECONOMY_ENABLE_MAIN_UI");
            s.Post(1, "economy", "WithdrawCash", new { id = 1, amount = 101 });
            s.Expect("[1] nui economy ", "This account does not have enough cash right now to make this withdraw.");
            s.Post(1, "economy", "WithdrawCash", new { id = "1", amount = "" });
            s.Expect("[1] nui economy ", "please ensure you have entered a valid amount");
            s.Post(1, "economy", "DepositCash", new { id = "1", amount = "" });
            s.Expect("[1] nui economy ", "please ensure you have entered a valid amount");
            s.Post(1, "economy", "EditAccount", new { name = "Renamed", id = "" });
            s.Expect("[1] nui economy ", "An error occurred renaming your account");
            s.Post(1, "economy", "DeleteAccount", new { id = "" });
            s.Expect("[1] nui economy ", "An error occurred closing this account");

            // Bob connects as player 2 without a character and uses raw server events to delete
            // Jane's account, add 1000 to it and give character 2 cash. The callbacks answer null,
            // and the direct cash event is logged as a server-only event.
            s.Connect(Session.Bob);
            s.Send("2 listen PD:Client:CB:Return");
            s.Send("2 serverevent PD:Server:DeleteBankAccount [1]");
            s.Send("2 serverevent PD:CB:Server:ModifyBankAccountBalance [\"bank\", [1, 1000]]");
            s.Expect("[2] event PD:Client:CB:Return [\"bank\",null]");
            s.Send("2 serverevent PD:Server:CB:UpdateCharacterCash [\"cash\", [2, 1000]]");
            s.Expect("[2] event PD:Client:CB:Return [\"cash\",null]");
            s.Send("2 serverevent PD:Server:UpdateCharacterCash [2, 1000]");
            s.Expect("[server] core: FRAMEWORK: ", "(2) attempted to trigger a server only event (PD:Server:UpdateCharacterCash).");

            using (var http = new HttpClient())
            {
                // A result of -400 means the balance was still 100 before this -500, so Bob's
                // +1000 and delete took no effect. The cash update by 0 returns Jane's unchanged
                // 4900.
                var request = new HttpRequestMessage(HttpMethod.Put, "http://127.0.0.1:5000/api/economy/account/modifyBalance/1/-500");
                request.Headers.Add("X-SELTARIA-FIVEMKEY", "local-dev-key");
                Assert.Equal("-400", await (await http.SendAsync(request)).Content.ReadAsStringAsync());
                request = new HttpRequestMessage(HttpMethod.Put, "http://127.0.0.1:5000/api/economy/cash/update/2/0");
                request.Headers.Add("X-SELTARIA-FIVEMKEY", "local-dev-key");
                Assert.Equal("4900", await (await http.SendAsync(request)).Content.ReadAsStringAsync());
            }

            // With the balance at -400, closing the account is refused as overdraft.
            s.Post(1, "economy", "closeUI", new { });
            s.Send("1 press E");
            s.Nui(1, "economy", "ECONOMY_ENABLE_MAIN_UI");
            s.Post(1, "economy", "DeleteAccount", new { id = 1 });
            s.Expect("[1] nui economy ", "You cannot close your account whilest you are overdraft.");
        }

        [Fact]
        public void BlipsCanBeToggled()
        {
            using var s = new Session();
            s.Send("connect " + Session.Alice);
            // Joining adds bank and ATM blips. Toggling off removes them, and toggling on adds
            // them again.
            s.Expect("[1] blip add ", "sprite=434 color=Green name=Fleeca Bank Teller");
            s.Expect("[1] blip add ", "sprite=431 color=Red name=Maze Bank ATM");
            s.Send("1 event PD:Client:Economy:toggleBlips [false]");
            s.Expect("[1] blip remove ");
            s.Send("1 event PD:Client:Economy:toggleBlips [true]");
            s.Expect("[1] blip add ", "name=Fleeca ATM");
        }

        [Fact]
        public void SalaryByRank()
        {
            using var s = new Session();
            s.Connect(Session.Bob);
            s.PlayAs(1, "Bob");
            // A civilian salary is $50, taking Bob's cash from 300 to 350. Rob gets $25 as
            // unemployment.
            s.Send("1 event PD:Client:GiveSalary []");
            s.Expect("[1] nui chat ", "You received your hourly salary of $50 for your job as: Civilian");
            s.Expect("[1] nui economy {\"type\":\"UPDATE_CASH\",\"cash\":350.0}");

            s.SwitchTo(1, "Rob");
            s.Send("1 event PD:Client:GiveSalary []");
            s.Expect("[1] nui chat ", "You received your hourly salary of $25 in unemployment checks");
        }

        [Fact]
        public void GiveCashBetweenPlayers()
        {
            using var s = Session.TwoPlayers("Jane", "Bob");
            // Giving 100 moves Jane from 5000 to 4900 and Bob from 300 to 400, so Bob's 401 below
            // is one more than he has.
            s.Send("1 command givecash 2 100");
            s.Expect("[1] nui chat ", "You have given $100 to Bob Stone");
            s.Expect("[2] nui chat ", "You have been given $100 by Jane Doe");
            s.Expect("[1] nui economy {\"type\":\"UPDATE_CASH\",\"cash\":4900.0}");
            s.Expect("[2] nui economy {\"type\":\"UPDATE_CASH\",\"cash\":400.0}");

            s.Send("2 command pay 1 401");
            s.Expect("[2] nui chat ", "You do not have enough cash to do this");
            // An amount of zero or NaN, the sender's own id 1, an unknown id 7, and no arguments
            // are each refused.
            s.Send("1 command givecash 2 0");
            s.Expect("[1] nui chat ", "You must enter a valid amount to send");
            s.Send("1 command givecash 2 NaN");
            s.Expect("[1] nui chat ", "You must enter a valid amount to send");
            s.Send("1 command givecash 1 5");
            s.Expect("[1] nui chat ", "Please enter a valid player id");
            s.Send("1 command givecash 7 10");
            s.Expect("[1] nui chat ", "Please enter a valid player id");
            s.Send("1 command givecash");
            s.Expect("[1] nui chat ", "Usage: /givecash [player id] [amount]");
            // Moving player 2 to 50 50 72 puts them too far away to be given cash.
            s.Send("2 pos 50 50 72");
            s.Send("1 command givecash 2 5");
            s.Expect("[1] nui chat ", "You must be close to the recipient to give them cash");
        }

        [Fact]
        public void CashEventsFromOtherResources()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            s.PlayAs(1, "Jane");
            // ModifyCash 25 gives 5025, and PayService 10 gives 5015.
            s.Send("1 event PD:Client:ModifyCash [25]");
            s.Expect("[1] nui economy {\"type\":\"UPDATE_CASH\",\"cash\":5025.0}");
            s.Send("1 event PD:Client:Economy:PayService [10]");
            s.Expect("[1] nui chat ", "You paid - $10");
            s.Expect("[1] nui economy {\"type\":\"UPDATE_CASH\",\"cash\":5015.0}");
            // The server event names character 2, Jane, so -15 brings player 1's cash back to
            // 5000.
            s.Send("server event PD:Server:UpdateCharacterCash [2, -15]");
            s.Expect("[1] nui economy {\"type\":\"UPDATE_CASH\",\"cash\":5000.0}");
        }
    }
}
