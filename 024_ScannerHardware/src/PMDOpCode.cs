/*
 * Maps motion-processor command names to their numeric codes and pairs each usable code with a
 * DataBlockSize taken from a fixed switch table. The constructor is the only place that fills both
 * fields. It casts the enum to ushort and asks FindDataBlockSize for the size, so the public
 * surface of an instance stays fixed after construction. Codes the switch does not list, such as
 * NoOperation, SetKp, GetTime or ReadIO, make the constructor throw, so only listed codes can
 * become PMDOpCode objects. Code in the same assembly can also call FindDataBlockSize directly to
 * look up a size without building an instance.
 */
using Scanner.Hardware.Communication;
using FenteRia;

namespace Scanner.Hardware
{
	/// <summary>
	/// Pairs a numeric command code with its block size, and exposes both through read-only
	/// properties whose values are fixed in the constructor.
	/// </summary>
	public class PMDOpCode : IAmAPMDOpCode
	{
		#region Fields

		/// <summary>
		/// Holds the enum value cast to ushort. Every member of PMDOpCodes lies between 0 and 252,
		/// so the cast never drops bits.
		/// </summary>
		protected ushort						m_opCode;
		/// <summary>
		/// Holds the result of FindDataBlockSize for the same code as m_opCode. It is protected, so
		/// derived types could reassign it, but nothing here changes it after the constructor.
		/// </summary>
		protected DataBlockSize					m_blockSize;

		#endregion Fields
		#region Values

