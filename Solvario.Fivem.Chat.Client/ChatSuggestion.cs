namespace Solvario.Fivem.Chat.Client
{
    /// <summary>
    /// Provides a model for a command suggestion, containin the actual command and an example of how it would be used.
    /// </summary>
    public class ChatSuggestion
    {
        /// <summary>
        /// The command.
        /// </summary>
        public string command { get; set; }
        /// <summary>
        /// An example of how it would be used.
        /// </summary>
        public string example { get; set; }
    }
}
