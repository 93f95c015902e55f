/*
 * Links a user to a department by ids, with department and rank objects, primary flag and
 * identifier.
 */
namespace Solvario.Fivem.Core.Models
{
    public class UserDepartment
    {
        public int UserId { get; set; }
        public int DepartmentId { get; set; }
        public Department Department { get; set; }
        public bool IsPrimary { get; set; }
        public string Identifier { get; set; }
        public Rank Rank { get; set; }
    }
}
