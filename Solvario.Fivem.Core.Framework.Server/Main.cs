/*
 * Bridges client and server events to the API service classes. Most handlers parse ids from a
 * loosely typed args list, await one service call, and send the serialized result back through
 * ReturnClientCallback, keyed by the caller's guid. Character ownership is checked against the API
 * on every call by looking up the player's user and characters. Bank account ownership relies only
 * on _listedBankAccounts, which is filled when the player lists a character's accounts. Account
 * updates, deletes and balance changes are therefore refused until that listing has run.
 */
using System.Collections.Generic;
using CitizenFX.Core;
using static CitizenFX.Core.Native.API;
using Solvario.Fivem.Common;
using static Solvario.Fivem.Common.Server.ServerCommonScript;
using Solvario.Fivem.Core.Models;
using System.Linq;
using System.Threading.Tasks;
using Solvario.Fivem.Core.Framework.Server.Api;

namespace Solvario.Fivem.Core.Framework.Server
{
    public class Main : Common.Server.ServerCommonScript
    {
        //                                   PlayerHandle  BankAccountIds listed to that player
        internal readonly Dictionary<string, List<int>> _listedBankAccounts = new Dictionary<string, List<int>>();

        public Main() : base() { }

        #region Events

        #region Vehicles

        /// <summary>
        /// Answers a server-side request. The reply goes out as another server event carrying the
        /// same requestId, so the listener can match it to its request.
        /// </summary>
        [EventHandler("PD:Server:Framework:GetVehicleByPlate")]
        internal async void GetVehicleByPlate(int requestId, string licensePlate)
        {
            Vehicle vehicle = await VehicleService.GetVehicleByPlateAsync(licensePlate);
            // An empty string, not serialized null, tells the listener that no vehicle was found.
            string json = vehicle == null ? "" : Json.Stringify(vehicle);
            TriggerEvent("PD:Server:Framework:CB:GetVehicleByPlate", requestId, json);
        }

        #endregion

        #region Users & Characters

        [EventHandler("playerConnecting")]
        internal async void OnPlayerConnecting([FromSource] Player player, string playerName, dynamic setKickReason, dynamic deferrals)
        {
            // Deferring holds the connection until done() is called, so the user lookup and the
            // maintenance event finish before the player is admitted.
            deferrals.defer();
            User user = await UserService.GetUserFromLicense(GetSteamId(player), GetDiscordId(player));
            // When no user matches, the connecting name and user id 0 are sent instead.
            TriggerEvent("PD:Server:Maintenance:NewConnection", GetLicenseId(player, false), user?.Name ?? playerName, user?.UserId ?? 0);
            deferrals.done();
        }

        [EventHandler("PD:Server:Framework:GetUserFromId")]
        internal async void OnGetUserById([FromSource] Player player, string guid, List<object> args)
        {
            var steamId = GetSteamId(player);
            var discordId = GetDiscordId(player);
            User user = await UserService.GetUserFromLicense(steamId, discordId);

            if (user != null)
            {
                var chars = await CharacterService.GetCharactersForUserAsync(user.UserId);
                // A null character list is replaced by an empty one, so a found user always
                // carries a list. An empty reply string means no user was found.
                user.Characters = chars ?? new List<Character>();
                ReturnClientCallback(player, guid, Json.Stringify(user));
            } else {
                ReturnClientCallback(player, guid, "");
            }
        }

        [EventHandler("PD:Client:Framework:CreateCharacter")]
        internal async void OnCreateCharacter([FromSource] Player player, string guid, List<object> args)
        {
            // args[0] is passed through as the JSON body. A null result from the service is still
            // serialized and returned.
            Character character = await CharacterService.CreateCharacterAsync((string)args[0]);
            ReturnClientCallback(player, guid, Json.Stringify(character));
        }

        [EventHandler("PD:Client:Framework:UpdateCharacter")]
        internal async void OnEditCharacter([FromSource] Player player, string guid, List<object> args)
        {
            // The ownership check runs first, and the id is parsed from args[0] for both the check
            // and the update. For example, character 5 owned by another user gives a null
            // character, which is serialized back to the client.
            Character character = await OwnsCharacter(player, int.Parse(args[0].ToString())) ? await CharacterService.UpdateCharacterAsync(int.Parse(args[0].ToString()), (string)args[1]) : null;
            ReturnClientCallback(player, guid, Json.Stringify(character));
        }

