/*
 * Describes one spawn point: an ID, the department it belongs to, a display name, and its X, Y, Z
 * position as floats.
 */
namespace Solvario.Fivem.Core.Framework.Common
{
    public class SpawnLocation
    {
        public int LocationID { get; set; }
        public int LocationDeptId { get; set; }
        public string LocationName { get; set; }
        public float LocationPositionX { get; set; }
        public float LocationPositionY { get; set; }
        public float LocationPositionZ { get; set; }
    }
}
