using System;

namespace TheraMon2Client.Communication.Interfaces.Models
{
    /// <summary>
    /// Common client TheraMon identification chip communication interface model
    /// </summary>
    public class Chip
    {
        /// <summary>
        /// Unique identifier of the chip
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Unique identifier of the client owning the chip
        /// </summary>
        public Guid ClientId { get; set; }

        /// <summary>
        /// Serial number of the chip
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// Date when chip was activated 
        /// </summary>
        public DateTime ActivationDate { get; set; }

        /// <summary>
        /// Date when the chip was tested
        /// </summary>
        public DateTime? TestDate { get; set; }

        /// <summary>
        /// Unique identifier of the category for the chip
        /// </summary>
        public Guid CategoryId { get; set; }

        /// <summary>
        /// Notes for the chip
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Chip lock status (Locked = True, Unlocked = False)
        /// </summary>
        public bool Locked { get; set; }

        /// <summary>
        /// Date when the chip was locked
        /// </summary>
        public DateTime? LockedDate { get; set; }

        /// <summary>
        /// Chip deletion flag (Deleted = True, Not deleted = False)
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Date of last database entry update
        /// </summary>
        public string LastUpdate { get; set; }
    }
}
