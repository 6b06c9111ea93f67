using System;
using System.Text;
using StCam;

/// <summary>
/// The Sentech StCam entry points as the camera driver calls them (handles as void*, BOOL results
/// as int), and the module's frame-complete flag.
/// </summary>
internal static unsafe partial class CameraDriverModule
{
   /// <summary>
   /// Set to nonzero by the Sentech raw-frame callback when the frame being waited for has been
   /// delivered; cleared before each transfer starts.
   /// </summary>
   internal static volatile int frameComplete;

   internal static uint StCam_CameraCount() => Api.StCam_CameraCount();

   internal static void* StCam_Open( uint instance ) => (void*) Api.StCam_Open( instance );

   internal static int StCam_Close( void* h ) => Api.StCam_Close( (IntPtr) h );

   internal static uint StCam_GetLastError( void* h ) => Api.StCam_GetLastError( (IntPtr) h );

   internal static int StCam_AddRawCallback( void* h, Api.RawCallback callback, void* context ) =>
      Api.StCam_AddRawCallback( (IntPtr) h, callback, (IntPtr) context );

   internal static int StCam_RemoveAllRawCallback( void* h ) => Api.StCam_RemoveAllRawCallback( (IntPtr) h );

   internal static int StCam_StartTransfer( void* h ) => Api.StCam_StartTransfer( (IntPtr) h );

   internal static int StCam_StopTransfer( void* h ) => Api.StCam_StopTransfer( (IntPtr) h );

   internal static int StCam_GetProductNameA( void* h, StringBuilder name, uint size ) =>
      Api.StCam_GetProductNameA( (IntPtr) h, name, size );

   internal static int StCam_GetSerialNumberA( void* h, StringBuilder serial, uint size ) =>
      Api.StCam_GetSerialNumberA( (IntPtr) h, serial, size );

   internal static int StCam_GetCameraVersion( void* h, out ushort vendorId, out ushort productId, out ushort fpgaVersion, out ushort firmVersion ) =>
      Api.StCam_GetCameraVersion( (IntPtr) h, out vendorId, out productId, out fpgaVersion, out firmVersion );

   internal static int StCam_GetDriverVersion( void* h, out uint versionMS, out uint versionLS ) =>
      Api.StCam_GetDriverVersion( (IntPtr) h, out versionMS, out versionLS );

   internal static int StCam_GetMaximumImageSize( void* h, out uint width, out uint height ) =>
      Api.StCam_GetMaximumImageSize( (IntPtr) h, out width, out height );

   internal static int StCam_GetEnableTransferBitsPerPixel( void* h, out uint enableBitsPerPixel ) =>
      Api.StCam_GetEnableTransferBitsPerPixel( (IntPtr) h, out enableBitsPerPixel );

   internal static int StCam_SetTransferBitsPerPixel( void* h, uint bitsPerPixel ) =>
      Api.StCam_SetTransferBitsPerPixel( (IntPtr) h, bitsPerPixel );

   internal static int StCam_SetImageSize( void* h, uint reserved, uint scanMode, uint offsetX, uint offsetY, uint width, uint height ) =>
      Api.StCam_SetImageSize( (IntPtr) h, reserved, scanMode, offsetX, offsetY, width, height );

   internal static int StCam_SetSkippingAndBinning( void* h, int hSkipping, int vSkipping, int hBinning, int vBinning ) =>
      Api.StCam_SetSkippingAndBinning( (IntPtr) h, hSkipping, vSkipping, hBinning, vBinning );

   internal static int StCam_GetMaxGain( void* h, out ushort maxGain ) => Api.StCam_GetMaxGain( (IntPtr) h, out maxGain );

   internal static int StCam_GetGainDBFromSettingValue( void* h, ushort value, out float db ) =>
      Api.StCam_GetGainDBFromSettingValue( (IntPtr) h, value, out db );

   internal static int StCam_SetGain( void* h, ushort gain ) => Api.StCam_SetGain( (IntPtr) h, gain );

   internal static int StCam_GetMaxAnalogBlackLevel( void* h, out uint maxBlackLevel ) =>
      Api.StCam_GetMaxAnalogBlackLevel( (IntPtr) h, out maxBlackLevel );

   internal static int StCam_SetAnalogBlackLevel( void* h, uint blackLevel ) =>
      Api.StCam_SetAnalogBlackLevel( (IntPtr) h, blackLevel );

   internal static int StCam_GetMaxLongExposureClock( void* h, out uint maxClock ) =>
      Api.StCam_GetMaxLongExposureClock( (IntPtr) h, out maxClock );

   internal static int StCam_GetExposureClockFromTime( void* h, float seconds, out uint clock ) =>
      Api.StCam_GetExposureClockFromTime( (IntPtr) h, seconds, out clock );

   internal static int StCam_GetExposureTimeFromClock( void* h, uint clock, out float seconds ) =>
      Api.StCam_GetExposureTimeFromClock( (IntPtr) h, clock, out seconds );

   internal static int StCam_SetExposureClock( void* h, uint clock ) => Api.StCam_SetExposureClock( (IntPtr) h, clock );
}
