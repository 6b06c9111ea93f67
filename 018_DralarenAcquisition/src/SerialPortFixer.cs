/*
 * Opens a serial port through Win32 `CreateFile`, clears the abort-on-error bit in its device
 * control block flags, and closes it again. The constructor opens the port and checks that the
 * handle is a character or unknown-type device. It then stores the handle, which the state helpers
 * read, and does a read-modify-write of the control block. Each state read or write first clears
 * pending comm errors and is tried up to ten times. Win32 failures become `IOException`s carrying
 * the system message and an HRESULT. `OpenSafely` runs this fix and disposes it before
 * `SerialPort.Open`, and `CloseSafely` waits after closing.
 */
namespace Dralaren.Acquisition {
  using System;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Text;
  using Microsoft.Win32.SafeHandles;


   
  public class SerialPortFixer : IDisposable {
    /// <summary>
    /// Holds the open port handle. It is null after `Dispose` or a failed constructor, and it must
    /// be set before `InitializeHandleState`, because both state helpers read it.
    /// </summary>
    private SafeFileHandle portHandle;

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern int FormatMessage(
      int dwFlags,
      HandleRef lpSource,
      int dwMessageId,
      int dwLanguageId,
      StringBuilder lpBuffer,
      int nSize,
      IntPtr arguments);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern bool GetCommState(SafeFileHandle hFile, ref DeviceControlBlock lpDCB);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern bool SetCommState(SafeFileHandle hFile, ref DeviceControlBlock lpDCB);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern bool ClearCommError(SafeFileHandle hFile, ref int Errors, ref CommStatus Stat);

    /// <summary>construct and open the COM port by name (for example "COM7:")</summary>
    public SerialPortFixer(string portName) {
      const UInt32 GENERIC_READ = 0x80000000;
      const UInt32 GENERIC_WRITE = 0x40000000;
      const UInt32 FILE_FLAG_OVERLAPPED = 0x40000000;
      const int FILE_TYPE_UNKNOWN = 0;
      const int FILE_TYPE_CHAR = 2;

      // Validate the port name.
      if(portName == null || !portName.StartsWith("COM", StringComparison.OrdinalIgnoreCase)) {
        throw new ArgumentException("Must be in the form COM#.", nameof(portName));
      }

      // Attempt to open the serial port.
      SafeFileHandle newHandle = CreateFile(@"\\.\" + portName, unchecked((int)(GENERIC_READ | GENERIC_WRITE)), 0, 
        IntPtr.Zero, 3, unchecked((int)FILE_FLAG_OVERLAPPED), IntPtr.Zero);
      // The handle is checked before the try block, so an invalid handle throws with nothing
      // stored to close.
      if(newHandle.IsInvalid) {
        ThrowCurrentWin32Error();
      }

      // On any failure below, the new handle is closed and `portHandle` reset before the original
      // exception is rethrown unchanged.
      try {
        // Ensure the handle links to a serial port.
        int type = GetFileType(newHandle);
        // Disk files and pipes report other types and are rejected, while character and unknown
        // types are accepted.
        switch(type) {
          case FILE_TYPE_CHAR:
          case FILE_TYPE_UNKNOWN:
            break;
          default:
            throw new ArgumentException("File is not a serial port", nameof(portName));
        }

        // Store the handle.
        portHandle = newHandle;

        // Fix the poorly configured handle state bits.
        InitializeHandleState();
      }
      catch {
        newHandle.Close();
        portHandle = null;
        throw;
      }
    }

    /// <summary>release all resources</summary>
    public void Dispose() {
      // A second call finds null and does nothing.
      if(portHandle != null) {
        portHandle.Close();
        portHandle = null;
      }
    }

    /// <summary>
    /// The whole block is read and written back, so every field except the cleared bit goes back as
    /// read.
    /// </summary>
    private void InitializeHandleState() {
      const int fAbortOnErrorBit = 14;

      DeviceControlBlock state = default(DeviceControlBlock);
      GetSerialState(ref state);

      // `1u << 14` is 0x4000, and the AND with its complement clears only that bit in `Flags`.
      state.Flags &= ~(1u << fAbortOnErrorBit);

      SetSerialState(ref state);
    }

    /// <summary>
    /// Asks the system for the message text of the code, and returns "Unknown error" when
    /// `FormatMessage` reports zero characters written.
    /// </summary>
    private static string GetWin32ErrorMessage(int errorCode) {
      const int FORMAT_MESSAGE_ARGUMENT_ARRAY = 0x2000;
      const int FORMAT_MESSAGE_FROM_SYSTEM = 0x1000;
      const int FORMAT_MESSAGE_IGNORE_INSERTS = 0x200;

      StringBuilder outputStringBuilder = new StringBuilder(512);
      int length = FormatMessage(
        FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_ARGUMENT_ARRAY | FORMAT_MESSAGE_IGNORE_INSERTS,
        new HandleRef(null, IntPtr.Zero), errorCode, 0, outputStringBuilder, outputStringBuilder.Capacity,
        IntPtr.Zero);

      if(length != 0) {
        return outputStringBuilder.ToString();
      }
      else {
        return "Unknown error";
      }
    }

