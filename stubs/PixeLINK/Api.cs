// Stands in for the PixeLINK camera SDK's .NET wrapper (namespace PixeLINK over the vendor's
// native camera driver), which is not available here. Only the members the suite calls are
// present. It finds no camera attached, as the real SDK does on a machine without one: the camera
// count is 0, and every call on a camera handle fails because no handle can be opened.
using System;
using System.Runtime.InteropServices;

namespace PixeLINK
{
    public enum ReturnCode
    {
        ApiSuccess = 0,
        ApiUnknownError = unchecked((int)0x80000001),
        ApiInvalidHandleError = unchecked((int)0x80000002),
        ApiInvalidParameterError = unchecked((int)0x80000003),
        ApiNotSupportedError = unchecked((int)0x80000006),
        ApiNoCameraError = unchecked((int)0x80000008),
    }

    public enum Feature
    {
        Brightness = 0,
        PixelAddressing = 1,
        Exposure = 2,
        Gain = 4,
        Temperature = 6,
        Shutter = 7,
        Trigger = 9,
        FrameRate = 13,
        Roi = 14,
        PixelFormat = 16,
        Gpio = 18,
        GainHDR = 28,
    }

    [Flags]
    public enum FeatureFlags
    {
        Presence = 0x1,
        Manual = 0x2,
        Auto = 0x4,
        OnePush = 0x8,
        Off = 0x10,
    }

    public enum PixelFormat
    {
        Mono8 = 0,
        Mono16 = 1,
        Mono12Packed = 10,
        Mono12PackedMsfirst = 31,
    }

    public enum StreamState
    {
        Start = 0,
        Pause = 1,
        Stop = 2,
    }

    public enum Callbacks
    {
        Frame = 0x2,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CameraInformation
    {
        public string Description;
        public string SerialNumber;
        public string ModelName;
        public string FirmwareVersion;
        public string FpgaVersion;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CameraFeature
    {
        public Feature FeatureId;
        public FeatureFlags Flags;
        public int NumberOfParameters;

        public bool IsSupported => (Flags & FeatureFlags.Presence) != 0;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FrameDescriptor
    {
        public int FrameNumber;
        public int RoiWidth;
        public int RoiHeight;
        public int PixelAddressingValueHorizontal;
        public int PixelAddressingValueVertical;
    }

    public static class Api
    {
        public delegate int Callback(int hCamera, IntPtr pBuf, PixelFormat dataFormat, ref FrameDescriptor frameDesc, int userData);

        /// <summary>Fills serialNumbers with the attached cameras; there are none.</summary>
        public static ReturnCode GetNumberCameras(int[] serialNumbers, ref int numberCameras)
        {
            numberCameras = 0;
            return ReturnCode.ApiSuccess;
        }

        /// <summary>No camera is attached, so no serial number opens one.</summary>
        public static ReturnCode Initialize(int serialNumber, ref int hCamera)
        {
            return ReturnCode.ApiNoCameraError;
        }

        // No handle is ever handed out, so every call on one is refused.
        public static ReturnCode Uninitialize(int hCamera) => ReturnCode.ApiInvalidHandleError;

        public static ReturnCode GetCameraInformation(int hCamera, ref CameraInformation information) => ReturnCode.ApiInvalidHandleError;

        public static ReturnCode GetCameraFeatures(int hCamera, Feature featureId, ref CameraFeature features) => ReturnCode.ApiInvalidHandleError;

        public static ReturnCode GetFeature(int hCamera, Feature featureId, ref FeatureFlags flags, ref int numberParms, float[] parms) => ReturnCode.ApiInvalidHandleError;

        public static ReturnCode SetFeature(int hCamera, Feature featureId, FeatureFlags flags, int numberParms, float[] parms) => ReturnCode.ApiInvalidHandleError;

        public static ReturnCode SetCallback2(int hCamera, Callbacks overlayUse, int userData, Callback callback) => ReturnCode.ApiInvalidHandleError;

        public static ReturnCode SetStreamState(int hCamera, StreamState state) => ReturnCode.ApiInvalidHandleError;

        public static ReturnCode GetNextFrame(int hCamera, int bufferSize, byte[] buffer, ref FrameDescriptor frameDesc) => ReturnCode.ApiInvalidHandleError;
    }
}
