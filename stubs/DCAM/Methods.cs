// Stands in for the Hamamatsu DCAM-API (the native dcamapi library and its C# bindings, which
// name the entry points Methods.dcam* and the handle types tag_dcam / DCAMWAIT in the global
// namespace); it is not available here. Only the members the suite calls are present. It finds no
// camera attached, as the real DCAM-API does on a machine without one: dcamapi_init reports
// DCAMERR_NOCAMERA with a device count of 0, no device index opens, and every call on a camera or
// wait handle is refused because no handle can be opened.
using System.Runtime.InteropServices;

/// <summary>DCAM-API return codes: failures have the top bit set, success is 1.</summary>
public enum DCAMERR
{
    DCAMERR_SUCCESS = 1,
    DCAMERR_NOCAMERA = unchecked((int)0x80000206),
    DCAMERR_INVALIDCAMERA = unchecked((int)0x80000806),
    DCAMERR_INVALIDHANDLE = unchecked((int)0x80000807),
}

/// <summary>Opaque camera handle (HDCAM is tag_dcam*).</summary>
public struct tag_dcam
{
}

/// <summary>Opaque wait handle (HDCAMWAIT is DCAMWAIT*).</summary>
public struct DCAMWAIT
{
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct DCAMAPI_INIT
{
    public int size;
    public int iDeviceCount;
    public int reserved;
    public int initoptionbytes;
    public int* initoption;
    public void* guid;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct DCAMDEV_OPEN
{
    public int size;
    public int index;
    public tag_dcam* hdcam;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct DCAMDEV_STRING
{
    public int size;
    public int iString;
    public sbyte* text;
    public int textbytes;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct DCAMWAIT_OPEN
{
    public int size;
    public int supportevent;
    public DCAMWAIT* hwait;
    public tag_dcam* hdcam;
}

[StructLayout(LayoutKind.Sequential)]
public struct DCAMWAIT_START
{
    public int size;
    public int eventhappened;
    public int eventmask;
    public int timeout;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct DCAMBUF_ATTACH
{
    public int size;
    public int iKind;
    public void** buffer;
    public int buffercount;
}

[StructLayout(LayoutKind.Sequential)]
public struct DCAMCAP_TRANSFERINFO
{
    public int size;
    public int iKind;
    public int nNewestFrameIndex;
    public int nFrameCount;
}

public static unsafe class Methods
{
    /// <summary>Looks for cameras; with none attached it reports DCAMERR_NOCAMERA and a count of 0.</summary>
    public static DCAMERR dcamapi_init(DCAMAPI_INIT* param)
    {
        if (param != null)
        {
            param->iDeviceCount = 0;
        }
        return DCAMERR.DCAMERR_NOCAMERA;
    }

    public static DCAMERR dcamapi_uninit() => DCAMERR.DCAMERR_SUCCESS;

    /// <summary>No camera is attached, so no device index opens one.</summary>
    public static DCAMERR dcamdev_open(DCAMDEV_OPEN* param)
    {
        if (param != null)
        {
            param->hdcam = null;
        }
        return DCAMERR.DCAMERR_INVALIDCAMERA;
    }

    // No camera or wait handle is ever handed out, so every call on one is refused.
    public static DCAMERR dcamdev_close(tag_dcam* h) => DCAMERR.DCAMERR_INVALIDHANDLE;

    public static DCAMERR dcamdev_getstring(tag_dcam* h, DCAMDEV_STRING* param) => DCAMERR.DCAMERR_INVALIDHANDLE;

    public static DCAMERR dcamprop_getvalue(tag_dcam* h, int iProp, double* pValue) => DCAMERR.DCAMERR_INVALIDHANDLE;

    public static DCAMERR dcamprop_setvalue(tag_dcam* h, int iProp, double fValue) => DCAMERR.DCAMERR_INVALIDHANDLE;

    public static DCAMERR dcamprop_setgetvalue(tag_dcam* h, int iProp, double* pValue, int option) => DCAMERR.DCAMERR_INVALIDHANDLE;

    public static DCAMERR dcambuf_attach(tag_dcam* h, DCAMBUF_ATTACH* param) => DCAMERR.DCAMERR_INVALIDHANDLE;

    public static DCAMERR dcambuf_release(tag_dcam* h, int iKind) => DCAMERR.DCAMERR_INVALIDHANDLE;

    public static DCAMERR dcamcap_start(tag_dcam* h, int mode) => DCAMERR.DCAMERR_INVALIDHANDLE;

    public static DCAMERR dcamcap_stop(tag_dcam* h) => DCAMERR.DCAMERR_INVALIDHANDLE;

    public static DCAMERR dcamcap_transferinfo(tag_dcam* h, DCAMCAP_TRANSFERINFO* param) => DCAMERR.DCAMERR_INVALIDHANDLE;

    public static DCAMERR dcamwait_open(DCAMWAIT_OPEN* param)
    {
        if (param != null)
        {
            param->hwait = null;
        }
        return DCAMERR.DCAMERR_INVALIDHANDLE;
    }

    public static DCAMERR dcamwait_close(DCAMWAIT* hWait) => DCAMERR.DCAMERR_INVALIDHANDLE;

    public static DCAMERR dcamwait_start(DCAMWAIT* hWait, DCAMWAIT_START* param) => DCAMERR.DCAMERR_INVALIDHANDLE;

    public static DCAMERR dcamwait_abort(DCAMWAIT* hWait) => DCAMERR.DCAMERR_INVALIDHANDLE;
}
