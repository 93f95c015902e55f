/*
 * A property with name, price, type, address id, one main coordinate and a list of entryway
 * coordinates that starts empty, plus an IPL flag and an IPL name.
 */
using System.Collections.Generic;

namespace Solvario.Fivem.Core.Models
{
    public class Property
    {
        public int PropertyId { get; set; }
        public int AddressId { get; set; }
        public string PropertyName { get; set; }
        public double PropertyPrice { get; set; }
        public PropertyType PropertyType { get; set; }
        public PropertyCoordinate Coordinate { get; set; }
        public List<PropertyCoordinate> Entryways { get; set; } = new List<PropertyCoordinate>();
        public bool PropertyHasIPL { get; set; }
        public string PropertyIPL { get; set; }
    }
}
