/*
 * A position given as three float components, X, Y and Z.
 */
namespace Solvario.Fivem.Core.Models
{
    public class PropertyCoordinate
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }
}
