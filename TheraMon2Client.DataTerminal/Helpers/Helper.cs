using System;
using System.Collections;
using TheraMon2Client.DataTerminal.StateMachine;

namespace TheraMon2Client.DataTerminal.Helpers
{
    /// <summary>
    /// Decodes the chip's words and status. The BitArrays hold the data as ReaderTools.GetResponseData
    /// returns it, most significant byte first; bit n below is bit n of that data read as one
    /// number.
    /// </summary>
    public static class Helper
    {
        private static readonly Random Random = new Random();

        /// <summary>
        /// Reverses the bit order inside every byte. BitArray counts the bits of a byte from the
        /// least significant one; afterwards index 0 is the most significant bit of the data, so
        /// bits[Count - 1 - n] is bit n.
        /// </summary>
        public static BitArray InvertBytes(BitArray bits)
        {
            var inverted = new BitArray(bits.Count);
            for (var i = 0; i < bits.Count; i++)
            {
                inverted[i] = bits[i - i % 8 + 7 - i % 8];
            }

            return inverted;
        }

        /// <summary>
        /// A fraction below 1, so the field level shown moves a little between polls but stays in
        /// its band.
        /// </summary>
        public static decimal GetRndDecimalForceField()
        {
            lock (Random)
            {
                return Random.Next(100) / 100m;
            }
        }

        /// <summary>
        /// Status byte 4: bit 0 pointers in use, bit 1 pointer mismatch, bit 2 pointer overflow.
        /// </summary>
        public static void GetPointerInformations(byte information, ref TheramonReaderCommand command)
        {
            command.CurrentChip.PointerUsed = (information & 0x01) != 0;
            command.CurrentChip.PointerMismatch = (information & 0x02) != 0;
            command.CurrentChip.PointerOverflow = (information & 0x04) != 0;
        }

        /// <summary>
        /// Status bits 0-9: lower pointer, the first block not read yet (the first pointer kept in
        /// word 3); bits 32-41: upper pointer, the block the chip writes next. A memory dump reads
        /// from block 0; the Original values keep the pointers as the chip reported them.
        /// </summary>
        public static void GetPointers(BitArray data, ref TheramonReaderCommand command, bool dump)
        {
            var bits = InvertBytes(data);
            var chip = command.CurrentChip;
            chip.PointerLowerOriginal = GetValue(bits, 0, 10);
            chip.PointerUpperOriginal = GetValue(bits, 32, 10);
            chip.PointerLower = dump ? 0 : chip.PointerLowerOriginal;
            chip.PointerUpper = chip.PointerUpperOriginal;
        }

        /// <summary>
        /// Word 3: bits 0-9 first pointer, bit 16 sampling activated.
        /// </summary>
        public static void GetChipActivated(BitArray data, ref TheramonReaderCommand command)
        {
            command.CurrentChip.SamplingActivated = GetValue(InvertBytes(data), 16, 1) == 1;
        }

        /// <summary>
        /// Word 2, the calibration, in 16-bit fields from bit 0: temperature offset, temperature
        /// increase x 100, temperature voltage compensation x 100, voltage offset, voltage increase
        /// x 100. Offsets and compensation are signed.
        /// </summary>
        public static void GetChipSettings(BitArray data, ref TheramonReaderCommand command)
        {
            var bits = InvertBytes(data);
            var chip = command.CurrentChip;
            chip.TemperatureOffset = (short)GetValue(bits, 0, 16);
            chip.TemperatureIncrease = GetValue(bits, 16, 16) / 100m;
            chip.TemperatureVoltageCompensation = (short)GetValue(bits, 32, 16) / 100m;
            chip.VoltageOffset = (short)GetValue(bits, 48, 16);
            chip.VoltageIncrease = GetValue(bits, 64, 16) / 100m;
        }

        private static int GetValue(BitArray invertedBits, int firstBit, int count)
        {
            var value = 0;
            for (var bit = firstBit + count - 1; bit >= firstBit; bit--)
            {
                value = value * 2 + (invertedBits[invertedBits.Count - 1 - bit] ? 1 : 0);
            }

            return value;
        }
    }
}
