/*
 * A user with their department memberships and characters; both lists start empty, so the lookup
 * below never sees a null list unless one is assigned.
 */
using System.Collections.Generic;
using System.Linq;

namespace Solvario.Fivem.Core.Models
{
    public class User
    {
        public int UserId { get; set; }
        public string Name { get; set; }
        public int? WebsiteId { get; set; }
        public List<UserDepartment> UserDepartments { get; set; } = new List<UserDepartment>();
        public List<Character> Characters { get; set; } = new List<Character>();

        public Rank GetRankForDepartment(int departmentId)
        {
            // Takes the first membership for that department and returns null when the user has
            // none there or that membership's Rank is unset.
            return UserDepartments.FirstOrDefault(d => d.DepartmentId == departmentId)?.Rank;
        }
    }
}
