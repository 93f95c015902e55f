/*
 * Runs the client side of a character-selection framework: it fetches the player's user record
 * from the server, shows it in an NUI page, and turns the page's callbacks into server calls to
 * create, edit, delete and play characters. LoadFramework drives the screen: its server callback
 * stores the user, reloads settings from resource KVP and flips the page open or closed through
 * ToggleNUI, so each chat command or toggle event either shows or hides it. Choosing a character
 * stores it in _currentCharacter, publishes it through events, an export and replicated state-bag
 * keys, then moves the ped to a property or position. Create, edit and delete patch
 * _currentUser.Characters locally and call OpenNUI again, so the page redraws without a new user
 * fetch. The constructor sets up chat templates and spawn locations before its first LoadFramework
 * call needs them.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Client;
using Solvario.Fivem.Core.Framework.Common;
using Solvario.Fivem.Core.Models;
using CitizenFX.Core;
using CitizenFX.Core.Native;
using static CitizenFX.Core.Native.API;

namespace Core.Framework.Client
{
    public class Main : ClientCommonScript
    {
        #region Variables
        /// <summary>
        /// Whether the page is meant to be shown; ToggleNUI flips it before opening or closing, so
        /// the next LoadFramework does the opposite of the last one.
        /// </summary>
        private bool _isUIOpen;
        /// <summary>
        /// Becomes true once a character has been played and is sent to the page as
        /// serverConnected.
        /// </summary>
        private bool _hasLoadedBefore;

        /// <summary>
        /// Filled only by LoadFramework's server callback; OpenNUI treats null as "no account".
        /// </summary>
        private User _currentUser;
        /// <summary>
        /// Null until the player chooses a character, which the /dob command and the export both
        /// depend on.
        /// </summary>
        private Character _currentCharacter;
        /// <summary>
        /// Rebuilt from resource KVP on every LoadFramework, so saved settings take effect on the
        /// next fetch.
        /// </summary>
        private FrameworkUserSettings _currentSettings;
        /// <summary>
        /// Read from spawnLocations.json once, at construction, and passed to the page each time it
        /// opens.
        /// </summary>
        private List<SpawnLocation> _spawnLocations;
        #endregion

        public Main()
        {
            // Lets other scripts post chat lines through the same colour mapping as
            // SendFrameworkMsg.
            EventHandlers["PD:Client:Framework:sendFrameworkMessageTemplate"] +=
                new Action<int, string>(SendFrameworkMsg);
            // Done before LoadFramework below, so the first OpenNUI already has spawn locations to
            // send.
            LoadSpawnLocations();

            // Gives other resources the selected character, which is null before any selection.
            Exports.Add("GetCurrentCharacter", new Func<Character>(() =>
            {
                return GetCharacter();
            }));

            BaseScript.TriggerServerEvent("PD:Server:Aop:UpdateClient");
            BaseScript.TriggerServerEvent("PD:Server:Maintenance:ProcessPlayer");

            // Each name is the callback type the NUI page posts to; RegisterNUICallback routes it
            // to the handler.
            RegisterNUICallback("spawnAsAt", NUICallback_PlayAsCharacter);
            RegisterNUICallback("createNewCharacter", NUICallback_CreateCharacter);
            RegisterNUICallback("editExistingChar", NUICallback_EditCharacter);
            RegisterNUICallback("deleteCharacter", NUICallback_DeleteCharacter);
            RegisterNUICallback("saveSettings", NUICallback_UpdateSettings);
            RegisterNUICallback("exitUI", NUICallback_Close);
            RegisterNUICallback("getOwnershipsFor", NUICallback_GetOwnerships);
            RegisterNUICallback("forceQuit", NUICallback_ForceQuit);

            // The templates show only argument {1}, so SendFrameworkMsg's "PD" prefix in {0} is
            // not displayed.
            BaseScript.TriggerEvent("chat:addTemplate", "FrameworkChatMsgGrey",
                "<div style='background-color: rgba(34,34,34,0.4); padding-top: 5px; padding-bottom: 5px; border-radius: 5px; text-align: center;'>{1}</div");
            BaseScript.TriggerEvent("chat:addTemplate", "FrameworkChatMsgGreen",
                "<div style='background-color: rgba(0,153,0,0.4); padding-top: 5px; padding-bottom: 5px; border-radius: 5px; text-align: center;'>{1}</div");
            BaseScript.TriggerEvent("chat:addTemplate", "FrameworkChatMsgRed",
                "<div style='background-color: rgba(255,0,0,0.4); padding-top: 5px; padding-bottom: 5px; border-radius: 5px; text-align: center;'>{1}</div");

            // firstRun makes OpenNUI shut the loading screen once it has something to show.
            LoadFramework(true);
            BaseScript.TriggerEvent("chat:addSuggestion", "/changecharacter",
                "Opens the Framework UI to change or edit your characters");
        }

        /// <summary>
        /// The four commands below and the ToggleUI event all call LoadFramework, so each one opens
        /// the page when closed and closes it when open.
        /// </summary>
        [Command("changecharacter")]
        internal void OnChangeCharacterCommand()
        {
            LoadFramework();
        }

        [Command("editcharacter")]
        internal void OnEditCharacterCommand()
        {
            LoadFramework();
        }

        [Command("framework")]
        internal void OnFrameworkCommand()
        {
            LoadFramework();
        }

        [Command("selectcharacter")]
        internal void OnSelectCharacterCommand()
        {
            LoadFramework();
        }

        [Command("dob")]
        internal void OnDobCommand()
        {
            // A character must have been played first, since its name and date are read below.
            if (_currentCharacter == null)
            {
                BaseScript.TriggerEvent("chat:addMessage", new
                {
                    multiline = true,
                    args = new[] { "[^1PD^7]: You must select a character through the framework before using this command." }
                });
                return;
            }

            // MM/dd/yyyy turns a birth date of 14 May 1990 into 05/14/1990 when the culture's date
            // separator is a slash.
            BaseScript.TriggerEvent("chat:addMessage", new
            {
                multiline = true,
                args = new[] { $"[^1PD^7]: {_currentCharacter.FirstName} {_currentCharacter.LastName}'s date of birth is: {_currentCharacter.DateOfBirth:MM/dd/yyyy}" }
            });
        }

        [EventHandler("PD:Client:Framework:ToggleUI")]
        internal void OnToggleUI()
        {
            LoadFramework();
        }

        [EventHandler("GetCurrentCharacter")]
        internal void GetCurrentCharacter(CallbackDelegate cb)
        {
            // Hands back the current character, or null if none has been chosen yet.
            cb(_currentCharacter);
        }

        [EventHandler("PD:Client:Framework:SendAop")]
        internal void OnAOPUpdate(string updatedAop)
        {
            // Blank or null updates are dropped so the page keeps its last value.
            if (string.IsNullOrWhiteSpace(updatedAop))
            {
                return;
            }

            // Quotes are stripped and the text trimmed, so "\"Sandy Shores \"" reaches the page as
            // Sandy Shores.
            API.SendNuiMessage(Json.Stringify(new
            {
                type = "AOP_UPDATE",
                message = updatedAop.Replace("\"", "").Trim()
            }));
        }

        #region UI Methods
        /// <summary>
        /// Flips _isUIOpen first and then acts on the new value; a LoadFramework while the page is
        /// open therefore closes it.
        /// </summary>
        private void ToggleNUI(bool firstRun)
        {
            _isUIOpen = !_isUIOpen;
            if (_isUIOpen)
            {
                OpenNUI(firstRun);
            }
            else
            {
                CloseNUI();
            }
        }

        /// <summary>
        /// Sends the user, visible characters, settings and spawn locations to the page and gives
        /// it keyboard and mouse focus; on a missing or incomplete account it sends CORE_NO_USER
        /// instead.
        /// </summary>
        private void OpenNUI(bool firstRun = false)
        {
            try
            {
                // An account needs at least one department, one marked in-game and one marked
                // primary; failing any of these shows the no-user message.
                if (_currentUser == null || _currentUser.UserDepartments.Count == 0 ||
                    _currentUser.UserDepartments.Where(ud => ud.Department.IsInGame).Count() == 0 ||
                    _currentUser.UserDepartments.Where(ud => ud.IsPrimary).Count() == 0)
                {
                    API.SendNuiMessage(Json.Stringify(new
                    {
                        type = "CORE_NO_USER",
                        data =
                            "The Framework could not detect your user account, please try again or contact your CoC if you believe this is an error"
                    }));
                    // Focus is still given so the player can read the message, and on first run
                    // the loading screen is closed so it is visible.
                    API.SetNuiFocus(true, true);
                    if (firstRun)
                    {
                        API.ShutdownLoadingScreenNui();
                    }
                    return;
                }

                // Cannot be null here because the check above requires a primary department.
                var userPrimaryDepartmentId = _currentUser.UserDepartments.FirstOrDefault(d => d.IsPrimary)
                    .DepartmentId;

                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "CORE_SEND_CHARACTERS_AND_DATA",
                    characters =
                        _currentUser.Characters.Where(c =>
                                _currentUser.UserDepartments.ToList().Exists(d => d.DepartmentId == c.DepartmentId))
                            .OrderByDescending(c => c.DepartmentId == userPrimaryDepartmentId)
                            .ThenBy(c => c.DepartmentId).ThenBy(c => c.FirstName).ThenBy(c => c.LastName),
                    user = _currentUser,
                    settings = _currentSettings,
                    serverConnected = _hasLoadedBefore,
                    spawnLocations = _spawnLocations
                }));

                // Also set here because OpenNUI is called directly after create, edit and delete,
                // not only through ToggleNUI.
                API.SetNuiFocus(true, true);
                _isUIOpen = true;
                if (firstRun)
                {
                    API.ShutdownLoadingScreenNui();
                }
            }
            catch (Exception ex)
            {
                // Any failure building the message falls back to the no-user screen, with the
                // exception written to the console.
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "CORE_NO_USER",
                    data =
                        "The Framework could not detect your user account, please try again or contact your CoC if you believe this is an error"
                }));
                Debug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Hides the page and returns focus to the game; it does not go through ToggleNUI, so
        /// _isUIOpen is cleared directly.
        /// </summary>
        private void CloseNUI()
        {
            API.SendNuiMessage(Json.Stringify(new
            {
                type = "CORE_HIDE_UI"
            }));
            API.SetNuiFocus(false, false);
            _isUIOpen = false;
        }

        /// <summary>
        /// Plays the chosen character: parses its JSON, publishes it, then spawns at a property
        /// when an ownership id is given, otherwise at the posted coordinates. An empty json value
        /// only acknowledges the call.
        /// </summary>
        private CallbackDelegate NUICallback_PlayAsCharacter(IDictionary<string, object> data,
            CallbackDelegate result)
        {
            string characterJson = Solvario.Fivem.Common.Utils.GetValue(data, "json", "");
            string ownershipId = Solvario.Fivem.Common.Utils.GetValue(data, "ownershipId", "");
            // A missing or non-numeric ownership id leaves ownerId at 0, which means "no property"
            // below.
            int.TryParse(ownershipId, out int ownerId);
            string xPos = Solvario.Fivem.Core.Framework.Common.Utils.GetVal(data, "xPos", "0.0");
            string yPos = Solvario.Fivem.Core.Framework.Common.Utils.GetVal(data, "yPos", "0.0");
            string zPos = Solvario.Fivem.Core.Framework.Common.Utils.GetVal(data, "zPos", "0.0");

            // Invariant culture makes "12.5" parse the same whatever the player's locale; missing
            // coordinates default to "0.0".
            float x = float.Parse(xPos, CultureInfo.InvariantCulture);
            float y = float.Parse(yPos, CultureInfo.InvariantCulture);
            float z = float.Parse(zPos, CultureInfo.InvariantCulture);

            if (!string.IsNullOrWhiteSpace(characterJson))
            {
                var previousCharacter = _currentCharacter ?? new Character
                {
                    Department = new Department { ShortName = "None" },
                    DepartmentId = -1
                };
                var character = Json.Parse<Character>(characterJson);
                // Unparseable JSON is logged and acknowledged without changing the current
                // character.
                if (character == null)
                {
                    Debug.WriteLine("Provided JSON could not be cast to type Character");
                    Debug.WriteLine(characterJson);
                    result("ok");
                    return result;
                }
                _currentCharacter = character;

                BaseScript.TriggerEvent("PD:Framework:CharacterChanged", characterJson);

                BaseScript.TriggerEvent("PD:Client:Maintenance:UserDepartmentUpdated",
                    _currentCharacter.Department.ShortName);
                // The third argument replicates each key, so the server and other scripts can read
                // the player's character data from the state bag.
                LocalPlayer.State.Set("CharacterId", _currentCharacter.CharacterId, true);
                LocalPlayer.State.Set("DepartmentId", _currentCharacter.Department.DepartmentId, true);
                LocalPlayer.State.Set("DepartmentType", _currentCharacter.Department.Type, true);
                LocalPlayer.State.Set("CharacterName", $"{_currentCharacter.FirstName} {_currentCharacter.LastName}", true);
                LocalPlayer.State.Set("PDCharacter", _currentCharacter, true);
                LocalPlayer.State.Set("PDCharacterSet", true, true);

                BaseScript.TriggerServerEvent("PD:Server:Chat:StoreCharacter",
                    _currentCharacter.FirstName, _currentCharacter.LastName, _currentCharacter.Department.Type);
                BaseScript.TriggerEvent("PD:Client:Framework:sendSettings",
                    Json.Stringify(_currentSettings));
                // Sends the character id, the user name joined to the identifier of the user
                // department that matches the character's department, and the same pair for the
                // previous character, or "None" when there was none.
                BaseScript.TriggerServerEvent("PD:Server:Maintenance:UpdatePlayer",
                    _currentCharacter.CharacterId,
                    $"{_currentUser.Name} " +
                    _currentUser.UserDepartments.FirstOrDefault(u => u.Department.DepartmentId == _currentCharacter.DepartmentId)?.Identifier,
                    _currentCharacter.Department.ShortName ?? "",
                    previousCharacter.DepartmentId != -1
                        ? $"{_currentUser.Name} {_currentUser.UserDepartments.FirstOrDefault(u => u.Department.DepartmentId == previousCharacter.DepartmentId)?.Identifier}"
                        : "None",
                    previousCharacter.Department.ShortName ?? "");

                SendFrameworkMsg(1,
                    "You are now playing as " + _currentCharacter.FirstName + " " +
                    _currentCharacter.LastName + " (" + _currentCharacter.Department.ShortName + ")");

                // A property takes priority: the server looks up the ownership and its JSON is
                // handed to the properties event to enter it.
                if (!string.IsNullOrWhiteSpace(ownershipId) && ownerId != 0)
                {
                    Action<string> propertyCb = propertyJson =>
                    {
                        BaseScript.TriggerEvent("PD:Client:Properties:EnterProperty",
                            propertyJson);
                    };
                    TriggerServerCallback("PD:Client:Framework:GetOwnershipById", propertyCb, ownerId);
                }
                else if (!string.IsNullOrWhiteSpace(xPos) && !string.IsNullOrWhiteSpace(yPos) &&
                         !string.IsNullOrWhiteSpace(zPos))
                {
                    var pos = new Vector3(x, y, z);
                    // A zero vector, the default when no coordinates were posted, leaves the ped
                    // where it is.
                    if (!pos.IsZero)
                    {
                        // Cloud spawning plays the switch-camera transition; otherwise the ped is
                        // moved instantly.
                        if (_currentSettings.IsCloudSpawningEnabled)
                        {
                            CloudTeleport(pos);
                        }
                        else
                        {
                            LocalPlayer.Character.Position = pos;
                        }
                    }
                }

                _hasLoadedBefore = true;
                CloseNUI();
            }

            result("ok");
            return result;
        }

        /// <summary>
        /// Checks the form fields and asks the server to create the character; the reply is added
        /// to the local list and the page redrawn. The string "-1" stands for a missing money or
        /// department value.
        /// </summary>
        private CallbackDelegate NUICallback_CreateCharacter(IDictionary<string, object> data,
            CallbackDelegate result)
        {
            string firstName = Solvario.Fivem.Core.Framework.Common.Utils.GetVal<string>(data, "firstName", null);
            string lastName = Solvario.Fivem.Core.Framework.Common.Utils.GetVal<string>(data, "lastName", null);
            string gender = Solvario.Fivem.Core.Framework.Common.Utils.GetVal<string>(data, "gender", null);
            string money = Solvario.Fivem.Core.Framework.Common.Utils.GetVal(data, "money", "-1");
            string departmentId = Solvario.Fivem.Core.Framework.Common.Utils.GetVal(data, "deptId", "-1");
            string dob = Solvario.Fivem.Core.Framework.Common.Utils.GetVal<string>(data, "dob", null);

            if (string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(lastName) ||
                string.IsNullOrWhiteSpace(gender) || money == "-1" || departmentId == "-1" ||
                string.IsNullOrWhiteSpace(dob))
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "FRAMEWORK_ERROR_MESSAGE",
                    message = "There was an error saving your character, please try again."
                }));
            }
            else
            {
                // Runs when the server replies; a reply that will not parse shows the error
                // message and leaves the list unchanged.
                Action<string> cb = characterJson =>
                {
                    try
                    {
                        var newCharacter = Json.Parse<Character>(characterJson);
                        _currentUser.Characters.Add(newCharacter);
                        OpenNUI();
                        API.SendNuiMessage(Json.Stringify(new
                        {
                            type = "FRAMEWORK_SUCCESS_MESSAGE",
                            message = "Character successfully saved"
                        }));
                    }
                    catch
                    {
                        API.SendNuiMessage(Json.Stringify(new
                        {
                            type = "FRAMEWORK_ERROR_MESSAGE",
                            message = "There was an error saving your character, please try again."
                        }));
                    }
                };
                TriggerServerCallback("PD:Client:Framework:CreateCharacter", cb,
                    Json.Stringify(new
                    {
                        userId = _currentUser.UserId,
                        departmentId = int.Parse(departmentId),
                        dob = DateTime.Parse(dob, null, System.Globalization.DateTimeStyles.AdjustToUniversal).ToString("yyyy-MM-dd"),
                        firstName = firstName,
                        lastName = lastName,
                        gender = gender,
                        money = int.Parse(money)
                    }));
            }

            result("ok");
            return result;
        }

        /// <summary>
        /// Same validation as creation, without money but with a required character id; the
        /// server's updated character replaces the matching local one.
        /// </summary>
        private CallbackDelegate NUICallback_EditCharacter(IDictionary<string, object> data,
            CallbackDelegate result)
        {
            string firstName = Solvario.Fivem.Core.Framework.Common.Utils.GetVal<string>(data, "firstName", null);
            string lastName = Solvario.Fivem.Core.Framework.Common.Utils.GetVal<string>(data, "lastName", null);
            string gender = Solvario.Fivem.Core.Framework.Common.Utils.GetVal<string>(data, "gender", null);
            string departmentId = Solvario.Fivem.Core.Framework.Common.Utils.GetVal(data, "deptId", "-1");
            string dob = Solvario.Fivem.Core.Framework.Common.Utils.GetVal<string>(data, "dob", null);
            string characterId = Solvario.Fivem.Core.Framework.Common.Utils.GetVal<string>(data, "charid", null);

            if (string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(lastName) ||
                string.IsNullOrWhiteSpace(gender) || departmentId == "-1" || string.IsNullOrWhiteSpace(dob) ||
                string.IsNullOrWhiteSpace(characterId))
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "FRAMEWORK_ERROR_MESSAGE",
                    message = "There was an error saving your character, please try again."
                }));
            }
            else
            {
                Action<string> cb = (characterJson) =>
                {
                    try
                    {
                        var newCharacter = Json.Parse<Character>(characterJson);
                        // Replacing at the same index keeps the list order; if no local character
                        // has that id, IndexOf returns -1, the indexer throws and the catch shows
                        // the error message.
                        var oldCharacter =
                            _currentUser.Characters.FirstOrDefault(c => c.CharacterId == newCharacter.CharacterId);
                        var index = _currentUser.Characters.IndexOf(oldCharacter);
                        _currentUser.Characters[index] = newCharacter;
                        OpenNUI();
                        API.SendNuiMessage(Json.Stringify(new
                        {
                            type = "FRAMEWORK_SUCCESS_MESSAGE",
                            message = "Character successfully saved"
                        }));
                    }
                    catch
                    {
                        API.SendNuiMessage(Json.Stringify(new
                        {
                            type = "FRAMEWORK_ERROR_MESSAGE",
                            message = "There was an error saving your character, please try again."
                        }));
                    }
                };
                TriggerServerCallback("PD:Client:Framework:UpdateCharacter", cb,
                    characterId,
                    Json.Stringify(new
                    {
                        departmentId = int.Parse(departmentId),
                        dob = DateTime.Parse(dob, null, System.Globalization.DateTimeStyles.AdjustToUniversal).ToString("yyyy-MM-dd"),
                        firstName = firstName,
                        lastName = lastName,
                        gender = gender,
                        lastSavedOn = DateTime.UtcNow
                    }));
            }

            result("ok");
            return result;
        }

        /// <summary>
        /// Fires the delete to the server without waiting for a reply, then removes the local copy
        /// and redraws the page.
        /// </summary>
        private CallbackDelegate NUICallback_DeleteCharacter(IDictionary<string, object> data,
            CallbackDelegate result)
        {
            var charIdOut = Solvario.Fivem.Core.Framework.Common.Utils.GetVal<string>(data, "charid", null);
            if (charIdOut != null && int.TryParse(charIdOut, out int characterId))
            {
                TriggerServerEvent("PD:Client:Framework:DeleteCharacter", characterId);
                var deletedCharacter = _currentUser.Characters.FirstOrDefault(c => c.CharacterId == characterId);
                // When no local character has that id, Remove is given null and changes nothing.
                _currentUser.Characters.Remove(deletedCharacter);
                OpenNUI();
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "FRAMEWORK_SUCCESS_MESSAGE",
                    message = "Character successfully deleted"
                }));
            }
            else
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "FRAMEWORK_ERROR_MESSAGE",
                    message = "There was an error deleting your character, please try again."
                }));
            }

            result("ok");
            return result;
        }

        /// <summary>
        /// Fetches a character's property ownerships for the page; a missing or non-numeric id
        /// sends nothing back to the page and only acknowledges.
        /// </summary>
        private CallbackDelegate NUICallback_GetOwnerships(IDictionary<string, object> data, CallbackDelegate result)
        {
            var charIdOut = Solvario.Fivem.Core.Framework.Common.Utils.GetVal(data, "charid", "");
            if (charIdOut != null && int.TryParse(charIdOut, out var characterId))
            {
                Action<string> cb = (ownershipsJson) =>
                {
                    try
                    {
                        var ownerships = Json.Parse<List<CharacterProperty>>(ownershipsJson);
                        API.SendNuiMessage(Json.Stringify(new
                        {
                            type = "CORE_SENT_OWNERSHIPS",
                            data = ownerships
                        }));
                    }
                    catch
                    {
                        // A reply that will not parse still sends an empty list, so the page
                        // always gets an answer.
                        API.SendNuiMessage(Json.Stringify(new
                        {
                            type = "CORE_SENT_OWNERSHIPS",
                            data = new List<CharacterProperty>()
                        }));
                    }
                };

                TriggerServerCallback("PD:Client:Framework:GetOwnershipsForCharacter", cb,
                    characterId.ToString());
            }

            result("ok");
            return result;
        }

        /// <summary>
        /// Stores both settings only when both are present, then calls LoadFramework, which
        /// re-reads them and, since the page is open, toggles it closed.
        /// </summary>
        private CallbackDelegate NUICallback_UpdateSettings(IDictionary<string, object> data,
            CallbackDelegate result)
        {
            var isCloudSpawningEnabled = Solvario.Fivem.Core.Framework.Common.Utils.GetVal<string>(data, "cloud", null);
            var isDarkModeEnabled = Solvario.Fivem.Core.Framework.Common.Utils.GetVal<string>(data, "dark", null);
            if (!string.IsNullOrWhiteSpace(isCloudSpawningEnabled) &&
                !string.IsNullOrWhiteSpace(isDarkModeEnabled))
            {
                // Values are stored as the raw strings; LoadSettings falls back to true for
                // anything bool.TryParse rejects.
                SaveSettings(isCloudSpawningEnabled, isDarkModeEnabled);
            }

            LoadFramework();
            result("ok");
            return result;
        }

        private CallbackDelegate NUICallback_Close(IDictionary<string, object> data, CallbackDelegate result)
        {
            CloseNUI();
            result("ok");
            return result;
        }

        private CallbackDelegate NUICallback_ForceQuit(IDictionary<string, object> data, CallbackDelegate result)
        {
            API.ForceSocialClubUpdate();
            result("ok");
            return result;
        }

        #endregion

        #region Misc Methods

        /// <summary>
        /// Reads both settings from resource KVP, defaulting each to true when the key is missing,
        /// blank or not "true"/"false" in any letter case.
        /// </summary>
        private FrameworkUserSettings LoadSettings()
        {
            var isCloudSpawningEnabled = true;
            var isDarkModeEnabled = true;
            if (!string.IsNullOrWhiteSpace(API.GetResourceKvpString("FrameworkCoreIsCloudSpawningEnabled")) &&
                bool.TryParse(API.GetResourceKvpString("FrameworkCoreIsCloudSpawningEnabled"), out var cloudSpawning))
            {
                isCloudSpawningEnabled = cloudSpawning;
            }

            if (!string.IsNullOrWhiteSpace(API.GetResourceKvpString("FrameworkCoreIsDarkThemeEnabled")) &&
                bool.TryParse(API.GetResourceKvpString("FrameworkCoreIsDarkThemeEnabled"), out var darkMode))
            {
                isDarkModeEnabled = darkMode;
            }

            return new FrameworkUserSettings
            {
                CurrentFrameworkVersion = "Version: 1.1.0",
                IsCloudSpawningEnabled = isCloudSpawningEnabled,
                IsDarkModeEnabled = isDarkModeEnabled
            };
        }

        /// <summary>
        /// Paired with LoadSettings through the same two KVP keys.
        /// </summary>
        private void SaveSettings(string IsCloudSpawningEnabled, string IsDarkModeEnabled)
        {
            API.SetResourceKvp("FrameworkCoreIsCloudSpawningEnabled", IsCloudSpawningEnabled);
            API.SetResourceKvp("FrameworkCoreIsDarkThemeEnabled", IsDarkModeEnabled);
        }

        internal Character GetCharacter()
        {
            return _currentCharacter;
        }

        internal void LoadSpawnLocations()
        {
            // A missing file is treated as "[]", giving an empty list.
            string file = LoadResourceFile(GetCurrentResourceName(), $"spawnLocations.json") ?? "[]";
            _spawnLocations = Json.Parse<List<SpawnLocation>>(file);
        }

        /// <summary>
        /// Maps colour 1 to grey, 2 to green and 3 to red, with any other value falling back to
        /// grey, and posts msg into argument {1} of the matching template.
        /// </summary>
        private void SendFrameworkMsg(int colour, string msg)
        {
            string templateId;
            switch (colour)
            {
                case 1:
                    templateId = "FrameworkChatMsgGrey";
                    break;
                case 2:
                    templateId = "FrameworkChatMsgGreen";
                    break;
                case 3:
                    templateId = "FrameworkChatMsgRed";
                    break;
                default:
                    templateId = "FrameworkChatMsgGrey";
                    break;
            }

            BaseScript.TriggerEvent("chat:addMessage", new
            {
                templateId = templateId,
                color = new[] { 255, 255, 255 },
                multiline = true,
                args = new[] { "PD", msg ?? "" }
            });
        }

        #endregion

        #region External Methods

        /// <summary>
        /// Asks the server for the player's user record and, when it arrives, stores it, reloads
        /// settings, announces the change and toggles the page. Each call asks the server again
        /// rather than reusing _currentUser.
        /// </summary>
        internal void LoadFramework(bool firstRun = false)
        {
            Action<string> cb = (userJson) =>
            {
                try
                {
                    var user = Json.Parse<User>(userJson);
                    _currentUser = user;
                    _currentSettings = LoadSettings();

                    BaseScript.TriggerEvent("PD:Framework:UserChanged", userJson);

                    // firstRun is passed on so only the constructor's call shuts the loading
                    // screen.
                    ToggleNUI(firstRun);
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                    Debug.WriteLine(e.StackTrace);
                }
            };
            TriggerServerCallback("PD:Server:Framework:GetUserFromId", cb);
        }

        /// <summary>
        /// async void, so callers continue at once while the move plays out over about six seconds.
        /// </summary>
        internal async void CloudTeleport(Vector3 location)
        {
            var ped = ClientPed;

            // The ped is made invincible, collision-free and weightless so it can't be hurt or
            // fall while the camera is switched out.
            ped.IsInvincible = true;
            ped.IsCollisionEnabled = false;
            ped.HasGravity = false;

            // Starts the switch-out camera, then waits three seconds before moving the ped.
            API.SwitchOutPlayer(API.PlayerPedId(), 0, 1);
            await Delay(3000);
            ped.Position = location;
            Function.Call((Hash)0xD8295AF639FD9CB8, API.PlayerPedId());
            // Gravity and collision come back only after a further three-second wait, once the ped
            // is already at the new position.
            await Delay(3000);
            ped.HasGravity = true;
            ped.IsCollisionEnabled = true;
            ped.IsInvincible = false;
        }

        /// <summary>
        /// Registers the NUI callback type, so that page posts under msg arrive as the "__cfx_nui:"
        /// + msg event, and forwards each one to the handler.
        /// </summary>
        internal void RegisterNUICallback(string msg,
            Func<IDictionary<string, object>, CallbackDelegate, CallbackDelegate> callback)
        {
            API.RegisterNuiCallbackType(msg);

            EventHandlers["__cfx_nui:" + msg] += new Action<ExpandoObject, CallbackDelegate>(
                (body, resultCallback) =>
                {
                    // The body arrives as an ExpandoObject, which implements IDictionary<string,
                    // object>; the handler's returned delegate is ignored.
                    callback((IDictionary<string, object>)body, resultCallback);
                });
        }

        #endregion
    }
}