        [EventHandler("PD:Client:Framework:DeleteCharacter")]
        internal async void OnDeleteCharacter([FromSource] Player player, int characterId)
        {
            // A character the player's user does not own is skipped without any reply.
            if (!await OwnsCharacter(player, characterId)) { return; }
            await CharacterService.DeleteCharacterAsync(characterId);
        }

        [EventHandler("PD:Server:Framework:RegisterDriversLicense")]
        internal async void CreateDrivingLicense([FromSource] Player player, string guid, List<object> args)
        {
            // Calling ToString before int.Parse accepts args[0] as any numeric type or numeric
            // string. Non-numeric text throws.
            int characterId = int.Parse(args[0].ToString());
            CharacterLicense license = await CharacterService.CreateCharacterLicenseAsync(characterId, "DRIVERS");
            ReturnClientCallback(player, guid, Json.Stringify(license));
        }

        [EventHandler("PD:Server:Framework:EditDriversLicense")]
        internal async void EditDrivingLicense([FromSource] Player player, string guid, List<object> args)
        {
            int licenseId = int.Parse(args[0].ToString());
            string json = (string)args[1];
            CharacterLicense license = await CharacterService.EditCharacterLicenseAsync(licenseId, json);
            ReturnClientCallback(player, guid, Json.Stringify(license));
        }

        [EventHandler("PD:Server:Framework:RegisterVehicle")]
        internal async void RegisterVehicle([FromSource] Player player, string guid, List<object> args)
        {
            string json = (string)args[0];
            Vehicle vehicle = await VehicleService.RegisterVehicleAsync(json);
            ReturnClientCallback(player, guid, Json.Stringify(vehicle));
        }

        [EventHandler("PD:Server:Framework:EditVehicle")]
        internal async void UpdateVehicle([FromSource] Player player, string guid, List<object> args)
        {
            int vehicleId = int.Parse(args[0].ToString());
            string json = (string)args[1];
            Vehicle vehicle = await VehicleService.UpdateVehicleAsync(vehicleId, json);
            ReturnClientCallback(player, guid, Json.Stringify(vehicle));
        }
        
        [EventHandler("PD:Server:Framework:DeleteVehicle")]
        internal async void DeleteVehicle([FromSource] Player player, int vehicleId)
        {
            await VehicleService.DeleteVehicleAsync(vehicleId);
        }

        #endregion

        #region Economy

        [EventHandler("PD:Server:CB:GetCharactersBankAccounts")]
        internal async void GetCharactersBankAccounts([FromSource] Player player, string guid, List<object> args)
        {
            int charId = int.Parse(args[0].ToString());
            // Accounts are fetched only when the player's user owns the character. Otherwise the
            // result is null.
            ICollection<BankAccount> accounts = await OwnsCharacter(player, charId) ? await EconomyService.GetBankAccountsForCharacter(charId) : null;
            // The player's entry is replaced even when the result is null. For example, listing
            // character 3 with accounts 10 and 11 stores [10, 11]. A later listing for a character
            // the player does not own stores [], and UpdateBankAccount(10) is then refused.
            _listedBankAccounts[player.Handle] = accounts?.Select(a => a.BankAccountId).ToList() ?? new List<int>();
            ReturnClientCallback(player, guid, Json.Stringify(accounts));
        }

        [EventHandler("PD:Server:CB:CreateBankAccount")]
        internal async void CreateBankAccount([FromSource] Player player, string guid, List<object> args)
        {
            string data = (string)args[0];
            BankAccount account = await EconomyService.CreateBankAccount(data);
            ReturnClientCallback(player, guid, Json.Stringify(account));
        }

        [EventHandler("PD:Server:CB:UpdateBankAccount")]
        internal async void UpdateBankAccount([FromSource] Player player, string guid, List<object> args)
        {
            int accountId = int.Parse(args[0].ToString());
            string data = (string)args[1];
            // Ownership comes from the cached listing with no API call, so the check is
            // synchronous.
            BankAccount account = OwnsBankAccount(player, accountId) ? await EconomyService.UpdateBankAccount(accountId, data) : null;
            ReturnClientCallback(player, guid, Json.Stringify(account));
        }

        [EventHandler("PD:Server:DeleteBankAccount")]
        internal async void DeleteBankAccount([FromSource] Player player, int accountId)
        {
            if (!OwnsBankAccount(player, accountId)) { return; }
            await EconomyService.DeleteBankAccount(accountId);
        }


