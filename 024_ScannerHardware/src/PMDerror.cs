/*
 * Names integer result codes and two small selector enums; none of these types has behavior, they
 * only give names to numbers that callers compare or cast.
 */
namespace Scanner.Hardware
{
    /// <summary>
    /// the tiny part of PMD that's still in this system
    /// </summary>
    public enum PMDresult
    {
        /// <summary>
        /// Zero means success; ERR_OK below shares this value, so both names compare equal and
        /// formatting 0 may print either name.
        /// </summary>
        NOERROR = 0x0,
        ERR_OK = NOERROR,
        /// <summary>
        /// Codes below 0x100 form one family; later families start at 0x1000, 0x1100, 0x1200,
        /// 0x2000 and 0x2100, so the upper bits tell them apart.
        /// </summary>
        ERR_Reset = 0x1,
        ERR_InvalidInstruction = 0x2,
        ERR_InvalidAxis = 0x3,
        ERR_InvalidParameter = 0x4,
        ERR_TraceRunning = 0x5,
        /// <summary>
        /// The list skips some numbers such as 0x6; casting such an integer to PMDresult still
        /// succeeds but gives a value with no name.
        /// </summary>
        ERR_BlockOutOfBounds = 0x7,
        ERR_TraceBufferZero = 0x8,
        ERR_BadSerialChecksum = 0x9,
        ERR_InvalidNegativeValue = 0xB,
        ERR_InvalidParameterChange = 0xC,
        ERR_LimitEventPending = 0xD,
        ERR_InvalidMoveIntoLimit = 0xE,
        ERR_InvalidOperatingModeRestore = 0x10,
        ERR_InvalidOperatingModeForCommand = 0x11,
        ERR_Version = 0x1002,
        ERR_Cancelled = 0x1007,
        ERR_CommunicationsError = 0x1008,
        ERR_InsufficientDataReceived = 0x100A,
        ERR_UnexpectedDataReceived = 0x100B,
        ERR_Memory = 0x100C,
        ERR_Timeout = 0x100D,
        ERR_Checksum = 0x100E,
        ERR_CommandError = 0x100F,
        ERR_NotSupported = 0x1101,
        ERR_InvalidOperation = 0x1102,
        ERR_InvalidInterface = 0x1103,
        ERR_InvalidPort = 0x1104,
        ERR_InvalidBaud = 0x1105,
        ERR_InvalidHandle = 0x1106,
        ERR_ParameterOutOfRange = 0x110A,
        ERR_ParameterAlignment = 0x110B,
        ERR_NotConnected = 0x1201,
        ERR_NotResponding = 0x1202,
        ERR_PortRead = 0x1203,
        ERR_PortWrite = 0x1204,
        ERR_OpeningPort = 0x1205,
        ERR_ConfiguringPort = 0x1206,
        ERR_InterfaceNotInitialized = 0x1207,
        ERR_Driver = 0x1208,
        ERR_AddressInUse = 0x1209,
        ERR_IPRouting = 0x120A,
        ERR_RP_Reset = 0x2001,
        ERR_RP_InvalidVersion = 0x2002,
        ERR_RP_InvalidResource = 0x2003,
        ERR_RP_InvalidAddress = 0x2004,
        ERR_RP_InvalidAction = 0x2005,
        ERR_RP_InvalidSubAction = 0x2006,
        ERR_RP_InvalidCommand = 0x2007,
        ERR_RP_InvalidParameter = 0x2008,
        ERR_RP_InvalidPacket = 0x2009,
        ERR_RP_OutOfHandles = 0x200A,
        ERR_RP_Checksum = 0x200E,
        ERR_UC_Signature = 0x2101,
        ERR_UC_Version = 0x2102,
        ERR_UC_FileSize = 0x2103,
        ERR_UC_Checksum = 0x2104,
        ERR_UC_WriteError = 0x2105,
        ERR_UC_NotProgrammed = 0x2106,
        ERR_UC_TaskNotCreated = 0x2107,
        ERR_UC_TaskAlreadyRunning = 0x2108,
        ERR_UC_TaskNotFound = 0x2109,
        ERR_UC_StartupCode = 0x210A
    }

    /// <summary>
    /// Members take implicit values 0 through 3 in declaration order, so Variable1 is 0, not 1.
    /// </summary>
    public enum PMDTraceVariableNumber : int
    {
        Variable1,
        Variable2,
        Variable3,
        Variable4
    }

    /// <summary>
    /// OvervoltageLimit is 0 and UndervoltageLimit is 1; inserting a member above either would
    /// shift these values.
    /// </summary>
    public enum PMDVoltageLimit : int
    {
        OvervoltageLimit,
        UndervoltageLimit,
    }

}
