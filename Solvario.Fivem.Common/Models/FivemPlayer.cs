/*
 * A data holder for a connected player: server id as Handle, name, user id, license and staff
 * flag, all set by the constructor and mutable afterwards.
 */
namespace Solvario.Fivem.Common.Models
{
    public class FivemPlayer
    {
        public FivemPlayer(int serverId, string name, int userId, string license, bool isStaff)
        {
            Handle = serverId;
            Name = name;
            UserId = userId;
            License = license;
            IsStaff = isStaff;
        }

        public int Handle { get; set; }
        public string Name { get; set; }
        public int UserId { get; set; }
        public string License { get; set; }
        public bool IsStaff { get; set; }
    }
}
