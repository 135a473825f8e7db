/*
 * Drives a serial reader as a request-reply link. SendCommand enqueues a ReaderCommand and writes
 * its request bytes at once only when the queue was empty; otherwise the command waits. Bytes
 * arriving on the serial event thread collect in _buffer until the last byte read is 3. The head
 * command is then dequeued, given those bytes as its Response and raised through ReaderResponse. A
 * port error fails the head instead and then calls SendQueue, which writes the new head without
 * dequeuing it. Open must succeed before any command can be written, and both Open and Close empty
 * the queue and the buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;

namespace TheraMon2Client.DataTerminal.Reader
{
    /// <summary>
    /// Serial link to the reader that keeps one command on the wire at a time. The head of _queue
    /// is the command awaiting a reply, and it is dequeued when a reply or a port error arrives,
    /// or when it cannot be sent.
    /// </summary>
    public class Reader
    {
        #region Events

        /// <summary>
        /// Carries log text and runs on whichever thread raises it, which includes the serial
        /// port's event thread.
        /// </summary>
        public event ReaderMessageEventHandler ReaderMessage;
        public delegate void ReaderMessageEventHandler(object sender, ReaderMessageEventArgs e);

        /// <summary>
        /// Carries a finished command: one that succeeded, one that failed on the port, or a
        /// synthetic error command built in this class.
        /// </summary>
        public event ReaderResponseEventHandler ReaderResponse;
        public delegate void ReaderResponseEventHandler(object sender, ReaderResponseEventArgs e);

        #endregion

        #region Class Variables

        /// <summary>
        /// Commands in send order; the head has been written, or is about to be, and is waiting for
        /// its reply.
        /// </summary>
        private Queue<ReaderCommand> _queue;
        private SerialPort _comPort;
        /// <summary>
        /// Bytes read so far for the current reply; one reply can span several DataReceived events.
        /// </summary>
        private List<byte> _buffer;
        /// <summary>
        /// Guards _queue and _buffer, which the serial event thread and the senders' threads share.
        /// Replies are raised outside it, because their handlers send and wait on the UI; only the
        /// lost-reader failures of a send, which no state handles, are raised inside it.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// These settings are kept so that each Open can configure a fresh SerialPort with them.
        /// </summary>
        private int _iBaud;
        private Parity _eParity;
        private StopBits _eStopBits;
        private int _iDataBits;
        private Handshake _eHandShake;

        #endregion

        #region Constructors

        /// <summary>
        /// Uses 8 data bits, no parity, one stop bit and no handshake.
        /// </summary>
        public Reader(int iBaud)
            : this(iBaud,
                    Parity.None,
                    StopBits.One,
                    8,
                    Handshake.None)
        {
        }

        #endregion

        private System.Text.ASCIIEncoding _asciiEncoder = new System.Text.ASCIIEncoding();

        public Reader(int iBaud,
                        Parity eParity,
                        StopBits eStopBits,
                        int iDataBits,
                        Handshake eHandShake)
        {
            _iBaud = iBaud;
            _eParity = eParity;
            _eStopBits = eStopBits;
            _iDataBits = iDataBits;
            _eHandShake = eHandShake;
            _queue = new Queue<ReaderCommand>();
            _buffer = new List<byte>();
        }

        /// <summary>
        /// Raised when the port is disposed, as Close does, so that no pending command or partial
        /// reply outlives the port.
        /// </summary>
        private void ComPortDisposed(object sender, EventArgs e)
        {
            lock (_lock)
            {
                _queue.Clear();
                _buffer.Clear();
            }
        }

        #region Port Methods

        #region Properties

        public int InQueue
        {
            get { return _queue.Count; }
        }

        public bool PortOpen
        {
            get
            {
                try
                {
                    // Returns false when Open was never called, when the port failed to open, and
                    // when it has been closed.
                    if (_comPort != null && _comPort.IsOpen)
                        return true;
                }
                catch (Exception e)
                {
                    OnReaderMessage("Port Open: " + e.Message);
                }

                return false;
            }
        }

        #endregion

        public void Open(string cPort)
        {
            try
            {
                // Reopening replaces the old port; Close also clears the queue and the buffer.
                if (_comPort != null && _comPort.IsOpen)
                    Close();

                _comPort = new SerialPort();

                _comPort.BaudRate = _iBaud;
                _comPort.Parity = _eParity;
                _comPort.StopBits = _eStopBits;
                _comPort.DataBits = _iDataBits;
                _comPort.Handshake = _eHandShake;

                // 500ms timeout
                _comPort.ReadTimeout = _comPort.WriteTimeout = 500;

                // Handlers are attached anew because each Open builds a new SerialPort.
                _comPort.DataReceived += new SerialDataReceivedEventHandler(ComPortDataReceived);
                _comPort.ErrorReceived += new SerialErrorReceivedEventHandler(ComPortErrorReceived);
                _comPort.Disposed += new EventHandler(ComPortDisposed);

                _comPort.PortName = cPort;
                _comPort.Open();

                // Stops the garbage collector from running the finalizer of the port's underlying
                // stream.
                GC.SuppressFinalize(_comPort.BaseStream);          

                // Drops anything left from a previous port, so a new reply is not matched to a
                // stale command.
                lock (_lock)
                {
                    _queue.Clear();
                    _buffer.Clear();
                }
                OnReaderMessage("Port opened...");
            }
            catch (Exception e)
            {
                // Any failure, including a port that cannot be opened, only produces a message;
                // _comPort then holds an unopened port and PortOpen reports false.
                OnReaderMessage("Access to port denied: " + e.Message);
            }
        }

        public void Close()
        {
            if (_comPort != null)
            {
                try
                {
                    // Failures of Close or Dispose are ignored, so the queue and buffer are still
                    // cleared and the closure is still reported.
                    try
                    {
                        _comPort.Close();
                        _comPort.Dispose();
                    }
                    catch (Exception)
                    {

                    }

                    lock (_lock)
                    {
                        _queue.Clear();
                        _buffer.Clear();
                    }
                    OnReaderMessage("Port closed...");
                }
                catch (Exception e)
                {
                    OnReaderMessage("Port Close: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Fails the command that is waiting for a reply and records the serial error type on it.
        /// When no command is pending, it raises a general error command instead. It then moves on
        /// to the next queued command.
        /// </summary>
        private void ComPortErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            OnReaderMessage("Port Error Recieved: " + e.EventType.ToString());

            try
            {
                ReaderCommand command = null;
                lock (_lock)
                {
                    if (_queue != null && _queue.Count > 0)
                        command = _queue.Dequeue();
                }

                if (command != null)
                {
                    command.ReaderSuccess = false;
                    command.SerialErrorType = e.EventType;
                    OnReaderResponse(command);
                }
                else
                {
                    // No command was pending, so a synthetic command carries the error to the
                    // ReaderResponse handlers.
                    command = new ReaderCommand(CommandType.READER_GENERAL_ERROR_COMMAND, new List<byte>());
                    command.Result = CommandResult.ERR_READER_GENERAL_ERROR;
                    command.ReaderSuccess = false;
                    OnReaderResponse(command);
                    OnReaderMessage("Port Error Recieved: " + e.EventType.ToString());
                }
            }
            catch (Exception ex)
            {
                OnReaderMessage("Port Error Recieved: " + ex.Message);                
            }
            finally
            {                
                // Discards partial reply bytes so they do not end up in front of the next reply.
                lock (_lock)
                    _buffer.Clear();
            }

            // Writes the new head, if there is one, because the failed command no longer holds the
            // line.
            SendQueue();
        }

        private void ComPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            OnReaderMessage("Port Data Recieved: " + e.EventType.ToString());

            // A closed port reports a lost reader without touching the queue, so the pending
            // command stays at its head.
            if (!_comPort.IsOpen)
            {
                ReaderCommand command = new ReaderCommand(CommandType.READER_LOST_COMMAND, new List<byte>());
                command.Result = CommandResult.ERR_READER_LOST;
                command.ReaderSuccess = false;
                OnReaderResponse(command);
                return;
            }

            try
            {
                ReaderCommand command = null;
                lock (_lock)
                {
                    // Drains every byte available now. The lock keeps Open, Close or the error
                    // handler from clearing _buffer while it is being filled.
                    while (_comPort.BytesToRead > 0)
                        _buffer.Add((byte)_comPort.ReadByte());

                    // A reply is complete when the last byte read so far is 3. For example, bytes
                    // 02 10 arriving first stay buffered; when 05 03 arrives later, the buffer
                    // ends in 3 and the head command gets all four bytes.
                    if (_buffer.Count > 0 && _buffer[_buffer.Count - 1] == 3)
                    {
                        if (_queue != null && _queue.Count > 0)
                        {
                            command = _queue.Dequeue();

                            command.ReaderSuccess = true;

                            // copy response from buffer
                            command.Response.AddRange(_buffer);
                        }
                        else
                        {
                            // Bytes that end a reply while no command is pending are logged in hex
                            // and then dropped by the Clear below.
                            OnReaderMessage("Data received without command: " + BitConverter.ToString(_buffer.ToArray(), 0));
                        }

                        _buffer.Clear();
                    }
                }

                // Raised after the lock is released, as noted on _lock. The next queued command is
                // not written here; SendQueue does that.
                if (command != null)
                    OnReaderResponse(command);
            }
            catch
            {
                // Any failure while reading, such as the port closing mid-read, reports a lost
                // reader and leaves the queue and buffer as they were.
                ReaderCommand command = new ReaderCommand(CommandType.READER_LOST_COMMAND, new List<byte>());
                command.Result = CommandResult.ERR_READER_LOST;
                command.ReaderSuccess = false;
                OnReaderResponse(command);
            }

        }

        /// <summary>
        /// Used to clear the queue
        /// </summary>
        public void ClearQueue()
        {
            // Drops pending commands without raising a response for any of them; _buffer keeps its
            // bytes.
            try
            {
                lock (_lock)
                {
                    if (_queue != null)
                        _queue.Clear();
                }
            }
            catch (Exception e)
            {
                OnReaderMessage("Port Clear Queue: " + e.Message);
            }
        }

        /// <summary>
        /// Used to send commands to the reader
        /// </summary>
        /// <param name="command">Command to Send</param>
        public void SendCommand(ReaderCommand command)
        {
            try
            {
                if (_queue != null)
                {
                    lock (_lock)
                    {
                        // put command in queue
                        _queue.Enqueue(command);

                        // see if we can send it now, or if we have to wait
                        if (_queue.Count == 1)
                        {
                            // options are sending the command write, or return an error message from queue
                            try
                            {
                                // A null port throws here, and the catch below handles it as a
                                // lost reader.
                                if (_comPort.IsOpen)
                                {
                                    OnReaderMessage("Send command WRITE " + command.Command.ToString());
                                    // A write that cannot finish within the 500 ms write timeout
                                    // throws into the catch below.
                                    _comPort.Write(command.Request.ToArray(), 0, command.Request.Count);
                                }
                                else if (command != null)
                                {
                                    // If the port is closed, the command fails and leaves the queue,
                                    // so later commands are sent again.
                                    _queue.Dequeue();
                                    command.Result = CommandResult.ERR_READER_LOST;
                                    command.ReaderSuccess = false;
                                    OnReaderResponse(command);
                                }
                            }
                            catch
                            {
                                if (command != null)
                                {
                                    // The failed command is the head, because the queue held only
                                    // this command.
                                    _queue.Dequeue();
                                    command.Result = CommandResult.ERR_READER_LOST;
                                    command.ReaderSuccess = false;
                                    OnReaderResponse(command);
                                }
                            }
                        }
                        else
                            OnReaderMessage("Command queued " + command.Command.ToString());
                    }
                }
            }
            catch
            {
                // Reached when something outside the inner try throws, for example a
                // ReaderResponse handler called from the inner catch; the command is then reported
                // with ERR_NO_SOF.
                if (command != null)
                {
                    command.Result = CommandResult.ERR_NO_SOF;
                    command.ReaderSuccess = false;
                    OnReaderResponse(command);
                }
            }
        }

        /// <summary>
        /// Writes the head command's request and leaves the command queued; a reply or a port error
        /// dequeues it later.
        /// </summary>
        public void SendQueue()
        {
            OnReaderMessage("Send queue");

            lock (_lock)
            {
                if (_queue != null && _queue.Count > 0)
                {
                    ReaderCommand command = _queue.Peek(); // we'll Dequeue when we get the response
                    try
                    {
                        OnReaderMessage("Send queue command: " + command.Command.ToString());
                        _comPort.Write(command.Request.ToArray(), 0, command.Request.Count);
                    }
                    catch
                    {
                        // When the write fails, every queued command is discarded, but only the
                        // head is raised with ERR_READER_LOST.
                        _queue.Clear();

                        if (command != null)
                        {
                            command.Result = CommandResult.ERR_READER_LOST;
                            command.ReaderSuccess = false;
                            OnReaderResponse(command);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Handlers run synchronously on the calling thread. That thread may be the serial event
        /// thread or a sender that still holds _lock.
        /// </summary>
        private void OnReaderMessage(string cMessage)
        {
            ReaderMessageEventArgs args = new ReaderMessageEventArgs(cMessage);
            if (this.ReaderMessage != null)
                ReaderMessage(this, args);
        }

        private void OnReaderResponse(ReaderCommand command)
        {
            ReaderResponseEventArgs args = new ReaderResponseEventArgs(command);
            if (this.ReaderResponse != null)
                ReaderResponse(this, args);
        }

        /// <summary>
        /// Changes the cultures of the calling thread only; the serial event thread keeps its own
        /// culture.
        /// </summary>
        public void SetLanguage(string language)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo(language);
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo(language);
        }
    }
}
