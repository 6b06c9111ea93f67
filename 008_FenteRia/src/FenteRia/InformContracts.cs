using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace FenteRia
{
    /// <summary>The pipe contract of the external analysis program: it opens an image it is sent.</summary>
    [ServiceContract(CallbackContract = typeof(IImageIPCCallback))]
    public interface IImageIPCContract
    {
        [OperationContract(IsOneWay = true)]
        void SendImageToPanel(string filePath);
    }

    /// <summary>What the external analysis program calls back when it has an image.</summary>
    public interface IImageIPCCallback
    {
        [OperationContract(IsOneWay = true)]
        void ImageReceivedByinForm(string message);
    }

    public static class WindowUtil
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private const int SW_RESTORE = 9;

        public static void BringWindowToFront(IntPtr handle)
        {
            ShowWindow(handle, SW_RESTORE);
            SetForegroundWindow(handle);
        }
    }
}
