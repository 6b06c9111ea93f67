/*
 * Finds the COM port name of the single FTDI device whose description contains a given text,
 * ignoring case. GetComPortName waits until at least one device is enumerated, reads the device
 * list and requires exactly one match. It then opens that device only long enough to query its COM
 * port and closes it again. An FTDI status other than FT_OK is logged and turned into an
 * FT_EXCEPTION.
 */
using System.Threading;
using System.Linq;
using FTD2XX_NET;

using FenteRia;

namespace Dralaren.Acquisition
{
    public static class FtdiHelper
    {

        public static string GetComPortName(string productDescription)
        {

            FTD2XX_NET.FTDI ftdi = new FTD2XX_NET.FTDI();
            // Throws FT_EXCEPTION if no device appears within five polls.
            uint count = CheckAndReturnAvailableDevices(ftdi, out FTD2XX_NET.FTDI.FT_STATUS status);


            Log.TraceDebug("Device count is {0}", count);

            FTDI.FT_DEVICE_INFO_NODE[] DILIST = new FTDI.FT_DEVICE_INFO_NODE[count];
            Log.TraceDebug("Getting device list");

            CheckReturnStatus(ftdi.GetDeviceList(DILIST));
            // Example: "serial" matches "USB Serial Converter" because both strings are
            // lower-cased before the Contains test.
            int index = ArrayUtil.FindIndex(DILIST, x => DeviceMatchesDescription(x, productDescription));

            // This check runs before the not-found check, and a second pass counts the matches, so
            // two matching devices throw even though index already points to the first one.
            if (DILIST.Count(x => DeviceMatchesDescription(x, productDescription)) > 1)
            {
                throw new FTDI.FT_EXCEPTION("Multiple matching devices found!");
            }

            if (index < 0)
            {
                throw new FTDI.FT_EXCEPTION(string.Format("No FTDI device matching '{0}' was found!", productDescription));
            }
            string portName;
            try
            {
                CheckReturnStatus(ftdi.OpenByIndex((uint)index));
                CheckReturnStatus(ftdi.GetCOMPort(out string port));
                portName = port;
            }
            finally
            {
                // Close runs even when OpenByIndex or GetCOMPort throws.
                ftdi.Close();
            }

            return portName;
        }

        private static bool DeviceMatchesDescription(FTDI.FT_DEVICE_INFO_NODE device, string match)
        {
            // Null entries in the list never match.
            return device != null && ((device.Description.ToLowerInvariant().Contains(match.ToLowerInvariant())));
        }

        private static uint CheckAndReturnAvailableDevices(FTD2XX_NET.FTDI ftdi, out FTDI.FT_STATUS status)
        {
            uint ftdiDeviceCount = 0;
            const int maxAttempts = 5;
            // Polls up to five times and sleeps 100 ms after each empty result, so it gives up
            // after about 500 ms; only the count is tested, never the returned status.
            for (int i = 0; i < maxAttempts; i++)
            {
                status = ftdi.GetNumberOfDevices(ref ftdiDeviceCount);
                if (ftdiDeviceCount > 0)
                {
                    return ftdiDeviceCount;
                }
                Thread.Sleep(100);
            }

            throw new FTDI.FT_EXCEPTION("No FTDI devices connected");
        }

        private static void CheckReturnStatus(FTDI.FT_STATUS status)
        {
            if (status == FTDI.FT_STATUS.FT_OK)
            {
                return;
            }

            Log.TraceError("FTDI returned non-ok status! {0}", status);
            throw new FTDI.FT_EXCEPTION("Failed to perform operation! Refer to logs.");
        }

    }
}
