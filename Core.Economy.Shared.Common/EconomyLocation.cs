namespace Core.Economy.Shared.Common
{
    /// <summary>
    /// A configured bank or ATM point. Its coordinates are used for the 1 m proximity check and for
    /// blip placement.
    /// </summary>
    public class EconomyLocation
    {
        public int LocationId { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        /// <summary>
        /// The bank: 1 Fleeca, 2 Maze Bank, otherwise unbranded.
        /// </summary>
        public int T { get; set; }
        public bool IsATM { get; set; }
        public bool displaysBlip { get; set; }
    }
}
