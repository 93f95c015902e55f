/*
 * A department with full and short names, a numeric Type and an in-game flag.
 */
namespace Solvario.Fivem.Core.Models
{
    public class Department
    {
        public int DepartmentId { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public int Type { get; set; }
        public bool IsInGame { get; set; }
    }
}
