/*
 * Holds a player's name, user id, license and staff flag; each new instance gets a random id and
 * the current UTC time.
 */
namespace Solvario.Fivem.Maintenance.Server.Models
{
    public class PendingPlayer
    {
        public string Name { get; set; }
        public int UserId { get; set; }
        public string License { get; set; }
        public bool IsStaff { get; set; }
        public System.Guid SessionGuid { get; set; } = System.Guid.NewGuid();
        public System.DateTime JoinedAt { get; set; } = System.DateTime.UtcNow;
    }
}
