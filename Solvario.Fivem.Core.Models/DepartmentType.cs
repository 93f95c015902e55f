/*
 * Named department type ids: UNASSIGNED is 0, Civ is 4 and Unemployment is 5.
 */
namespace Solvario.Fivem.Core.Models
{
    public enum DepartmentType
    {
        UNASSIGNED = 0,
        Civ = 4,
        Unemployment = 5
    }
}
