/*
 * Badge data sent between clients as JSON. The first constructor builds it from a character, the
 * portal user and the sender's server id, and the empty constructor lets Json.Parse rebuild it.
 */
using Solvario.Fivem.Core.Models;
using System.Linq;

namespace Solvario.Fivem.ShowId.Client.Models
{
    public class Badge
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int DepartmentId { get; set; }
        public string PhoneNumber { get; set; }
        public int? WebsiteId { get; set; }
        public string UnitNumber { get; set; }
        public string Rank { get; set; }

        public Badge(Character character, User user, int number)
        {
            FirstName = character.FirstName;
            LastName = character.LastName;
            DepartmentId = character.DepartmentId;
            // The sender's server id is stored in this field as text.
            PhoneNumber = $"{number}";
            WebsiteId = user.WebsiteId;
            // First throws if the user has no department entry matching the character's
            // DepartmentId.
            UnitNumber = user.UserDepartments.First(d => d.DepartmentId == character.DepartmentId).Identifier;
            Rank = user.UserDepartments.First(d => d.DepartmentId == character.DepartmentId).Rank.RankName;
        }

        public Badge()
        {
        }
    }
}
