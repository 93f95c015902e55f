using System;

namespace Solvario.Fivem.Common.Models
{
    /// <summary>
    /// The data of FiveM's playerEnteredScope and playerLeftScope events.
    /// </summary>
    public class Scope
    {
        public Scope(dynamic data)
        {
            OG = Convert.ToString(data.@for);
            Mover = Convert.ToString(data.player);
        }

        /// <summary>
        /// The player whose scope changed.
        /// </summary>
        public string OG { get; set; }

        /// <summary>
        /// The player who entered or left that scope.
        /// </summary>
        public string Mover { get; set; }
    }
}