    private static Exception FromErrorCodeToException(int errorCode) {
      // The code is ORed into the low bits, so error 5 becomes 0x80070005.
      const int HRESULT_FROM_WIN32 = unchecked((int)0x80070000);
      return new IOException(GetWin32ErrorMessage(errorCode), (HRESULT_FROM_WIN32 | errorCode));
    }

    private static void ThrowCurrentWin32Error() {
      // This must run right after the failed call, before another P/Invoke can overwrite the last
      // error.
      int errorCode = Marshal.GetLastWin32Error();
      throw FromErrorCodeToException(errorCode);
    }

    /// <summary>
    /// Every attempt clears comm errors first, and a `ClearCommError` failure throws at once. A
    /// failed `GetCommState` is retried, the tenth failure (`retries == 9`) throws, and success
    /// exits the loop.
    /// </summary>
    private void GetSerialState(ref DeviceControlBlock state) {
      for(int retries = 0; retries < 10; retries++) {
        int errorCode = 0;
        CommStatus stat = default(CommStatus);
        if(!ClearCommError(portHandle, ref errorCode, ref stat)) {
          ThrowCurrentWin32Error();
        }

        if(GetCommState(portHandle, ref state)) {
          break;
        }
        else if(retries == 9) {
          ThrowCurrentWin32Error();
        }
      }
    }
    /// <summary>
    /// Same retry scheme as `GetSerialState`, but it writes the block with `SetCommState`.
    /// </summary>
    private void SetSerialState(ref DeviceControlBlock state) {
      for(int retries = 0; retries < 10; retries++) {
        int errorCode = 0;
        CommStatus stat = default(CommStatus);
        if(!ClearCommError(portHandle, ref errorCode, ref stat)) {
          ThrowCurrentWin32Error();
        }

        if(SetCommState(portHandle, ref state)) {
          break;
        }
        else if(retries == 9) {
          ThrowCurrentWin32Error();
        }
      }
    }

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern SafeFileHandle CreateFile(
      string fileName,
      int desiredAccess,
      int sharedMode,
      IntPtr securityAttributes,
      int creationDisposition,
      int flagsAndAttributes,
      IntPtr templateFile);
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern int GetFileType(SafeFileHandle fileHandle);

    /// <summary>
    /// The fields are laid out in order to match the Win32 DCB. Only `Flags` is writable, and the
    /// rest is carried from `GetCommState` back to `SetCommState`.
    /// </summary>
    private struct DeviceControlBlock {
      public readonly UInt32 Length;

      public readonly UInt32 BaudRate;

      public UInt32 Flags;

      public readonly UInt16 Reserved1;
      public readonly UInt16 XonLimit;
      public readonly UInt16 XoffLimit;
      public readonly Byte ByteSize;
      public readonly Byte Parity;
      public readonly Byte StopBits;
      public readonly Byte XonChar;
      public readonly Byte XoffChar;
      public readonly Byte ErrorChar;
      public readonly Byte EofChar;
      public readonly Byte EventChar;
      public readonly UInt16 Reserved2;
    }
    /// <summary>
    /// Receives the `ClearCommError` status, which is discarded.
    /// </summary>
    private struct CommStatus {
      public readonly UInt32 Flags;
      public readonly UInt32 InQueueSize;
      public readonly UInt32 OutQueueSize;
    }
  }

  public static class SerialPortHelpers {
    /// <summary>
    /// The using block disposes the fixer at once, so its exclusive handle is closed before
    /// `SerialPort` opens the same port. An exception from the fixer propagates and skips
    /// `port.Open`.
    /// </summary>
    public static void OpenSafely(this System.IO.Ports.SerialPort port) {
      using(var portFixer = new SerialPortFixer(port.PortName)) { }
      port.Open();
    }

    /// <summary>
    /// Waits 50 ms after closing, whether `Close` succeeds or throws `IOException`. Any other
    /// exception propagates with no wait.
    /// </summary>
    public static void CloseSafely(this System.IO.Ports.SerialPort p) {
      try {
        p.Close();
        System.Threading.Thread.Sleep(50);
        return;
      }
      catch(System.IO.IOException) {
        System.Threading.Thread.Sleep(50);
        return;
      }
    }
  }
}
