using System.Collections.Generic;

namespace TheraMon2Client.Communication.Interfaces.Models
{
    /// <summary>
    /// Common client TheraMon chip log information communication interface model
    /// </summary>
    public class ChipLogInfo
    {
        #region Properties

        /// <summary>
        /// Chip number
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Lower pointer
        /// </summary>
        public int PointerLower { get; set; }

        /// <summary>
        /// Upper pointer
        /// </summary>
        public int PointerUpper { get; set; }

        /// <summary>
        /// Current pointer
        /// </summary>
        public int PointerCurrent { get; set; }

        /// <summary>
        /// Original lower pointer
        /// </summary>
        public int PointerLowerOriginal { get; set; }

        /// <summary>
        /// Original upper pointer
        /// </summary>
        public int PointerUpperOriginal { get; set; }

        /// <summary>
        /// Flag, whether last reading was successful
        /// </summary>
        public bool LastReadingSuccess { get; set; }

        /// <summary>
        /// List of the user memory items
        /// </summary>
        public List<string> UserMemoryItems { get; set; }

        /// <summary>
        /// Temperature offset
        /// </summary>
        public int TemperatureOffset { get; set; }

        /// <summary>
        /// Temperature increase
        /// </summary>
        public decimal TemperatureIncrease { get; set; }

        /// <summary>
        /// Temperature voltage compensation
        /// </summary>
        public decimal TemperatureVoltageCompensation { get; set; }

        /// <summary>
        /// Voltage offset
        /// </summary>
        public int VoltageOffset { get; set; }

        /// <summary>
        /// Voltage increase
        /// </summary>
        public decimal VoltageIncrease { get; set; }

        /// <summary>
        /// Sampling status (Activated = True, Deactivated = False)
        /// </summary>
        public bool SamplingActivated { get; set; }

        /// <summary>
        /// Flag, whether pointers are used
        /// </summary>
        public bool PointerUsed { get; set; }

        /// <summary>
        /// Flag, whether a pointer mismatch occured
        /// </summary>
        public bool PointerMismatch { get; set; }

        /// <summary>
        /// Flag, whether a pointer overflow occured
        /// </summary>
        public bool PointerOverflow { get; set; }

        /// <summary>
        /// Number of items in the chip recored
        /// </summary>
        public int ItemCount { get; set; }

        #endregion Properties
    }
}