		/// <summary>
		/// The explicit values are the codes themselves, and the numbering has gaps (1, 22 to 25,
		/// 31 and 32, and others). Members must therefore keep their stated values and must not be
		/// treated as contiguous. A member added here cannot be used to build a PMDOpCode until
		/// FindDataBlockSize has a case for it.
		/// </summary>
		public enum PMDOpCodes
		{
			/// <summary>
			/// This code has no case in FindDataBlockSize, so passing it to the constructor throws.
			/// </summary>
			NoOperation						=  0,
			SetMotorType					=  2,
			GetMotorType					=  3,
			SetBiQuadCoefficient			=  4,
			GetBiQuadCoefficient			=  5,
			SetMotorLimit					=  6,
			GetMotorLimit					=  7,
			SetAuxiliaryEncoderSource		=  8,
			GetAuxiliaryEncoderSource		=  9,
			SetSPIMode						= 10,
			GetSPIMode						= 11,
			SetPWMFrequency					= 12,
			GetPWMFrequency					= 13,
			GetDriveStatus					= 14,
			SetMotorBias					= 15,
			SetPosition						= 16,
			SetVelocity						= 17,
			SetCANMode						= 18,
			SetJerk							= 19,
			SetGearRatio					= 20,
			GetCANMode						= 21,
			Update							= 26,
			SetOvertemperatureLimit			= 27,
			GetOvertemperatureLimit			= 28,
			GetCommandedPosition			= 29,
			GetCommandedVelocity			= 30,
			SetFeedbackParameter			= 33,
			GetFeedbackParameter			= 34,
			SetDrivePWM						= 35,
			GetDrivePWM						= 36,
			SetKp							= 37,
			SetKi							= 38,
			SetKd							= 39,
			GetTraceValue					= 40,
			SetKvff							= 43,
			GetPhaseAngle					= 44,
			GetMotorBias					= 45,
			RestoreOperatingMode			= 46,
			SetInterruptMask				= 47,
			DriveNVRAM						= 48,
			GetEventStatus					= 49,
			SetBreakpointUpdateMask			= 50,
			GetBreakpointUpdateMask			= 51,
			ResetEventStatus				= 52,
			InitializationDelay				= 53,
			GetCaptureValue					= 54,
			GetActualPosition				= 55,
			Reset							= 57,
			GetActiveMotorCommand			= 58,
			SetSampleTime					= 59,
			GetSampleTime					= 60,
			GetTime							= 62,
			GetBusVoltage					= 64,
			SetCurrentFoldback				= 65,
			GetCurrentFoldback				= 66,
			SetCurrentControlMode			= 67,
			GetCurrentControlMode			= 68,
			SetAxisOutMask					= 69,
			GetAxisOutMask					= 70,
			ClearPositionError				= 71,
			SetEventAction					= 72,
			GetEventAction					= 73,
			GetPosition						= 74,
			GetVelocity						= 75,
			GetAcceleration					= 76,
			SetActualPosition				= 77,
			GetKp							= 80,
			GetKi							= 81,
			GetKd							= 82,
			GetTemperature					= 83,
			GetKvff							= 84,
			GetPositionLoopValue			= 85,
			GetInterruptMask				= 86,
			GetActiveOperatingMode			= 87,
			GetJerk							= 88,
			GetGearRatio					= 89,
			GetFOCValue						= 90,
			MultiUpdate						= 91,
			SetCurrent						= 94,
			GetCurrent						= 95,
			GetDriveFaultParameter			= 96,
			SetDriveFaultParameter			= 98,
			SetOperatingMode				= 101,
			GetOperatingMode				= 102,
			SetPositionLoop					= 103,
			GetPositionLoop					= 104,
			GetMotorCommand					= 105,
			SetStartVelocity				= 106,
			GetStartVelocity				= 107,
			ClearDriveFaultStatus			= 108,
			GetDriveFaultStatus				= 109,
			GetOutputMode					= 110,
			GetCurrentLoopValue				= 113,
			SetPhaseInitializeTime			= 114,
			SetCurrentLoop					= 115,
			GetCurrentLoop					= 116,
			SetPhaseCounts					= 117,
			SetPhaseOffset					= 118,
			SetMotorCommand					= 119,
			InitializePhase					= 122,
			GetPhaseOffset					= 123,
			GetPhaseInitializeTime			= 124,
			GetPhaseCounts					= 125,
			SetDriveCommandMode				= 126,
			GetDriveCommandMode				= 127,
			SetLimitSwitchMode				= 128,
			GetLimitSwitchMode				= 129,
			WriteIO							= 130,
			ReadIO							= 131,
			SetPhaseAngle					= 132,
			SetAxisMode						= 135,
			GetAxisMode						= 136,
			SetDefault						= 137,
			GetDefault						= 138,
			SetSerialPortMode				= 139,
			GetSerialPortMode				= 140,
			SetEncoderModulus				= 141,
			GetEncoderModulus				= 142,
			GetVersion						= 143,
			SetAcceleration					= 144,
			SetDeceleration					= 145,
			GetDeceleration					= 146,
			SetKaff							= 147,
			GetKaff							= 148,
			SetIntegrationLimit				= 149,
			GetIntegrationLimit				= 150,
			SetPositionErrorLimit			= 151,
			GetPositionErrorLimit			= 152,
			GetPositionError				= 153,
			GetIntegral						= 154,
			GetDerivative					= 155,
			SetDerivativeTime				= 156,
			GetDerivativeTime				= 157,
			SetKout							= 158,
			GetKout							= 159,
			SetProfileMode					= 160,
			GetProfileMode					= 161,
			SetSignalSense					= 162,
			GetSignalSense					= 163,
			GetSignalStatus					= 164,
			GetInstructionError				= 165,
			GetActivityStatus				= 166,
			GetCommandedAcceleration		= 167,
			SetTrackingWindow				= 168,
			GetTrackingWindow				= 169,
			SetSettleTime					= 170,
			GetSettleTime					= 171,
			ClearInterrupt					= 172,
			GetActualVelocity				= 173,
			SetGearMaster					= 174,
			GetGearMaster					= 175,
			SetTraceMode					= 176,
			GetTraceMode					= 177,
			SetTraceStart					= 178,
			GetTraceStart					= 179,
			SetTraceStop					= 180,
			GetTraceStop					= 181,
			SetTraceVariable				= 182,
			GetTraceVariable				= 183,
			SetTracePeriod					= 184,
			GetTracePeriod					= 185,
			GetTraceStatus					= 186,
			GetTraceCount					= 187,
			SetSettleWindow					= 188,
			GetSettleWindow					= 189,
			SetActualPositionUnits			= 190,
			GetActualPositionUnits			= 191,
			SetBufferStart					= 192,
			GetBufferStart					= 193,
			SetBufferLength					= 194,
			GetBufferLength					= 195,
			SetBufferWriteIndex				= 196,
			GetBufferWriteIndex				= 197,
			SetBufferReadIndex				= 198,
			GetBufferReadIndex				= 199,
			WriteBuffer						= 200,
			ReadBuffer						= 201,
			SetBufferFunction				= 202,
			GetBufferFunction				= 203,
			ReadBuffer16					= 205,
			GetStepRange					= 206,
			SetStepRange					= 207,
			SetStopMode						= 208,
			GetStopMode						= 209,
			SetAutoStopMode					= 210,
			GetAutoStopMode					= 211,
			SetBreakpoint					= 212,
			GetBreakpoint					= 213,
			SetBreakpointValue				= 214,
			GetBreakpointValue				= 215,
			SetCaptureSource				= 216,
			GetCaptureSource				= 217,
			SetEncoderSource				= 218,
			GetEncoderSource				= 219,
			SetMotorMode					= 220,
			GetMotorMode					= 221,
			SetEncoderToStepRatio			= 222,
			GetEncoderToStepRatio			= 223,
			SetOutputMode					= 224,
			GetInterruptAxis				= 225,
			SetCommutationMode				= 226,
			GetCommutationMode				= 227,
			SetPhaseInitializeMode			= 228,
			GetPhaseInitializeMode			= 229,
			SetPhasePrescale				= 230,
			GetPhasePrescale				= 231,
			SetPhaseCorrectionMode			= 232,
			GetPhaseCorrectionMode			= 233,
			GetPhaseCommand					= 234,
			SetMotionCompleteMode			= 235,
			GetMotionCompleteMode			= 236,
			SetAxisOutSource				= 237,
			GetAxisOutSource				= 238,
			ReadAnalog						= 239,
			SetSynchronizationMode			= 242,
			GetSynchronizationMode			= 243,
			AdjustActualPosition			= 245,
			SetFOC							= 246,
			GetFOC							= 247,
			GetChecksum						= 248,
			SetUpdateMask					= 249,
			GetUpdateMask					= 250,
			SetFaultOutMask					= 251,
			GetFaultOutMask					= 252,
		};

