/*
 * Runs the client side of a DMV screen for civilian characters: /dmv opens a browser page, and the
 * page's actions arrive through NUI callbacks that validate posted fields, call the server and
 * patch the cached character. Framework events keep two pieces of shared state, the current
 * character and the user settings, and OpenNUI serialises both into each open message. The
 * callbacks dereference the character freely, so they assume /dmv has already confirmed a Civilian
 * character. For registration, edits and licenses the page is acknowledged with "ok" at once, and
 * the server's reply arrives later in a local action that updates the cache and calls OpenNUI so
 * the page redraws.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Client;
using Solvario.Fivem.Core.Models;
using Solvario.Fivem.Models.Chat;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Common = Solvario.Fivem.Common;

namespace Core.Vehicles.Client
{
    public class Main : ClientCommonScript
    {
        /// <summary>
        /// Set by OpenNUI and cleared by CloseNUI, so it mirrors whether the page was last told to
        /// open.
        /// </summary>
        internal bool _isUiOpen = false;
        /// <summary>
        /// Replaced whole on each CharacterChanged event, including its Vehicles and Licenses
        /// lists.
        /// </summary>
        internal Character _currentCharacter;
        /// <summary>
        /// Null until the framework sends settings; OpenNUI forwards whatever is held, null
        /// included.
        /// </summary>
        internal FrameworkUserSettings _settings;

        /// <summary>
        /// Classes that automatic registration refuses for the occupied vehicle; manual
        /// registration and edits do not consult this list.
        /// </summary>
        internal readonly IReadOnlyList<VehicleClass> _blacklistedClasses = new List<VehicleClass>() { VehicleClass.Boats, VehicleClass.Helicopters, VehicleClass.Planes, VehicleClass.Service, VehicleClass.Trains };

        /// <summary>
        /// Wires each NUI action name to its handler and adds a chat suggestion for /dmv.
        /// </summary>
        public Main()
        {
            RegisterNUICallback(Constants.NUI_REGISTER_CURRENT_VEHICLE, NUICallback_AutomaticallyRegisterVehicle);
            RegisterNUICallback(Constants.NUI_REGISTER_VEHICLE_MANUALLY, NUICallback_ManuallyRegisterVehicle);
            RegisterNUICallback(Constants.NUI_EDIT_VEHICLE, NUICallback_EditVehicle);
            RegisterNUICallback(Constants.NUI_DELETE_VEHICLE, NUICallback_DeleteVehicle);

            RegisterNUICallback(Constants.NUI_CREATE_LICENSE, NUICallback_CreateLicense);
            RegisterNUICallback(Constants.NUI_EDIT_LICENSE, NUICallback_SaveLicense);

            RegisterNUICallback(Constants.NUI_CLOSE_UI, NUICallback_Close);

            TriggerEvent("chat:addSuggestion", "/dmv", "Opens the DMV UI to manage your license and vehicles");
        }

        [Command("dmv")]
        internal void OnDmvCommand()
        {
            // A missing character and a non-Civilian department get the same chat error; the
            // stored department type is cast to DepartmentType for the comparison.
            if (_currentCharacter == null || (DepartmentType)_currentCharacter.Department.Type != DepartmentType.Civ)
            {
                TriggerEvent(Constants.FRAMEWORK_SEND_MESSAGE, (int)ChatTemplate.Error, "You must be playing as a Civilian character through the Framework to access the DMV");
                return;
            }

            OpenNUI();
        }

        [EventHandler(Constants.FRAMEWORK_SEND_SETTINGS)]
        internal void OnFrameworkSendSettings(string json)
        {
            _settings = Common.Json.Parse<FrameworkUserSettings>(json);
        }

        [EventHandler("PD:Framework:CharacterChanged")]
        internal void OnCharacterChanged(string json)
        {
            // The license callbacks below re-raise this same event with their edited character,
            // which round-trips through JSON back into this field.
            _currentCharacter = Common.Json.Parse<Character>(json);

            // On a failed parse the field stays null, which makes /dmv refuse access until a valid
            // character arrives.
            if (_currentCharacter == null)
            {
                Debug.WriteLine("Provided JSON could not be cast to type Character");
                Debug.WriteLine(json ?? "");
                return;
            }

        }

        internal void OpenNUI()
        {
            // Also serves as a refresh: each callback that changes the character calls it again,
            // so the page re-renders from the full character and settings.
            Function.Call(Hash.SEND_NUI_MESSAGE, Common.Json.Stringify(new
            {
                DataType = "DMV_OPEN_UI",
                Character = _currentCharacter,
                Settings = _settings

            }));
            // Gives the page both keyboard focus and the mouse cursor; CloseNUI releases both.
            Function.Call(Hash.SET_NUI_FOCUS, true, true);
            _isUiOpen = true;
        }


        internal void CloseNUI()
        {
            Function.Call(Hash.SEND_NUI_MESSAGE, Common.Json.Stringify(new
            {
                DataType = "DMV_CLOSE_UI"
            }));
            Function.Call(Hash.SET_NUI_FOCUS, false, false);
            _isUiOpen = false;
        }

        internal void RegisterNUICallback(string msg, Func<IDictionary<string, object>, CallbackDelegate, CallbackDelegate> callback)
        {
            // The type is registered with the native so that posts from the page are routed to the
            // matching __cfx_nui event.
            Function.Call(Hash.REGISTER_NUI_CALLBACK_TYPE, msg);

            // The body arrives as an ExpandoObject, which implements IDictionary<string, object>,
            // so the cast gives handlers key lookup; the delegate each handler returns is
            // discarded here.
            EventHandlers[$"__cfx_nui:{msg}"] += new Action<ExpandoObject, CallbackDelegate>(delegate (ExpandoObject body, CallbackDelegate resultCallback)
            {
                callback((IDictionary<string, object>)body, resultCallback);
            });
        }

        #region NUI Callbacks
        private CallbackDelegate NUICallback_AutomaticallyRegisterVehicle(IDictionary<string, object> data, CallbackDelegate result)
        {

            var ped = ClientPed;
            if (ped.IsInVehicle())
            {
                var vehicle = LocalPlayer.Character.CurrentVehicle;
                // The class is checked on ClientCurrentVehicle, while plate, model and colour are
                // read from LocalPlayer.Character.CurrentVehicle.
                if (_blacklistedClasses.Any(c => c == ClientCurrentVehicle.ClassType))
                {
                    Function.Call(Hash.SEND_NUI_MESSAGE, Common.Json.Stringify(new
                    {
                        DataType = "DMV_ERROR_MESSAGE",
                        Message = "You are not in a valid vehicle"
                    }));
                    result("error");

                    return result;
                }

                // Upper-casing first catches lower-case letters too: "ab1o23" becomes "AB1O23" and
                // is rejected, while "AB1023" passes. The manual and edit handlers repeat this
                // rule.
                if (vehicle.Mods.LicensePlate.ToUpper().Contains("O") || vehicle.Mods.LicensePlate.ToUpper().Contains("I"))
                {
                    Function.Call(Hash.SEND_NUI_MESSAGE, Common.Json.Stringify(new
                    {
                        DataType = "DMV_ERROR_MESSAGE",
                        Message = $"Your license plate contains an invalid character ('O' or 'I'), consider replacing them with 0 or 1."
                    }));
                    result("error");

                    return result;
                }

                // Colour is the name of the primary colour enum value, and OwnerId ties the record
                // to the current character.
                var dataToSend = new
                {
                    Plate = vehicle.Mods.LicensePlate,
                    VehicleModel = vehicle.DisplayName,
                    Colour = vehicle.Mods.PrimaryColor.ToString(),
                    OwnerId = _currentCharacter.CharacterId
                };

                // Runs when the server replies. A reply that parses to null is reported as an
                // already registered plate; otherwise the saved record is appended to the cached
                // list and the page reopened to show it.
                void action(string json)
                {
                    var savedVehicle = Common.Json.Parse<Solvario.Fivem.Core.Models.Vehicle>(json);
                    if (savedVehicle == null)
                    {
                        Function.Call(Hash.SEND_NUI_MESSAGE, Common.Json.Stringify(new
                        {
                            DataType = "DMV_ERROR_MESSAGE",
                            Message = "This license plate has already been registered"
                        }));
                        return;
                    }

                    _currentCharacter.Vehicles.Add(savedVehicle);
                    OpenNUI();
                    return;
                };

                // The request does not block, so the "ok" below is sent before the server answers,
                // and the page learns of a duplicate only through the later error message.
                TriggerServerCallback("PD:Server:Framework:RegisterVehicle", new Action<string>(action), Common.Json.Stringify(dataToSend));
            }
            else
            {
                Function.Call(Hash.SEND_NUI_MESSAGE, Common.Json.Stringify(new
                {
                    DataType = "DMV_ERROR_MESSAGE",
                    Message = $"You are not in a valid vehicle"
                }));
                result("error");

                return result;
            }

            result("ok");

            return result;
        }

        private CallbackDelegate NUICallback_ManuallyRegisterVehicle(IDictionary<string, object> data, CallbackDelegate result)
        {
            // Every field is read as a string and must be non-blank. The stolen field must be a
            // boolean string such as "true" or "False"; "yes" fails bool.TryParse and takes the
            // error branch.
            var regoPlate = Common.Utils.GetValue(data, "plate", "");
            var colour = Common.Utils.GetValue(data, "colour", "");
            var model = Common.Utils.GetValue(data, "model", "");
            var stolen = Common.Utils.GetValue(data, "stolen", "");

            if (string.IsNullOrWhiteSpace(regoPlate) ||
                string.IsNullOrWhiteSpace(colour) ||
                string.IsNullOrWhiteSpace(model) ||
                string.IsNullOrWhiteSpace(stolen) ||
                !bool.TryParse(stolen, out var isStolen))
            {
                Function.Call(Hash.SEND_NUI_MESSAGE, Common.Json.Stringify(new
                {
                    DataType = "DMV_ERROR_MESSAGE",
                    Message = $"An error occurred updating your vehicle details."
                }));
                result("error");

                return result;
            }

            if (regoPlate.ToUpper().Contains("O") || regoPlate.ToUpper().Contains("I"))
            {
                Function.Call(Hash.SEND_NUI_MESSAGE, Common.Json.Stringify(new
                {
                    DataType = "DMV_ERROR_MESSAGE",
                    Message = $"Your license plate contains an invalid character ('O' or 'I'), consider replacing them with 0 or 1."
                }));
                result("error");

                return result;
            }

            // StolenFromDate is stamped with the current UTC time when the vehicle is flagged
            // stolen and null otherwise, so the flag travels only as the presence of a date.
            var dataToSend = new
            {
                Plate = regoPlate,
                VehicleModel = model,
                Colour = colour,
                StolenFromDate = isStolen ? DateTime.UtcNow : (DateTime?)null,
                OwnerId = _currentCharacter.CharacterId
            };

            void action(string json)
            {
                var savedVehicle = Common.Json.Parse<Solvario.Fivem.Core.Models.Vehicle>(json);
                if (savedVehicle == null)
                {
                    Function.Call(Hash.SEND_NUI_MESSAGE, Common.Json.Stringify(new
                    {
                        DataType = "DMV_ERROR_MESSAGE",
                        Message = "This license plate has already been registered"
                    }));
                    return;
                }

                _currentCharacter.Vehicles.Add(savedVehicle);
                OpenNUI();
                return;
            }

            TriggerServerCallback("PD:Server:Framework:RegisterVehicle", new Action<string>(action), Common.Json.Stringify(dataToSend));

            result("ok");

            return result;
        }

        private CallbackDelegate NUICallback_EditVehicle(IDictionary<string, object> data, CallbackDelegate result)
        {
            var regoPlate = Common.Utils.GetValue(data, "plate", "");
            var colour = Common.Utils.GetValue(data, "colour", "");
            var model = Common.Utils.GetValue(data, "model", "");
            var vehicleIdString = Common.Utils.GetValue(data, "vehicleId", "");
            var stolen = Common.Utils.GetValue(data, "stolen", "");

            // Parsing runs before validation, and a non-numeric id leaves vehicleId at 0. The
            // check below therefore rejects "abc" and "0" alike, while "17" passes.
            int.TryParse(vehicleIdString, out var vehicleId);

            if (string.IsNullOrWhiteSpace(regoPlate) ||
                string.IsNullOrWhiteSpace(colour) ||
                string.IsNullOrWhiteSpace(model) ||
                string.IsNullOrWhiteSpace(vehicleIdString) ||
                string.IsNullOrWhiteSpace(stolen) ||
                vehicleId == 0 ||
                !bool.TryParse(stolen, out var isStolen))
            {
                Function.Call(Hash.SEND_NUI_MESSAGE, Common.Json.Stringify(new
                {
                    DataType = "DMV_ERROR_MESSAGE",
                    Message = $"An error occurred updating your vehicle details."
                }));
                result("error");

                return result;
            }

            if (regoPlate.ToUpper().Contains("O") || regoPlate.ToUpper().Contains("I"))
            {
                Function.Call(Hash.SEND_NUI_MESSAGE, Common.Json.Stringify(new
                {
                    DataType = "DMV_ERROR_MESSAGE",
                    Message = $"Your license plate contains an invalid character ('O' or 'I'), consider replacing them with 0 or 1."
                }));
                result("error");

                return result;
            }

            // No OwnerId is sent here; the server callback identifies the vehicle by its separate
            // vehicleId argument. A stolen vehicle gets a fresh current date on every save.
            var dataToSend = new
            {
                Plate = regoPlate,
                VehicleModel = model,
                Colour = colour,
                StolenFromDate = isStolen ? DateTime.UtcNow : (DateTime?)null
            };

            void action(string json)
            {
                var savedVehicle = Common.Json.Parse<Solvario.Fivem.Core.Models.Vehicle>(json);
                if (savedVehicle == null)
                {
                    Function.Call(Hash.SEND_NUI_MESSAGE, Common.Json.Stringify(new
                    {
                        DataType = "DMV_ERROR_MESSAGE",
                        Message = "This license plate has already been registered"
                    }));
                    return;
                }

                // The cached entry is matched by the id captured from the request and replaced in
                // place by the server's record, keeping list order.
                var vehicle = _currentCharacter.Vehicles.FirstOrDefault(v => v.VehicleId == vehicleId);
                var index = _currentCharacter.Vehicles.IndexOf(vehicle);

                _currentCharacter.Vehicles[index] = savedVehicle;

                OpenNUI();
                return;
            }

            TriggerServerCallback("PD:Server:Framework:EditVehicle", new Action<string>(action), vehicleId, Common.Json.Stringify(dataToSend));

            result("ok");

            return result;
        }

        private CallbackDelegate NUICallback_DeleteVehicle(IDictionary<string, object> data, CallbackDelegate result)
        {
            var vehicleIdString = Common.Utils.GetValue(data, "vehicleId", "");
            int.TryParse(vehicleIdString, out var vehicleId);
            if (string.IsNullOrWhiteSpace(vehicleIdString) ||
                vehicleId == 0)
            {
                Function.Call(Hash.SEND_NUI_MESSAGE, Common.Json.Stringify(new
                {
                    DataType = "DMV_ERROR_MESSAGE",
                    Message = $"An error occurred deleting your vehicle."
                }));
                result("error");

                return result;
            }

            // The delete is sent without waiting for a reply, and the local list is trimmed at
            // once, so the page shows the removal whatever the server does. RemoveAll drops every
            // entry with that id.
            TriggerServerEvent("PD:Server:Framework:DeleteVehicle", vehicleId);
            _currentCharacter.Vehicles.RemoveAll(v => v.VehicleId == vehicleId);

            OpenNUI();

            result("ok");

            return result;
        }

        private CallbackDelegate NUICallback_SaveLicense(IDictionary<string, object> data, CallbackDelegate result)
        {
            // The page posts the license state and the issue and expiry date strings under the
            // keys state, iss and exp.
            var licenseState = Common.Utils.GetValue(data, "state", "");
            var validFrom = Common.Utils.GetValue(data, "iss", "");
            var validTo = Common.Utils.GetValue(data, "exp", "");
            var licenseIdString = Common.Utils.GetValue(data, "licenseId", "");

            int.TryParse(licenseIdString, out var licenseId);

            // A blank or non-numeric licenseId is caught only through the zero check, since a
            // failed int.TryParse leaves 0.
            if (string.IsNullOrWhiteSpace(licenseState) ||
                string.IsNullOrWhiteSpace(validFrom) ||
                string.IsNullOrWhiteSpace(validTo) ||
                licenseId == 0)
            {
                Function.Call(Hash.SEND_NUI_MESSAGE, Common.Json.Stringify(new
                {
                    DataType = "DMV_ERROR_MESSAGE",
                    Message = $"An error occurred updating your license."
                }));
                result("error");

                return result;
            }

            // DateTime.Parse reads each string with the current culture, and ToUniversalTime
            // treats a value without an offset as local time before converting. A string that
            // cannot be parsed throws here.
            var issueDate = DateTime.Parse(validFrom).ToUniversalTime();
            var expiryDate = DateTime.Parse(validTo).ToUniversalTime();

            // The comparisons are case-sensitive and exact: "revoked" sets RevokedDate to now and
            // "suspended" sets SuspendedUntilDate to now. Any other string, including "Revoked",
            // sends both as null.
            var dataToSend = new
            {
                ValidFrom = issueDate,
                ValidTo = expiryDate,
                RevokedDate = licenseState == "revoked" ? DateTime.UtcNow : (DateTime?)null,
                SuspendedUntilDate = licenseState == "suspended" ? DateTime.UtcNow : (DateTime?)null
            };

            void action(string json)
            {
                // The reply replaces the first DRIVERS license in the cache, found by type rather
                // than by the licenseId that was sent.
                var license = _currentCharacter.Licenses.FirstOrDefault(c => c.LicenseType == "DRIVERS");
                var index = _currentCharacter.Licenses.IndexOf(license);

                _currentCharacter.Licenses[index] = Common.Json.Parse<CharacterLicense>(json);

                // Re-raising the framework event lets other listeners see the change, and this
                // class's own handler re-parses it into _currentCharacter.
                TriggerEvent("PD:Framework:CharacterChanged", Common.Json.Stringify(_currentCharacter));

                OpenNUI();
                return;
            }

            TriggerServerCallback("PD:Server:Framework:EditDriversLicense", new Action<string>(action), licenseId, Common.Json.Stringify(dataToSend));

            result("ok");

            return result;
        }

        private CallbackDelegate NUICallback_CreateLicense(IDictionary<string, object> data, CallbackDelegate result)
        {
            // The server's JSON is parsed and appended; if Licenses is null the add is skipped,
            // but the event and the reopen still run. Any exception, such as a parse failure, is
            // logged and shown on the page as an error instead.
            void action(string licenseJson)
            {
                try
                {
                    var license = Common.Json.Parse<CharacterLicense>(licenseJson);
                    _currentCharacter.Licenses?.Add(license);
                    TriggerEvent("PD:Framework:CharacterChanged", Common.Json.Stringify(_currentCharacter));

                    OpenNUI();
                } catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString());
                    Function.Call(Hash.SEND_NUI_MESSAGE, Common.Json.Stringify(new
                    {
                        DataType = "DMV_ERROR_MESSAGE",
                        Message = $"An error occurred creating your license."
                    }));
                }
                return;
            }

            // No page input is read; only the current character's id is sent, and the server's
            // reply drives the action above.
            TriggerServerCallback("PD:Server:Framework:RegisterDriversLicense", new Action<string>(action), _currentCharacter.CharacterId);

            result("ok");

            return result;
        }

        private CallbackDelegate NUICallback_Close(IDictionary<string, object> data, CallbackDelegate result)
        {
            // Sends the close message and releases focus before acknowledging the page.
            CloseNUI();

            result("ok");

            return result;
        }
        #endregion
    }
}
