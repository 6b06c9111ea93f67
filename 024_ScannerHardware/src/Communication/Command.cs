using System;
using System.Collections.Generic;
using System.Linq;

namespace Scanner.Hardware.Communication
{
    /// <summary>
    /// Basic command object that requires nothing to send, and can decode the result given.
    /// </summary>
    public class Command
    {
        private ushort[] _commandData;

        private List<ushort> _replyData;

        private DataBlockSize _dbs;

        private EndPoint _endPoint;

        private int _sendAdjustment;

        // constructor for command to the target chip
        private Command(EndPoint ep, DataBlockSize dbs, int dspID)
        {
            _endPoint = ep;
            _dbs = dbs;
            _sendAdjustment = dspID;
            _commandData = new ushort[0];
        }

        /// <summary>
        /// Constructor for commands sent to device target created from OpCode and target endpoint (device)
        /// </summary>
        /// <param name="opCode"></param>
        /// <param name="ep"></param>
        /// <param name="dbs"></param>
        public Command(IAmAPMDOpCode opCode, EndPoint ep, DataBlockSize dbs, int dsp) : this(ep, dbs, dsp)
        {
            // Header: chip ID in the high byte, reply word count in bits 4 to 7, send word count
            // plus the operation word in bits 0 to 3.
            HeaderWord = (ushort)(_endPoint.ChipID << 8 | _dbs.ReplyWordCount << 4 | _dbs.SendWordCount + 1);
            OperationWord = (ushort)(_endPoint.AxisID << 8 | opCode.OpCodeValue);
        }

        /// <summary>
        /// Constructor for commands sent to DSP target created from OpCode only (DSP is self target)
        /// Helper class has same TargetChipID as DSP ChipID and AxisID always zero (DSP is target)
        /// </summary>
        /// <param name="opCode"></param>
        /// <param name="ep"></param>
        /// <param name="dbs"></param>
        public Command(IAmADspOpCode opCode, EndPoint ep, DataBlockSize dbs, int dsp) : this(ep, dbs, dsp)
        {
            int dataWordCount = _dbs.SendWordCount + 1;
            // With more than 14 reply words the reply count no longer fits in four bits, so it is
            // moved into the operation word's high byte and 0xF marks the header field.
            if (_dbs.ReplyWordCount > 14)//overiding protocol config means HeaderWord's SendWordCount field can no longer be used
            {
                if (dataWordCount > 14)
                {
                    throw new ArgumentOutOfRangeException("Cannot specify extra DataWord larger than 14");
                }

                // The DSP ID goes in the high byte, so TargetChipID on these commands is the DSP's
                // ID.
                HeaderWord = (ushort)(_sendAdjustment << 8 | 0xF0 | dataWordCount);
                OperationWord = (ushort)(_dbs.ReplyWordCount << 8 | opCode.OpCodeValue);
            }
            else
            {
                // 0x0F in the low nibble signals that the real data length sits in the operation
                // word's high byte.
                if (dataWordCount > 14) // struct arrangement: header word contans (this + payloads) length; OperationWord is reserved; last payload is actual length
                {
                    HeaderWord = (ushort)(_sendAdjustment << 8 | _dbs.ReplyWordCount << 4 | 0x0F);
                    OperationWord = (ushort)(dataWordCount << 8 | opCode.OpCodeValue);
                }
                else
                {
                    HeaderWord = (ushort)(_sendAdjustment << 8 | _dbs.ReplyWordCount << 4 | dataWordCount);
                    OperationWord = (ushort)(_endPoint.ChipID << 12 | _endPoint.AxisID << 8 | opCode.OpCodeValue);
                }
            }
        }

        /// <summary>
        /// Gets the target chip that this Command is meant for.
        /// </summary>
        public ushort TargetChipID => (ushort)(HeaderWord >> 8);

        /// <summary>
        /// Number of bytes that the response to this command will be.
        /// </summary>
        public int ResponseLengthBytes => 2 * (_dbs.ReplyWordCount + 1);

