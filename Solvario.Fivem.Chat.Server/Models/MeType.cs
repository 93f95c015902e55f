/*
 * Chooses the emote chat template: me, or mer for red.
 */
namespace Solvario.Fivem.Chat.Server.Models
{
    public enum MeType
    {
        Me,
        MeRed
    }
}
