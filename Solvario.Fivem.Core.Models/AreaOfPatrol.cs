/*
 * A named patrol area; it carries only its name.
 */
namespace Solvario.Fivem.Core.Models
{
    public class AreaOfPatrol
    {
        public string Name { get; set; }
    }
}
