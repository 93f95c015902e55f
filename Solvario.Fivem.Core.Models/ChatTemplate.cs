/*
 * Chat message templates by id; the only one defined is Error, with value 3.
 */
namespace Solvario.Fivem.Models.Chat
{
    public enum ChatTemplate
    {
        Error = 3
    }
}
