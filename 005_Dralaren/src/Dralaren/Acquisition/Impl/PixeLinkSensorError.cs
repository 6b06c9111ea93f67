/*
 * Maps PixeLink result codes to names as unsigned 32-bit values. Zero and the small values 1 to 9
 * have the top bit clear. Every other member has the top bit set and falls in one of two blocks:
 * 0x80000000 plus a small index, or 0x90000000 plus a small index.
 */
using System.Xml.Serialization;

#nullable disable
namespace Dralaren.Acquisition.Impl
{
  /// <summary>
  /// The base type is uint because most codes are above int.MaxValue (2147483647). With uint each
  /// member can be written as its plain hex code, for example 0x80000004 = 2147483652, rather than
  /// as a negative number.
  /// </summary>
  public enum PixeLinkSensorError : uint
  {
    /// <summary>
    /// Member order has no effect; only the values count. These two values continue the 0x90000000
    /// block after ControllerCommunicationError (0x90000028).
    /// </summary>
    ControllerTimeout = 2415919145, // 0x90000029
    BufferTooSmallForInterleaved = 2415919146, // 0x9000002A
    /// <summary>
    /// This value is the same as FrameLoss (9). Enum.ToString or Enum.GetName for 9 may return
    /// either name, so compare values, not names.
    /// </summary>
    GainIneffectiveWarning = 9,
    FrameInUseError = 2147483674, // 0x8000001A
    Success = 0,
    ParametersChanged = 1,
    AlreadyRunning = 2,
    LowMemory = 3,
    ParameterWarning = 4,
    ReducedSpeedWarning = 5,
    ExposureAdjustmentMade = 6,
    WhiteBalanceTooDark = 7,
    WhiteBalanceTooBright = 8,
    FrameLoss = 9,
    /// <summary>
    /// Every member from here down has this bit set, and every member before it except
    /// FrameInUseError lacks it. Masking a code with this value splits the two groups: 0x80000004
    /// &amp; 0x80000000 is non-zero, while 6 &amp; 0x80000000 is zero.
    /// </summary>
    ErrorBit = 2147483648, // 0x80000000
    ErrorUnknown = 2147483649, // 0x80000001
    InvalidHandle = 2147483650, // 0x80000002
    InvalidParameter = 2147483651, // 0x80000003
    BufferTooSmall = 2147483652, // 0x80000004
    InvalidFunctionCall = 2147483653, // 0x80000005
    NotSupported = 2147483654, // 0x80000006
    CameraInUse = 2147483655, // 0x80000007
    NoCamera = 2147483656, // 0x80000008
    HardwareError = 2147483657, // 0x80000009
    CameraUnknown = 2147483658, // 0x8000000A
    OutOfBandwidth = 2147483659, // 0x8000000B
    OutOfMemory = 2147483660, // 0x8000000C
    OSVersionError = 2147483661, // 0x8000000D
    NoSerialNumber = 2147483662, // 0x8000000E
    InvalidSerialNumber = 2147483663, // 0x8000000F
    DiskFull = 2147483664, // 0x80000010
    IOError = 2147483665, // 0x80000011
    StreamStoppedError = 2147483666, // 0x80000012
    NullPointerError = 2147483667, // 0x80000013
    CreatePreviewWndError = 2147483668, // 0x80000014
    OutOfRange = 2147483670, // 0x80000016
    NoCameraAvailable = 2147483671, // 0x80000017
    InvalidCameraName = 2147483672, // 0x80000018
    GetNextFrameBusy = 2147483673, // 0x80000019
    /// <summary>
    /// This block also has ErrorBit set: 0x90000001 &amp; 0x80000000 = 0x80000000.
    /// </summary>
    StreamExistingError = 2415919105, // 0x90000001
    EnumDoneError = 2415919106, // 0x90000002
    NotEnoughResources = 2415919107, // 0x90000003
    BadFrameSize = 2415919108, // 0x90000004
    NoStream = 2415919109, // 0x90000005
    VersionError = 2415919110, // 0x90000006
    NoDevice = 2415919111, // 0x90000007
    CannotMapFrame = 2415919112, // 0x90000008
    LinkDriverError = 2415919113, // 0x90000009
    InvalidIoctl = 2415919114, // 0x9000000A
    InvalidOhciDrive = 2415919115, // 0x9000000B
    CameraTimeout = 2415919116, // 0x9000000C
    RequiresControlAccess = 2415919120, // 0x90000010
    GevInitializationError = 2415919121, // 0x90000011
    IpServicesError = 2415919122, // 0x90000012
    IpAddressingError = 2415919123, // 0x90000013
    DriverCommunicationError = 2415919124, // 0x90000014
    InvalidXml = 2415919125, // 0x90000015
    CameraRejectedValue = 2415919126, // 0x90000016
    SuspectedFirewallBlockError = 2415919127, // 0x90000017
    IncorrectLinkSpeed = 2415919128, // 0x90000018
    CameraNotReady = 2415919129, // 0x90000019
    InconsistentConfiguration = 2415919130, // 0x9000001A
    NotPermittedWhileStreaming = 2415919131, // 0x9000001B
    OSAccessDenied = 2415919132, // 0x9000001C
    InvalidAutoRoi = 2415919133, // 0x9000001D
    GpiHardwareTriggerConflict = 2415919134, // 0x9000001E
    GpioConfigurationError = 2415919135, // 0x9000001F
    UnsupportedPixelFormat = 2415919136, // 0x90000020
    UnsupportedClipEncoding = 2415919137, // 0x90000021
    H264EncodingError = 2415919138, // 0x90000022
    H264FrameTooLarge = 2415919139, // 0x90000023
    H264InsufficientData = 2415919140, // 0x90000024
    NoController = 2415919141, // 0x90000025
    ControllerAlreadyAssigned = 2415919142, // 0x90000026
    ControllerInaccessible = 2415919143, // 0x90000027
    ControllerCommunicationError = 2415919144, // 0x90000028
  }
}
