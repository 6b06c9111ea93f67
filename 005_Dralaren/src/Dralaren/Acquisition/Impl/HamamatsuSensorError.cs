#nullable disable
namespace Dralaren.Acquisition.Impl
{
  /// <summary>
  /// Underlying type is int, so codes with the top bit set appear as negative decimals. For
  /// example, 0x80000106 is -2147483386. Casting a raw unsigned status needs an unchecked
  /// conversion to keep the bit pattern.
  /// </summary>
  public enum HamamatsuSensorError
  {
    /// <summary>
    /// -1 is all bits set (0xFFFFFFFF). It matches no code the driver lists.
    /// </summary>
    Undefined = -1, // 0xFFFFFFFF
    FailReadCamera = -2097147902, // 0x83001002
    FailWriteCamera = -2097147901, // 0x83001003
    ConflictCommPort = -2097147900, // 0x83001004
    OpticsUnplugged = -2097147899, // 0x83001005
    FailCalibration = -2097147898, // 0x83001006
    InvalidMember5 = -2080374523, // 0x84000105
    InvalidMember7 = -2080374521, // 0x84000107
    InvalidMember8 = -2080374520, // 0x84000108
    InvalidMember9 = -2080374519, // 0x84000109
    FailedOpenRecFile = -2080370687, // 0x84001001
    InvalidRecHandle = -2080370686, // 0x84001002
    FailedWriteData = -2080370685, // 0x84001003
    FailedReadData = -2080370684, // 0x84001004
    NowRecording = -2080370683, // 0x84001005
    WriteFull = -2080370682, // 0x84001006
    AlreadyOccupied = -2080370681, // 0x84001007
    TooLargeUserDataSize = -2080370680, // 0x84001008
    InvalidWaitHandle = -2080366591, // 0x84002001
    UnknownMessageID = -2147481599, // 0x80000801
    UnknownStringID = -2147481598, // 0x80000802
    UnknownParamID = -2147481597, // 0x80000803
    UnknownBitsType = -2147481596, // 0x80000804
    UnknownDataType = -2147481595, // 0x80000805
    /// <summary>
    /// Unlike the other two enums, zero here is None and Success is 1. A test of "== 0" therefore
    /// does not mean success for this camera.
    /// </summary>
    None = 0,
    InstallationPnProgress = -2147479808, // 0x80000F00
    Unreach = -2147479807, // 0x80000F01
    Busy = -2147483391, // 0x80000101
    NotReady = -2147483389, // 0x80000103
    NotStable = -2147483388, // 0x80000104
    Unstable = -2147483387, // 0x80000105
    NotBusy = -2147483385, // 0x80000107
    Excluded = -2147483376, // 0x80000110
    Unloaded = -2147479804, // 0x80000F04
    ThruAdapter = -2147479803, // 0x80000F05
    NoConnection = -2147479801, // 0x80000F07
    NotImplement = -2147479806, // 0x80000F02
    Timeout = -2147483386, // 0x80000106
    CoolingTrouble = -2147482878, // 0x80000302
    NoTrigger = -2147482877, // 0x80000303
    TemperatureTrouble = -2147482876, // 0x80000304
    TooFrequentTrigger = -2147482875, // 0x80000305
    Abort = -2147483390, // 0x80000102
    LostFrame = -2147482879, // 0x80000301
    MissingFrame = -2147479802, // 0x80000F06
    NoResource = -2147483135, // 0x80000201
    NoMemory = -2147483133, // 0x80000203
    NoModule = -2147483132, // 0x80000204
    NoDriver = -2147483131, // 0x80000205
    NoCamera = -2147483130, // 0x80000206
    NoGrabber = -2147483129, // 0x80000207
    NoCombination = -2147483128, // 0x80000208
    FailOpen = -2147479551, // 0x80001001
    InvalidModule = -2147483119, // 0x80000211
    InvalideCommPort = -2147483118, // 0x80000212
    FailOpenBus = -2130702335, // 0x81001001
    FailOpenCamera = -2113925119, // 0x82001001
    InvalidCamera = -2147481594, // 0x80000806
    InvalidHandle = -2147481593, // 0x80000807
    InvalidParam = -2147481592, // 0x80000808
    InvalidValue = -2147481567, // 0x80000821
    OutOfRange = -2147481566, // 0x80000822
    NotWritable = -2147481565, // 0x80000823
    NotReadable = -2147481564, // 0x80000824
    InvalidPropertyID = -2147481563, // 0x80000825
    NewApiRequired = -2147481562, // 0x80000826
    WnongHandshake = -2147481561, // 0x80000827
    NoProperty = -2147481560, // 0x80000828
    InvalidChannel = -2147481559, // 0x80000829
    InvalidView = -2147481558, // 0x8000082A
    InvalidSubarray = -2147481557, // 0x8000082B
    AccessDeny = -2147481556, // 0x8000082C
    NoValueText = -2147481555, // 0x8000082D
    WrongPropertyValue = -2147481554, // 0x8000082E
    Disharmony = -2147481552, // 0x80000830
    FrameBundleShouldBeOff = -2147481550, // 0x80000832
    InvalidFrameIndex = -2147481549, // 0x80000833
    InvalidSessionIndex = -2147481548, // 0x80000834
    NoCorrectionData = -2147481544, // 0x80000838
    ChannelDependentValue = -2147481543, // 0x80000839
    ViewDependentValue = -2147481542, // 0x8000083A
    InvalidOption = -2147481539, // 0x8000083D
    NotSupport = -2147479805, // 0x80000F03
    InitOptionBytes = -1543438333, // 0xA4010003
    InitOption = -1543438332, // 0xA4010004
    /// <summary>
    /// InitOptionCollisionBase and InitOptionCollisionMax bound a range of 0x4000 values
    /// (0xA401C000 to 0xA401FFFF). Only the two ends have names. A status strictly between them is
    /// not a defined member, so Enum.IsDefined returns false and ToString gives the number.
    /// </summary>
    InitOptionCollisionBase = -1543389184, // 0xA401C000
    InitOptionCollisionMax = -1543372801, // 0xA401FFFF
    /// <summary>
    /// Success is the only positive value in this enum. Every other named code is negative (top bit
    /// set), apart from None.
    /// </summary>
    Success = 1,
  }
}
