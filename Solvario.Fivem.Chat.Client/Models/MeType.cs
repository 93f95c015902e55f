using System;

namespace Solvario.Fivem.Chat.Client.Models
{
    /// <summary>
    /// Type of me message to send.
    /// </summary>
    public enum MeType
    {
        /// <summary>
        /// Normal type
        /// </summary>
        Me = 0,

        /// <summary>
        /// red type
        /// </summary>
        MeRed = 1
    }
}
