/*
 * Builds the Fusion slide scanner from hardware configuration files. One DSP controller is opened
 * and its firmware version is checked against MinFirmwareVersion. Each device (filter truck,
 * scope, stage, illumination, trigger manager, display LEDs) is then loaded from its XML file in
 * the hardware folder and attached to that same controller. The parts go to LegoSlideScanner
 * through either its CreateSlideScanner factory or its constructor. Static EndPoint properties
 * give the chip and axis pair for each motion axis, and stage classes such as XStage and YStage
 * read their board and axis numbers from them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Dralaren;
using Dralaren.Acquisition;
using Dralaren.Acquisition.Impl;
using static Dralaren.Acquisition.Instrument;

using Scanner.Acquisition;
using Scanner.Data;
using Scanner.Hardware;
using Scanner.Hardware.Communication;
using Scanner.Hardware.Impl;

using Mango;
using FenteRia;

using DspController = Lego.Hardware.Communication.DspController;

namespace Lego.Hardware
{
    /// <summary>
    /// Utility functions for LEGO slide scanner
    /// </summary>
    public class SlideScannerUtils : SlideScannerUtilsBase
    {
        protected const string LEGO_NAME = "Fusion";
       
        /////////////////////////////////////////////////////////////////////////
        // Firmware version check
        /////////////////////////////////////////////////////////////////////////

        public static FirmwareVersion MinFirmwareVersion { get { return new FirmwareVersion(0, 17, 0); } }

        /////////////////////////////////////////////////////////////////////////
        // Controller creation
        /////////////////////////////////////////////////////////////////////////

        public static CommandProcessor CreateConnection(bool connect)
        {
            // The base class builds the command processor; the two arguments are passed through
            // unchanged.
            CommandProcessor cp = SlideScannerUtilsBase.CreateConnection(0, 2);
            // With connect false the processor is returned unopened, and the caller must call
            // Connect before any device traffic.
            if (connect)
                cp.Connect(115200u);
            return cp;
        }

        /// <summary>
        /// Every device created below shares the one controller made here, so all of them talk over
        /// a single connection.
        /// </summary>
        public static DspController CreateDspController(bool connect)
        {
            return new DspController(CreateConnection(connect));
        }

        /////////////////////////////////////////////////////////////////////////
        //  FromConfigFile
        /////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Try to create and connect the entire system based on the configuration files.
        /// </summary>
        public static LegoSlideScanner FromConfigFile(string hwFolder, 
                                                       string storesFolder, 
                                                       ConnectionInformation connectInfo, 
                                                       bool connectScanner, 
                                                       bool showConnectionDialog)
        {
            // Always passes true for createScanner; the hardware folder, store folder and
            // connection settings are forwarded unchanged.
            return BuildLegoScanner(hwFolder, storesFolder, connectInfo, connectScanner, showConnectionDialog, true);
        }

        private static LegoSlideScanner BuildLegoScanner(string hwFolder,
                                                        string storesFolder,
                                                        ConnectionInformation connectInfo,
                                                        bool connectScanner,
                                                        bool showConnectionDialog,
                                                        bool createScanner)
        {
            if (Path.Combine(hwFolder, ConfigUtils.Get(SlideScannerBase<VectorizedScope, XYZStage, ILoader<SlideCarrier>, SlideCarrier>.InstrumentConfigKey, "")).ToLowerInvariant().Contains("phs"))
            {
                throw new NotImplementedException();
            }

            // create classes
           
            VectorizedTunableFilter filter = new VectorizedTunableFilter();

            ///////////////////////////////////////////////////////////////////////////////
            // create and connect the controller
            ///////////////////////////////////////////////////////////////////////////////

            ITriggeredImagingSensor TriggeredSensor = CreateTriggeredSensor();
            // The controller is always connected here, whatever connectScanner says, because the
            // firmware check and every AttachConnection below need a live link.
            DspController dsp = CreateDspController(true);
            // The firmware is checked before any device is loaded, so an old DSP stops the build
            // before anything is attached to it.
            ValidateFirmwareVersion(dsp, MinFirmwareVersion);

            // Each of these steps loads one XML file from hwFolder and attaches the shared
            // controller. A missing or bad file therefore fails the build partway, after earlier
            // devices are already attached.
            LegoFilterTruck filterTruck = CreateAndConnectFilterTruck(hwFolder, dsp);
            LegoScope scope = CreateAndConnectLegoScope(hwFolder, dsp);
            LegoStage stage = CreateAndConnectLegoStage(hwFolder, dsp);
            IlluminationManager illuminatorManager = CreateAndConnectIllumManager(hwFolder, dsp);
            // The trigger manager is created after the stage, which is the order its own
            // documentation requires.
            TriggerManager tm = CreateAndConnectTrigManager(dsp);

            // The optics coupler is built in code with a fixed magnification and does not talk to
            // the controller.
            IOpticsCouplerControl opticsCoupler = CreateOpticsCoupler(hwFolder);

            DisplayLEDManager displayLEDManager = CreateAndConnectDisplayLEDManager(dsp);

            new Lego.Data.DataUtilities();

            InitBreakpointManager();

            ILoader<SlideCarrier> loader = null;

            LegoSlideScanner scanner = null;
            // Both branches pass the same parts. The factory also gets showConnectionDialog and
            // connectInfo to use during its own connection step, while the plain constructor only
            // stores them.
            if (connectScanner == true)
                scanner = LegoSlideScanner.CreateSlideScanner(storesFolder,
                                          opticsCoupler,
                                          filter,
                                          filterTruck,
                                          scope,
                                          stage,
                                          loader,
                                          TriggeredSensor,
                                          illuminatorManager,
                                          tm,
                                          displayLEDManager,
                                          dsp,
                                          showConnectionDialog,
                                          connectInfo);
            else
                scanner = new LegoSlideScanner(storesFolder,
                                          opticsCoupler,
                                          filter,
                                          filterTruck,
                                          scope,
                                          stage,
                                          loader,
                                          TriggeredSensor,
                                          illuminatorManager,
                                          tm,
                                          displayLEDManager,
                                          dsp,
                                          showConnectionDialog,
                                          connectInfo);

            return scanner;
        }

        /////////////////////////////////////////////////////////////////////////
        // Device construction
        /////////////////////////////////////////////////////////////////////////

        public static ITriggeredImagingSensor CreateTriggeredSensor()
        {
            // A new PixeLink sensor object is returned on each call; it is not attached to the DSP
            // controller.
            return new Dralaren.Acquisition.Impl.PixeLinkSensor();
        }

        public static IOpticsCouplerControl CreateOpticsCoupler(string hwFolder)
        {
            TubeLens opticsCoupler = new TubeLens();
            // The tube lens magnification is fixed at 0.9 and is not read from hwFolder.
            opticsCoupler.ConfigureMagnification(0.9);
            return opticsCoupler;
        }

        public static void InitBreakpointManager()
        {
            // The two arguments are passed to the base class unchanged.
            SlideScannerUtilsBase.InitBreakpointManager(2, 0);
        }

        /////////////////////////////////////////////////////////////////////////
        // Connection
        /////////////////////////////////////////////////////////////////////////

        public static void ValidateFirmwareVersion(CommandProcessor cp)
        {
            // The version is read through a fresh DspController wrapped around the given
            // processor, so the processor must already be connected.
            FirmwareVersion CurrentDSPVersion = new DspController(cp).GetVersion();
            // For example, a DSP reporting 0.16.x is older than the 0.17.0 minimum, so it is
            // logged as an error and the build is stopped with a ConfigurationException.
            if (CurrentDSPVersion.AnyVersionOlderThan(MinFirmwareVersion))
            {
                string errStr = string.Format("Old DSP Firmware version: [{0}] min valid version: [{1}]", CurrentDSPVersion, MinFirmwareVersion);
                Log.TraceError(errStr);
                throw new ConfigurationException(errStr);
            }
            // This line is reached only when the version is at least the minimum.
            Log.TraceInformation("DSP Firmware version: {0}", CurrentDSPVersion);
        }

        /// <summary>
        /// Creates the specified LegoFilterTruck.  
        /// </summary>
        /// <param name="hwFolder">Absolute path to configuration files</param>
        /// <param name="dsp">The communication connection to use.</param>
        public static LegoFilterTruck CreateAndConnectFilterTruck(string hwFolder, DspController dsp)
        {
            // The filter truck always comes from LCTFFilterTruck.xml in hwFolder.
            LegoFilterTruck filterTruck = LegoFilterTruck.LoadFromFile(Path.Combine(hwFolder, "LCTFFilterTruck.xml"));
            filterTruck.AttachConnection(dsp);
            return filterTruck;
        }

        /// <summary>
        /// Display LEDs have no configuration file; a default manager is created and attached.
        /// </summary>
        public static DisplayLEDManager CreateAndConnectDisplayLEDManager(DspController dsp)
        {
            DisplayLEDManager displayLEDManager = new DisplayLEDManager();
            displayLEDManager.AttachConnection(dsp);
            return displayLEDManager; 
        }

        /// <summary>
        /// Creates the Scope specified in the configuration data.
        /// </summary>
        /// <param name="hwFolder">Absolute path to configuration files</param>
        /// <param name="dsp">The communication connection to use.</param>
        public static LegoScope CreateAndConnectLegoScope(string hwFolder, DspController dsp)
        {
            // The file must deserialize to a LegoScope; any other Scope subtype makes the cast
            // throw.
            LegoScope scope = (LegoScope) Scope.LoadFromFile(Path.Combine(hwFolder, "LegoScope.xml"));
            scope.AttachConnection(dsp);

            return scope;
        }

        /// <summary>
        /// Creates the Stage specified in the configuration data.
        /// </summary>
        /// <param name="hwFolder">Absolute path to configuration files</param>
        /// <param name="dsp">The communication interface to use.</param>
        public static LegoStage CreateAndConnectLegoStage(string hwFolder, DspController dsp)
        {
            // Like the scope, LegoStageType.xml must hold a LegoStage, or the cast throws.
            LegoStage stage = (LegoStage) Stage.LoadFromFile(Path.Combine(hwFolder, "LegoStageType.xml"));
            stage.AttachConnection(dsp);

            return stage;
        }

        /// <summary>
        /// Creates the illuminator specified in the configuration data.
        /// </summary>
        /// <param name="hwFolder">Absolute path to configuration files.</param>
        /// <param name="dsp">The communication connection to use.</param>
        public static IlluminationManager CreateAndConnectIllumManager(string hwFolder, DspController dsp)
        {
            // The file read here is also the one GetConfiguredLedBands reads.
            IlluminationManager illumManager = IlluminationManager.LoadFromFile(Path.Combine(hwFolder, "IlluminatorType.xml"));
            illumManager.AttachConnection(dsp);
            return illumManager;
        }

        /// <summary>
        /// Returns a list of configured LedBands, used to send the values over to the PixeLink driver
        /// </summary>
        /// <returns></returns>
        public static List<LEDBand> GetConfiguredLedBands()
        {
            // This reads IlluminatorType.xml from ConfigHelperBase.HardwareFolder rather than from
            // a passed folder. The bands can differ from the illumination manager's only if that
            // folder is not the hwFolder given to BuildLegoScanner.
            return GetConfiguredLedBands(Path.Combine(ConfigHelperBase.HardwareFolder, "IlluminatorType.xml"));
        }

        /// <summary>
        /// Creates the TriggerManager.  Should only be called after the base Stage class is 
        /// instantiated as it assumes stage configuration settings.
        /// </summary>
        public static TriggerManager CreateAndConnectTrigManager(DspController dsp)
        {
            // The trigger delay comes from configuration, not from hwFolder, and is logged so the
            // value in use can be checked.
            int imagingTriggerDelayUs = Lego.Data.ConfigHelper.ImagingSensorTriggerMicroseconds;
            Log.TraceDebug("Trigger manager delay set to {0} microseconds", imagingTriggerDelayUs);

            // Triggers are tied to the barcode, X and Y axes; each is paired with 1.
            var stages = new KeyValuePair<StageAxis, int>[] {
                    new KeyValuePair<StageAxis, int>(StageAxis.BarCode, 1),
                    new KeyValuePair<StageAxis, int>(StageAxis.X, 1),
                    new KeyValuePair<StageAxis, int>(StageAxis.Y, 1)
                };

            // The same delay applies to all three axes.
            TriggerManager tm = new TriggerManager(stages,imagingTriggerDelayUs);
            tm.AttachConnection(dsp);
            return tm;
        }

        /// <summary>
        /// the maximum value the Y stage position can take at capture time for any data that should NOT result in the system
        /// raising a yellow alert during post processing
        /// </summary>
        public const int Y_STAGE_MIN_LIMIT_MICRONS = 18500;

        /// <summary>
        /// Each getter returns a new EndPoint, so changing a returned object does not change the
        /// value later callers see. The shutter is on Chip0, axis Y.
        /// </summary>
        public static EndPoint BFShutterEndPoint
        {
            get
            {
                EndPoint bfShutterEndPoint = new EndPoint();
                bfShutterEndPoint.ChipID = (int)ChipID.Chip0;
                bfShutterEndPoint.AxisID = (int)AxisID.Y;
                return bfShutterEndPoint;
            }
        }
        /// <summary>
        /// XStage copies this chip and axis into BoardNumber and AxisNumber. Changing it moves X
        /// commands to another controller axis.
        /// </summary>
        public static EndPoint XStageEndPoint
        {
            get
            {
                EndPoint xStageEndPoint = new EndPoint();
                xStageEndPoint.ChipID = (int)ChipID.Chip1;
                xStageEndPoint.AxisID = (int)AxisID.X;
                return xStageEndPoint;
            }
        }
        /// <summary>
        /// YStage takes its board and axis from here; it shares Chip1 with the X, Z and filter
        /// truck axes.
        /// </summary>
        public static EndPoint YStageEndPoint
        {
            get
            {
                EndPoint yStageEndPoint = new EndPoint();
                yStageEndPoint.ChipID = (int)ChipID.Chip1;
                yStageEndPoint.AxisID = (int)AxisID.Y;
                return yStageEndPoint;
            }
        }
        /// <summary>
        /// The Z axis is on Chip1, axis Z.
        /// </summary>
        public static EndPoint ZStageEndPoint
        {
            get
            {
                EndPoint zStageEndPoint = new EndPoint();
                zStageEndPoint.ChipID = (int)ChipID.Chip1;
                zStageEndPoint.AxisID = (int)AxisID.Z;
                return zStageEndPoint;
            }
        }
        /// <summary>
        /// The filter truck motor uses Chip1's auxiliary axis.
        /// </summary>
        public static EndPoint LctfTruckEndPoint
        {
            get
            {
                EndPoint lctfTruckEndPoint = new EndPoint();
                lctfTruckEndPoint.ChipID = (int)ChipID.Chip1;
                lctfTruckEndPoint.AxisID = (int)AxisID.Aux;
                return lctfTruckEndPoint;
            }
        }
    }
}
