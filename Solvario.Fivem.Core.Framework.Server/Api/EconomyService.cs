/*
 * Wraps the bank account and cash calls to the remote API through ApiClient.PerformAsync. Account
 * methods parse the reply as JSON into BankAccount models. Balance and cash methods read the reply
 * as bare number text. Any exception turns into null. Deletion instead writes a message to the
 * server console and completes normally. None of these methods checks for a blank reply, so an
 * empty body goes straight to the parser.
 */
using CitizenFX.Core;
using Solvario.Fivem.Common;
using Solvario.Fivem.Core.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Solvario.Fivem.Core.Framework.Server.Api
{
    public static class EconomyService
    {
        public static async Task<ICollection<BankAccount>> GetBankAccountsForCharacter(int characterId)
        {
            try
            {
                 string res = await ApiClient.PerformAsync($"economy/getCharactersAccounts/{characterId}");
                 // Unlike in CharacterService, the reply is parsed with no blank check. Any
                 // exception from parsing falls to the catch, which returns null.
                 ICollection<BankAccount> accounts = Json.Parse<ICollection<BankAccount>>(res);
                 return accounts;
            } catch
            {
                return null;
            }
        }

        public static async Task<BankAccount> CreateBankAccount(string json)
        {
            try
            {
                string res = await ApiClient.PerformAsync("economy/account/create", "POST", json);
                BankAccount account = Json.Parse<BankAccount>(res);
                return account;
            } catch
            {
                return null;
            }
        }

        public static async Task<BankAccount> UpdateBankAccount(int accountId, string json)
        {
            try
            {
                string res = await ApiClient.PerformAsync($"economy/account/update/{accountId}", "PUT", json);
                BankAccount account = Json.Parse<BankAccount>(res);
                return account;
            }
            catch
            {
                return null;
            }
        }

        public static async Task DeleteBankAccount(int accountId)
        {
            try
            {
                // The reply is ignored. Only an exception is noticed, and it is logged rather than
                // rethrown.
                await ApiClient.PerformAsync($"economy/account/delete/{accountId}", "DELETE");
            } catch (Exception e)
            {
                // Callers get a completed task either way, so they cannot tell whether the delete
                // succeeded.
                Debug.WriteLine($"FRAMEWORK: Could not delete bank account {accountId}: {e.Message}");
            }
        }

        public static async Task<double?> ModifyAccountBalance(int accountId, double modifier)
        {
            try
            {
                // The modifier is formatted with the invariant culture, so the decimal separator
                // is always '.'. For example, account 7 and -25.5 give
                // "economy/account/modifyBalance/7/-25.5" on any host locale.
                string res = await ApiClient.PerformAsync($"economy/account/modifyBalance/{accountId}/{modifier.ToString(CultureInfo.InvariantCulture)}", "PUT");
                // The reply must be bare number text in invariant format. Anything else throws,
                // and the catch turns that into null.
                double newBalance = double.Parse(res, CultureInfo.InvariantCulture);
                return newBalance;
            } catch
            {
                return null;
            }
        }

        public static async Task<double?> UpdateCharacterCash(int characterId, double modifier)
        {
            try
            {
                // Follows the same path pattern as the balance call but is keyed by character id.
                // The reply is parsed the same way.
                string res = await ApiClient.PerformAsync($"economy/cash/update/{characterId}/{modifier.ToString(CultureInfo.InvariantCulture)}", "PUT");
                return double.Parse(res, CultureInfo.InvariantCulture);
            } catch
            {
                return null;
            }
        }
    }
}
