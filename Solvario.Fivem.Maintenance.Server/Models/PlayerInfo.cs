/*
 * Holds a player's handle, name, staff flag and department; JoinedAt defaults to the UTC creation
 * time.
 */
namespace Solvario.Fivem.Maintenance.Server.Models
{
    public class PlayerInfo
    {
        public string Handle { get; set; }
        public string Name { get; set; }
        public bool IsStaff { get; set; }
        public string Department { get; set; } = "None";
        public System.DateTime JoinedAt { get; set; } = System.DateTime.UtcNow;
    }
}
