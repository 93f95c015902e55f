/*
 * Joins a character to a property by both ids, with references to each record.
 */
namespace Solvario.Fivem.Core.Models
{
    public class CharacterProperty
    {
        public int CharacterPropertyId { get; set; }
        public int CharacterId { get; set; }
        public int PropertyId { get; set; }
        public Character Character { get; set; }
        public Property Property { get; set; }
    }
}