        [EventHandler("PD:CB:Server:ModifyBankAccountBalance")]
        internal async void ModifyBankBalance([FromSource] Player player, string guid, List<object> args)
        {
            int accountId = int.Parse(args[0].ToString());
            double modifier = double.Parse(args[1].ToString());
            double? newBalance = OwnsBankAccount(player, accountId) ? await EconomyService.ModifyAccountBalance(accountId, modifier) : null;
            // The nullable balance is returned as is, not serialized. It is null when the account
            // is not in the listing or the API call fails.
            ReturnClientCallback(player, guid, newBalance);
        }

        [EventHandler("PD:Server:CB:UpdateCharacterCash")]
        internal async void UpdateCharacterCash([FromSource] Player player, string guid, List<object> args)
        {
            int characterId = int.Parse(args[0].ToString());
            double modifier = double.Parse(args[1].ToString());
            double? cash = await OwnsCharacter(player, characterId) ? await EconomyService.UpdateCharacterCash(characterId, modifier) : null;
            ReturnClientCallback(player, guid, cash);
        }

        [EventHandler("PD:Server:UpdateCharacterCash")]
        internal async void UpdateCharacterCashOnline([FromSource] Player source, int characterId, double modifier)
        {
            // A null source or handle "0" counts as server-originated. Any real player is logged
            // and turned away.
            if (source != null && source.Handle != "0")
            {
                Debug.WriteLine($"FRAMEWORK: {GetPlayerName(source)} ({source.Handle}) attempted to trigger a server only event (PD:Server:UpdateCharacterCash).");
                return;
            }

            double? cash = await EconomyService.UpdateCharacterCash(characterId, modifier);
            // The filter is lazy and runs during the foreach. It matches players whose state bag
            // CharacterId equals the target, e.g. 42 matches only a player whose state holds 42.
            var matchingPlayers = Players.Where(player => {
                try
                {
                    // A missing key reads as null, which becomes 0. Because 0 is never accepted,
                    // players with no character set are skipped.
                    int id = player.State.Get("CharacterId") ?? 0;
                    return id != 0 && id == characterId;
                }
                catch (System.Exception ex)
                {
                    // A failure to read state is logged and treated as no match, so one player's
                    // error does not stop the others from updating.
                    Debug.WriteLine("FRAMEWORK: Error getting \"CharacterId\" state. An exception was thrown and caught.");
                    Debug.WriteLine(ex.Message);
                    Debug.WriteLine(ex.StackTrace);
                }
                return false;
            });
            foreach (var player in matchingPlayers)
            {
                // A failed update sends 0 to the matching clients rather than skipping them.
                player.TriggerEvent("PD:Client:ForceCashDisplayUpdate", cash ?? 0);
            }
        }

        #endregion

        #region Properties

        [EventHandler("PD:Server:Framework:Properties:GetAddresses")]
        internal async void GetAddresses([FromSource] Player player, string guid, List<object> args)
        {
            // The property handlers pass their parsed arguments to PropertyService and return the
            // serialized result with no ownership check.
            var addresses = await PropertyService.GetPropertyAddresses();
            ReturnClientCallback(player, guid, Json.Stringify(addresses));
        }

        [EventHandler("PD:Server:Framework:Properties:GetProperties")]
        internal async void GetProperties([FromSource] Player player, string guid, List<object> args)
        {
            var properties = await PropertyService.GetProperties();
            ReturnClientCallback(player, guid, Json.Stringify(properties));
        }

        [EventHandler("PD:Server:Framework:Properties:GetCharacterProperties")]
        internal async void GetCharacterProperties([FromSource] Player player, string guid, List<object> args)
        {
            int charId = int.Parse(args[0].ToString());
            var properties = await PropertyService.GetCharacterProperties(charId);
            ReturnClientCallback(player, guid, Json.Stringify(properties));
        }

        [EventHandler("PD:Server:Framework:Properties:GetOwnershipById")]
        internal async void GetPropertyOwnershipById([FromSource] Player player, string guid, List<object> args)
        {
            int ownershipId = int.Parse(args[0].ToString());
            var ownership = await PropertyService.GetPropertyOwnershipById(ownershipId);
            ReturnClientCallback(player, guid, Json.Stringify(ownership));
        }

        [EventHandler("PD:Server:Framework:Properties:CreateOwnership")]
        internal async void CreatePropertyOwnership([FromSource] Player player, string guid, List<object> args)
        {
            string json = (string)args[0];
            var ownership = await PropertyService.CreatePropertyOwnership(json);
            ReturnClientCallback(player, guid, Json.Stringify(ownership));
        }

