/*
 * Holds one numeric and two string identifiers, with no behavior.
 */
namespace SOLVARIO.Fivem.Livemap.Models
{
    public class DroppedPlayerInfo
    {
        public long userId { get; set; }
        public string steamId { get; set; }
        public string discordId { get; set; }
    }
}
