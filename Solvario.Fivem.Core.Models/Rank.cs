/*
 * A rank within one department, with its name and salary.
 */
namespace Solvario.Fivem.Core.Models
{
    public class Rank
    {
        public int RankId { get; set; }
        public int DepartmentId { get; set; }
        public string RankName { get; set; }
        public double Salary { get; set; }
    }
}
