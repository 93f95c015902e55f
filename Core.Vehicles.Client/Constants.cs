/*
 * Holds the string names this client uses for messaging. The first group are callback names that
 * the browser page posts to, and Main's constructor registers each of them. The rest are network
 * and framework event names in a colon-separated namespace.
 */
namespace Core.Vehicles.Client
{
    public static class Constants
    {
        /// <summary>
        /// Each NUI name must match exactly what the page posts, because registration turns it into
        /// a matching __cfx_nui event name.
        /// </summary>
        public const string
            // Nui events
            NUI_CLOSE_UI = "closeUI",
            NUI_REGISTER_CURRENT_VEHICLE = "registerCurrentVehicle",
            NUI_EDIT_VEHICLE = "editVehicle",
            NUI_REGISTER_VEHICLE_MANUALLY = "registerVehicleManually",
            NUI_DELETE_VEHICLE = "deleteVehicle",
            NUI_EDIT_LICENSE = "editLicenseState",
            NUI_CREATE_LICENSE = "createLicense",

            // Network events
            VEHICLE_REGISTERED = "PD:Client:Vehicles:onVehicleRegisterReturn",
            VEHICLE_EDITED = "PD:Client:Vehicles:onVehicleEditedReturn",
            VEHICLE_DELETED = "PD:Client:Vehicles:onVehicleDeletedReturn",
            LICENSE_EDITED = "PD:Client:Vehicles:onLicenseEdited",
            LICENSE_CREATED = "PD:Client:Vehicles:onLicenseCreated",
            CHARACTER_RELOAD = "PD:Client:Vehicles:onCharacterReload",
            REGISTER_AI_VEHICLE = "PD:Client:Vehicles:RegisterAIVehicleAsStolen",
            ON_AI_STOLEN_REGISTERED = "PD:Client:Vehicles:OnStolenAIVehicleRegistered",
            ON_STOLEN_COMMAND_RETURNED_CLIENT = "PD:Client:Vehicles:OnStolenCommandReturnedForClientVehicle",

            FRAMEWORK_SEND_MESSAGE = "PD:Client:Framework:sendFrameworkMessageTemplate",
            FRAMEWORK_SEND_SETTINGS = "PD:Client:Framework:sendSettings";
    }
}