        /// <summary>
        /// Low-level header word
        /// </summary>
        internal ushort HeaderWord { get; private set; }

        /// <summary>
        /// Low-level operation word
        /// </summary>
        internal ushort OperationWord { get; private set; }

        /// <summary>
        /// Gets the contents of the command, to be sent over ITLink.
        /// </summary>
        public ushort[] Contents
        {
            get
            {
                if (_dbs.SendWordCount > 0xff)
                {
                    throw new ArgumentException("CommandData too long!", "_dbs.SendWordCount");
                }

                if (_dbs.ReplyWordCount > 0xff)
                {
                    throw new ArgumentException("ReplyData too long!", "_dbs.ReplyWordCount");
                }

                // Parameters must be set before sending unless SendWordCount is zero.
                if (_commandData.Length != _dbs.SendWordCount)
                {
                    throw new ArgumentException("Command is not set properly!");
                }

                // Word 1 is target chip ID, dsp target axis bits, data block word count
                // Word 2 is op code
                // Word 3+ contains parameters
                List<ushort> fullCommand = new List<ushort>() { HeaderWord, OperationWord };
                fullCommand.AddRange(_commandData);
                return fullCommand.ToArray();
            }
        }

        /// <summary>
        /// Gets the response to this command once it has been executed, or throws
        /// a CommandProcessor Timeout Exception if it is not finished.
        /// </summary>
        public ushort[] ReplyData
        {
            get
            {
                if (_replyData == null)
                {
                    throw new CommandProcessor.TimeoutException("No reply data", TargetChipID);
                }
                return _replyData.ToArray();
            }
        }

        /// <summary>
        /// Sets the parameters that this command requires whenever it is used.
        /// </summary>
        /// <param name="parameters"></param>
        public void SetCommandParameters(IEnumerable<ushort> parameters)
        {
            if (parameters.Count() != _dbs.SendWordCount)
            {
                throw new ArgumentException(String.Format("Number of command parameters passed ({0}) is not equal to SendWordCount ({1})", parameters.Count(), _dbs.SendWordCount));
            }

            _commandData = parameters.ToArray();
        }

        /// <summary>
        /// Sets the parameters that this command requires whenever it is used.
        /// </summary>
        /// <param name="parameters"></param>
        public void SetCommandParameters(IEnumerable<int> parameters)
        {
            List<ushort> newParam = new List<ushort>();
            foreach (int param in parameters)
            {
                // Each int becomes two words, high word first, so SendWordCount must be twice the
                // number of ints.
                newParam.Add((ushort)(param >> 16));
                newParam.Add((ushort)(param & 0xffff));
            }

            SetCommandParameters(newParam);
        }

        /// <summary>
        /// Processes the reply message and stores it for when reply data is read.
        /// </summary>
        /// <param name="reply">The reply from the controller to this command.</param>
        public void RecordReply(byte[] reply)
        {
            //verify header word
            if (!HeaderWord.Equals(getWord(reply[0], reply[1])))
            {
                throw new Exception("Reply header word doesn't equal the expected header word! Will not process reply.");
            }

            _replyData = new List<ushort>();
            //Read all the words from the message, including the target chip ID
            //but not header word since it's already checked.
            //(and not any checksum or anything appended by the communication processor)
            for (var i = 2; i < ResponseLengthBytes; i += 2)
            {
                // Words are rebuilt big-endian, matching how they were sent.
                _replyData.Add(getWord(reply[i], reply[i + 1]));
            }
        }

        public static byte? GetTargetChipID(IEnumerable<byte> replyBytes)
        {
            //return null if we don't have any bytes yet
            if (replyBytes == null || replyBytes.Count() == 0)
            {
                return null;
            }

            return replyBytes.First();
        }

        private ushort getWord(byte msb, byte lsb)
        {
            return (ushort)(msb << 8 | lsb);
        }
    }
}
