using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace TheraMon2Client.DataTerminal.Reader
{
    /// <summary>
    /// Class that describes a command to be sent to the Reader via the Port
    /// </summary>
    public class ReaderCommand
    {
        #region Properties
        /// <summary>Reader Command Code</summary>
        public CommandType Command { get; set; }

        /// <summary>Request data</summary>
        public List<byte> Request { get; set; }

        /// <summary>Response data</summary>
        public List<byte> Response { get; set; }

        /// <summary>
        /// Reader result return code
        /// </summary>
        public bool ReaderSuccess { get; set; }

        /// <summary>
        /// Serial Error Type
        /// </summary>
        public SerialError SerialErrorType { get; set; }

        /// <summary>
        /// The contents of an encountered problem
        /// </summary>
        public CommandResult Result { get; set; }

        /// <summary>
        /// Is Command result expected
        /// </summary>
        public bool HasResult { get; set; }
        #endregion

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="cmd">Command type</param>
        /// <param name="payload">Command payload</param>
        public ReaderCommand(CommandType cmd, List<byte> payload)
        {
            // Request holds the framed bytes from ReaderTools.FormatCommand, not the raw payload.
            Command = cmd;
            Request = ReaderTools.FormatCommand(Command, payload);

            // Reader fills this in by appending the whole received reply, end byte included.
            Response = new List<byte>();

            // Starts as a failure with UNKNOWN result until Reader sets the outcome.
            ReaderSuccess = false;
            Result = CommandResult.UNKNOWN;
            // Worked out once from the command type. Changing Command later does not update it.
            HasResult = CommandHasResult(cmd);
        }

        /// <summary>
        /// Is Command result expected
        /// </summary>
        /// <param name="e">Command type</param>
        internal bool CommandHasResult(CommandType e)
        {
            // Only INVENTORY, READ_SINGLE_WORD, GET_STATUS and READ_MEASURE_DATA expect a result.
            // Every other type, including the error types Reader makes up, returns false.
            bool hasResult = false;
            switch (e)
            {
                case CommandType.INVENTORY:
                    hasResult = true;
                    break;
                case CommandType.READ_SINGLE_WORD:
                    hasResult = true;
                    break;
                case CommandType.GET_STATUS:
                    hasResult = true;
                    break;
                case CommandType.READ_MEASURE_DATA:
                    hasResult = true;
                    break;
                default:
                    hasResult = false;
                    break;
            }
            return hasResult;
        }

    }

    /// <summary>
    /// Message Event Class
    /// </summary>
    public class ReaderMessageEventArgs : EventArgs
    {
        #region Properties
        public string Message { get; set; }
        #endregion

        /// <summary>
        /// ReaderMessageEventArgs class constructor
        /// </summary>
        /// <param name="cMessage">Reader Message</param>
        public ReaderMessageEventArgs(string cMessage)
        {
            this.Message = cMessage;
        }
    }

    /// <summary>
    /// Response Event Class
    /// </summary>
    public class ReaderResponseEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// The same instance that was queued or made up by Reader, so handlers see the fields
        /// Reader set on it.
        /// </summary>
        public ReaderCommand Command { get; set; }
        #endregion

        /// <summary>
        /// ReaderResponseEventArgs class constructor
        /// </summary>
        /// <param name="command">Reader Command</param>
        public ReaderResponseEventArgs(ReaderCommand command)
        {
            this.Command = command;
        }
    }
}
