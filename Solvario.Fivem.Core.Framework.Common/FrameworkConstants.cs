/*
 * Holds the string names the framework uses for client events and UI callbacks as constants, so
 * senders and handlers share one spelling. Most event names share a common client prefix, while UI
 * callback names are short bare words. Changing any value renames that channel for every side that
 * uses the constant.
 */
namespace Solvario.Fivem.Core.Framework.Common
{
    public static class FrameworkConstants
    {
        /// <summary>
        /// Unlike the other event names here, this is the platform's own resource-start event, not
        /// a prefixed framework event.
        /// </summary>
        public const string CORE_STARTED = "onResourceStart";
        public const string CORE_USER_RETURNED = "PD:Client:Framework:userReturnedFromSteamHex";
        public const string CORE_CHARACTERS_RETURNED = "PD:Client:Framework:characterListReturnedForUser";
        public const string CORE_CHARACTER_SELECTED_FROM_UI = "PD:Client:Framework:characterSelectedFromNUI";
        public const string CORE_SET_CHARACTER_AS_ACTIVE = "PD:Client:Framework:setCharacterAsActiveAfterSelection";
        public const string CORE_DISPLAY_CHARACTER_UI = "PD:Client:Framework:displayCharacterNUI";
        public const string CORE_UPDATE_UI_FOR_CHARACTER = "PD:Client:Framework:updateUIForCharacterChange";
        public const string CORE_UPDATED_CHARACTER_NEEDS_NEW_DEPT = "PD:Client:Framework:updatedCharacterDepartmentIdNeedsUpdating";
        public const string CORE_SEND_CHARACTER_OWNERSHIPS_TO_UI = "PD:Client:Framework:sendOwnershipsToUI";
        public const string CORE_DELETE_ALL_VEHICLES_FOR_CHARACTER = "PD:Client:Framework:deleteAllVehiclesForCharacter";
        public const string CORE_REFRESH_DETAILS = "PD:Client:Framework:RefreshDetails";

        #region NUI Callbacks
        // CHARACTER STUFF
        public const string NUI_CALLBACK_CORE_CHARACTER_DELETED = "deleteCharacter";
        public const string NUI_CALLBACK_CORE_CHARACTER_CREATED = "createNewCharacter";
        public const string NUI_CALLBACK_CORE_CHARACTER_EDITED = "editExistingChar";
        public const string NUI_CALLBACK_SPAWN_AS_AT = "spawnAsAt";
        public const string NUI_CALLBACK_GET_CRIM_DETAILS = "getCrimDetailsFor";
        public const string NUI_CALLBACK_GET_OWNERSHIPS = "getOwnershipsFor";
        public const string NUI_CALLBACK_SAVE_SETTINGS = "saveSettings";

        public const string NUI_CALLBACK_EXIT_UI = "exitUI";
        public const string NUI_DELETE_CITATION = "deleteCitation";
        public const string NUI_DELETE_ARREST = "deleteArrest";
        public const string NUI_DELETE_WARNING = "deleteWarning";
        public const string NUI_PAY_CITATION = "payCitation";
        
		public const string NUI_FORCE_QUIT = "forceQuit";
        #endregion

        // Uncategorized
        public const string FRAMEWORK_SEND_MESSAGE = "PD:Client:Framework:sendFrameworkMessageTemplate";
        public const string FRAMEWORK_SEND_SETTINGS = "PD:Client:Framework:sendSettings";
        public const string EXTERNAL_DISPLAY_UI = "PD:Client:Framework:DisplayUIFromExternalScript";
    }
}
