/*
 * An address record: an id, a description and one coordinate.
 */
namespace Solvario.Fivem.Core.Models
{
    public class PropertyAddress
    {
        public int AddressId { get; set; }
        public string AddressDescription { get; set; }
        public PropertyCoordinate Coordinate { get; set; }
    }
}
