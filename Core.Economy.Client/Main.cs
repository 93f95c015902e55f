/*
 * Client-side economy script that keeps the current user, character, settings and bank accounts in
 * fields. It shows a cash HUD and map blips, and detects when the player stands at a configured
 * ATM or teller. Pressing E there opens a banking NUI. NUI callbacks check their input locally,
 * call a server callback, and update local state and the UI only when the server replies. Relative
 * cash changes go through ModifyCharacterCash, which takes the server's reply as the new total.
 * Most handlers dereference _currentCharacter, so they need the CharacterChanged event to have
 * arrived first. The account callbacks need _bankAccounts, which OpenNUI loads.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using CitizenFX.Core;
using CitizenFX.Core.Native;
using CitizenFX.Core.UI;
using Core.Economy.Shared.Common;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Client;
using Solvario.Fivem.Core.Models;
using Solvario.Fivem.Models.Chat;
using static Solvario.Fivem.Common.Client.ClientCommonScript;
using static Solvario.Fivem.Common.Utils;

namespace Core.Economy.Client
{
    /// <summary>
    /// Every member runs on the client; the ticks and event handlers share the fields below instead
    /// of passing values between each other.
    /// </summary>
    public class Main : ClientCommonScript
    {
        /// <summary>
        /// Whether the cash HUD should be visible; ToggleHud writes it, and CashHudTick hides the
        /// HUD only while it is true.
        /// </summary>
        internal bool _IsCashDisplayed = true;
        internal bool _IsCloseEnoughForUI;
        /// <summary>
        /// Set only when CashHudTick hid the HUD itself, so that it brings back only what it hid
        /// and never overrides a hide requested through ToggleHud.
        /// </summary>
        internal bool _IsHudHidden;
        /// <summary>
        /// Read each frame by InteractionTick, which creates or deletes the blips to match it.
        /// </summary>
        internal bool _blipsEnabled = true;
        /// <summary>
        /// Set by OpenNUI before the server replies and cleared by CloseNUI; while set, the
        /// location and interaction checks stop.
        /// </summary>
        internal bool _isUIOpen;
        internal User _currentUser;
        internal Character _currentCharacter;
        /// <summary>
        /// Holds the last location found in range and is not cleared when the player walks away, so
        /// InteractionTick also checks _IsCloseEnoughForUI.
        /// </summary>
        internal EconomyLocation _closestEconLocation;
        internal FrameworkUserSettings _currentSettings;
        /// <summary>
        /// Replaced as a whole on each OpenNUI; the account callbacks remove an entry and add its
        /// updated version.
        /// </summary>
        internal HashSet<BankAccount> _bankAccounts;
        /// <summary>
        /// Tracks every blip CreateBlips made so they can be deleted later; an empty list with
        /// blips enabled triggers creation.
        /// </summary>
        internal readonly List<Blip> _atmBlips = new List<Blip>();
        
        public Main()
        {
            // These names must match the messages the NUI page posts; each is routed through
            // RegisterNUICallback.
            RegisterNUICallback("closeUI", NUICallback_CloseNUI);
            RegisterNUICallback("CreateAccount", NUICallback_CreateAccount);
            RegisterNUICallback("EditAccount", NUICallback_RenameAccount);
            RegisterNUICallback("DeleteAccount", NUICallback_DeleteAccount);
            RegisterNUICallback("DepositCash", NUICallback_DepositCash);
            RegisterNUICallback("WithdrawCash", NUICallback_WithdrawCash);
        }

        [Tick]
        internal async Task CashHudTick()
        {
            if (_IsCashDisplayed)
            {
                // && binds tighter than ||, so this reads IsHudHidden() || (IsPauseMenuActive() &&
                // !_IsHudHidden). ToggleHud(false) clears _IsCashDisplayed, so the branch fires
                // once rather than every frame.
                if (API.IsHudHidden() || API.IsPauseMenuActive() && !_IsHudHidden)
                {
                    _IsHudHidden = true;
                    ToggleHud(false);
                }
            }

            // Shows the HUD again only after the game HUD and pause menu are both gone.
            // ToggleHud(true) also sets _IsCashDisplayed back to true.
            if (!API.IsHudHidden() && _IsHudHidden && !API.IsPauseMenuActive())
            {
                _IsHudHidden = false;
                ToggleHud(true);
            }

            // Delay(0) makes this check run every frame.
            await Delay(0);
        }

        [Tick]
        internal async Task LocationTick()
        {
            // Returning before the Delay means the tick runs again next frame while the UI is open
            // or no character is loaded.
            if (_isUIOpen || _currentCharacter is null) return;
            var pos = LocalPlayer.Character.Position;
            // Sorts all configured locations by distance from the player on every run and keeps
            // the nearest.
            var closestLocation = Config.EconomyLocations
                .OrderBy(l => pos.DistanceTo(new Vector3(l.X, l.Y, l.Z)))
                .FirstOrDefault();
            // The range is 1.0 game units; for example, a player 0.8 units from an ATM is in
            // range, and one 1.2 units away is not.
            if (pos.DistanceTo(new Vector3(closestLocation.X, closestLocation.Y, closestLocation.Z)) <= 1.0f)
            {
                _IsCloseEnoughForUI = true;
                _closestEconLocation = closestLocation;
            }
            else
            {
                _IsCloseEnoughForUI = false;
            }

            // Checking every 1.7 seconds keeps the sort cheap, but the E prompt can appear or
            // vanish up to that long after the player moves.
            await Delay(1700);
        }

        [Tick]
        internal async Task InteractionTick()
        {
            // Creates the blips once after they are enabled; the Count check stops them being
            // created again on later frames.
            if (_blipsEnabled && _atmBlips.Count == 0)
            {
                CreateBlips();
            }

            if (!_blipsEnabled && _atmBlips.Count > 0)
            {
                // Deletes only handles that still exist, then clears the list so that turning
                // blips back on rebuilds them. The return skips the prompt for this frame.
                foreach (var blip in _atmBlips)
                {
                    if (blip.Exists()) blip.Delete();
                }
                
                _atmBlips.Clear();
                return;
            }

            // No prompt while dead or busy, in a vehicle, with the UI already open, or before a
            // character is loaded.
            if (_currentCharacter is null || _isUIOpen || ClientPed.CannotDoAction() || ClientPed.IsInVehicle()) return;
            if (_closestEconLocation is null) return;
            if (!_IsCloseEnoughForUI) return;
            // Help text lasts a single frame, so it is redrawn on every tick while the player is
            // in range.
            Screen.DisplayHelpTextThisFrame(
                $"Press ~y~E ~w~to {(_closestEconLocation.IsATM ? "access this ATM" : "speak to this Bank Teller")}.");
            if (Controls.IsKeyJustPressed(Controls.Keys.E)) OpenNUI();
            await Delay(0);
        }

        [EventHandler("PD:Framework:UserChanged")]
        internal void OnUserChanged(string json)
        {
            // The user replaced here is what OnGiveSalary uses for rank and salary lookups.
            _currentUser = Json.Parse<User>(json);
        }

        [EventHandler("PD:Client:Framework:sendSettings")]
        internal void OnFrameworkSettings(string json)
        {
            // Passed to the NUI as userSettings each time OpenNUI runs.
            _currentSettings = Json.Parse<FrameworkUserSettings>(json);
        }

        [EventHandler("PD:Client:CB:ReturnCurrentCash")]
        internal void OnCbGetReturnCash(string guid, List<object> args)
        {
            // Replies to the server request named by guid with the current cash; args are ignored.
            ReturnServerCallback(guid, new object[] {_currentCharacter.CashOnHand});
        }

        [EventHandler("PD:Client:ModifyCash")]
        internal void OnModifyCash(double amount)
        {
            // amount is a delta, so a negative value removes cash; the server decides the
            // resulting total.
            ModifyCharacterCash(amount);
        }

        [EventHandler("PD:Client:Economy:toggleBlips")]
        internal void ToggleAtmBlips(bool blipsEnabled)
        {
            _blipsEnabled = blipsEnabled;
        }

        [EventHandler("PD:Framework:CharacterChanged")]
        internal void OnCharacterChanged(string json)
        {
            // Replaces the whole character, then pushes its cash to the state bag, stat and HUD.
            _currentCharacter = Json.Parse<Character>(json);
            UpdateCashDisplays();
        }

        [EventHandler("PD:Client:Economy:ToggleHUD")]
        internal void ToggleHud(bool enable)
        {
            // Updates the flag before messaging the NUI so that the ticks and PeekHud see the new
            // state.
            _IsCashDisplayed = enable;
            API.SendNuiMessage(Json.Stringify(new
            {
                type = "TOGGLE_HUD",
                show = enable
            }));
        }

        [EventHandler("PD:Client:Economy:PayService")]
        internal void PayForService(float amount)
        {
            // Shows the notice with the Error template, then removes the amount; for example, 25
            // becomes ModifyCharacterCash(-25).
            TriggerEvent("PD:Client:Framework:sendFrameworkMessageTemplate", (int)ChatTemplate.Error, $"You paid - ${amount}");
            ModifyCharacterCash(-amount);
        }

        [EventHandler("PD:Client:Economy:PeekHUD")]
        internal async void PeekHud()
        {
            // Only acts while the HUD is hidden: it shows the HUD for 3000 ms, then hides it
            // again. As an async void handler, the delay does not hold up the event.
            if (!_IsCashDisplayed)
            {
                ToggleHud(true);
                await Delay(3000);
                ToggleHud(false);
            }
        }

        [EventHandler("PD:Client:ForceCashDisplayUpdate")]
        internal void OnForcedCashUpdated(double amount)
        {
            // Sets the cash as an absolute value with no server round trip. The (int) cast
            // truncates, so 12.75 reaches the stat as 12.
            _currentCharacter.CashOnHand = amount;
            ClientPed.State.Set("cash", amount, true);
            API.StatSetFloat((uint)API.GetHashKey("MP0_WALLET_BALANCE"), (int)_currentCharacter.CashOnHand, true);
            API.SendNuiMessage(Json.Stringify(new
            {
                type = "UPDATE_CASH",
                cash = _currentCharacter.CashOnHand
            }));
        }

        [EventHandler("PD:Client:GiveSalary")]
        internal void OnGiveSalary()
        {
            var salaryMessage = "You received your hourly salary of";
            // Rank name and salary come from the user's rank in the character's current
            // department, looked up once for each value.
            var rank = _currentUser.GetRankForDepartment(_currentCharacter.DepartmentId).RankName;
            var salary = _currentUser.GetRankForDepartment(_currentCharacter.DepartmentId).Salary;
            // The salary is sent to the server as a positive delta.
            ModifyCharacterCash(salary);
            // Characters whose department type is Unemployment get the unemployment wording;
            // everyone else gets the rank name.
            var message = (DepartmentType)_currentCharacter.Department.Type == DepartmentType.Unemployment
                ? $"{salaryMessage} ${salary} in unemployment checks"
                : $"{salaryMessage} ${salary} for your job as: {rank}";

            TriggerEvent("PD:Client:Framework:sendFrameworkMessageTemplate", 2, message);
        }

        /// <summary>
        /// Marks the UI open at once so the ticks stop, and only shows it after the server returns
        /// the character's accounts.
        /// </summary>
        internal void OpenNUI()
        {
            _isUIOpen = true;
            TriggerServerCallback("PD:Server:CB:GetCharactersBankAccounts",
                new Action<string>(accountsJson =>
                {
                    // The fresh server list replaces any local edits made since the last open.
                    _bankAccounts = Json.Parse<HashSet<BankAccount>>(accountsJson);
                    API.SendNuiMessage(Json.Stringify(new
                    {
                        type = "ECONOMY_ENABLE_MAIN_UI",
                        character = _currentCharacter,
                        bankAccounts = _bankAccounts,
                        closestLoc = _closestEconLocation,
                        userSettings = _currentSettings
                    }));
                    // Hands mouse and keyboard focus to the NUI page; CloseNUI takes it back.
                    API.SetNuiFocus(true, true);
                }), _currentCharacter.CharacterId);
        }

        internal void CloseNUI()
        {
            // Hides the page first, then releases focus, then lets the ticks resume through
            // _isUIOpen.
            API.SendNuiMessage(Json.Stringify(new
            {
                type = "ECONOMY_DISABLE_UI"
            }));
            API.SetNuiFocus(false, false);
            _isUIOpen = false;
        }

        internal void UpdateCashDisplays()
        {
            // The final true replicates the "cash" state bag value; here the stat gets a float
            // cast, so the fraction is kept.
            ClientPed.State.Set("cash", _currentCharacter.CashOnHand, true);
            API.StatSetFloat((uint)API.GetHashKey("MP0_WALLET_BALANCE"), (float)_currentCharacter.CashOnHand, true);
            API.SendNuiMessage(Json.Stringify(new
            {
                type = "UPDATE_CASH",
                cash = _currentCharacter.CashOnHand
            }));
        }

        /// <summary>
        /// Builds one short-range blip for each location marked displaysBlip. T picks colour and
        /// label: 1 is green Fleeca, 2 is red Maze Bank, and 3 or any other value stays white and
        /// generic. The sprite is 431 for ATMs and 434 for tellers.
        /// </summary>
        internal void CreateBlips()
        {
            foreach (var el in Config.EconomyLocations)
            {
                if (!el.displaysBlip) continue;
                var pos = new Vector3(el.X, el.Y, el.Z);
                var color = BlipColor.White;
                var name = el.IsATM ? "ATM" : "Bank Teller";
                switch (el.T)
                {
                    case 1:
                        color = BlipColor.Green;
                        name = el.IsATM ? "Fleeca ATM" : "Fleeca Bank Teller";
                        break;
                    case 2:
                        color = BlipColor.Red;
                        name = el.IsATM ? "Maze Bank ATM" : "Maze Bank Teller";
                        break;
                    case 3:
                        color = BlipColor.White;
                        name = el.IsATM ? "ATM" : "Bank Teller";
                        break;
                }

                var blip = new Blip(World.CreateBlip(pos).Handle)
                {
                    Sprite = el.IsATM ? (BlipSprite)431 : (BlipSprite)434,
                    Color = color,
                    Scale = 1.0f,
                    IsShortRange = true,
                    Name = name
                };
                _atmBlips.Add(blip);
            }
        }

        /// <summary>
        /// Registers the NUI message type and handles its __cfx_nui event. The body arrives as an
        /// ExpandoObject, which implements IDictionary&lt;string, object&gt;, so it is passed
        /// straight to the handler.
        /// </summary>
        internal void RegisterNUICallback(string msg, Func<IDictionary<string, object>, CallbackDelegate, CallbackDelegate> callback)
        {
            API.RegisterNuiCallbackType(msg);
            EventHandlers[$"__cfx_nui:{msg}"] += new Action<ExpandoObject, CallbackDelegate>((body, resultCallback) =>
            {
                callback(body, resultCallback);
            });
        }
        
        /// <summary>
        /// Reads initDeposit twice, once as text for the emptiness check and once as a number. A
        /// failed int.TryParse leaves 0, so a non-numeric closestLoc is rejected like a missing
        /// one.
        /// </summary>
        CallbackDelegate NUICallback_CreateAccount(IDictionary<string, object> data, CallbackDelegate result)
        {
            var accountName = GetValue(data, "name", "");
            var initDepositStr = GetValue(data, "initDeposit", "");
            var closestLocStr = GetValue(data, "closestLoc", "");

            var initialDeposit = GetValue(data, "initDeposit", 0f);
            int.TryParse(closestLocStr, out var closestLocation);

            // Checks run in order: required fields, then cash on hand, then name length. Each
            // failure shows a UI error and answers the NUI with "error".
            if (string.IsNullOrWhiteSpace(accountName) || string.IsNullOrWhiteSpace(initDepositStr) ||
                string.IsNullOrWhiteSpace(closestLocStr) || initialDeposit <= 0 || closestLocation == 0)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "ECONOMY_ERROR_MESSAGE",
                    error = "There was an error creating your bank account, please try again later"
                }));
                result("error");
                return result;
            }

            if (initialDeposit > _currentCharacter.CashOnHand)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "ECONOMY_ERROR_MESSAGE",
                    error = "You do not have enough cash right now to make this deposit."
                }));
                result("error");
                return result;
            }

            if (accountName.Length > 32)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "ECONOMY_ERROR_MESSAGE",
                    error = "An error occurred naming this account, please ensure the account name is 32 characters or less"
                }));
                result("error");
                return result;
            }

            // Runs when the server replies; cash is deducted and the UI reloaded only after an
            // account object comes back. A failure shows an error and leaves the cash as it was.
            Action<string> callback = accountJson =>
            {
                try
                {
                    var account = Json.Parse<BankAccount>(accountJson);
                    if (accountJson is null || account is null) throw new NullReferenceException();
                    _bankAccounts.Add(account);
                    ModifyCharacterCash(-initialDeposit);
                    OpenNUI();
                }
                catch
                {
                    API.SendNuiMessage(Json.Stringify(new
                    {
                        type = "ECONOMY_ERROR_MESSAGE",
                        error = "There was an error creating your bank account, please try again later"
                    }));
                }
            };
            
            // The location id from the UI selects the institution: T of 2 sends "MAZE", anything
            // else sends "FLEECA".
            var closestLoc = Config.EconomyLocations
                .Where(loc => loc.LocationId == closestLocation).FirstOrDefault();

            var args = new
            {
                charId = _currentCharacter.CharacterId,
                accountName,
                financialInstitution = closestLoc.T == 2 ? "MAZE" : "FLEECA",
                initialDeposit
            };
            
            TriggerServerCallback("PD:Server:CB:CreateBankAccount", callback, Json.Stringify(args));
            // "ok" goes back to the NUI before the server answers, so a later failure shows up
            // only as an ECONOMY_ERROR_MESSAGE.
            result("ok");
            return result;
        }
        
        CallbackDelegate NUICallback_RenameAccount(IDictionary<string, object> data, CallbackDelegate result)
        {
            var name = GetValue(data, "name", "");
            var idStr = GetValue(data, "id", "");

            // An id that does not parse becomes 0 and is rejected below together with blank input.
            int.TryParse(idStr, out var accountId);

            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(idStr) || accountId == 0)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "ECONOMY_ERROR_MESSAGE",
                    error = "An error occurred renaming your account, please check you have entered a valid name or try again later."
                }));
                result("error");
                return result;
            }

            if (name.Length > 32)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "ECONOMY_ERROR_MESSAGE",
                    error = "An error occurred naming this account, please ensure the account name is 32 characters or less"
                }));
                result("error");
                return result;
            }
            
            // Swaps the cached entry with the matching id for the server's returned account, then
            // reopens the UI to fetch the list again.
            Action<string> callback = accountJson =>
            {
                try
                {
                    var account = Json.Parse<BankAccount>(accountJson);
                    var oldAccount =
                        _bankAccounts.SingleOrDefault(b => b.BankAccountId == accountId);
                    _bankAccounts.Remove(oldAccount);
                    _bankAccounts.Add(account);
                    OpenNUI();
                }
                catch
                {
                    API.SendNuiMessage(Json.Stringify(new
                    {
                        type = "ECONOMY_ERROR_MESSAGE",
                        error = "An error occurred renaming your account, please check you have entered a valid name or try again later."
                    }));
                }
            };

            var args = new
            {
                name
            };
            
            // The account id travels as its own argument, and the new name travels as JSON.
            TriggerServerCallback("PD:Server:CB:UpdateBankAccount", callback, accountId, Json.Stringify(args));
            result("ok");
            return result;
        }
        
        CallbackDelegate NUICallback_DeleteAccount(IDictionary<string, object> data, CallbackDelegate result)
        {
            var idStr = GetValue(data, "id", "");
            int.TryParse(idStr, out var accountId);

            // Closing needs a parsable id, an account in the cached set, and a balance that is not
            // negative.
            if (string.IsNullOrWhiteSpace(idStr) || accountId == 0)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "ECONOMY_ERROR_MESSAGE",
                    error = "An error occurred closing this account, please try again later."
                }));
                result("error");
                return result;
            }

            var account = _bankAccounts.SingleOrDefault(b => b.BankAccountId == accountId);
            if (account is null)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "ECONOMY_ERROR_MESSAGE",
                    error = "An error occurred closing this account, please try again later."
                }));
                result("error");
                return result;
            }

            if (account.Balance < 0)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "ECONOMY_ERROR_MESSAGE",
                    error = "You cannot close your account whilest you are overdraft."
                }));
                result("error");
                return result;
            }

            // The delete is sent without waiting for a reply. The remaining balance is then paid
            // out as cash; for example, a balance of 150 adds 150.
            TriggerServerEvent("PD:Server:DeleteBankAccount", accountId);
            ModifyCharacterCash(account.Balance);
            _bankAccounts.Remove(account);
            OpenNUI();
            result("ok");
            return result;
        }

        /// <summary>
        /// Like DepositCash, but it checks the account balance rather than cash on hand, and sends
        /// the amount to the server negated.
        /// </summary>
        CallbackDelegate NUICallback_WithdrawCash(IDictionary<string, object> data, CallbackDelegate result)
        {
            var idStr = GetValue(data, "id", "");
            var amountStr = GetValue(data, "amount", "");
            int.TryParse(idStr, out var accountId);
            var amount = GetValue(data, "amount", 0.0);

            if (string.IsNullOrWhiteSpace(idStr) || string.IsNullOrWhiteSpace(amountStr) || accountId == 0 ||
                amount == 0)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "ECONOMY_ERROR_MESSAGE",
                    error =
                        "An error occurred during this transaction, please ensure you have entered a valid amount, or try again later."
                }));
                result("error");
                return result;
            }

            var account =
                _bankAccounts.SingleOrDefault(b =>
                    b.BankAccountId == accountId);

            // For example, with a balance of 500, withdrawing 600 stops here, while withdrawing
            // 200 sends -200.
            if (amount > account.Balance)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "ECONOMY_ERROR_MESSAGE",
                    error = "This account does not have enough cash right now to make this withdraw."
                }));
                result("error");
                return result;
            }

            // The server's new balance replaces the cached one, and the withdrawn amount is then
            // added to cash; with 500 and a 200 withdrawal, the reply of 300 is stored and cash
            // grows by 200.
            Action<double?> callback = newBalance =>
            {
                _bankAccounts.Remove(account);
                account.Balance = (double) newBalance;
                _bankAccounts.Add(account);
                try
                {
                    ModifyCharacterCash(amount);
                    OpenNUI();
                }
                catch
                {
                    API.SendNuiMessage(Json.Stringify(new
                    {
                        type = "ECONOMY_ERROR_MESSAGE",
                        error =
                            "An unidentified error occurred creating this transaction, you may have performed too many requests within a short period of time."
                    }));
                }
            };
            
            TriggerServerCallback("PD:CB:Server:ModifyBankAccountBalance", callback, accountId, -amount);
            result("ok");
            return result;
        }
        
        CallbackDelegate NUICallback_DepositCash(IDictionary<string, object> data, CallbackDelegate result)
        {
            var idStr = GetValue(data, "id", "");
            var amountStr = GetValue(data, "amount", "");
            int.TryParse(idStr, out var accountId);
            var amount = GetValue(data, "amount", 0.0);

            if (string.IsNullOrWhiteSpace(idStr) || string.IsNullOrWhiteSpace(amountStr) || accountId == 0 ||
                amount == 0)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "ECONOMY_ERROR_MESSAGE",
                    error =
                        "An error occurred during this transaction, please ensure you have entered a valid amount, or try again later."
                }));
                result("error");
                return result;
            }

            var account =
                _bankAccounts.SingleOrDefault(b =>
                    b.BankAccountId == accountId);

            // Deposits are limited by cash on hand; the account balance is not consulted.
            if (amount > _currentCharacter.CashOnHand)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "ECONOMY_ERROR_MESSAGE",
                    error = "You do not have enough cash right now to make this deposit."
                }));
                result("error");
                return result;
            }

            // After the server confirms the new balance, the deposited amount is removed from cash
            // and the UI reloads.
            Action<double?> callback = newBalance =>
            {
                _bankAccounts.Remove(account);
                account.Balance = (double) newBalance;
                _bankAccounts.Add(account);
                try
                {
                    ModifyCharacterCash(-amount);
                    OpenNUI();
                }
                catch
                {
                    API.SendNuiMessage(Json.Stringify(new
                    {
                        type = "ECONOMY_ERROR_MESSAGE",
                        error =
                            "An unidentified error occurred creating this transaction, you may have performed too many requests within a short period of time."
                    }));
                }
            };
            
            // The positive amount is the change to the balance; WithdrawCash sends the same value
            // negated.
            TriggerServerCallback("PD:CB:Server:ModifyBankAccountBalance", callback, accountId, amount);
            result("ok");
            return result;
        }
        
        /// <summary>
        /// Sent by the page when the player closes it; this releases focus and lets the ticks
        /// resume.
        /// </summary>
        CallbackDelegate NUICallback_CloseNUI(IDictionary<string, object> data, CallbackDelegate result)
        {
            CloseNUI();
            result("ok");
            return result;
        }

        /// <summary>
        /// Sends the change to the server and treats the reply as the new total. For example, 100
        /// cash and a modifier of -25 leave whatever total the server returns. Local state changes
        /// only in the callback, and any exception there is logged, not thrown.
        /// </summary>
        internal void ModifyCharacterCash(double modifierAmount)
        {
            Action<double?> callback = newCashValue =>
            {
                try
                {
                    _currentCharacter.CashOnHand = (double) newCashValue;
                    ClientPed.State.Set("cash", (double) newCashValue, true);
                    // The (int) cast drops the fraction before StatSetFloat gets the value.
                    API.StatSetFloat((uint)API.GetHashKey("MP0_WALLET_BALANCE"), (int)_currentCharacter.CashOnHand, true);
                    API.SendNuiMessage(Json.Stringify(new
                    {
                        type = "UPDATE_CASH",
                        cash = _currentCharacter.CashOnHand
                    }));
                }
                catch (Exception e)
                {
                    Debug.WriteLine($"Error updating CashOnHand value: {e.Message}");
                }
            };
            TriggerServerCallback("PD:Server:CB:UpdateCharacterCash", callback,
                _currentCharacter.CharacterId, modifierAmount);
        }
    }
}
