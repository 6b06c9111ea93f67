// Stands in for the Sentech StCam camera SDK (the native StCam_* entry points, which the camera
// drivers call through CameraDriverModule), which is not available here. Only the members the suite
// calls are present. It finds no camera attached, as the real SDK does on a machine without one:
// the camera count is 0, no instance opens (INVALID_HANDLE_VALUE, last error "camera not found"),
// and every call on a camera handle fails (returns FALSE) because no handle can be opened.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace StCam
{
    /// <summary>Frame information passed to a raw-data callback.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct STCAM_IMAGE_INFO
    {
        public uint dwFrameNo;
        public uint dwWidth;
        public uint dwHeight;
    }

    public static class Api
    {
        /// <summary>Called by the driver with each transferred raw frame.</summary>
        public delegate void RawCallback(IntPtr pvRawData, ref STCAM_IMAGE_INFO pInfo, IntPtr pvContext);

        /// <summary>The handle value of a failed open.</summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>Sentech error codes the stand-in reports (the SDK's codes have the top three bits set).</summary>
        public const uint STCAM_ERROR_CAMERA_NOT_FOUND = 0xE0000001;
        public const uint STCAM_ERROR_INVALID_HANDLE = 0xE0000003;

        /// <summary>Number of cameras attached; there are none.</summary>
        public static uint StCam_CameraCount() => 0;

        /// <summary>No camera is attached, so no instance opens.</summary>
        public static IntPtr StCam_Open(uint dwInstance) => INVALID_HANDLE_VALUE;

        /// <summary>Every handle the stand-in can see is invalid (none is ever opened).</summary>
        public static uint StCam_GetLastError(IntPtr hCamera) =>
            hCamera == INVALID_HANDLE_VALUE ? STCAM_ERROR_CAMERA_NOT_FOUND : STCAM_ERROR_INVALID_HANDLE;

        // No handle is ever handed out, so every call on one fails (FALSE).
        public static int StCam_Close(IntPtr hCamera) => 0;

        public static int StCam_AddRawCallback(IntPtr hCamera, RawCallback func, IntPtr pvContext) => 0;

        public static int StCam_RemoveAllRawCallback(IntPtr hCamera) => 0;

        public static int StCam_StartTransfer(IntPtr hCamera) => 0;

        public static int StCam_StopTransfer(IntPtr hCamera) => 0;

        public static int StCam_GetProductNameA(IntPtr hCamera, StringBuilder pszProductName, uint dwBufferSize) => 0;

        public static int StCam_GetSerialNumberA(IntPtr hCamera, StringBuilder pszSerialNumber, uint dwBufferSize) => 0;

        public static int StCam_GetCameraVersion(IntPtr hCamera, out ushort pwUSBVendorID, out ushort pwUSBProductID, out ushort pwFPGAVersion, out ushort pwFirmVersion)
        {
            pwUSBVendorID = pwUSBProductID = pwFPGAVersion = pwFirmVersion = 0;
            return 0;
        }

        public static int StCam_GetDriverVersion(IntPtr hCamera, out uint pdwFileVersionMS, out uint pdwFileVersionLS)
        {
            pdwFileVersionMS = pdwFileVersionLS = 0;
            return 0;
        }

        public static int StCam_GetMaximumImageSize(IntPtr hCamera, out uint pdwMaxWidth, out uint pdwMaxHeight)
        {
            pdwMaxWidth = pdwMaxHeight = 0;
            return 0;
        }

        public static int StCam_GetEnableTransferBitsPerPixel(IntPtr hCamera, out uint pdwEnableBitsPerPixel)
        {
            pdwEnableBitsPerPixel = 0;
            return 0;
        }

        public static int StCam_SetTransferBitsPerPixel(IntPtr hCamera, uint dwTransferBitsPerPixel) => 0;

        public static int StCam_SetImageSize(IntPtr hCamera, uint dwReserved, uint wScanMode, uint dwOffsetX, uint dwOffsetY, uint dwWidth, uint dwHeight) => 0;

        public static int StCam_SetSkippingAndBinning(IntPtr hCamera, int bH_Skipping, int bV_Skipping, int bH_Binning, int bV_Binning) => 0;

        public static int StCam_GetMaxGain(IntPtr hCamera, out ushort pwMaxGain)
        {
            pwMaxGain = 0;
            return 0;
        }

        public static int StCam_GetGainDBFromSettingValue(IntPtr hCamera, ushort wValue, out float pfDB)
        {
            pfDB = 0;
            return 0;
        }

        public static int StCam_SetGain(IntPtr hCamera, ushort wGain) => 0;

        public static int StCam_GetMaxAnalogBlackLevel(IntPtr hCamera, out uint pdwMaxBlackLevel)
        {
            pdwMaxBlackLevel = 0;
            return 0;
        }

        public static int StCam_SetAnalogBlackLevel(IntPtr hCamera, uint dwBlackLevel) => 0;

        public static int StCam_GetMaxLongExposureClock(IntPtr hCamera, out uint pdwMaxExposureClock)
        {
            pdwMaxExposureClock = 0;
            return 0;
        }

        public static int StCam_GetExposureClockFromTime(IntPtr hCamera, float fExpTime, out uint pdwExposureClock)
        {
            pdwExposureClock = 0;
            return 0;
        }

        public static int StCam_GetExposureTimeFromClock(IntPtr hCamera, uint dwExposureClock, out float pfExpTime)
        {
            pfExpTime = 0;
            return 0;
        }

        public static int StCam_SetExposureClock(IntPtr hCamera, uint dwExposureClock) => 0;
    }
}
