using System;

namespace TheraMon2Client.Communication.Interfaces.Models
{
    /// <summary>
    /// Common client TheraMon identification chip measure item communication interface model
    /// </summary>
    public class MeasureItemClient
    {
        /// <summary>
        /// Recording date of the measured data item
        /// </summary>
        public DateTime MeasureDate { get; set; }

        /// <summary>
        /// Measurement data itself
        /// </summary>
        public decimal Data { get; set; }

        /// <summary>
        /// Flag, whether item is voltage data (yes = True, no = False)
        /// </summary>
        public bool IsVoltage { get; set; }
    }
}