        [EventHandler("PD:Server:Framework:Properties:DeleteOwnership")]
        internal async void DeletePropertyOwnership([FromSource] Player player, int ownershipId)
        {
            await PropertyService.DeletePropertyOwnership(ownershipId);
        }

        [EventHandler("PD:Server:Framework:Properties:GetOwnerhipsAtAddress")]
        internal async void OnGetOwnershipsAtAddress([FromSource] Player player, string guid, List<object> args)
        {
            int addressId = int.Parse(args[0].ToString());
            var ownership = await PropertyService.GetOwnershipsByAddress(addressId);
            ReturnClientCallback(player, guid, Json.Stringify(ownership));
        }

        [EventHandler("PD:Client:Framework:GetOwnershipsForCharacter")]
        internal async void GetOwnershipsForChar([FromSource] Player player, string guid, List<object> args)
        {
            int characterId = int.Parse(args[0].ToString());
            // This is the same service call as the GetCharacterProperties handler, reached through
            // a client-named event.
            var ownerships = await PropertyService.GetCharacterProperties(characterId);
            ReturnClientCallback(player, guid, Json.Stringify(ownerships));
        }

        [EventHandler("PD:Client:Framework:GetOwnershipById")]
        internal async void OnGetOwnershipById([FromSource] Player player, string guid, List<object> args)
        {
            int ownershipId = int.Parse(args[0].ToString());
            var ownership = await PropertyService.GetPropertyOwnershipById(ownershipId);
            ReturnClientCallback(player, guid, Json.Stringify(ownership));
        }
        #endregion

        #region Patrol Logs

        [EventHandler("PD:Server:Aop:UpdateClient")]
        internal async void OnAopUpdateClient([FromSource] Player player)
        {
            // The area is pushed to the single requesting player as an event rather than a
            // callback reply. The service name comes from a convar and is empty if unset.
            string aop = await PatrolService.GetAopForServer(GetConvar("seltaria_service_name", ""));
            player.TriggerEvent("PD:Client:Framework:SendAop", aop);
        }

        [EventHandler("PD:Server:CB:GetCurrentAop")]
        internal async void OnGetAOP(string guid, List<object> args)
        {
            string serviceName = GetConvar("seltaria_service_name", "");
            string aop = await PatrolService.GetAopForServer(serviceName);
            // Replies through the server callback path, keyed only by guid, since no player source
            // is bound here.
            ReturnServerCallback(guid, aop);
        }

        [EventHandler("PD:Server:Framework:AddPatrolLogEvent")]
        internal async void OnAddPatrolLogEvent(int userId, int characterId)
        {
            string serviceName = GetConvar("seltaria_service_name", "");
            await PatrolService.AddPatrolLogEvent(userId, characterId, serviceName);
        }

        [EventHandler("PD:Server:Framework:StartPatrolLog")]
        internal async void OnStartPatrolLog(int userId)
        {
            string serviceName = GetConvar("seltaria_service_name", "");
            await PatrolService.StartPatrolLog(userId, serviceName);
        }

        [EventHandler("PD:Server:Framework:EndPatrolLog")]
        internal async void OnEndPatrolLog([FromSource] Player player, int userId)
        {
            string serviceName = GetConvar("seltaria_service_name", "");
            // The player source is bound but not used. The log is ended for the userId argument.
            await PatrolService.EndPatrolLog(userId, serviceName);
        }
        #endregion

        #region Ownership

        /// <summary>
        /// Makes two API round trips on every call. It returns false when no user matches, the
        /// character list is null from a blank reply or failure, or the id is not in the list.
        /// </summary>
        internal static async Task<bool> OwnsCharacter(Player player, int characterId)
        {
            User user = await UserService.GetUserFromLicense(GetSteamId(player), GetDiscordId(player));
            var chars = user == null ? null : await CharacterService.GetCharactersForUserAsync(user.UserId);
            return chars != null && chars.Any(c => c.CharacterId == characterId);
        }

        /// <summary>
        /// Reads only the cached listing. A handle that has never listed accounts has no entry and
        /// gets false.
        /// </summary>
        internal bool OwnsBankAccount(Player player, int accountId)
        {
            return _listedBankAccounts.TryGetValue(player.Handle, out var accountIds) && accountIds.Contains(accountId);
        }

        #endregion

        #endregion

    }
}
