#nullable disable
namespace Dralaren.Acquisition.Impl
{
  /// <summary>
  /// Underlying type is int. The 0xE000xxxx codes are negative as int, for example 0xE0000001 is
  /// -536870911.
  /// </summary>
  public enum SentechSensorError
  {
    Undefined = -1, // 0xFFFFFFFF
    CameraNotFound = -536870911, // 0xE0000001
    AlreadyOpened = -536870910, // 0xE0000002
    InvalidHandle = -536870909, // 0xE0000003
    InvalidCallbackFunction = -536870908, // 0xE0000004
    UsbTransforError = -536870907, // 0xE0000005
    WindowAlreadyExists = -536870906, // 0xE0000006
    WindowDoesNotExist = -536870905, // 0xE0000007
    InvalidRecordingFunction = -536870904, // 0xE0000008
    AviStreamError = -536870903, // 0xE0000009
    AviCompressorMissing = -536870902, // 0xE000000A
    AviCompressorUnsupported = -536870901, // 0xE000000B
    AviDiskError = -536870900, // 0xE000000C
    AviCanceled = -536870899, // 0xE000000D
    AviWriteError = -536870898, // 0xE000000E
    /// <summary>
    /// Same value as CameraNotFound (0xE0000001). Converting that value back to a name can yield
    /// either one, so the two cannot be told apart once received.
    /// </summary>
    UnsupportedFunction = -536870911, // 0xE0000001
    InvalidFileName = -536870897, // 0xE000000F
    FileOpenError = -536870896, // 0xE0000010
    /// <summary>
    /// Same value as FileOpenError (0xE0000010). A switch over this enum cannot have a case for
    /// each, because the labels would duplicate.
    /// </summary>
    FileWriteError = -536870896, // 0xE0000010
  }
}
