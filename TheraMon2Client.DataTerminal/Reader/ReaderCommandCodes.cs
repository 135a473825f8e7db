/*
 * Defines two enums: byte-sized result codes for reader commands, named in groups by prefix, and
 * an implicitly numbered list of command types.
 */
namespace TheraMon2Client.DataTerminal.Reader
{
    public enum CommandResult : byte
    {
        /// <summary>
        /// UNKNOWN takes the highest byte value, but it is not the default: default(CommandResult)
        /// is 0, so an uninitialised result reads as OK.
        /// </summary>
        UNKNOWN = 0xFF,
        OK = 0x00,
        ERR_ASIC_ANTENNA_FAULT = 0x01,
        /// <summary>
        /// Bytes 0x02 and 0x03 have no member; casting such a byte still gives a CommandResult
        /// value, but Enum.IsDefined returns false for it.
        /// </summary>
        ERR_UART_ERROR_FLAG = 0x04,
        ERR_UART_OVERFLOW = 0x05,
        ERR_UART_WRONG_ICMD = 0x06,
        ERR_UART_BAD_CRC = 0x07,
        ERR_UART_UNKNOWN_CMD = 0x08,
        ERR_UART_NO_ETX = 0x09,
        ERR_UART_INTERBYTE_ERR = 0x0A,
        ERR_EM4035_WRONG_LEN = 0x0B,
        ERR_EM4035_NO_EOF = 0x0C,
        ERR_WRONG_DR = 0x0D,
        ERR_EM4035_ERROR_MSG = 0x0E,
        ERR_EM4035_BAD_CONF_DATA = 0x0F,
        ERR_RAW_DATA = 0x10,
        ERR_CAPT_DATA = 0x11,
        ERR_NO_TAG = 0x12,
        ERR_BAD_CRC = 0x13,
        ERR_INV_BUFFER_OVERFLOW = 0x14,
        ERR_NO_SOF = 0x15,
        ERR_EM4035_SELECT_FAILED = 0x16,
        ERR_EM4035_A1_NO_SOF = 0x17,
        ERR_EM4035_A1_CRC_ERROR = 0x18,
        ERR_EM4035_A1_FAILED = 0x19,
        ERR_EM4035_A2_NO_SOF = 0x1A,
        ERR_EM4035_A2_CRC_ERROR = 0x1B,
        ERR_EM4035_A2_FAILED = 0x1C,
        ERR_EM4035_AUTH_FAILED = 0x1D,
        ERR_EM4035_SIM_SELECT_FAILED = 0x1E,
        ERR_EM4035_SIM_A1_FAILED = 0x1F,
        ERR_EM4035_SIM_A2_FAILED = 0x20,
        ERR_EM4035_SEND_G_FAILED = 0x21,
        ERR_EM4035_SIM_SIGN_FAILED = 0x22,
        /// <summary>
        /// Bytes 0x23 to 0x2F are unnamed; the list resumes at 0x30.
        /// </summary>
        ERR_EM4035_TAG_NORMAL = 0x30,
        ERR_EM4035_NM_READ_FAILED = 0x31,
        ERR_EM4035_NM_AUTH_FAILED = 0x32,
        ERR_EM4035_NM_CRC_ERROR = 0x33,
        ERR_SIM_NOT_DETECTED = 0x40,
        ERR_SIM_NOT_ENOUGH_DATA = 0x41,
        ERR_SIM_PROCEDURE_BYTE = 0x42,
        ERR_SIM_NOT_INITIALISED = 0x43,
        ERR_SIM_PPS_FAILED = 0x44,
        ERR_A_GETUID_REQA_FAILED = 0x50,
        ERR_A_GETUID_REQA_NA = 0x51,
        ERR_A_GETUID_SEL0_FAILED = 0x52,
        ERR_A_GETUID_SEL1_FAILED = 0x53,
        ERR_A_GETUID_SEL2_FAILED = 0x54,
        ERR_A_GETUID_SELECT0_FAILED = 0x55,
        ERR_A_GETUID_SELECT1_FAILED = 0x56,
        ERR_A_GETUID_SELECT2_FAILED = 0x57,
        ERR_A_GETUID_SELECT0_CRC = 0x58,
        ERR_A_GETUID_SELECT1_CRC = 0x59,
        ERR_A_GETUID_SELECT2_CRC = 0x5A,

        /// <summary>
        /// These three sit just below UNKNOWN at the top of the byte range, apart from the lower
        /// codes.
        /// </summary>
        INVENTORY_FINISHED = 0xFE,
        ERR_READER_LOST = 0xFD,
        ERR_READER_GENERAL_ERROR = 0xFC

    }

    /// <summary>
    /// No member has an explicit value, so members number from 0 in declaration order, ending with
    /// UNKNOWN at 17; inserting or reordering members changes the value of every member after that
    /// point.
    /// </summary>
    public enum CommandType
    {
        /// <summary>
        /// As member 0, this is what default(CommandType) yields, not UNKNOWN.
        /// </summary>
        SPI_WRITE_WITH_RF_RESET,
        STATUS_EM,
        INVENTORY,
        STAY_QUIET,
        RESET_TO_READY,
        READ_SINGLE_WORD,
        WRITE_SINGLE_WORD,
        LOCK_SINGLE_WORD,
        GET_STATUS,
        READ_MEASURE_DATA,
        FLUSH_MEASURE_DATA,
        CHARGE_ACTIVATION_ACTIVATE,
        CHARGE_ACTIVATION_DEACTIVATE,
        SOFT_RESET,
        HARD_RESET,
        READER_LOST_COMMAND,
        READER_GENERAL_ERROR_COMMAND,
        UNKNOWN
    }
}
