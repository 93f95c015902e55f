/*
 * Holds a player's identity, staff flag and department as settable properties.
 */
namespace Solvario.Fivem.Maintenance.Server.Models
{
    public class ConnectedPlayer
    {
        public string Handle { get; set; }
        public string Name { get; set; }
        public string License { get; set; }
        public int UserId { get; set; }
        public bool IsStaff { get; set; }
        public string Department { get; set; } = "None";
        /// <summary>
        /// Each new instance gets its own random id and the current UTC time.
        /// </summary>
        public System.Guid SessionGuid { get; set; } = System.Guid.NewGuid();
        public System.DateTime JoinedAt { get; set; } = System.DateTime.UtcNow;
    }
}
