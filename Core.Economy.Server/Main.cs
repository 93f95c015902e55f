/*
 * Lets players hand cash to someone standing next to them through two chat commands, and triggers
 * salary payouts for department members on a repeating timer. Both commands parse a target id and
 * an amount and pass them to one transfer routine. That routine checks names, distance and amount,
 * then asks the sender's client for its current cash and only moves money once the client answers.
 * A tick that repeats about once a minute walks the connected players and uses a timestamp
 * dictionary, keyed by player handle and cleared when a player disconnects, to space out their
 * paychecks.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using CitizenFX.Core;
using Solvario.Fivem.Common.Server;

namespace Core.Economy.Server
{
    public class Main : ServerCommonScript
    {
        /// <summary>
        /// Maps each player handle to the time of that player's last paycheck, or of their first
        /// sighting. Removing entries on disconnect means a reused handle starts with a fresh
        /// timer.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> _paycheckDict = new ConcurrentDictionary<string, DateTime>();

        #region Commands

        [Command("givecash")]
        internal void OnGiveCashCommand([FromSource] Player player, string[] args)
        {
            try
            {
                // A missing argument throws IndexOutOfRangeException and a non-numeric one throws
                // FormatException. Both are caught below and show the usage text, while any other
                // exception passes through.
                var recipientId = Int32.Parse(args[0]);
                var amount = Double.Parse(args[1]);
                GiveCash(player, recipientId, amount);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException)
            {
                SendMessage(player, "Usage: /givecash [player id] [amount]");
            }
        }

        [Command("pay")]
        internal void OnPayCommand([FromSource] Player player, string[] args)
        {
            try
            {
                var recipientId = Int32.Parse(args[0]);
                var amount = Double.Parse(args[1]);
                GiveCash(player, recipientId, amount);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException)
            {
                SendMessage(player, "Usage: /pay [player id] [amount]");
            }
        }

        #endregion

        [Tick]
        internal async Task SalaryTick()
        {
            if (Players.Count() > 0)
            {
                SalaryUpdate();
            }
            // The delay comes after the work, so SalaryUpdate runs at most about once per minute.
            await BaseScript.Delay(60000);
        }

        [EventHandler("playerDropped")]
        internal void OnPlayerDropped([FromSource] Player player)
        {
            _paycheckDict.TryRemove(player.Handle, out _);
        }
        
        internal void SalaryUpdate()
        {
            foreach (var player in Players.ToList())
            {
                if (player == null) continue;
                if (player.Character == null) continue;
                if (player.Character.Position == Vector3.Zero) continue;

                // Only players with a DepartmentId are department members; only they receive paychecks
                if (player.State.Get("DepartmentId") == null) continue;
                
                
                // Add player to dictionary if they do not exist
                if (!_paycheckDict.ContainsKey(player.Handle))
                {
                    // The first sighting only records the time and pays nothing on this pass.
                    _paycheckDict.TryAdd(player.Handle, DateTime.UtcNow);
                    continue;
                }
                
                var nextPayCheck = _paycheckDict[player.Handle];

                // Paychecks come more than 7.5 minutes after the stamp. With the stamp at minute
                // 0, the passes at minutes 1 to 7 skip, and the pass near minute 8 pays and
                // restarts the timer.
                if (DateTime.UtcNow <= nextPayCheck.AddMinutes(7.5)) continue;
                // Reset last paycheck time 
                _paycheckDict[player.Handle] = DateTime.UtcNow;
                
                // Give paycheck
                player.TriggerEvent("PD:Client:GiveSalary");
            }
        }
        
        internal void GiveCash(Player player, Int32 recipientId, double amount)
        {
            var recipient = Players[recipientId];
            string playerName = player.State.Get("CharacterName");
            string recipientName = recipient?.State.Get("CharacterName");
            // The self-transfer check compares the sender's handle string with the id's decimal
            // string form.
            if (recipient == null || recipient.Name == null || playerName == null || recipientName == null || player.Handle == recipientId.ToString())
            {
                SendMessage(player, "Please enter a valid player id and ensure both you and the recipient have selected characters through the Framework");
                return;
            }

            if (recipient.Character.Position.DistanceTo(player.Character.Position) > 5f)
            {
                SendMessage(player, "You must be close to the recipient to give them cash");
                return;
            }

            // This is written as a negation, so NaN is also rejected: Double.Parse accepts "NaN",
            // and NaN > 0 is false.
            if (!(amount > 0))
            {
                SendMessage(player, "You must enter a valid amount to send");
                return;
            }
            
            // Runs when the sender's client reports its cash. The return here leaves only this
            // local function, and no money moves.
            void CheckCash(double characterCash)
            {
                if (characterCash < amount)
                {
                    SendMessage(player, "You do not have enough cash to do this");
                    return;
                }

                // The sender gets the negated amount and the recipient gets the positive amount,
                // each through a separate client event.
                player.TriggerEvent("PD:Client:ModifyCash", -amount);
                recipient.TriggerEvent("PD:Client:ModifyCash", amount);
                SendMessage(player, String.Format("You have given ${0} to {1}", amount, recipientName));
                SendMessage(recipient, String.Format("You have been given ${0} by {1}", amount, playerName));
            }
            
            TriggerClientCallback(player, "PD:Client:CB:ReturnCurrentCash", (Action<double>)CheckCash);
        }

        internal void SendMessage(Player player, string message)
        {
            // Every economy message goes to a single player's chat with the same prefix.
            player.TriggerEvent("chat:addMessage", new
            {
                color = true,
                args = new[] {"[^3Economy^7]: " + message}
            });
        }
    }
}
