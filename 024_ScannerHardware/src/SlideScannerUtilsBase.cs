/*
 * Static startup helpers for the scanner controller. They install one shared breakpoint manager on
 * the axis types, check firmware and FPGA versions, load an illumination manager and attach it to
 * a DSP connection, and create and connect a command processor.
 */
using System.Collections.Generic;
using Dralaren.Acquisition;
using FenteRia;
using System;
using Scanner.Hardware.Communication;
using Scanner.Hardware.Impl;

namespace Scanner.Hardware
{
    public class SlideScannerUtilsBase
    {
        protected static void InitBreakpointManager(int magellanChipCount, int dspChipId)
        {
            // A DSP chip id of 0 adds one slot beyond the Magellan chips, e.g. 3 chips with id 0
            // gives 4.
            BreakpointManager breakpointManager = new BreakpointManager(dspChipId == 0 ? magellanChipCount + 1 : magellanChipCount);
            BreakpointManager deviceSpecificBreakpointManager = breakpointManager;
            // Both generic axis types get the same instance, because the device-specific variable
            // refers to the same object.
            MotionAxis<IMagellanAtlasAxis>.BreakpointManager = deviceSpecificBreakpointManager;
            MotionAxis<IMagellanAxis>.BreakpointManager = breakpointManager;
        }

        public static void ValidateFirmwareVersion(DspController dspController, FirmwareVersion minFirmwareVersion)
        {
            FirmwareVersion firmware = dspController.GetVersion();
            // Fails if any version component is older than the minimum; it logs the error before
            // throwing, and logs the version only on success.
            if (firmware.AnyVersionOlderThan(minFirmwareVersion))
            {
                string message = String.Format("Controller firmware version: {0} is older than minimum compatible version: {1} for this software.", firmware, minFirmwareVersion);
                Log.TraceError(message);
                throw new ConfigurationException(message);
            }
            Log.TraceInformation("Controller firmware version is: {0}", firmware);
        }

        public static void ValidateFPGAVersion(DspController dspController, FirmwareVersion minFirmwareVersion)
        {
            // Only the FPGA component is compared here.
            int currentFPGAVersion = dspController.GetVersion().FPGAVersion;
            if (currentFPGAVersion < minFirmwareVersion.FPGAVersion)
            {
                string message = String.Format("Controller firmware FPGA version: {0} is older than minimum compatible version: {1} for this software.", currentFPGAVersion, minFirmwareVersion.FPGAVersion);
                Log.TraceError(message);
                throw new ConfigurationException(message);
            }
        }

        protected static IlluminationManager CreateAndConnectIllumManager(string illumPath, DspController dsp)
        {
            IlluminationManager illuminator = IlluminationManager.LoadFromFile(illumPath);
            illuminator.AttachConnection(dsp);
            return illuminator;
        }

        public static List<LEDBand> GetConfiguredLedBands(string illumPath)
        {
            IlluminationManager illuminator = null;
            List<LEDBand> bands = new List<LEDBand>();
            try
            {
                // No connection is attached, and a NullReferenceException is swallowed, so the
                // caller gets whatever bands were added, possibly none.
                illuminator = CreateAndConnectIllumManager(illumPath, null);
                bands.AddRange(illuminator.Bands);
                illuminator.Dispose();
            }
            catch (NullReferenceException)
            { }
            return bands;
        }

        public static CommandProcessor CreateCommandProcessor(int dspChipID, int targetChipCount, uint baudRate)
        {
            // The processor is built first, then opened at the given baud rate before it is
            // returned.
            CommandProcessor processor = CreateConnection(dspChipID, targetChipCount);
            processor.Connect(baudRate);
            return processor;
        }

        protected static CommandProcessor CreateConnection(int dspChipID, int targetChipCount)
        {
            return new CommandProcessor(dspChipID, targetChipCount);
        }
    }
}
