namespace Solvario.Fivem.Chat.Client
{
    /// <summary>
    /// Model used to show a message in the UI.
    /// </summary>
    public class MessageModel
    {
        /// <summary>
        /// Typed as object, so any value is accepted without checking.
        /// </summary>
        public object sender { get; set; }
        public object colours { get; set; }
        public object message { get; set; }
        public bool multiline { get; set; }
    }
}
