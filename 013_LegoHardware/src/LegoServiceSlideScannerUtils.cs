using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;

using FenteRia;
using Dralaren.Acquisition;

using Mango.Data;
using Scanner.Hardware;
using Scanner.Hardware.Impl;
using static Dralaren.Acquisition.Instrument;
using Lego.Hardware.Communication;
using Scanner.Acquisition;
using Scanner.Data;
using Lego.Data;

namespace Lego.Hardware
{
    /// <summary>
    /// Series of functions to create LegoSlideScanner object
    /// Call FromConfigFile first, with parameters describing the scanner and components in the specified configurations, to return a fully
    /// created LegoScanner object for immediate use
    /// </summary>
    public class LegoServiceSlideScannerUtils : SlideScannerUtils
    {
        public static string StageConfigFile { get; } = "Stage.txt";

        public static LegoServiceSlideScanner FromConfigFile(string hwFolder,
          string storesFolder, ConnectionInformation connectInfo, bool connectScanner, bool showConnectionDialog)
        {
            return FromConfigFile(hwFolder, storesFolder, connectInfo, connectScanner, showConnectionDialog, true);
        }

        private static LegoServiceSlideScanner FromConfigFile(string hwFolder,
            string storesFolder, ConnectionInformation connectInfo,
            bool connectScanner, bool showConnectionDialog, bool validateFirmware)
        {
            // A configured instrument path containing "offline" in any letter case is not
            // supported by the service scanner.
            if (Path.Combine(hwFolder, CoupledOfflineSlideScanner.InstrumentConfigKey.Get<string>(string.Empty)).ToLowerInvariant().Contains("offline"))
            {
                throw new NotImplementedException();
            }

            VectorizedTunableFilter tunableFilter = new VectorizedTunableFilter();

            ITriggeredImagingSensor sensor = CreateTriggeredSensor();
            DspController dspController = CreateDspController(true);

            // Firmware is checked before any other hardware is created, so an unsupported
            // controller fails before the other devices connect.
            SlideScannerUtilsBase.ValidateFirmwareVersion(dspController, MinFirmwareVersion);

            LegoFilterTruck filterTruck = CreateAndConnectFilterTruck(hwFolder, dspController);

            LegoScope scope = CreateAndConnectLegoScope(hwFolder, dspController);

            LegoStage stage = CreateAndConnectLegoStage(hwFolder, dspController);

            IlluminationManager illum = CreateAndConnectIllumManager(hwFolder, dspController);

            TriggerManager trigger = CreateAndConnectTrigManager(dspController);

            IOpticsCouplerControl opticsCoupler = CreateOpticsCoupler(hwFolder);

            DisplayLEDManager displayManager = CreateAndConnectDisplayLEDManager(dspController);

            DataUtilities dataUtilities = new DataUtilities();

            InitBreakpointManager();

            // No loader is ever created here, so the scanner always receives a null loader.
            ILoader<SlideCarrier> autoloader = null; // It was decided that we will NOT create an instance of the auto loader the Coupled or Offline scanners, even if there is a config file for it

            // When connectScanner is false, the scanner is only constructed and is neither
            // connected nor configured.
            LegoServiceSlideScanner slidescanner = !connectScanner
            ? new LegoServiceSlideScanner(storesFolder, opticsCoupler, tunableFilter, filterTruck, scope, stage, autoloader, sensor, illum, trigger, displayManager, dspController, showConnectionDialog, connectInfo)
            : LegoServiceSlideScanner.CreateServiceSlideScanner(storesFolder, opticsCoupler, tunableFilter, filterTruck, scope, stage, autoloader, sensor, illum, trigger, displayManager, dspController, showConnectionDialog, connectInfo);

            return slidescanner;
        }
        #region LCTF

        /// <summary>
        /// Calculates the center wavelength of the excited emission band closest to the target emission band.
        /// Computes the LCTF band center based on tuning grid, excitation filter band, etc
        /// </summary>
        /// <param name="filterPair">Filter name (alias may also be queried)</param>
        /// <param name="targetWl">LCTF band center target</param>
        /// <param name="minOverlap">Minimum overlap between LCTF band and excited sub-band</param>
        /// <param name="tuningGrid">LCTF tuning grid</param>
        /// <returns>LCTF band center near targetWl</returns>
        public static float LCTFWavelengthNearestTarget(FilterPair filterPair, float targetWl,
            float minOverlap, int tuningGrid)
        {
            var excitedWavelength = new List<Pair<ExcitedFilterPair, float>>();
            for (int i = 0; i < FilterPairUtils.ExcitationBandCount(filterPair); ++i)
            {
                var excitedPair = new ExcitedFilterPair(filterPair, i);
                IRange<float> excitedEmBand = excitedPair.ExcitedEmissionBand;

                // The chosen centre keeps at least minOverlap of the LCTF band inside the excited
                // emission band where that band allows it.
                float optimalBand;
                if (excitedEmBand.Max < targetWl)
                    optimalBand = excitedEmBand.Max - minOverlap;
                else if (excitedEmBand.Min > targetWl)
                    optimalBand = excitedEmBand.Min + minOverlap;
                else if (excitedEmBand.Max - excitedEmBand.Min < 2 * minOverlap)
                    optimalBand = (excitedEmBand.Max + excitedEmBand.Min) / 2;
                else if (targetWl - minOverlap >= excitedEmBand.Min
                         && targetWl + minOverlap <= excitedEmBand.Max)
                    optimalBand = targetWl;
                else if (targetWl - minOverlap <= excitedEmBand.Min)
                    optimalBand = excitedEmBand.Min + minOverlap;
                else
                    optimalBand = excitedEmBand.Max - minOverlap;

                // Rounds to the nearest multiple of tuningGrid, halves rounding up; with a grid of
                // 10, 613.4 gives (613 + 5) / 10 * 10 = 610 and 615 gives 620.
                var optimalGridPoint = ((int)Math.Round(optimalBand) + (tuningGrid / 2)) / tuningGrid * tuningGrid;
                excitedWavelength.Add(new Pair<ExcitedFilterPair, float>(excitedPair, optimalGridPoint));
            }

            // Sort by absolute difference between the available bands and the target wavelength;
            // the first entry is the band closest to the target.
            return excitedWavelength.OrderBy(x => Math.Abs(x.Second - targetWl)).First().Second;
        }
        #endregion

    }
}
