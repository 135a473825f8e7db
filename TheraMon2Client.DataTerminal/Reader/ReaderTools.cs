/*
 * Builds framed command bytes for a serial reader and pulls result codes and data fields out of
 * its replies. FormatCommand takes a command's fixed bytes from GetCommand and appends any
 * payload. It then uses NeedsCrc and GetCrcStartPos to decide whether CalcCrc covers those bytes
 * and from where, prefixes a length byte, and wraps everything between 0x02 and 0x03 with a
 * GetCheckSum byte before the end. On the reply side, CheckCommandResponse sets a command's Result
 * from the response, and GetResponseData copies out a fixed span that depends on the command type.
 * GetAvailablePorts and the ASCII helpers stand alone and share no state.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using TheraMon2Client.DataTerminal.Properties;

namespace TheraMon2Client.DataTerminal.Reader
{
    public class ReaderTools
    {
        /// <summary>
        /// Gets a list of available ports from the system
        /// </summary>
        /// <returns>String representations of the serial ports</returns>
        public static string[] GetAvailablePorts()
        {
            var availablePorts = new List<string>();

            try
            {
                // Blank or whitespace-only names are dropped before sorting.
                availablePorts.AddRange(SerialPort.GetPortNames().Where(port => !string.IsNullOrWhiteSpace(port)));
                // Sort uses the default culture-aware string order, not a numeric one, so "COM10"
                // comes before "COM2".
                availablePorts.Sort();
            }
            catch
            {
                // Any failure while enumerating ports gives an empty array instead of an
                // exception.
                availablePorts = new List<string>();
            }

            return availablePorts.ToArray();

        }

        /// <summary>
        /// ASCIIEncoding replaces characters outside ASCII with '?', so they do not survive a round
        /// trip.
        /// </summary>
        public static byte[] StrToByteArray(string str)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            return encoding.GetBytes(str);
        }

        /// <summary>
        /// Bytes above 0x7F decode to '?'.
        /// </summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            return encoding.GetString(bytes);
        }

        /// <summary>
        /// XORs all bytes together; for {0x07, 0x85} the result is 0x82. An empty array throws,
        /// because byte 0 is read unconditionally.
        /// </summary>
        internal static byte GetCheckSum(byte[] bytes)
        {
            byte chk = bytes[0];

            for (int i = 1; i < bytes.Length; i++)
            {
                chk = (byte)(chk ^ bytes[i]);
            }


            return chk;
        }

        /// <summary>
        /// Reflected 16-bit CRC over data[fromPos] through data[fromPos + len - 1]. The register
        /// starts at 0xFFFF and each byte is XORed into its low bits. Each of eight right shifts
        /// then XORs in 0x8408 when the bit shifted out was 1. The register never grows past 16
        /// bits, so the complement at the end holds the CRC in its low two bytes. With len 0 the
        /// loop does nothing and the result is ~0xFFFF, giving the bytes 0x00, 0x00.
        /// </summary>
        internal static List<byte> CalcCrc(byte[] data, int fromPos, int len)
        {
            uint crc = 0xffffu;

            for (int i = fromPos; i < (len + fromPos); i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) > 0)
                    {
                        crc = (crc >> 1) ^ 0x8408u;
                    }
                    else
                    {
                        crc = crc >> 1;
                    }
                }
            }
            // BitConverter follows machine byte order; on a little-endian machine the first two
            // bytes of ~crc are its low 16 bits, and the returned list puts the low byte first.
            Int16 crcInt = BitConverter.ToInt16(BitConverter.GetBytes(~crc), 0);
            return new List<byte>
            {
                BitConverter.GetBytes(crcInt)[0],
                BitConverter.GetBytes(crcInt)[1]
            };
        }

        /// <summary>
        /// Example, STAY_QUIET with no payload. The raw bytes are 85 22 02, and the CRC starts at
        /// position 1, so it covers 22 02 and adds two bytes, making five. The length byte is 5 + 2
        /// = 7, and the checksum is the XOR of 07, 85, 22, 02 and both CRC bytes. The frame is
        /// 0x02, 07, 85 22 02, two CRC bytes, the checksum and 0x03: nine bytes. optionalPayload
        /// must not be null, since its Count is read.
        /// </summary>
        internal static List<byte> FormatCommand(CommandType command, List<byte> optionalPayload)
        {
            var bytes = new List<byte> { 0x2 };
            var rawBytes = GetCommand(command);

            if (optionalPayload.Count > 0)
            {
                rawBytes.AddRange(optionalPayload);
            }

            if (NeedsCrc(command))
            {
                // The start position indexes the command-plus-payload bytes before the length byte
                // is inserted, so the leading command bytes it skips stay outside the CRC.
                int startPos = GetCrcStartPos(command);
                int len = rawBytes.Count - startPos;
                rawBytes.AddRange(CalcCrc(rawBytes.ToArray(), startPos, len));
            }

            // The count covers the length byte itself, the command, payload and CRC, and the
            // checksum, but not 0x02 or 0x03; only its low byte is kept, so a count above 255
            // wraps.
            byte[] length = BitConverter.GetBytes(rawBytes.Count + 2);
            rawBytes.Insert(0, length[0]);
            // Taken after the length byte is inserted, so the checksum covers length, command,
            // payload and CRC but not the leading 0x02.
            byte checksum = GetCheckSum(rawBytes.ToArray());

            bytes.AddRange(rawBytes);
            bytes.Add(checksum);
            bytes.Add(0x3);

            return bytes;
        }

        /// <summary>
        /// Returns a new list on each call, so FormatCommand can append to it freely; a type
        /// without a case here, such as UNKNOWN, yields an empty list.
        /// </summary>
        internal static List<byte> GetCommand(CommandType cmd)
        {
            var bytes = new List<byte>();
            switch (cmd)
            {
                case CommandType.INVENTORY:
                    bytes.Add(0x88);
                    bytes.Add(0x60);
                    bytes.Add(0x26);
                    bytes.Add(0x01);
                    bytes.Add(0x00);
                    break;
                case CommandType.STAY_QUIET:
                    bytes.Add(0x85);
                    bytes.Add(0x22);
                    bytes.Add(0x02);
                    break;
                case CommandType.RESET_TO_READY:
                    bytes.Add(0x88);
                    bytes.Add(0x18);
                    bytes.Add(0x02);
                    bytes.Add(0x26);
                    break;
                case CommandType.READ_SINGLE_WORD:
                    bytes.Add(0x88);
                    bytes.Add(0x98);
                    bytes.Add(0x02);
                    bytes.Add(0x20);
                    break;
                case CommandType.WRITE_SINGLE_WORD:
                    bytes.Add(0x90);
                    bytes.Add(0x18);
                    bytes.Add(0x00);
                    bytes.Add(0x21);
                    bytes.Add(0x02);
                    bytes.Add(0x21);
                    break;
                case CommandType.LOCK_SINGLE_WORD:
                    bytes.Add(0x90);
                    bytes.Add(0x18);
                    bytes.Add(0x00);
                    bytes.Add(0x21);
                    bytes.Add(0x02);
                    bytes.Add(0x22);
                    break;
                case CommandType.GET_STATUS:
                    bytes.Add(0x88);
                    bytes.Add(0x58);
                    bytes.Add(0x02);
                    bytes.Add(0xA0);
                    bytes.Add(0x38);
                    break;
                case CommandType.READ_MEASURE_DATA:
                    bytes.Add(0x88);
                    bytes.Add(0x98);
                    bytes.Add(0x02);
                    bytes.Add(0xA1);
                    bytes.Add(0x38);
                    break;
                case CommandType.FLUSH_MEASURE_DATA:
                    bytes.Add(0x90);
                    bytes.Add(0x18);
                    bytes.Add(0x00);
                    bytes.Add(0x11);
                    bytes.Add(0x02);
                    bytes.Add(0xA2);
                    bytes.Add(0x38);
                    break;
                case CommandType.CHARGE_ACTIVATION_ACTIVATE:
                    bytes.Add(0x88);
                    bytes.Add(0x18);
                    bytes.Add(0x42);
                    bytes.Add(0xA3);
                    bytes.Add(0x38);
                    break;
                case CommandType.CHARGE_ACTIVATION_DEACTIVATE:
                    bytes.Add(0x88);
                    bytes.Add(0x18);
                    bytes.Add(0x02);
                    bytes.Add(0xA3);
                    bytes.Add(0x38);
                    break;
                case CommandType.SOFT_RESET:
                    bytes.Add(0x90);
                    bytes.Add(0x18);
                    bytes.Add(0x00);
                    bytes.Add(0x21);
                    bytes.Add(0x02);
                    bytes.Add(0xDE);
                    bytes.Add(0x38);
                    break;
                case CommandType.HARD_RESET:
                    bytes.Add(0x88);
                    bytes.Add(0x18);
                    bytes.Add(0x02);
                    bytes.Add(0xDF);
                    bytes.Add(0x38);
                    break;
                case CommandType.STATUS_EM:
                    bytes.Add(0xFD);// Report status message
                    break;
                case CommandType.SPI_WRITE_WITH_RF_RESET:
                    bytes.Add(0xF2);
                    bytes.Add(0x08);
                    bytes.Add(0x31);
                    bytes.Add(0xCB);
                    bytes.Add(0x80);
                    bytes.Add(0x02);
                    break;
            }
            return bytes;
        }

        /// <summary>
        /// Types without a case, including SPI_WRITE_WITH_RF_RESET, get 0, so their CRC covers
        /// every command and payload byte.
        /// </summary>
        internal static int GetCrcStartPos(CommandType cmd)
        {
            int pos = 0;
            switch (cmd)
            {
                case CommandType.INVENTORY:
                    pos = 2;
                    break;
                case CommandType.STAY_QUIET:
                    pos = 1;
                    break;
                case CommandType.RESET_TO_READY:
                    pos = 2;
                    break;
                case CommandType.READ_SINGLE_WORD:
                    pos = 2;
                    break;
                case CommandType.WRITE_SINGLE_WORD:
                    pos = 4;
                    break;
                case CommandType.LOCK_SINGLE_WORD:
                    pos = 4;
                    break;
                case CommandType.GET_STATUS:
                    pos = 2;
                    break;
                case CommandType.READ_MEASURE_DATA:
                    pos = 2;
                    break;
                case CommandType.CHARGE_ACTIVATION_ACTIVATE:
                    pos = 2;
                    break;
                case CommandType.CHARGE_ACTIVATION_DEACTIVATE:
                    pos = 2;
                    break;
                case CommandType.FLUSH_MEASURE_DATA:
                    pos = 4;
                    break;
                case CommandType.SOFT_RESET:
                    pos = 4;
                    break;
                case CommandType.HARD_RESET:
                    pos = 2;
                    break;
                default:
                    pos = 0;
                    break;
            }

            return pos;
        }

        /// <summary>
        /// Each listed command type takes its Result by casting response byte 3 to CommandResult; a
        /// response of three bytes or fewer leaves Result as it was.
        /// </summary>
        public static void CheckCommandResponse(ref ReaderCommand command)
        {
            if (command.Response.Count > 3)
            {
                if (command.Command == CommandType.INVENTORY)
                {
                    command.Result = (CommandResult)command.Response[3];
                }

                if (command.Command == CommandType.STAY_QUIET)
                {
                    command.Result = (CommandResult)command.Response[3];
                }
                if (command.Command == CommandType.RESET_TO_READY)
                {
                    command.Result = (CommandResult)command.Response[3];
                }
                if (command.Command == CommandType.READ_SINGLE_WORD)
                {
                    command.Result = (CommandResult)command.Response[3];
                }
                if (command.Command == CommandType.WRITE_SINGLE_WORD)
                {
                    command.Result = (CommandResult)command.Response[3];
                }
                if (command.Command == CommandType.LOCK_SINGLE_WORD)
                {
                    command.Result = (CommandResult)command.Response[3];
                }
                if (command.Command == CommandType.GET_STATUS)
                {
                    command.Result = (CommandResult)command.Response[3];
                }
                if (command.Command == CommandType.READ_MEASURE_DATA)
                {
                    command.Result = (CommandResult)command.Response[3];
                }
                if (command.Command == CommandType.CHARGE_ACTIVATION_ACTIVATE)
                {
                    command.Result = (CommandResult)command.Response[3];
                }
                if (command.Command == CommandType.CHARGE_ACTIVATION_DEACTIVATE)
                {
                    command.Result = (CommandResult)command.Response[3];
                }
                if (command.Command == CommandType.FLUSH_MEASURE_DATA)
                {
                    command.Result = (CommandResult)command.Response[3];
                }
                if (command.Command == CommandType.SOFT_RESET)
                {
                    command.Result = (CommandResult)command.Response[3];
                }
                if (command.Command == CommandType.HARD_RESET)
                {
                    command.Result = (CommandResult)command.Response[3];
                }
                if (command.Command == CommandType.SPI_WRITE_WITH_RF_RESET)
                {
                    command.Result = (CommandResult)command.Response[3];
                }
                if (command.Command == CommandType.STATUS_EM)
                {
                    command.Result = (CommandResult)command.Response[3];
                }
                if (command.Command == CommandType.UNKNOWN)
                {
                    command.Result = (CommandResult)command.Response[3];
                }
            }
        }

        /// <summary>
        /// For INVENTORY and GET_STATUS the response must hold at least six bytes, since byte 5 is
        /// read without a length check.
        /// </summary>
        public static bool HasErrorBit(ReaderCommand command)
        {
            var ret = false;

            switch (command.Command)
            {
                case CommandType.INVENTORY:
                    var status1 = command.Response[5];
                    break;
                case CommandType.GET_STATUS:
                    var status2 = command.Response[5];
                    break;
            }

            return ret;
        }

        /// <summary>
        /// A reply too short to hold its data gives an empty list. The bytes are reversed so the
        /// data reads most-significant first.
        /// </summary>
        public static List<byte> GetResponseData(ReaderCommand command)
        {
            var data = new List<byte>();

            if (command.Command == CommandType.INVENTORY)
            {
                // INVENTORY data is the eight bytes at positions 6 to 13, so at least 14 bytes are
                // needed.
                if (command.Response.Count > 13)
                {
                    for (int i = 6; i < 14; i++)
                    {
                        data.Add(command.Response[i]);
                    }
                    data.Reverse();
                }

                return data;
            }
            if (command.Command == CommandType.READ_SINGLE_WORD)
            {
                // Sixteen bytes at positions 5 to 20, so at least 21 bytes are needed.
                if (command.Response.Count > 20)
                {
                    for (int i = 5; i < 21; i++)
                    {
                        data.Add(command.Response[i]);
                    }

                    data.Reverse();
                }

                return data;
            }

            if (command.Command == CommandType.GET_STATUS)
            {
                // Eight bytes at positions 5 to 12, so at least 13 bytes are needed.
                if (command.Response.Count > 12)
                {
                    for (int i = 5; i < 13; i++)
                    {
                        data.Add(command.Response[i]);
                    }

                    data.Reverse();
                }

                return data;
            }
            if (command.Command == CommandType.READ_MEASURE_DATA)
            {
                // The same 16-byte span as READ_SINGLE_WORD.
                if (command.Response.Count > 20)
                {
                    for (int i = 5; i < 21; i++)
                    {
                        data.Add(command.Response[i]);
                    }

                    data.Reverse();
                }

                return data;
            }

            // Any other command type has no data field.
            return new List<byte>();
        }

        /// <summary>
        /// Every command type except UNKNOWN and STATUS_EM gets a CRC appended in FormatCommand.
        /// </summary>
        internal static bool NeedsCrc(CommandType command)
        {
            return command != CommandType.UNKNOWN && command != CommandType.STATUS_EM;
        }
    }

}
