/*
 * Holds one owned vehicle's record: ids, plate, model, colour and an optional stolen date.
 */
using System;

namespace Solvario.Fivem.Core.Models
{
    public class Vehicle
    {
        public int VehicleId { get; set; }
        public int OwnerId { get; set; }
        public string Plate { get; set; }
        public string VehicleModel { get; set; }
        public string Colour { get; set; }
        /// <summary>
        /// Null means no date is recorded.
        /// </summary>
        public DateTime? StolenFromDate { get; set; }
    }
}
