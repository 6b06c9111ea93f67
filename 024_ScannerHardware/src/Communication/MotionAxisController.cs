/*
 * Presents one motion axis of a controller as typed properties and methods, most of which turn
 * into exactly one command exchange with the device. Command members go through
 * XcommandWithGetReply, which builds a command from an opcode, the stored endpoint and any
 * arguments, hands it to the inherited CommandProcessor and returns the reply words. Getters
 * decode those words with ReplyHelper from position 0 and cast the result to the property's
 * numeric or enum type, while setters and actions discard the reply. A few members pack two small
 * fields into one 16-bit word before sending, or split a reply word into bit fields. Nothing is
 * cached, so every property read sends a fresh command to the device.
 */
using System;
using Scanner.Hardware.Communication;

namespace Scanner.Hardware.Communication
{
    /// <summary>
    /// Inherits ControllerBase, which supplies the CommandProcessor, the m_cmdBuilder used to build
    /// commands and the Pack helper used below, and fulfils both axis interfaces with the same set
    /// of members.
    /// </summary>
    public class MotionAxisController : ControllerBase,IMagellanAtlasAxis, IMagellanAxis
    {
        /// <summary>
        /// Set once in the constructor and attached to every command this axis builds, so all
        /// traffic from this instance goes to the same endpoint.
        /// </summary>
        EndPoint m_endPoint;

        /// <summary>
        /// The endpoint is passed to the base class and also kept locally for command building; the
        /// connection object is passed only to the base class.
        /// </summary>
        public MotionAxisController(EndPoint ep, CommandProcessor connection) :base(ep,connection)
        {
            m_endPoint = ep;
        }

        private PMDresult m_Status;
        /// <summary>
        /// Readable by anyone but assignable only inside this class through the private setter.
        /// </summary>
        public PMDresult Status
        {
            get { return m_Status; }
            private set { m_Status = value; }
        }

        private PMDresult m_LastError;
        /// <summary>
        /// Like Status, assignable only inside this class through the private setter.
        /// </summary>
        public PMDresult LastError
        {
            get { return m_LastError; }
            private set { m_LastError = value; }
        }

        /// <summary>
        /// Asks the command processor for its connection state directly; no opcode is sent, so
        /// reading this is cheap compared with the device-backed properties.
        /// </summary>
        public bool IsConnected
        {
            get { return CommandProcessor.IsConnected; }
        }

        #region IMCAAxis Members

