/*
 * Server-side Player extensions: the three id getters pass the player and the prefix flag on to
 * ServerCommonScript's static methods, and IsLoaded reads the "Init" state-bag key.
 */
using CitizenFX.Core;

namespace Solvario.Fivem.Common.Server
{
    public static class PlayerExtensions
    {
        public static string GetSteamId(this Player player, bool withPrefix = true)
        {
            return ServerCommonScript.GetSteamId(player, withPrefix);
        }

        public static string GetDiscordId(this Player player, bool withPrefix = true)
        {
            return ServerCommonScript.GetDiscordId(player, withPrefix);
        }

        public static string GetLicenseId(this Player player, bool withPrefix = true)
        {
            return ServerCommonScript.GetLicenseId(player, withPrefix);
        }

        /// <summary>
        /// Whether the maintenance resource has processed the player (its "Init" state is set).
        /// </summary>
        public static bool IsLoaded(this Player player)
        {
            // Compared with == true, so a missing or non-true value counts as not loaded.
            return player.State.Get("Init") == true;
        }
    }
}