		#endregion Values

		#region Properties

		/// <summary>
		/// Returns the size chosen by FindDataBlockSize when this instance was built.
		/// </summary>
		public DataBlockSize BlockSize
		{
			get
			{
				return m_blockSize;
			}
		}

		/// <summary>
		/// Returns the raw numeric code, for example 55 for GetActualPosition.
		/// </summary>
		public ushort OpCodeValue
		{
			get
			{
				return m_opCode;
			}
		}

		#endregion Properties

		#region Construction

		/// <summary>
		/// Passing a code that has no case in the switch makes the constructor throw, so no
		/// half-built instance can exist. For example, new PMDOpCode(PMDOpCodes.GetActualPosition)
		/// stores 55 and a DataBlockSize(0, 2).
		/// </summary>
		public PMDOpCode(PMDOpCodes opCode)
		{
			m_opCode = (ushort)opCode;
			m_blockSize = FindDataBlockSize(opCode);
		}

		#endregion Construction

		#region Methods

		/// <summary>
		/// Looks up the code in a fixed table of case groups and returns a new DataBlockSize each
		/// call. The first argument is nonzero for most Set codes and the second for most Get
		/// codes, and a few Get codes carry both. Any code not named in a case reaches default and
		/// throws, rather than returning a guessed size.
		/// </summary>
		internal static DataBlockSize FindDataBlockSize(PMDOpCodes opCode)
		{
			switch (opCode)
			{
				// Both counts are zero for these five codes, whose names begin with neither Set
				// nor Get.
				case PMDOpCodes.Reset : 
				case PMDOpCodes.Update : 
				case PMDOpCodes.ClearPositionError :
				case PMDOpCodes.InitializePhase : 
				case PMDOpCodes.ClearDriveFaultStatus :
					return new DataBlockSize( 0, 0 );

				// A first count of 1 and a second of 0. Besides Set codes, this group also holds
				// ResetEventStatus and MultiUpdate.
				case PMDOpCodes.SetMotorType :
				case PMDOpCodes.SetSPIMode :
				case PMDOpCodes.SetMotorLimit :
				case PMDOpCodes.SetMotorBias :
				case PMDOpCodes.SetCurrentControlMode :
				case PMDOpCodes.ResetEventStatus :
				case PMDOpCodes.SetOperatingMode :
				case PMDOpCodes.SetMotionCompleteMode :
				case PMDOpCodes.SetGearMaster :
				case PMDOpCodes.SetSignalSense :
				case PMDOpCodes.SetUpdateMask :
				case PMDOpCodes.SetMotorCommand :
				case PMDOpCodes.SetPhaseInitializeTime :
				case PMDOpCodes.SetPhaseCounts :
				case PMDOpCodes.SetEncoderModulus :
				case PMDOpCodes.SetCommutationMode :
				case PMDOpCodes.SetOutputMode :
				case PMDOpCodes.SetPhaseAngle :
				case PMDOpCodes.SetPhaseCorrectionMode :
				case PMDOpCodes.SetPhasePrescale :
				case PMDOpCodes.SetPhaseInitializeMode :
				case PMDOpCodes.SetEncoderSource :
				case PMDOpCodes.SetCaptureSource :
				case PMDOpCodes.SetStopMode :
				case PMDOpCodes.SetStepRange :
				case PMDOpCodes.SetActualPositionUnits :
				case PMDOpCodes.SetProfileMode :
				case PMDOpCodes.SetSettleTime :
				case PMDOpCodes.SetTrackingWindow :
				case PMDOpCodes.SetSettleWindow :
				case PMDOpCodes.SetSynchronizationMode :
				case PMDOpCodes.MultiUpdate :
				case PMDOpCodes.SetFaultOutMask :
					return new DataBlockSize( 1, 0 );

				// The mirror of the group above: 0 and 1. Most codes here are the Get partners of
				// Set codes listed there.
				case PMDOpCodes.GetSPIMode :
				case PMDOpCodes.GetMotorType :
				case PMDOpCodes.GetMotorLimit :
				case PMDOpCodes.GetEventStatus :
				case PMDOpCodes.GetPhaseAngle :
				case PMDOpCodes.GetMotorBias :
				case PMDOpCodes.GetOperatingMode :
				case PMDOpCodes.GetActiveOperatingMode :
				case PMDOpCodes.GetCurrentControlMode :
				case PMDOpCodes.GetDriveStatus :
				case PMDOpCodes.GetMotorCommand :
				case PMDOpCodes.GetActiveMotorCommand :
				case PMDOpCodes.GetDriveFaultStatus :
				case PMDOpCodes.GetOutputMode :
				case PMDOpCodes.GetPhaseInitializeTime :
				case PMDOpCodes.GetPhaseCounts :
				case PMDOpCodes.GetEncoderModulus :
				case PMDOpCodes.GetInstructionError :
				case PMDOpCodes.GetActivityStatus :
				case PMDOpCodes.GetProfileMode :
				case PMDOpCodes.GetSettleTime :
				case PMDOpCodes.GetTrackingWindow :
				case PMDOpCodes.GetSettleWindow :
				case PMDOpCodes.GetGearMaster :
				case PMDOpCodes.GetSignalSense :
				case PMDOpCodes.GetSignalStatus :
				case PMDOpCodes.GetCommutationMode :
				case PMDOpCodes.GetEncoderSource :
				case PMDOpCodes.GetCaptureSource :
				case PMDOpCodes.GetStopMode :
				case PMDOpCodes.GetStepRange :
				case PMDOpCodes.GetActualPositionUnits :
				case PMDOpCodes.GetPhaseInitializeMode :
				case PMDOpCodes.GetPhasePrescale :
				case PMDOpCodes.GetPhaseCorrectionMode :
				case PMDOpCodes.GetMotionCompleteMode :
				case PMDOpCodes.GetSynchronizationMode :
				case PMDOpCodes.GetUpdateMask :
				case PMDOpCodes.GetFaultOutMask :
					return new DataBlockSize( 0, 1 );

				// A first count of 2 and a second of 0.
				case PMDOpCodes.SetPosition :
				case PMDOpCodes.SetVelocity :
				case PMDOpCodes.SetCurrent :
				case PMDOpCodes.SetJerk :
				case PMDOpCodes.SetAcceleration :
				case PMDOpCodes.SetDeceleration :
				case PMDOpCodes.SetDriveFaultParameter :
				case PMDOpCodes.SetDrivePWM :
				case PMDOpCodes.SetCurrentLoop :
				case PMDOpCodes.SetEventAction :
				case PMDOpCodes.SetPositionErrorLimit :
				case PMDOpCodes.SetBreakpoint :
				case PMDOpCodes.SetStartVelocity :
				case PMDOpCodes.SetEncoderToStepRatio :
				case PMDOpCodes.SetCurrentFoldback :
				case PMDOpCodes.SetBreakpointUpdateMask :
				case PMDOpCodes.SetActualPosition :
				case PMDOpCodes.SetFOC :
					return new DataBlockSize( 2, 0 );

				// Only these four Set codes take a first count of 3.
				case PMDOpCodes.SetPositionLoop :
				case PMDOpCodes.SetAxisOutMask :
				case PMDOpCodes.SetFeedbackParameter :
				case PMDOpCodes.SetBreakpointValue :
					return new DataBlockSize( 3, 0 );

				// A second count of 2 and a first of 0. GetVersion falls here even though it has
				// no Set partner.
				case PMDOpCodes.GetCaptureValue :
				case PMDOpCodes.GetCommandedPosition :
				case PMDOpCodes.GetCommandedVelocity :
				case PMDOpCodes.GetActualPosition :
				case PMDOpCodes.GetPosition :
				case PMDOpCodes.GetVelocity :
				case PMDOpCodes.GetAcceleration :
				case PMDOpCodes.GetJerk :
				case PMDOpCodes.GetSampleTime :
				case PMDOpCodes.GetDeceleration :
				case PMDOpCodes.GetStartVelocity :
				case PMDOpCodes.GetEncoderToStepRatio :
				case PMDOpCodes.GetPositionErrorLimit :
				case PMDOpCodes.GetVersion :
				case PMDOpCodes.GetActualVelocity :
				case PMDOpCodes.GetCommandedAcceleration :
					return new DataBlockSize( 0, 2 );

				// These Get codes carry 1 in both counts, unlike the plain Get group, which has 0
				// as the first count.
				case PMDOpCodes.GetCurrent :
				case PMDOpCodes.GetDriveFaultParameter :
				case PMDOpCodes.GetDrivePWM :
				case PMDOpCodes.GetCurrentLoop :
				case PMDOpCodes.GetEventAction :
				case PMDOpCodes.GetCurrentFoldback :
				case PMDOpCodes.GetBreakpointUpdateMask :
				case PMDOpCodes.GetBreakpoint :
				case PMDOpCodes.GetPhaseCommand :
				case PMDOpCodes.GetFOC :
					return new DataBlockSize( 1, 1 );

				// A first count of 1 and a second of 2, for four Get codes whose Set partners
				// mostly sit in the count-3 group.
				case PMDOpCodes.GetPositionLoop :
				case PMDOpCodes.GetFeedbackParameter :
				case PMDOpCodes.GetBreakpointValue :
				case PMDOpCodes.GetFOCValue :
					return new DataBlockSize( 1, 2 );

				// The only code with 2 in both counts.
				case PMDOpCodes.GetCurrentLoopValue :
					return new DataBlockSize( 2, 2 );

				// Catches every enum member with no case above, and any integer cast to PMDOpCodes
				// that is not a member. The thrown object comes from
				// EnumUtils.UnrecognizedException, which is given the value and the parameter
				// name.
				default :
					throw EnumUtils.UnrecognizedException( opCode, "opCode" );
			}
		}

		#endregion Methods

	//End PMDOpCode Class.
	}
}
