using FenteRia;
using FTD2XX_NET;
using Scanner.Data;
using Scanner.Hardware.Communication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Scanner.Hardware
{
    /// <summary>
    /// Serialises all commands for one link: callers block per target chip while a background task
    /// writes the queue and a byte handler assembles replies.
    /// </summary>
    public partial class CommandProcessor : IDisposable
    {
        #region Constants and Variables

        /// <summary>
        /// Connection to the card
        /// </summary>
        private IUsbConnection _connection;

        /// <summary>
        /// Commands waiting to be sent to the card.
        /// </summary>
        private WaitableQueue<Command> _commandQueue = new WaitableQueue<Command>();

        /// <summary>
        /// One wait handle per target chip, signalled when a reply has been received.
        /// </summary>
        private EventWaitHandle[] _waitHandles;

        /// <summary>
        /// The command whose reply is currently being received.
        /// </summary>
        private Command _lastCommand;

        /// <summary>
        /// The last command sent to each target chip.
        /// </summary>
        private Command[] _lastCommands;

        /// <summary>
        /// All reply bytes not read because they are not from the target chip
        /// </summary>
        private List<byte> _notRelevantReply;

        /// <summary>
        /// All reply bytes that are part of the current command
        /// </summary>
        private List<byte> _reply;

        /// <summary>
        /// Task that manages sending and receiving messages to and from the card
        /// </summary>
        private Task _processorTask;

        /// <summary>
        /// Cancels the processor task.
        /// </summary>
        private CancellationTokenSource _cancelProcessor;

        /// <summary>
        /// Backing field for DspChipID, set once in the constructor.
        /// </summary>
        private int _dspChipID;

        /// <summary>
        /// byte created for the reply message to signify the end of that message
        /// </summary>
        public static byte END_OF_MESSAGE_CHAR = 0xf9;

        #endregion Constants and Variables

        #region Constructor, Destructor, and Initialization

        /// <summary>
        /// targetChipCount sizes both the wait-handle and last-command arrays; chip IDs from 0 to
        /// targetChipCount minus 1 are the only ones accepted.
        /// </summary>
        public CommandProcessor(int dspChipId, int targetChipCount)
        {
            FaultDetected = false;
            _commandQueue = new WaitableQueue<Command>();
            DspChipID = dspChipId;
            _waitHandles = new EventWaitHandle[targetChipCount];
            _lastCommands = new Command[targetChipCount];
            for (var i = 0; i < targetChipCount; i++)
            {
                // AutoReset so each reply releases exactly one waiting ProcessCommand call for
                // that chip.
                _waitHandles[i] = new EventWaitHandle(false, EventResetMode.AutoReset);
            }

            Log.TraceDebug("Creating a new CommandProcessor with dspChipID " + dspChipId + " and " + targetChipCount + " target chips.");
        }

        /// <summary>
        /// Gets a value indicating if we're connected to the card or not.
        /// </summary>
        public bool IsConnected => _connection?.IsConnected == true;

        /// <summary>
        /// Whether anything is wrong that prevents the Processor from functioning
        /// </summary>
        public bool FaultDetected { get; private set; }

        /// <summary>
        /// The dsp chip ID of the processor
        /// </summary>
        public int DspChipID
        {
            get => _dspChipID;

            private set => _dspChipID = value;
        }

        /// <summary>
        /// Disposes of the card manager resource and disconnects.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }

        internal void Reset()
        {
            // Throws if called before Connect or ConnectForTest, since the connection is only
            // created there.
            _connection.Reset();
        }

        #endregion Constructor, Destructor, and Initialization

        #region Private Methods

        #region Communication With Card

        #region Send/Receive

        public void ProcessCommand(Command cmd)
        {
            // Only the upper bound is checked because TargetChipID is unsigned.
            if (cmd.TargetChipID >= _waitHandles.Length)
            {
                throw new ArgumentException("Target chip ID is out of range.");
            }

            var handle = _waitHandles[cmd.TargetChipID];
            // The lock allows one outstanding command per chip, which lets the receiver match a
            // reply to the last command sent to that chip.
            lock (handle)
            {
                _commandQueue.AddOne(cmd);
                // A reply must arrive within 15 seconds; on timeout the command is abandoned but
                // may still be in the queue or on the wire.
                if (!handle.WaitOne(15000))
                {
                    throw new TimeoutException($"Command {(cmd.OperationWord & 0xff).ToString("x")} for chip {cmd.TargetChipID} timed out!", cmd.TargetChipID);
                }
            }
        }

        /// <summary>
        /// Sends queued commands until the processor is cancelled.
        /// </summary>
        private void sendNextCommand()
        {
            Command cmd;
            while (!_cancelProcessor.Token.IsCancellationRequested)
            {
                // The 20 ms wait lets the loop notice cancellation without a queued command.
                cmd = _commandQueue.TryGetNext(20);
                if (cmd != null)
                {
                    sendCommand(cmd);
                }
            }
        }

        /// <summary>
        /// Entering the chip locks blocks other callers from issuing commands to those chips; each
        /// must be paired with UnlockWaitHandles on the same thread.
        /// </summary>
        internal void LockWaitHandles(IEnumerable<int> wHandleChips)
        {
            foreach (int chip in wHandleChips)
            {
                var handle = _waitHandles[chip];
                Monitor.Enter(handle);
            }
        }

        internal void UnlockWaitHandles(IEnumerable<int> wHandleChips)
        {
            foreach (int chip in wHandleChips)
            {
                var handle = _waitHandles[chip];
                Monitor.Exit(handle);
            }
        }

        private void sendCommand(Command command)
        {
            // Recorded before sending so the receiver can find this command as soon as the first
            // reply byte arrives.
            _lastCommands[command.TargetChipID] = command;
            List<byte> messageB = new List<byte>();
            foreach (ushort word in command.Contents)
            {
                // Words go out big-endian, high byte first.
                messageB.Add((byte)(word >> 8));
                messageB.Add((byte)word);
            }
            _connection.Send(messageB);
        }

        /// <summary>
        /// Called on every byte sent from the card.
        /// Forms the full reply message as an event list of bytes and parses as needed.
        /// </summary>
        /// <param name="newByte">The byte that was just received</param>
        private void ReceiveByte(byte newByte)
        {
            {
                // The first byte of a message starts both buffers; it is the target chip ID.
                if (_reply == null && _notRelevantReply == null)
                {
                    _reply = new List<byte>();
                    _notRelevantReply = new List<byte>();
                    _reply.Add(newByte);
                }
                else if (_reply.Count < 2)
                {
                    _reply.Add(newByte);
                }
                else
                {
                    _notRelevantReply.Add(newByte);
                }

                // The chip ID comes from the first reply byte and picks the last command sent to
                // that chip.
                byte? targetChipID = Command.GetTargetChipID(_reply);
                if (targetChipID != null)
                {
                    if (_lastCommand == null)
                    {
                        if (targetChipID.Value >= _lastCommands.Length)
                        {
                            // An unknown chip ID stops all reception by unsubscribing, so the
                            // processor stays faulted until reconnected.
                            FaultDetected = true;
                            _connection.ByteReceivedEvent -= ReceiveByte;
                            Log.TraceError($"CommandProcessor Communication Error! received target chip id greather than known target chip count!" + $" Target chip ID: {targetChipID.Value}");
                            return;
                        }

                        _lastCommand = _lastCommands[targetChipID.Value];
                    }
                }
                if (_lastCommand != null)
                {
                    int currentMessageByteCount = _notRelevantReply.Count + _reply.Count;
                    // A complete message is the expected reply bytes plus one end-of-message byte;
                    // for 2 reply words that is 2 × 3 + 1 = 7 bytes.
                    if (currentMessageByteCount == _lastCommand.ResponseLengthBytes + 1)
                    {
                        if (_notRelevantReply.Last() != END_OF_MESSAGE_CHAR)
                        {
                            var messageByte = GetRelevantReplyBytes();
                            Log.TraceError("Reply: 0x" + string.Join(".", messageByte.Select(x => x.ToString("x"))) + " Message did not end in end of message byte!");
                            // On a bad terminator the buffers are cleared but the waiting caller is
                            // not released, so it later times out.
                            _notRelevantReply = null;
                            _reply = null;
                            _lastCommand = null;
                            return;
                        }

                        _lastCommand.RecordReply(GetRelevantReplyBytes().ToArray());
                        _notRelevantReply = null;
                        _reply = null;
                        // Buffers are cleared before signalling so the next message starts fresh.
                        _waitHandles[_lastCommand.TargetChipID].Set();
                        _lastCommand = null;
                    }
                    else if (_lastCommand != null && currentMessageByteCount > _lastCommand.ResponseLengthBytes + 1)
                    {
                        var messageByte = GetRelevantReplyBytes();
                        Log.TraceError("Reply: 0x" + string.Join(".", messageByte.Select(x => x.ToString("x"))) + " Message did not get an end of message byte. Message is too long.");
                        _notRelevantReply = null;
                        _reply = null;
                        _lastCommand = null;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the header plus the expected payload bytes, leaving out the end-of-message byte.
        /// </summary>
        private IEnumerable<byte> GetRelevantReplyBytes() => _reply.Concat(_notRelevantReply.Take(_lastCommand.ResponseLengthBytes - _reply.Count));

        #endregion Send/Receive

        /// <summary>
        /// Background task that runs until shutdown and sends the queued commands.
        /// </summary>
        private void ProcessorTask() => sendNextCommand();

        #endregion Communication With Card

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Starts receiving from the connection and starts the processor task.
        /// </summary>
        private void connect()
        {
            // Reset before subscribing so stale bytes from the device do not reach the reply
            // parser.
            _connection.Reset();
            _connection.ByteReceivedEvent += ReceiveByte;
            _cancelProcessor = new CancellationTokenSource();
            _processorTask = Task.Run(ProcessorTask, _cancelProcessor.Token);
        }

        internal void ConnectForTest(IUsbConnection connection)
        {
            _connection = connection;
            connect();
        }

        /// <summary>
        /// Method that connects to MCC or another CommandProcessor.
        /// </summary>
        /// <param name="baudRate"></param>
        public void Connect(uint baudRate)
        {
            // Up to 20 attempts 500 ms apart, about 10 seconds, while the device is busy after a
            // reset.
            for (var i = 0; i < 20; i++)
            {
                try
                {
                    _connection = new UsbConnection(baudRate);
                    break;
                }
                catch (FTD2XX_NET.FTDI.FT_EXCEPTION)
                {
                    //FT_RESOURCE_IN_USE is an extremely common error on resetting the card
                    //the card becomes available shortly afterwards though
                    if (i == 19)
                    {
                        throw;
                    }
                    else
                    {
                        Thread.Sleep(500);
                        continue;
                    }
                }
                catch (FTDIDeviceNotFoundException)
                {
                    // A missing device fails at once without retry.
                    throw;
                }
            }
            connect();
        }

        /// <summary>
        /// Method that disconnects from MCC or another CommandProcessor.
        /// </summary>
        public void Disconnect()
        {
            // Returns early only when nothing was set up, so the task and token are cleaned up
            // even if the link has already dropped.
            if (_connection == null && _processorTask == null && _cancelProcessor == null) return;

            //only cancel if not already aborting, since null it out after cancelation
            if (_cancelProcessor != null)
            {
                Task.Yield();
                _cancelProcessor.Cancel();
            }

            //try to wait for the return of the task if it exists
            if (_processorTask != null)
            {
                try
                {
                    _processorTask.Wait();
                }
                catch (Exception exception)
                {
                    // Cancellation ending in an aggregate of TaskCanceledException is expected and
                    // not logged.
                    if (!(exception is AggregateException) || (exception.InnerException != null && !(exception.InnerException is TaskCanceledException)))
                    {
                        Log.TraceError("CommandProcessor Processor Task aborted with an exception", exception);
                    }
                }

                _processorTask.Dispose();
                _processorTask = null;
            }

            //clean up the cancellation handle
            if (_cancelProcessor != null)
            {
                _cancelProcessor.Dispose();
                _cancelProcessor = null;
            }

            if (_connection != null)
            {
                // Unsubscribed before disposal so no byte arrives at the handler during teardown.
                _connection.ByteReceivedEvent -= ReceiveByte;
                _connection.Dispose();
                _connection = null;
            }
        }

        #endregion Public Methods

        public class TimeoutException : System.TimeoutException
        {
            public int ChipID { get; private set; }

            public TimeoutException(string s, int chipID) : base(s)
            {
                ChipID = chipID;
            }
        }
    }
}
