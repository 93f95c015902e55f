/*
 * Carries two player identifiers and a reason; all three default to null.
 */
namespace Solvario.Fivem.Maintenance.Server.Models
{
    public class KickPlayer
    {
        public string SteamId { get; set; }
        public string DiscordId { get; set; }
        public string Reason { get; set; }
    }
}