        /// <summary>
        /// Each get and set is a separate round trip; reading Acceleration twice sends two
        /// GetAcceleration commands and may return different values if the device changed in
        /// between.
        /// </summary>
        public uint Acceleration
        {
            get
            {
                // The reply words are read as an unsigned 32-bit value from position 0.
                return ReplyHelper.AsUInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetAcceleration)), 0);
            }
            set
            {
                // The uint goes to the command builder unchanged; the reply of a set command is
                // ignored.
                XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetAcceleration), value);
            }
        }

        public PMDOperatingModeMask ActiveOperatingMode
        {
            // The reply word is cast straight to the flags enum, so bits with no named member
            // still come through in the value.
            get { return (PMDOperatingModeMask)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetActiveOperatingMode)), 0)); }
        }

        public short ActiveMotorCommand
        {
            // The 16-bit word is reinterpreted as signed by the cast, so a reply of 0xFFFF becomes
            // -1.
            get { return (short)ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetActiveMotorCommand)), 0); }
        }

        public PMDActivityMask ActivityStatus
        {
            get { return (PMDActivityMask)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetActivityStatus)), 0)); }
        }

        public int ActualPosition
        {
            get { return ReplyHelper.AsInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetActualPosition)), 0); }
            // Writes a new actual position value; the signed int goes to the command builder as
            // is.
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetActualPosition), value);}
        }

        public PMDActualPositionUnits ActualPositionUnits
        {
            get { return (PMDActualPositionUnits)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetActualPositionUnits)), 0));}
            // Enum setters cast to ushort so the command carries a 16-bit word rather than the
            // enum's underlying type.
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetActualPositionUnits), (ushort)value); }
        }

        public PMDCaptureSource CaptureSource
        {
            get {return (PMDCaptureSource)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetCaptureSource)),0));}
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetCaptureSource), (ushort)value); }
        }

        public int CaptureValue
        {
            get { return ReplyHelper.AsInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetCaptureValue)), 0); }
        }

        public int CommandedAcceleration
        {
            get { return ReplyHelper.AsInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetCommandedAcceleration)), 0); }
        }

        public int CommandedPosition
        {
            get { return ReplyHelper.AsInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetCommandedPosition)), 0); }
        }

        public int CommandedVelocity
        {
            get { return ReplyHelper.AsInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetCommandedVelocity)), 0); }
        }

        public PMDCommutationMode CommutationMode
        {
            get { return (PMDCommutationMode)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetCommutationMode)), 0)); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetCommutationMode), (ushort)value);}
        }

        public PMDCurrentControlMode CurrentControlMode
        {
            get { return (PMDCurrentControlMode)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetCurrentControlMode)), 0)); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetCurrentControlMode), (ushort)value); }
        }

        public uint Deceleration
        {
            get { return ReplyHelper.AsUInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetDeceleration)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetDeceleration), value);} 
        }

        public PMDDriveFaultStatusMask DriveFaultStatus
        {
            get { return (PMDDriveFaultStatusMask)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetDriveFaultStatus)), 0)); }
        }
        /// <summary>
        /// Sends the opcode with no arguments; the device's reply is dropped.
        /// </summary>
        public void ClearDriveFaultStatus()
        {
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.ClearDriveFaultStatus));
        }
        public void ClearPositionError()
        {
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.ClearPositionError));
        }

        public PMDDriveStatusMask DriveStatus
        {
            get { return (PMDDriveStatusMask)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetDriveStatus)), 0)); }
        }

        public ushort EncoderModulus
        {
            get { return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetEncoderModulus)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetEncoderModulus), value); }
        }

        public PMDEncoderSource EncoderSource
        {
            get { return (PMDEncoderSource)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetEncoderSource)), 0)); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetEncoderSource), (ushort)value); }
        }

        public PMDEventMask EventStatus
        {
            get { return (PMDEventMask)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetEventStatus)), 0)); }
        }

        public ushort FaultOutMask
        {
            get { return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetFaultOutMask)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetFaultOutMask), value); }
        }

        public void GetBreakpoint(IBreakpointWrapper breakpoint, out PMDAxisNumber sourceAxis, out PMDBreakpointAction action, out PMDBreakpointTrigger trigger)
        {
            // The breakpoint's ID, cast to ushort, is the only argument and selects which
            // breakpoint is read.
            ushort reply = ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetBreakpoint), (ushort)breakpoint.ID), 0);
            // Splits the reply word into three fields; for a reply of 0x0213 this yields
            // sourceAxis 3, action 1 and trigger 2.
            sourceAxis = (PMDAxisNumber)(reply & 0x000f);                 //Bits 0-3
            action = (PMDBreakpointAction)((reply >> 4) & 0x000f);     //Bits 4-7
            trigger = (PMDBreakpointTrigger)(reply >> 8);              //Bits 8-15
        }

        /// <summary>
        /// Builds the same layout that GetBreakpoint decodes: trigger 2, action 1 and sourceAxis 3
        /// pack to 0x0213. Only sourceAxis is masked to four bits; action and trigger are shifted
        /// without masking, so callers must keep action within 0 to 15 or it spills into the
        /// trigger byte.
        /// </summary>
        public void SetBreakpoint(IBreakpointWrapper breakpoint, int sourceAxis, PMDBreakpointAction action, PMDBreakpointTrigger trigger)
        {
            //                          Bit 8 to 15                          |     Bit 4 to 7             |       Bit 0 to 3           |          
            ushort usAction = (ushort)(    ((ushort)trigger ) << 8         |     ((ushort)action) << 4  |    ((ushort)sourceAxis)   &  0x000f   );
            // Two words follow the opcode: the breakpoint ID first, then the packed
            // trigger/action/axis word.
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetBreakpoint), (ushort)breakpoint.ID, usAction);
        }

        public void GetBreakpointUpdateMask(IBreakpointWrapper breakpoint, out PMDBreakpointUpdateMask mask)
        {
            // The reply is read as a signed short before the cast to the mask enum, which keeps
            // the raw bit pattern.
            short reply = ReplyHelper.AsShort(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetBreakpointUpdateMask), (ushort)breakpoint.ID), 0);
            mask = (PMDBreakpointUpdateMask)reply;
        }

        public void SetBreakpointUpdateMask(IBreakpointWrapper breakpoint, PMDBreakpointUpdateMask mask)
        {
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetBreakpointUpdateMask), (ushort)breakpoint.ID, (ushort)mask);
        }

        public int GetBreakpointValue(IBreakpointWrapper breakpoint)
        {
            // The value is read from the reply as a signed 32-bit integer.
            return ReplyHelper.AsInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetBreakpointValue), (ushort)breakpoint.ID), 0);
        }

        public void SetBreakpointValue(IBreakpointWrapper breakpoint, int value)
        {
            // The breakpoint ID goes first and the 32-bit value second.
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetBreakpointValue), (ushort)breakpoint.ID, value);
        }

        public PMDEventAction GetEventAction(PMDEventActionEvent actionEvent)
        {
            // The event selector is sent as a 16-bit word and the reply word is cast to the action
            // enum.
            return (PMDEventAction)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetEventAction),(ushort)actionEvent), 0 ));
        }

        public void SetEventAction(PMDEventActionEvent ActionEvent, PMDEventAction Action)
        {
            // Event first, action second; both are sent as 16-bit words.
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetEventAction), (ushort)ActionEvent, (ushort)Action);
        }

        public PMDInstructionError InstructionError
        {
            get { return (PMDInstructionError)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetInstructionError)), 0)); }
        }

        public uint Jerk
        {
            get { return (ReplyHelper.AsUInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetJerk)), 0)); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetJerk), value); }
        }

        public PMDMotionCompleteMode MotionCompleteMode
        {
            get { return (PMDMotionCompleteMode)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetMotionCompleteMode)), 0)); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetMotionCompleteMode), (ushort)value); }
        }

        public short MotorBias
        {
            // The getter reads the value as signed, so a stored bias of 0xFFFF comes back as -1.
            get { return ReplyHelper.AsShort(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetMotorBias)), 0); }
            // The cast to ushort keeps the two's complement bit pattern, so a bias of -1 is sent
            // as 65535 and reads back as -1.
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetMotorBias), (ushort)value); }
        }

        public short MotorCommand
        {
            get { return ReplyHelper.AsShort(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetMotorCommand)), 0); }
            // Unlike MotorBias, the short is handed to the command builder without a cast to
            // ushort.
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetMotorCommand), value); }
        }

        public ushort MotorLimit
        {
            get { return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetMotorLimit)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetMotorLimit), value); }
        }

        public PMDMotorType MotorType
        {
            get { return (PMDMotorType)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetMotorType)), 0)); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetMotorType), (ushort)value); }
        }

        public PMDOperatingModeMask OperatingMode
        {
            get { return (PMDOperatingModeMask)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetOperatingMode)), 0)); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetOperatingMode), value); }
        }

        public PMDMotorOutputMode OutputMode
        {
            get { return (PMDMotorOutputMode)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetOutputMode)), 0)); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetOutputMode), (ushort)value); }
        }

        public ushort PhaseAngle
        {
            get { return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetPhaseAngle)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetPhaseAngle), value);}
        }

        public PMDPhaseCorrectionMode PhaseCorrectionMode
        {
            get { return (PMDPhaseCorrectionMode)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetPhaseCorrectionMode)), 0)); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetPhaseCorrectionMode), (ushort)value); }
        }

        public ushort PhaseCounts
        {
            get { return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetPhaseCounts)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetPhaseCounts), value); }
        }

        public PMDPhaseInitializeMode PhaseInitializeMode
        {
            get { return (PMDPhaseInitializeMode)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetPhaseInitializeMode)), 0)); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetPhaseInitializeMode), (ushort)value); }
        }

        /// <summary>
        /// Sends the opcode with no arguments; the reply is not checked.
        /// </summary>
        public void InitializePhase()
        {
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.InitializePhase));
        }

        public ushort PhaseInitializeTime
        {
            get { return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetPhaseInitializeTime)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetPhaseInitializeTime), value); }
        }

        public PMDPhasePrescaleMode PhasePrescale
        {
            get { return (PMDPhasePrescaleMode)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetPhasePrescale)), 0)); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetPhasePrescale), (ushort)value); }
        }

        public int Position
        {
            get { return ReplyHelper.AsInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetPosition)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetPosition), value); }
        }

        public uint PositionErrorLimit
        {
            get { return ReplyHelper.AsUInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetPositionErrorLimit)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetPositionErrorLimit), value); }
        }

        public PMDProfileMode ProfileMode
        {
            get { return (PMDProfileMode)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetProfileMode)), 0)); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetProfileMode), (ushort)value); }
        }

        public uint SampleTime
        {
            get { return ReplyHelper.AsUInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetSampleTime)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetSampleTime), value); }
        }

        public PMDSPIMode SPIMode
        {
            get { return (PMDSPIMode)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetSPIMode)), 0)); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetSPIMode), (ushort)value); }
        }

        public ushort SettleTime
        {
            get { return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetSettleTime)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetSettleTime), value); }
        }

        public ushort SettleWindow
        {
            get { return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetSettleWindow)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetSettleWindow), value); }
        }

        public PMDSignalMask SignalSense
        {
            get { return (PMDSignalMask)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetSignalSense)), 0)); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetSignalSense), value); }
        }

        public PMDSignalMask SignalStatus
        {
            get { return (PMDSignalMask)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetSignalStatus)), 0)); }
        }

        public uint StartVelocity
        {
            get { return (ReplyHelper.AsUInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetStartVelocity)), 0)); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetStartVelocity), value); }
        }

        public ushort StepRange
        {
            get { return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetStepRange)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetStepRange), value); }
        }

        /// <summary>
        /// The register and axis are packed into one word with Pack, register first and axis
        /// second; the selection mask and sense mask then follow as two further words, so the
        /// command carries three argument words.
        /// </summary>
        public void SetAxisOutMask(PMDAxisNumber sourceAxis, PMDAxisOutRegister sourceRegister, ushort selectionMask, ushort senseMask)
        {
            ushort pack = Pack((byte)sourceRegister, (byte)sourceAxis);
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetAxisOutMask), pack, selectionMask, senseMask);
        }

        public PMDStopMode StopMode
        {
            get { return (PMDStopMode)(ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetStopMode)), 0)); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetStopMode), (ushort)value); }
        }

        public ushort SynchronizationMode
        {
            get { return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetSynchronizationMode)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetSynchronizationMode), value); }
        }

        public ushort TrackingWindow
        {
            get { return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetTrackingWindow)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetTrackingWindow), value); }
        }

        public ushort UpdateMask
        {
            get { return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetUpdateMask)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetUpdateMask), value); }
        }

        public int Velocity
        {
            get { return ReplyHelper.AsInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetVelocity)), 0); }
            set { XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetVelocity), value); }
        }

        /// <summary>
        /// Sends the reset opcode with no arguments; the reply is dropped.
        /// </summary>
        public void Reset()
        {
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.Reset));
        }
        /// <summary>
        /// Sends nothing to the device and does not touch the command processor or its connection
        /// state.
        /// </summary>
        public void Close()
        {
        }

        public int GetCurrentLoopValue(PMDCurrentLoopNumber number, PMDCurrentLoopValueNode node)
        {
            // Both enum arguments are passed to the command builder as enums, without a cast to
            // ushort.
            return ReplyHelper.AsInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetCurrentLoopValue), number, node), 0);
        }

        public ushort GetCurrent(PMDCurrent parameter)
        {
            // The selector is sent as a word and the single reply word is returned unchanged.
            return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetCurrent), (ushort)parameter), 0);
        }

        public void SetCurrent(PMDCurrent parameter, ushort value)
        {
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetCurrent), (ushort)parameter, value);
        }

        /// <summary>
        /// The short selector is cast to ushort before sending, so -1 goes out as 0xFFFF.
        /// </summary>
        public ushort GetCurrentFoldback(short parameter)
        {
            return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetCurrentFoldback), (ushort)parameter), 0);
        }

        public void SetCurrentFoldback(PMDFoldbackCurrentParameter parameter, ushort value)
        {
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetCurrentFoldback), (ushort)parameter, value);
        }

        public ushort GetCurrentLoop(PMDCurrentLoopNumber phase, PMDCurrentLoopParameter parameter)
        {
            // The phase and the parameter are combined into a single word by Pack, phase first and
            // parameter second, and that word is the only argument.
            ushort packValue = Pack((byte)phase, (byte)parameter);
            return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetCurrentLoop), packValue), 0);
        }

        public void SetCurrentLoop(PMDCurrentLoopNumber phase, PMDCurrentLoopParameter parameter, ushort value)
        {
            // Uses the same packing as GetCurrentLoop, so a value written here is read back by
            // passing the same phase and parameter there.
            ushort packValue = Pack((byte)phase, (byte)parameter);
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetCurrentLoop), packValue, value);
        }

        public ushort GetDriveFaultParameter(PMDDriveFaultParameter parameter)
        {
            return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetDriveFaultParameter), (ushort)parameter), 0);
        }

        public void SetDriveFaultParameter(PMDDriveFaultParameter parameter, ushort value)
        {
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetDriveFaultParameter), (ushort)parameter, value);
        }

        public ushort GetDrivePWM(PMDDrivePWM parameter)
        {
            return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetDrivePWM), (ushort)parameter), 0);
        }

        public void SetDrivePWM(PMDDrivePWM parameter, ushort value)
        {
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetDrivePWM), (ushort)parameter, value);
        }

        public void GetEncoderToStepRatio(out ushort counts, out ushort steps)
        {
            // Reads two words from the reply, counts at index 0 and steps at index 1; a reply with
            // fewer than two words throws IndexOutOfRangeException.
            ushort[] tmp = XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetEncoderToStepRatio));
            counts = tmp[0];
            steps = tmp[1];
        }

        public void SetEncoderToStepRatio(ushort counts, ushort steps)
        {
            // Counts are sent first and steps second, matching the order GetEncoderToStepRatio
            // reads them back.
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetEncoderToStepRatio), counts, steps);
        }

        public void ResetEventStatus(PMDEventMask statusMask)
        {
            // The mask is complemented before sending, so the bits set in statusMask are the zero
            // bits in the word on the wire; a statusMask of 0x0001 is sent as 0xFFFE.
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.ResetEventStatus), (ushort)~statusMask);
        }

        public uint GetFeedbackParameter(PMDFeedbackParameter parameter)
        {
            // The selector is sent as a word and the reply is read as an unsigned 32-bit value.
            return ReplyHelper.AsUInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetFeedbackParameter), (ushort)parameter), 0);
        }

        public void SetFeedbackParameter(PMDFeedbackParameter parameter, uint value)
        {
            // The selector word comes first, followed by the uint value.
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetFeedbackParameter), (ushort)parameter, value);
        }

        public ushort GetFOC(PMDFOCLoopNumber loop, PMDFOCLoopParameter parameter)
        {
            // The loop and parameter are packed into one word, loop first, as in GetCurrentLoop.
            ushort packValue = Pack((byte)loop, (byte)parameter);
            return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetFOC), packValue), 0);
        }

        public void SetFOC(PMDFOCLoopNumber loop, PMDFOCLoopParameter parameter, ushort value)
        {
            ushort packValue = Pack((byte)loop, (byte)parameter);
            // Uses the same packing as GetFOC, followed by the value word.
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetFOC), packValue, value);
        }

        public int GetFOCValue(PMDFOCLoopNumber loop, PMDFOCValueNode node)
        {
            // Loop and node are packed as in GetFOC, but the reply is read as a signed 32-bit
            // value rather than a single word.
            ushort packValue = Pack((byte)loop, (byte)node);
            return ReplyHelper.AsInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetFOCValue), packValue), 0);
        }

        public void GetGearMaster(out PMDAxisNumber masterAxis, out PMDGearMasterSource source)
        {
            // One reply word holds both fields: for 0x0102 the master axis is 2 from the low byte
            // and the source is 1 from the high byte.
            ushort json = ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetGearMaster)), 0);
            masterAxis = (PMDAxisNumber)(json & 0x00FF);                 //Bits 0-7
            source = (PMDGearMasterSource)(json >> 8);              //Bits 8-15
        }

        public void SetGearMaster(PMDAxisNumber MasterAxis, PMDGearMasterSource source)
        {
            // Pack receives the source first and the axis second, the reverse of the parameter
            // order, matching GetGearMaster, which reads the source from the high byte and the
            // axis from the low byte.
            ushort usAction = Pack((byte)source, (byte)MasterAxis);
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetGearMaster), usAction);
        }

        public ushort GetHoldingCurrent(PMDHoldingCurrent parameter)
        {
            // Sends the same GetCurrent opcode as GetCurrent; only the enum type of the selector
            // differs.
            return ReplyHelper.AsWord(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetCurrent), (ushort)parameter), 0);
        }

        public void SetHoldingCurrent(PMDHoldingCurrent parameter, ushort value)
        {
            // Sends the SetCurrent opcode with the holding-current selector and the value word.
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetCurrent), (ushort)parameter, value);
        }

        public void MultiUpdate(ushort axisMask)
        {
            // The axis mask word is sent as is, without any check of which bits are set.
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.MultiUpdate), axisMask);
        }

        public short GetPhaseCommand(PMDPhaseCommand phase)
        {
            // The reply word is read as a signed short.
            return ReplyHelper.AsShort(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetPhaseCommand), (ushort)phase), 0);
        }

        public int GetPositionLoop(PMDPositionLoop parameter)
        {
            // The parameter selector is sent as a word and the reply is read as a signed 32-bit
            // value.
            return ReplyHelper.AsInt(XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetPositionLoop), 
                (ushort)parameter),0);
        }

        public void SetPositionLoop(PMDPositionLoop parameter, int value)
        {
            // The selector word comes first, followed by the 32-bit value.
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.SetPositionLoop), (ushort)parameter, value);
        }

        public void Update()
        {
            // Sends the opcode with no arguments; the reply is dropped.
            XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.Update));
        }

        /// <summary>
        /// Needs at least two reply words; with fewer, reading tmp[1] throws
        /// IndexOutOfRangeException before any out value is assigned.
        /// </summary>
        public void GetVersion(out ushort family, out PMDMotorTypeVersion MotorType, out ushort NumberAxes, out ushort special_and_chip_count,out ushort custom, out ushort major, out ushort minor)
        {
            ushort first = 0;
            ushort[] tmp = XcommandWithGetReply(new PMDOpCode(PMDOpCode.PMDOpCodes.GetVersion));
            first = tmp[0];
            ushort second = tmp[1];
            // The first word splits into four 4-bit fields, high nibble first: 0x3241 gives family
            // 3, motor type 2, axes 4 and special/chip count 1. Shifts bind tighter than the
            // masks, so each field is shifted and then masked.
            family = (ushort)(first >> 12);
            MotorType = (PMDMotorTypeVersion)(first >> 8 & 0x000F);
            NumberAxes = (ushort)(first >> 4 & 0x000F);
            special_and_chip_count = (ushort)(first & 0x000F);
            // The second word holds custom in the high byte and two 4-bit fields below it: 0x0523
            // gives custom 5, major 2 and minor 3.
            custom = (ushort)(second >> 8);
            major = (ushort)(second >> 4 & 0x000F);
            minor = (ushort)(second & 0x000F);
        }

        public string GetVersionString()
        {
            // These starting values are placeholders; GetVersion assigns every out parameter
            // before the string is built.
            ushort family = 0;
            ushort nAxes = 0;
            ushort spec_and_count = 0;
            ushort custom = 0;
            ushort major = 0;
            ushort minor = 0;
            PMDMotorTypeVersion mt = PMDMotorTypeVersion.AllMotor;
            GetVersion(out family, out mt, out nAxes, out spec_and_count, out custom, out major, out minor);
            // All seven fields are joined with dots; the motor type is formatted through the enum,
            // so it shows a member name when one matches and the number otherwise.
            return String.Format("MEI Firmware Version: {0}.{1}.{2}.{3}.{4}.{5}.{6}",
                    family,
                    mt,
                    nAxes,
                    spec_and_count,
                    custom,
                    major,
                    minor);
        }


        #endregion

        #region Private Methods
        
        /// <summary>
        /// Single path for all device traffic: the command is built, processed through the command
        /// processor, and its ReplyData is returned. Callers that read results index into this
        /// array, so they depend on the device filling it.
        /// </summary>
        private ushort[] XcommandWithGetReply(IAmAPMDOpCode opcode, params object[] data)
        {
            // The params array keeps the callers' argument order, and that order is the order the
            // words appear in the command.
            Command command = m_cmdBuilder.MakeCommand(opcode, m_endPoint, data);
            CommandProcessor.ProcessCommand(command);
            // The reply is read from the same command object after ProcessCommand returns, so
            // processing must fill ReplyData before it returns.
            return command.ReplyData;
        }
        #endregion 

    }
}
