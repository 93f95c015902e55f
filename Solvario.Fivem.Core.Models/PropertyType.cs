/*
 * A property type, given as an id and a name.
 */
namespace Solvario.Fivem.Core.Models
{
    public class PropertyType
    {
        public int PropertyTypeId { get; set; }
        public string PropertyTypeName { get; set; }
    }
}
