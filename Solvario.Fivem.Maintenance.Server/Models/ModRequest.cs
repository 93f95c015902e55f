/*
 * Pairs a CitizenFX player with a reason string, both set by the only constructor.
 */
using CitizenFX.Core;

namespace Solvario.Fivem.Maintenance.Server.Models
{
    public class ModRequest
    {
        public ModRequest(Player player, string reason)
        {
            Player = player;
            Reason = reason;
        }

        public Player Player { get; set; }
        public string Reason { get; set; }
    }
}
