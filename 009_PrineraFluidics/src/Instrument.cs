using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Dralaren.Acquisition;
using FenteRia;
using Prinera.Fluidics.Hardware;
using Prinera.Fluidics.Layout;
using Mango.Serialization;

namespace Prinera.Fluidics
{
    /// <summary>
    /// Fluidics instrument made of robot, pump and peripheral board
    /// </summary>
    [MangoSerialization(SerializeAs = @"FluidicsInstrument")]
    public class Instrument: IConfigurableInstrument, IInstrument, IDisposable, IMangoSerializable
    {
        #region FIELDS

        private const int SERIALIZATION_VERSION = 2;
        private const int MAX_LOST_STEPS_RETRIES = 3;

        private const string SerializedName = "FluidicsInstrument";
        private const string ConfigFilename = "FluidicsInstrument.xml";
        private const string ConfigFolderName = "Fluidics";

        private const string VersionKey = "Version";
        private const string LayoutVersionKey = "LayoutVersion";
        private const string BottleLayoutKey = "BottleLayout";
        private const string DeckPositionsKey = "DeckPositions";
        private const string GramsPerVoltKey = "GramsPerVolt";
        private const string VacuumTareVoltageKey = "VacuumTareVoltage";
        private const string KPaPerVoltKey = "KPaPerVolt";
        private const string NominalVoltagesKey = "NominalVoltages";
        private const string BottleTaresKey = "BottleTares";
        private const string OriginDeckPositionKey = Home.NAME;

        private Dictionary<string, PointD_3D> _serializableDeckPositions = new Dictionary<string, PointD_3D>();

        private double _gramsPerVolt;

        private double _vacuumTareVoltage;
        private double _kpaPerVoltOver100;

        public static readonly int MAX_PUMP_VOLUME_UL = 5000; // 5 mL syringe: 24000 steps of 0.2083 uL

        private static readonly IReadOnlyList<double> s_referenceVoltages = Enumerable.Repeat(5.0, 8).ToList(); // 0-5 V inputs, one per analog channel

        /// <summary>
        /// Connected after Connect() succeeds, Initialized after Initialize(); NotConnected again after Disconnect()
        /// </summary>
        internal InstrumentReadiness m_status = InstrumentReadiness.NotConnected;

        internal Robot m_robot;
        private CavroPump m_pump;
        private Peripherals m_peripherals;

        internal PhenoCyclerBottleLayout m_bottleLayout;
        internal PhenocyclerPumpLayout m_pumpLayout;

        internal DeckLayout m_deckLayout;
        internal IRobotConfiguration m_robotConfiguration;

        private string m_configPath;

        private int m_layoutVersion;

        private string m_peripheralFirmwareVersion;

        private string m_pumpFirmwareVersion;

        internal int m_lostStepsRetryCount = 0;
        private LeakState _curState = LeakState.Unknown;

        #endregion FIELDS

        /// <summary>
        /// Default constructor only used for deserialization.
        /// </summary>
        private Instrument()
        { }

        public Instrument(int layoutVersion)
        {
            this.SetLayoutVersion(layoutVersion);

            // The layout version selects the matching bottle, deck and pump layouts and robot
            // configuration. Deserialize must stay in step with this mapping.
            switch (layoutVersion)
            {
                case 1:
                    this.m_bottleLayout = new BottleLayout1();
                    this.m_deckLayout = new DeckLayout1();
                    this.m_pumpLayout = new PumpLayout1();
                    this.m_robotConfiguration = new RobotConfigurationVer1();
                    break;
                case 2:
                    this.m_bottleLayout = new BottleLayout2();
                    this.m_deckLayout = new DeckLayout2();
                    this.m_pumpLayout = new PumpLayout2();
                    this.m_robotConfiguration = new RobotConfigurationVer2();
                    break;
                default:
                    throw new ArgumentException($"Layout version '{layoutVersion}' not supported!");
            }
            // The pump, board and robot are created after the layouts because the pump and robot
            // take the layout and configuration chosen above.
            this.m_pump = new CavroPump(this.m_pumpLayout);
            this.m_peripherals = new Peripherals();
            this.m_robot = new Robot(m_robotConfiguration);
        }

        public string ConfigPath
        {
            get { return m_configPath; }
            set { m_configPath = value; }
        }

        public bool IsConnected => (this.m_status & InstrumentReadiness.Connected) == InstrumentReadiness.Connected;

        public bool IsInitialized => (this.m_status & InstrumentReadiness.Initialized) == InstrumentReadiness.Initialized;

        #region Layout Versioning Support

        public int LayoutVersion
        {
            get
            {
                return m_layoutVersion;
            }
        }

        private void SetLayoutVersion(int layoutVersion)
        {
            this.m_layoutVersion = layoutVersion;
        }

        #endregion Layout Versioning Support

        /// <summary>
        /// Sheath Fluid (typically PBS)
        /// </summary>
        public BufferBottle BufferBottle => this.m_bottleLayout.BufferBottle;

        /// <summary>
        /// RNAse-free Water
        /// </summary>
        public WaterBottle WaterBottle => this.m_bottleLayout.WaterBottle;

        /// <summary>
        /// Combined Waste (from LV2 onward)
        /// </summary>
        public VacuumWasteBottle WasteBottle => this.m_bottleLayout.WasteBottle;

        /// <summary>
        /// Reservoir for 1-5% DMSO in 10% DMF
        /// </summary>
        public DmsoBottle DmsoBottle => this.m_bottleLayout.DmsoBottle;

        /// <summary>
        /// Reservoir for CAB-1 Cycler-Specific Buffer
        /// </summary>
        public Cab1BufferBottle Cab1Bottle => this.m_bottleLayout.Cab1Bottle;

        /// <summary>
        /// Reservoir for CAB-2 Signal-Reduction Buffer (At LV1 only)
        /// </summary>
        public Cab2BufferBottle Cab2Bottle => this.m_bottleLayout.Cab2Bottle;

        public ACDBufferBottle ACDBufferBottle => this.m_bottleLayout.ACDBufferBottle;

        /// <summary>
        /// Media Reservoir - Single Well occupying the left position at (A, 1-12)
        /// </summary>
        public Well ReservoirLeftA1 => this.m_deckLayout.Reservoirs.GetWell(0, 0);

        /// <summary>
        /// Media Reservoir - Single Well occupying the left position at (B, 1-12)
        /// </summary>
        public Well ReservoirLeftB1 => this.m_deckLayout.Reservoirs.GetWell(1, 0);

        /// <summary>
        /// Media Reservoir - Single Well occupying the left position at (C, 1-12)
        /// </summary>
        public Well ReservoirLeftC1 => this.m_deckLayout.Reservoirs.GetWell(2, 0);

        /// <summary>
        /// Media Reservoir - Single Well occupying the right position at (A, 1-12)
        /// </summary>
        public Well ReservoirLeftA2 => LayoutVersion != 2 ? this.m_deckLayout.Reservoirs.GetWell(0, 1) : throw new NotImplementedException();

        /// <summary>
        /// Melia Reservoir - Single Well occupying the right position at (B, 1-12)
        /// </summary>
        public Well ReservoirLeftB2 => LayoutVersion != 2 ? this.m_deckLayout.Reservoirs.GetWell(1, 1) : throw new NotImplementedException();

        /// <summary>
        /// Media Reservoir - Single Well occupying the right position at (C, 1-12)
        /// </summary>
        public Well ReservoirLeftC2 => LayoutVersion != 2 ? this.m_deckLayout.Reservoirs.GetWell(2, 1) : throw new NotImplementedException();

        /// <summary>
        /// Media Reservoir - Single Well occupying the left position at (A, 1-3) (Replaced by dual reservoir starting at LV2)
        /// </summary>
        public Well ReservoirLeftA4 => LayoutVersion != 1 ? this.m_deckLayout.Reservoirs.GetWell(0, 3) : throw new NotImplementedException();

        /// <summary>
        /// Media Reservoir - Single Well occupying the left position at (B, 1-3) (Replaced by dual reservoir starting at LV2)
        /// </summary>
        public Well ReservoirLeftB4 => LayoutVersion != 1 ? this.m_deckLayout.Reservoirs.GetWell(1, 3) : throw new NotImplementedException();

        /// <summary>
        /// Media Reservoir - Single Well occupying the left position at (C, 1-3) (Replaced by dual reservoir starting at LV2)
        /// </summary>
        public Well ReservoirLeftC4 => LayoutVersion != 1 ? this.m_deckLayout.Reservoirs.GetWell(2, 3) : throw new NotImplementedException();

        /// <summary>
        /// Media Reservoir - First left well in the duel reservoir on the position at (A, 1-3) (Replaced by dual reservoir starting at LV2)
        /// </summary>
        public Well ReservoirRightA1 => LayoutVersion != 1 ? this.m_deckLayout.DualReservoir.GetWell(0, 0) : throw new NotImplementedException();

        /// <summary>
        /// Media Reservoir - Second right well in the duel reservoir on the position at (B, 1-3) (Replaced by dual reservoir starting at LV2)
        /// </summary>
        public Well ReservoirRightB1 => LayoutVersion != 1 ? this.m_deckLayout.DualReservoir.GetWell(1, 0) : throw new NotImplementedException();

        /// <summary>
        /// Defines the sample chamber location where the module is connected to pump (Cavro) line 4.
        /// </summary>
        public SampleChamber SampleChamber => new SampleChamber(0);

        /// <summary>
        /// Defines the sample chamber location where the module is connected to pump (Cavro) line 5.
        /// Not available for LV =  1
        /// </summary>
        public SampleChamber SampleChamber2 => LayoutVersion != 1 ? new SampleChamber(1) : throw new NotImplementedException();

        public WastePort WastePort => new WastePort();

        public Plate96 Plate96 => new Plate96();

        public Home Home => new Home();

        public string PeripheralFirmwareVersion
        {
            get { return m_peripheralFirmwareVersion; }
        }

        private void SetPeripheralFirmwareVersion(string peripheralFirmwareVersion)
        {
            this.m_peripheralFirmwareVersion = peripheralFirmwareVersion;
        }

        public string PumpFirmwareVersion
        {
            get { return m_pumpFirmwareVersion; }
        }

        private void SetPumpFirmwareVersion(string pumpFirmwareVersion)
        {
            this.m_pumpFirmwareVersion = pumpFirmwareVersion;
        }

        /// <summary>
        /// Z value transiting between all positions.
        /// </summary>
        public int SafeZRobotHeight => 30 * GlobalVariables.MillimeterToMicron;

        /// <summary>
        /// The maximum distance that the z-axis of the robot can move without a problem.
        /// </summary>
        public int RobotMaxMoveZMicrons => this.m_robot.RobotMaxMoveZMicrons;

        /// <summary>
        /// The set of pump ports that are available for use with this instrument.
        /// </summary>
        public Dictionary<string, PumpChannel> AvailablePumpPorts => this.m_pump.AvailablePorts;

        public void Connect()
        {
            if ((this.m_status & InstrumentReadiness.Connected) == InstrumentReadiness.Connected)
            {
                throw new InvalidOperationException("Cannot connect instrument that is already connected.");
            }

            // Peripherals, pump and robot are connected in that order. Connected is set only after
            // all three succeed.
            try
            {
                string peripheralPortName = FtdiHelper.GetComPortName(FtdiDeviceDescription.PHENOCYCLER_PERIPHERALS);
                this.m_peripherals.Connect(peripheralPortName);

                string pumpPortName = FtdiHelper.GetComPortName(FtdiDeviceDescription.PHENOCYCLER_PUMP);
                this.m_pump.Connect(pumpPortName);

                string robotPortName = FtdiHelper.GetComPortName(FtdiDeviceDescription.PHENOCYCLER_ROBOT);
                this.m_robot.Connect(robotPortName);
            }
            catch (Exception)
            {
                // Failing connection may leave the instrument in a half state, where it is connected
                // to some lower-level piece but not others. We need to back out those connections so that
                // we are in a reset state - so we can follow the hardware discovery process.
                //
                // Also, after a failed Connection we need to leave the instrument in an uninitialized state
                // and throw the Exception to the caller so that he can implement his Hardware Error handling (typically to try to reconnect again).

                this.Disconnect();

                // We do not want to hide the underlying connection failure, so we just continue throwing it.
                // If you construct a new Exception, it will wipe out the StackTrace and leave in place a totally useless throw below.
                throw;
            }

             // This line is reached only when no exception was thrown, so a failed connect never
             // leaves the Connected flag set.
             m_status |= InstrumentReadiness.Connected;
        }

        /// <summary>
        /// Takes only the PB portion of the phenocycler instrument and brings it online.
        /// Allows for firmware updates and inventory checks of the peripheral board.
        /// </summary>
        /// <returns>the name of the port to connect to</returns>
        public void ConnectToPeripheralBoardOnly(out string portName)
        {
            // A partial connection does not set the Connected flag, so these methods can run one
            // after another. Initialize still requires a full Connect.
            if ((this.m_status & InstrumentReadiness.Connected) == InstrumentReadiness.Connected)
            {
                throw new InvalidOperationException("Cannot connect instrument that is already connected.");
            }

            portName = FtdiHelper.GetComPortName(FtdiDeviceDescription.PHENOCYCLER_PERIPHERALS);
            this.m_peripherals.Connect(portName);
            SetPeripheralFirmwareVersion(GetPBFirmware());
        }

        /// <summary>
        /// Takes only the pump portion of the phenocycler instrument and brings it online.
        /// Allows for firmware updates and inventory checks of the pump.
        /// </summary>
        /// <returns>the name of the port to connect to</returns>
        public void ConnectToPumpOnly(out string portName)
        {
            if ((this.m_status & InstrumentReadiness.Connected) == InstrumentReadiness.Connected)
            {
                throw new InvalidOperationException("Cannot connect instrument that is already connected.");
            }

            portName = FtdiHelper.GetComPortName(FtdiDeviceDescription.PHENOCYCLER_PUMP);
            this.m_pump.Connect(portName);
            SetPumpFirmwareVersion(this.m_pump.FirmwareVersion);
        }

        /// <summary>
        /// Takes only the robot portion of the phenocycler instrument and brings it online.
        /// </summary>
        /// <returns>the name of the port to connect to</returns>
        public void ConnectToRobotOnly(out string portName)
        {
            if ((this.m_status & InstrumentReadiness.Connected) == InstrumentReadiness.Connected)
            {
                throw new InvalidOperationException("Cannot connect instrument that is already connected.");
            }
            portName = FtdiHelper.GetComPortName(FtdiDeviceDescription.PHENOCYCLER_ROBOT);
            this.m_robot.Connect(portName);
        }

        public void InitializeRobot()
        {
            // Unlike Initialize, this does not check or set the Initialized flag.
            if ((this.m_status & InstrumentReadiness.Connected) != InstrumentReadiness.Connected)
            {
                throw new InvalidOperationException("Cannot initialize instrument that has not yet been connected.");
            }

            //Ensures robot status is up to date.
            this.m_robot.Initialize();
        }

        public void InitializePeripherals()
        {
            // The firmware read also serves as a communication check. It throws after three
            // timeouts, before the board is initialized.
            GetPBFirmware();
            this.m_peripherals.Initialize();
        }

        public void ReHomeRobot()
        {
            if (!((this.m_status & InstrumentReadiness.Connected) == InstrumentReadiness.Connected))
            {
                throw new InvalidOperationException("Cannot re-home instrument that has not yet been connected - use Connect first.");
            }

            // The robot first moves to 3 mm from home in X and Y and 1 mm in Z, so the homing run
            // starts from a known nearby point.
            this.MoveNearHome(new SizeD(3 * GlobalVariables.MillimeterToMicron, 3 * GlobalVariables.MillimeterToMicron), GlobalVariables.MillimeterToMicron);
            this.m_robot.HomeAll();
        }

        //This one doesnt "move near home" first.
        public void HomeFromCurrentPosition()
        {
            // Homing starts from wherever the robot is, with no approach move beforehand.
            this.m_robot.HomeAll();
        }

        /// <summary>
        /// Performs all the steps necessary to bring the instrument from the connected state to the initialized state.
        /// </summary>
        public void Initialize()
        {
            if (!((this.m_status & InstrumentReadiness.Connected) == InstrumentReadiness.Connected))
            {
                throw new InvalidOperationException("Cannot initialize instrument that has not yet been connected.");
            }
            if ((this.m_status & InstrumentReadiness.Initialized) == InstrumentReadiness.Initialized)
            {
                throw new InvalidOperationException("Cannot initialize instrument that has already been initialized - use ReinitializeCavroPump if you really mean to repeat this.");
            }

            //Order matters here...
            this.InitializeRobot();
            this.InitializePeripherals();
            // The cannula is parked over the waste port while the pump initializes, so anything
            // the pump pushes out goes to waste under vacuum.
            this.MoveToZ(this.WastePort, this.GetHeight(this.WastePort));

            // Vacuum is on only for the duration of pump initialization and is switched off right
            // after. If pump initialization throws, the vacuum is left on and the Initialized flag
            // is not set.
            this.EnableVacuum(VacuumSource.WastePort);
            this.m_pump.Initialize();
            this.DisableVacuum();

            // Setting this flag means a second call to Initialize throws until Shutdown or
            // Disconnect clears it.
            m_status |= InstrumentReadiness.Initialized;
        }

        public void Sleep(int milliseconds, CancellationToken cancelToken)
        {
            ParallelTaskRunner.SleepWithCancel(milliseconds, cancelToken);
        }

        public void Sleep(TimeSpan timeout, CancellationToken cancelToken)
        {
            ParallelTaskRunner.SleepWithCancel((int)timeout.TotalMilliseconds, cancelToken);
        }

        /// <summary>
        /// Throws an exception if read all 3 retries
        /// </summary>
        private string GetPBFirmware()
        {
            int retry = 3;
            string firmware = null;
            // Up to three reads are made. Only a TimeoutException is retried; any other exception
            // propagates on the first attempt.
            for (int i = 0; i < retry; i++)
            {
                try
                {
                    firmware = this.m_peripherals.GetFirmwareVersion();
                    FenteRia.Log.TraceInformation("Firmware version is" + firmware + ".");
                }
                catch (TimeoutException)
                {
                    // On the last attempt, a timeout becomes an InvalidOperationException. Earlier
                    // timeouts fall through to the next try.
                    if (i >= retry - 1)
                    {
                        throw new InvalidOperationException("Unable to read firmware from PB.");
                    }
                    continue;
                }
                // Leaves the loop after the first successful read.
                break;
            }
            return firmware;
        }

        public void SwitchRobotConfiguration(IRobotConfiguration configuration)
        {
            this.m_robot.UpdateRobotConfiguration(configuration);
        }

        internal PumpChannel GetPumpChannelFromId(string id)
        {
            if (id == PhenocyclerPumpLayout.CANNULA_ID)
            {
                return PumpChannel.Cannula;
            }

            // The cannula and first sample chamber IDs are checked before the bottle layout, so
            // those IDs always win over a bottle with the same ID.
            if (id == this.SampleChamber.ID)
            {
                return PumpChannel.SampleChamber1;
            }

            // The second sample chamber is looked up only on layout version 2, because
            // SampleChamber2 throws on layout version 1.
            if (this.LayoutVersion == 2)
            {
                if (id == SampleChamber2.ID)
                {
                    return PumpChannel.SampleChamber2;
                }
            }
            return this.m_bottleLayout.GetPumpChannelFromId(id);
        }

        //We will not close the api handle since we are not destroying the instrument - we are just bringing it down to
        //a lower state (so the app doesn't have to terminate in order to do a reset)
        public void Shutdown()
        {
            // Shutdown clears only the Initialized flag. The instrument stays Connected and can be
            // initialized again without reconnecting.
            this.m_peripherals?.Shutdown();
            this.m_pump?.Shutdown();
            this.m_robot?.Shutdown();
            m_status &= ~InstrumentReadiness.Initialized;
        }

        public void Disconnect()
        {
            this.m_peripherals?.Disconnect();
            this.m_pump?.Disconnect();
            this.m_robot?.Disconnect();
            // This clears both flags, whatever the previous state was.
            m_status = InstrumentReadiness.NotConnected;
        }

        /// <summary>
        /// Performs final clean up on termination.
        /// </summary>
        public void Dispose()
        {
            this.m_peripherals?.Dispose();
            // The fields are nulled so that later Shutdown or Disconnect calls skip the disposed
            // parts through their null-conditional calls.
            this.m_peripherals = null;
            this.m_pump?.Dispose();
            this.m_pump = null;
            this.m_robot?.Dispose();
            this.m_robot = null;
        }

        /// <summary>
        /// Loads instrument concrete class from a serialized file
        /// </summary>
        public static Instrument LoadFromFile()
        {
            return LoadFromFile(ConfigFilePath);
        }

        /// <summary>
        /// Loads instrument concrete class from a serialized file
        /// </summary>
        internal static Instrument LoadFromFile(string configPath)
        {
            // ConfigPath is set after deserialization, so the setters called on a loaded instance
            // save back to the same file.
            Instrument instrument = Serializer.DeserializeFromFile<Instrument>(configPath, SerializedName);
            instrument.ConfigPath = configPath;
            return instrument;
        }

        /// <summary>
        /// Serialize instrument concrete class into an assigned file
        /// </summary>
        /// <param name="path">Specify serialize destination file</param>
        public void SaveToFile(string path)
        {
            if (!string.IsNullOrEmpty(path))
                Serializer.SerializeToFile(path, this, SerializedName);
        }

        /// <summary>
        /// Get instrument encoder positions (z in Microns, xy in Pixels)
        /// </summary>
        /// <returns>(z in Microns, xy in Pixels)</returns>
        public PointD_3D GetEncoderPosition()
        {
            // The returned point mixes units: X and Y are encoder pixels, while Z is in microns.
            Point xy = this.m_robot.GetEncoderPositionXY();
            int z = this.m_robot.GetEncoderPositionZ();

            return new PointD_3D(xy.X, xy.Y, z);
        }

        /// <summary>
        /// A High door input means the door is open; any other input state reads as Closed.
        /// </summary>
        public DoorState DoorStatus => this.m_peripherals.GetDigitalInput(DigitalInputChannel.Door) == DigitalInputState.High ? DoorState.Open : DoorState.Closed;

        public void LatchDoor(bool locked)
        {
            this.m_peripherals.SelectChannel(DigitalOutputChannel.Door, locked ? State.Active : State.Inactive);
        }

        #region Serialization

        public void Serialize(Serializer ser)
        {
            // The key order and names must stay matched with Deserialize. The version written here
            // decides which branch Deserialize takes.
            ser.Serialize(SERIALIZATION_VERSION, VersionKey);
            ser.Serialize(LayoutVersion, LayoutVersionKey);
            ser.Serialize(m_bottleLayout, BottleLayoutKey);
            ser.Serialize(_serializableDeckPositions, DeckPositionsKey);
            ser.Serialize(_gramsPerVolt, GramsPerVoltKey);
            ser.Serialize(_vacuumTareVoltage, VacuumTareVoltageKey);
            ser.Serialize(_kpaPerVoltOver100, KPaPerVoltKey);
        }

        public void Deserialize(Serializer ser)
        {
            // Version 1 files have no layout version or bottle layout keys. They are always
            // treated as layout version 1, with tares rebuilt from the NominalVoltages and
            // BottleTares dictionaries.
            int version = ser.Deserialize<int>(VersionKey);
            if (version != 1 && version != 2)
            {
                throw SerializerUtilities.MakeBadVersionException(this, version, SerializedName);
            }

            if (version == 2)
            {
                // A version 2 file stores its layout version. A stored value other than 1 or 2
                // leaves the layouts and robot configuration unassigned.
                SetLayoutVersion(ser.Deserialize<int>(LayoutVersionKey));
                if (LayoutVersion == 1)
                {
                    m_bottleLayout = ser.Deserialize<BottleLayout1>(BottleLayoutKey);
                    m_deckLayout = new DeckLayout1();
                    m_pumpLayout = new PumpLayout1();
                    m_robotConfiguration = new RobotConfigurationVer1();
                }
                if (LayoutVersion == 2)
                {
                    m_bottleLayout = ser.Deserialize<BottleLayout2>(BottleLayoutKey);
                    m_deckLayout = new DeckLayout2();
                    m_pumpLayout = new PumpLayout2();
                    m_robotConfiguration = new RobotConfigurationVer2();
                }
            }

            _serializableDeckPositions = ser.Deserialize<Dictionary<string, PointD_3D>>(DeckPositionsKey);
            // Files written without a Home entry get one at the origin, so lookups of the Home
            // location never fail on older files.
            if (!_serializableDeckPositions.ContainsKey(OriginDeckPositionKey))
            {
                _serializableDeckPositions.Add(OriginDeckPositionKey, new PointD_3D(0d, 0d, 0d));
            }

            if (version == 1)
            {
                SetLayoutVersion(1);
                // This must be created before the bottle properties below are read, because they
                // resolve through m_bottleLayout.
                m_bottleLayout = new BottleLayout1();

                // A dictionary lookup throws KeyNotFoundException if a version 1 file lacks the ID
                // of any of these four weighed bottles.
                Dictionary<string, double> nominalVoltages = ser.Deserialize<Dictionary<string, double>>(NominalVoltagesKey);
                m_bottleLayout.SetFixtureTareForWeighedBottle(this.WaterBottle, nominalVoltages[this.WaterBottle.ID]);
                m_bottleLayout.SetFixtureTareForWeighedBottle(this.WasteBottle, nominalVoltages[this.WasteBottle.ID]);
                m_bottleLayout.SetFixtureTareForWeighedBottle(this.DmsoBottle, nominalVoltages[this.DmsoBottle.ID]);
                m_bottleLayout.SetFixtureTareForWeighedBottle(this.BufferBottle, nominalVoltages[this.BufferBottle.ID]);

                Dictionary<string, double> bottleTares = ser.Deserialize<Dictionary<string, double>>(BottleTaresKey);
                m_bottleLayout.SetBottleTareForWeighedBottle(this.WaterBottle, bottleTares[this.WaterBottle.ID]);
                m_bottleLayout.SetBottleTareForWeighedBottle(this.WasteBottle, bottleTares[this.WasteBottle.ID]);
                m_bottleLayout.SetBottleTareForWeighedBottle(this.DmsoBottle, bottleTares[this.DmsoBottle.ID]);
                m_bottleLayout.SetBottleTareForWeighedBottle(this.BufferBottle, bottleTares[this.BufferBottle.ID]);

                m_deckLayout = new DeckLayout1();
                m_pumpLayout = new PumpLayout1();
                m_robotConfiguration = new RobotConfigurationVer1();
            }

            _gramsPerVolt = ser.Deserialize<double>(GramsPerVoltKey);
            _vacuumTareVoltage = ser.Deserialize<double>(VacuumTareVoltageKey);
            _kpaPerVoltOver100 = ser.Deserialize<double>(KPaPerVoltKey);

            // The hardware objects are built last, because the pump and robot depend on the layout
            // and configuration chosen above. The private constructor does not create them.
            this.m_pump = new CavroPump(this.m_pumpLayout);
            this.m_peripherals = new Peripherals();
            this.m_robot = new Robot(m_robotConfiguration);
        }

        #endregion Serialization

        #region IFluidic Defined Robot functionality.

        /// <summary>
        /// Full path of the instrument configuration file
        /// </summary>
        public static string ConfigFilePath => Path.Combine(AppDataFolder, ConfigFilename);

        private static string AppDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ConfigFolderName);

        /// <summary>
        /// Get the XY position of the specified instrument location (in Microns)
        /// </summary>
        /// <param name="loc"></param>
        /// <returns>XY (in Microns)</returns>
        public Point GetXYPosition(DeckLocation loc)
        {
            if (loc == null)
            {
                throw new ArgumentNullException(nameof(loc));
            }

            //reservoir check - single wells directly indexed. Dual wells need logic.
            if (loc.Name.Contains(DeckLayout.RESERVOIR_KEY))
            {
                return this.GetPositionFromWellPlatePositioner(loc).XY.ToPoint;
            }
            else if (this.m_deckLayout.m_serializableDeckPositions.Contains(loc.Name))
            {
                return _serializableDeckPositions[loc.Name].XY.ToPoint;
            }

            throw new ArgumentException($"{nameof(m_deckLayout)} does not have data for the given location!");
        }

        /// <summary>
        /// Get Z value at instrument location (in Microns)
        /// </summary>
        /// <param name="loc"></param>
        /// <returns>Z (in Microns)</returns>
        public int GetHeight(DeckLocation loc)
        {
            //throw exception if invalid param
            if (loc == null)
            {
                throw new ArgumentNullException(nameof(loc), $"{nameof(loc)} cannot be null!");
            }

            //reservoir check - single wells directly indexed. Dual wells need logic.
            if (loc.Name.Contains(DeckLayout.RESERVOIR_KEY))
            {
                // The stored Z is a double and is rounded to whole microns, so 1234.5 becomes 1234
                // under banker's rounding.
                return (int)Math.Round(this.GetPositionFromWellPlatePositioner(loc).Z);
            }
            else if (this.m_deckLayout.m_serializableDeckPositions.Contains(loc.Name))
            {
                return (int)Math.Round(_serializableDeckPositions[loc.Name].Z);
            }

            throw new ArgumentException($"{nameof(m_deckLayout)} does not have data for the given location!");
        }

        /// <summary>
        /// Set the XY position for particular instrument location (in microns)
        /// </summary>
        /// <param name="loc">instrument location</param>
        /// <param name="positionMicrons">XY value</param>
        public void SetXYLocation(DeckLocation loc, Point positionMicrons)
        {
            ValidateDeckLocation(loc); // throws ArgumentException

            //do not change Z, just xy
            double z = _serializableDeckPositions[loc.Name].Z;
            _serializableDeckPositions[loc.Name] = new PointD_3D(positionMicrons, z);

            SaveToFile(ConfigPath);
        }

        /// <summary>
        /// Set the Z value for particular instrument location (in microns)
        /// </summary>
        /// <param name="loc">instrument location</param>
        /// <param name="heightMicrons">Z value</param>
        public void SetHeight(DeckLocation loc, int heightMicrons)
        {
            // Zero is rejected as well as negative values; only heights of 1 µm or more are
            // accepted.
            if (heightMicrons <= 0)
            {
                throw new ArgumentException("Height cannot be negative!");
            }

            ValidateDeckLocation(loc); // throws ArgumentException

            // A reservoir name expands to all of its named locations, and each gets the same
            // height with XY unchanged.
            if (this.m_deckLayout.IsReservoir(loc.Name))
            {
                List<string> locations = this.m_deckLayout.GetLocationsForReservoir(loc.Name);
                SetReservoirLocationsHeight(locations, heightMicrons);
            }
            else
            {
                // do not change XY, just z
                PointD xy = _serializableDeckPositions[loc.Name].XY;
                _serializableDeckPositions[loc.Name] = new PointD_3D(xy, heightMicrons);
            }
            // Every setter persists immediately. SaveToFile silently does nothing when ConfigPath
            // is null or empty, for example on an instance created with the public constructor and
            // never given a path.
            SaveToFile(ConfigPath);
        }

        /// <summary>
        /// Get instrument's current position (xy, of the robot coordinate in microns)
        /// </summary>
        /// <returns>xy, of the robot coordinate in microns</returns>
        public Point GetMotorXYPositionInMicrons()
        {
            return this.m_robot.GetMotorXYPositionInMicrons();
        }

        /// <summary>
        /// Get instrument's current position (z, in microns)
        /// </summary>
        /// <returns>z, in microns</returns>
        public uint GetMotorZPositionInMicrons()
        {
            // The robot's Z value is cast to uint, so a negative Z would wrap around to a large
            // value.
            return (uint)this.m_robot.GetMotorZPositionInMicrons();
        }

        /// <summary>
        /// Moves the robot to the "Home" instrument position at its stored height
        /// </summary>
        public void MoveToHome()
        {
            this.MoveToZ(this.Home, this.GetHeight(this.Home));
        }

        /// <summary>
        /// Reset the amount retry count for lost steps issue
        /// </summary>
        public void ResetLostStepsRetryCount()
        {
            m_lostStepsRetryCount = 0;
        }

        /// <summary>
        /// Move the cannula to the specified XY location (in microns).
        /// </summary>
        /// <param name="positionMicrons"></param>
        public void MoveToXY(Point positionMicrons)  //added for sample chamber code
        {
            // This move uses a Z of 0. It bypasses the lost-steps retry and the encoder
            // tolerances.
            m_robot.MoveTo(positionMicrons, 0);
        }

        /// <summary>
        /// move to absolute pos; -1 for any Z different from current Z
        /// </summary>
        /// <param name="loc"></param>
        /// <param name="heightMicrons"></param>
        /// <param name="encoderXYTol"></param>
        /// <param name="encoderZTol"></param>
        public void MoveToZ(DeckLocation loc, int heightMicrons, int? encoderXYTol = null, int? encoderZTol = null)
        {
            // The retry counter is checked before every attempt, including the recursive one
            // below. Once it exceeds MAX_LOST_STEPS_RETRIES, the move throws the irrecoverable
            // exception instead of trying again. Only ResetLostStepsRetryCount sets it back to
            // zero; a successful move does not.
            CheckLostStepsRetryCounter();
            try
            {
                m_robot.MoveTo(GetXYPosition(loc), heightMicrons, encoderXYTol, encoderZTol);
            }
            catch (RobotLostStepsException exception)
            {
                // Each lost-steps failure raises the shared counter before the recovery attempt,
                // which bounds the recursion below.
                int retry = m_lostStepsRetryCount + 1;
                m_lostStepsRetryCount = retry;

                int offsetAroundHome = 3 * GlobalVariables.MillimeterToMicron;
                SizeD sizeAroundHome = new SizeD(offsetAroundHome, offsetAroundHome);
                // The back-off distance is 3 mm plus the absolute distance the robot lost on each
                // axis. For example, lost steps of (-200, 50) µm give a move to 3 mm + 200 µm in X
                // and 3 mm + 50 µm in Y, so the robot clears the error before homing.
                SizeD fullError = sizeAroundHome + new SizeD(Math.Abs(exception.DistanceXY.Width), Math.Abs(exception.DistanceXY.Height));
                int fullErrorZ = offsetAroundHome + Math.Abs(exception.DistanceZ);

                // The robot backs off near home, re-homes all axes, then retries the same move
                // with the same tolerances. Homing must come before the retry so the motor
                // positions match the encoders again.
                MoveNearHome(fullError, fullErrorZ);
                this.m_robot.HomeAll();
                // This recursive call goes through CheckLostStepsRetryCounter, so repeated
                // failures end in RobotIrrecoverableLostStepsException rather than looping
                // forever.
                MoveToZ(loc, heightMicrons, encoderXYTol, encoderZTol);
            }
            //Do not catch Robot Irrecoverable Lost Steps Exception - we are finished with respect to this issue.
        }

        /// <summary>
        /// move to absolute pos; -1 for any Z different from current Z - NO RETRY
        /// like this, without homing and relative moving.
        /// </summary>
        public void MoveToZNoRetry(DeckLocation loc, int heightMicrons, int? encoderXYTol = null, int? encoderZTol = null)
        {
            // A lost-steps failure propagates straight to the caller, and the retry counter is
            // neither checked nor changed.
            m_robot.MoveTo(GetXYPosition(loc), heightMicrons, encoderXYTol, encoderZTol);
        }

        /// <summary>
        /// Get how much is the amount of missed Robot operating point
        /// </summary>
        /// <param name="axis"></param>
        /// <returns></returns>
        public int GetNumberOfMissedMicrons(RobotEnums.Axis axis)
        {
            return m_robot.GetNumberOfMissedMicrons(axis);
        }

        /// <summary>
        /// "Private" helper function checks the class member m_lostStepsRetryCount against an upper bound
        /// If exceeded logs an irrecoverable error passing it back up the call stack.
        /// </summary>
        private void CheckLostStepsRetryCounter()
        {
            // The check is strictly greater-than, so retries continue while the count is at or
            // below MAX_LOST_STEPS_RETRIES.
            if (m_lostStepsRetryCount > MAX_LOST_STEPS_RETRIES)
            {
                string message = $"{Event.Error.Instrument.Fluidics.MoveFailed.ToEventString()} after {MAX_LOST_STEPS_RETRIES} retries. Please restart your instrument!";
                Log.TraceError(message);
                throw new RobotIrrecoverableLostStepsException(message);
            }
        }

        public void MoveNearHome(SizeD micronsFromHomeXY, int micronsFromHomeZ)
        {
            // move out of way (subsequent method will home all)
            var offsetFromHome = micronsFromHomeXY.ToPointD.ToPoint;
            this.m_robot.MoveTo(offsetFromHome, micronsFromHomeZ);
        }

        public void FineMoveX(RobotEnums.FineMoveDirection direction, RobotEnums.FineMoveStepSize stepSize)
        {
            this.m_robot.FineMoveX(direction, stepSize);
        }

        /// <summary>
        /// Fine move along the Y axis
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="stepSize"></param>
        public void FineMoveY(RobotEnums.FineMoveDirection direction, RobotEnums.FineMoveStepSize stepSize)
        {
            this.m_robot.FineMoveY(direction, stepSize);
        }

        /// <summary>
        /// Fine move along the Z axis
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="stepSize"></param>
        public void FineMoveZ(RobotEnums.FineMoveDirection direction, RobotEnums.FineMoveStepSize stepSize)
        {
            this.m_robot.FineMoveZ(direction, stepSize);
        }

        internal void SetXYZLocation(DeckLocation loc, PointD_3D xyz)
        {
            ValidateDeckLocation(loc); // throws ArgumentException
            // Unlike the public setters, this replaces all three coordinates and does not save to
            // file.
            _serializableDeckPositions[loc.Name] = xyz;
        }

        /// <summary>
        /// Internal method (private) used to get the position of the well plate locator.
        /// </summary>
        /// <param name="loc">well to get position for</param>
        /// <returns>the position in XYZ coordinates</returns>
        private PointD_3D GetPositionFromWellPlatePositioner(DeckLocation loc)
        {
            // All three corner positions must already be calibrated. A missing key throws
            // KeyNotFoundException.
            var upperLeft = _serializableDeckPositions[DeckLayout.LOC_96_WELL_UPPER_LEFT];
            var bottomLeft = _serializableDeckPositions[DeckLayout.LOC_96_WELL_BOTTOM_LEFT];
            var bottomRight = _serializableDeckPositions[DeckLayout.LOC_96_WELL_BOTTOM_RIGHT];
            double skewTolerance = ConfigVariables.WellPlateScaleTolerance;
            double scaleTolerance = ConfigVariables.WellPlateSkewTolerance;
            int zRangeMax = ConfigVariables.WellPlateZRangeMax;

            Plate96Locator plateLocator = new Plate96Locator(upperLeft, bottomLeft, bottomRight, skewTolerance, scaleTolerance, zRangeMax);

            // This cast assumes every reservoir location is a Well. Any other DeckLocation whose
            // name contains the reservoir key throws InvalidCastException.
            return plateLocator.WellLocation(((Well)loc).Row, ((Well)loc).Col);
        }

        /// <summary>
        /// Internal method (private) to set the height of all the given locations - provided they ar all reservoirs
        /// </summary>
        /// <param name="locs"></param>
        /// <param name="height"></param>
        private void SetReservoirLocationsHeight(List<string> locs, int height)
        {
            foreach (var loc in locs)
            {
                PointD_3D temp = _serializableDeckPositions[loc];
                _serializableDeckPositions[loc] = new PointD_3D(temp.XY, height);
            }
        }

        /// <summary>
        /// Internal method that validates that the given Deck Location is good - throws an exception if it's invaid.
        /// </summary>
        /// <param name="loc">DeckLocation to be validated</param>
        private void ValidateDeckLocation(DeckLocation loc)
        {
            if (loc == null)
            {
                throw new ArgumentNullException(nameof(loc), $"{nameof(loc)} cannot be null!");
            }

            // Generic reservoir names are rejected here. Callers must pass one of the named
            // reservoir locations that the layout stores.
            if (!this.m_deckLayout.m_serializableDeckPositions.Contains(loc.Name))
            {
                if (loc.Name.Contains(DeckLayout.RESERVOIR_KEY) == true)
                {
                    throw new ArgumentException("Reservoir locations must be decoded into named reservoir locations!");
                }
                else
                {
                    throw new ArgumentException($"{nameof(m_deckLayout)} does not have data for the given location!");
                }
            }
        }

        #endregion IFluidic Defined Robot functionality.

        #region IFluidic Defined Pump functionality.

        /// <summary>
        /// moves the cannula to and aspirates from the provided well location.
        /// </summary>
        /// <param name="from">deck location to move the pump to and retrieve solution from</param>
        /// <param name="amountUl">volume to be retrieved from the location, in micro liters</param>
        /// <param name="speedCode">syringe pump displacement rate</param>
        public void Retrieve(Well from, int amountUl, int speedCode)
        {
            // Moves use the configured encoder tolerances, and the cannula channel is selected
            // only after the robot arrives.
            MoveToZ(from, GetHeight(from), ConfigVariables.RobotEncoderXYTolerance, ConfigVariables.RobotEncoderZTolerance);
            m_pump.SelectPort(PumpChannel.Cannula);
            m_pump.Withdraw(amountUl, speedCode);
        }

        /// <summary>
        /// Aspirates from the pump channel connected to the given bottle
        /// </summary>
        /// <param name="from"></param>
        /// <param name="amountUl"></param>
        /// <param name="speedCode"></param>
        public void RetrieveReagent(Bottle from, int amountUl, int speedCode)
        {
            // The bottle's ID is mapped to a pump channel through GetPumpChannelFromId, which
            // throws or fails in the bottle layout for IDs it does not know.
            PumpChannel channel = GetPumpChannelFromId(from.ID);
            RetrieveFromChannel(channel, amountUl, speedCode);
        }

        /// <summary>
        /// Aspirates from the given pump channel
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="amountUl"></param>
        /// <param name="speedCode"></param>
        public void RetrieveFromChannel(PumpChannel channel, int amountUl, int speedCode)
        {
            m_pump.SelectPort(channel);
            m_pump.Withdraw(amountUl, speedCode);
        }

        /// <summary>
        /// Dispense from the cannula at the specified well
        /// </summary>
        /// <param name="to"></param>
        /// <param name="amountUl"></param>
        /// <param name="speedCode"></param>
        public void Dispense(Well to, int amountUl, int speedCode)
        {
            MoveToZ(to, GetHeight(to), ConfigVariables.RobotEncoderXYTolerance, ConfigVariables.RobotEncoderZTolerance);
            m_pump.SelectPort(PumpChannel.Cannula);
            m_pump.Dispense(amountUl, speedCode);
        }

        public void Dispense(SampleChamber to, int amountUl, int speedCode)
        {
            this.EnableVacuum(VacuumSource.WastePort);
            PumpChannel pumpChannel = this.GetPortChannelForSampleChamber(to);
            m_pump.SelectPort(pumpChannel);
            m_pump.Dispense(amountUl, speedCode);
            // The vacuum stays on for half a second after the pump command so the dispensed liquid
            // clears before the valves close.
            System.Threading.Thread.Sleep(InstrumentUtils.SAMPLE_DISPENSE_WAIT); // make sure dispense finished
            DisableVacuum();
        }

        //Internal function that maps sample chamber numbers to pump channels
        private PumpChannel GetPortChannelForSampleChamber(SampleChamber sampleChamber)
        {
            // Only chamber indexes 0 and 1 map to pump channels.
            switch (sampleChamber.Index)
            {
                case 0:
                    return PumpChannel.SampleChamber1;

                case 1:
                    return PumpChannel.SampleChamber2;

                default:
                    throw new ArgumentException("Only 2 sample chambers are currently accepted!");
            }
        }

        /// <summary>
        /// locate the cannula over the waste and dispense away the remaining liquid.
        /// </summary>
        /// <param name="amountUl">the volume in microliters</param>
        /// <param name="speedCode">the speed at which you want the liquid moved</param>
        public void DisposeToWastePort(int amountUl, int speedCode)
        {
            this.EnableVacuum(VacuumSource.WastePort);
            MoveToZ(this.WastePort, this.GetHeight(this.WastePort), ConfigVariables.RobotEncoderXYTolerance, ConfigVariables.RobotEncoderZTolerance);

            m_pump.SelectPort(PumpChannel.Cannula);
            m_pump.Dispense(amountUl, speedCode);
            // After a waste dispense, the vacuum stays on for 3 s before it is switched off.
            System.Threading.Thread.Sleep(InstrumentUtils.WASTE_DISPENSE_WAIT); // make sure disposal finished

            this.DisableVacuum();
        }

        /// <summary>
        /// Retrieve aspirates from a well and moves it to the destination.
        /// </summary>
        /// <param name="from">The source well</param>
        /// <param name="to">The destinated well</param>
        /// <param name="amountUl">The amount volume of the solupion to be dispensed, in microliters</param>
        /// <param name="fromSpeedCode">The draw speed</param>
        /// <param name="toSpeedCode">The dispense seepd</param>
        /// <param name="pauseMilliSec">The pause between drawing and dispensing, in milliseconds</param>
        public void Transfer(Well from, Well to, int amountUl, int fromSpeedCode, int toSpeedCode, int pauseMilliSec)
        {
            Retrieve(from, amountUl, fromSpeedCode);
            // A zero or negative pause skips the wait entirely.
            if (pauseMilliSec > 0)
            {
                System.Threading.Thread.Sleep(pauseMilliSec);
            }
            Dispense(to, amountUl, toSpeedCode);
        }

        public void Transfer(Well from, SampleChamber to, int amountUl, int fromSpeedCode, int toSpeedCode, int pauseMilliSec)
        {
            // Vacuum is switched on before the aspiration, so the whole retrieve happens under
            // waste vacuum.
            EnableVacuum(VacuumSource.WastePort);

            Retrieve(from, amountUl, fromSpeedCode);
            if (pauseMilliSec > 0)
            {
                System.Threading.Thread.Sleep(pauseMilliSec);
            }
            Dispense(to, amountUl, toSpeedCode);

            System.Threading.Thread.Sleep(500); // don't turn off vacuum too quickly

            DisableVacuum();
        }

        /// <summary>
        /// Retrieve aspirates from a reagent bottle and moves it to the destination.
        /// </summary>
        /// <param name="from">The reagent bottle</param>
        /// <param name="to">The destinated well</param>
        /// <param name="amountUl">The amount volume of the solupion to be dispensed, in microliters</param>
        /// <param name="fromSpeedCode">The draw speed</param>
        /// <param name="toSpeedCode">The dispense seepd</param>
        /// <param name="pauseMilliSec">The pause between drawing and dispensing, in milliseconds</param>
        public void Transfer(Bottle from, Well to, int amountUl, int fromSpeedCode, int toSpeedCode, int pauseMilliSec)
        {
            RetrieveReagent(from, amountUl, fromSpeedCode);
            //Need to wait heres to make sure all sample has been aspirated;
            if (pauseMilliSec > 0)
            {
                System.Threading.Thread.Sleep(pauseMilliSec);
            }
            Dispense(to, amountUl, toSpeedCode);
        }

        public void Transfer(Bottle from, SampleChamber to, int amountUl, int fromSpeedCode, int toSpeedCode, int pauseMilliSec)
        {
            // Vacuum is switched on before the reagent is drawn.
            EnableVacuum(VacuumSource.WastePort);

            RetrieveReagent(from, amountUl, fromSpeedCode);
            if (pauseMilliSec > 0)
            {
                System.Threading.Thread.Sleep(pauseMilliSec);
            }
            Dispense(to, amountUl, toSpeedCode);

            System.Threading.Thread.Sleep(500); // dont turn off vacuum too quickly

            DisableVacuum();
        }

        public void SampleAgitate(int drawVolumeUl, int fromSpeedCode, int dispenseVolumeUl, int toSpeedCode, int pauseMilliSec)
        {
            this.EnableVacuum(VacuumSource.WastePort);
            // Agitation always works on the first sample chamber's channel, whatever the layout
            // version.
            this.m_pump.SelectPort(PumpChannel.SampleChamber1);
            this.m_pump.Withdraw(drawVolumeUl, fromSpeedCode);
            // This sleep runs even when pauseMilliSec is 0. A negative value makes Thread.Sleep
            // throw, except -1, which waits forever.
            System.Threading.Thread.Sleep(pauseMilliSec);
            this.m_pump.Dispense(dispenseVolumeUl, toSpeedCode);
            System.Threading.Thread.Sleep(500); // dont turn off vacuum too quickly
            DisableVacuum();
        }

        /// <summary>
        /// Will return Unknown until a reading has succeeded at least once.
        /// </summary>
        public LeakState LeakSensorState
        {
            get
            {
                // Layout version 1 has no leak sensor reading here, so the state stays Unknown.
                if (LayoutVersion == 1)
                {
                    return LeakState.Unknown;
                }

                try
                {
                    int sensorValue = LeakSensorValue;
                    LeakSensorReading reading = LeakUtils.GetLeakSensorReading(sensorValue);
                    // The new state is derived from the previous one as well as the current
                    // reading, so _curState carries history between calls.
                    LeakState state = LeakUtils.GetLeakSensorState(_curState, reading);

                    if (state != _curState)
                    {
                        string msg = $"Change in leak state, Prev: {_curState} -> Cur: {state}";
                        Log.TraceInformation(msg);
                    }
                    _curState = state;
                }
                catch (Exception e)
                {
                    Log.TraceWarning(e.Message);
                    Log.TraceWarning("Leak sensor reading error!");
                }
                return _curState;
            }
        }

        /// <summary>
        /// Reterieve Fluidic LeakSensor Reading Value
        /// </summary>
        public int LeakSensorValue
        {
            get
            {
                return GetLeakSensorReading();
            }
        }

        private int GetLeakSensorReading()
        {
            int sensorValue;
            try
            {
                sensorValue = m_peripherals.GetLeakSensorState();
                string msg = $"{Event.Error.Instrument.Fluidics.GetLeakSensorOk.ToEventString()} {sensorValue}";
                Log.TraceDebug(msg);
            }
            catch (Exception)
            {//either comm failure or sensor malfunction... 
                string errMsg = $"{Event.Error.Instrument.Fluidics.GetLeakSensorFailed.ToEventString()}";
                // Any failure from the board, whether communication or sensor, becomes an
                // InvalidOperationException. The original exception is not attached.
                throw new InvalidOperationException(errMsg);
            }
            return sensorValue;
        }

        public void ZeroPump(DeckLocation loc, string backfillBottleID)
        {
            // At the waste port, vacuum carries the expelled liquid away. At other locations, the
            // cannula is moved there first and vacuum stays off.
            bool isWastePort = loc.Name == this.WastePort.Name;

            if (isWastePort == false)
            {
                this.MoveToZ(loc, this.GetHeight(loc), ConfigVariables.RobotEncoderXYTolerance, ConfigVariables.RobotEncoderZTolerance);
            }
            else
            {
                this.EnableVacuum(VacuumSource.WastePort);
            }

            PumpChannel backfillPumpChannel = this.GetPumpChannelFromId(backfillBottleID);

            // Zeroing runs through the cannula channel, refills from the given bottle's channel,
            // and passes the friction constant in µL per micron.
            m_pump.ZeroPump(PumpChannel.Cannula, backfillPumpChannel, GlobalVariables.FrictionConstantUlPerMicron);
            // This wait comes before the vacuum is switched off.
            System.Threading.Thread.Sleep(3000); // make sure sensor reading is accurate showing no leak

            if (isWastePort == true)
            {
                this.DisableVacuum();
            }
        }

        public double VacuumTareVoltage
        {
            internal get { return _vacuumTareVoltage; }
            set
            {
                // The accepted range 0 to 5 V is inclusive at both ends.
                if (value > 5 || value < 0)
                {
                    throw new ArgumentException("Voltage must be between 0 and 5 V.");
                }

                this._vacuumTareVoltage = value;
                SaveToFile(ConfigPath);
            }
        }

        public double KPaPerVolt
        {
            internal get { return _kpaPerVoltOver100; }
            set
            {
                this._kpaPerVoltOver100 = value;
                SaveToFile(ConfigPath);
            }
        }

        public void EnableVacuum(VacuumSource source)
        {
            // Exactly one valve is opened: the waste valve for WastePort, the sample valve for any
            // other source. The vacuum pump is always switched on.
            State wasteValveActive = (source == VacuumSource.WastePort)?State.Active: State.Inactive;
            State sampleValveActive = (source == VacuumSource.WastePort) ? State.Inactive : State.Active;
            this.m_peripherals.SelectChannel(DigitalOutputChannel.VacuumPump, State.Active);
            this.m_peripherals.SelectChannel(DigitalOutputChannel.WasteValve, wasteValveActive);
            this.m_peripherals.SelectChannel(DigitalOutputChannel.SampleValve, sampleValveActive);
        }

        public void DisableVacuum()
        {
            // All three outputs are turned off, whichever source was enabled.
            this.m_peripherals.SelectChannel(DigitalOutputChannel.VacuumPump, State.Inactive);
            this.m_peripherals.SelectChannel(DigitalOutputChannel.WasteValve, State.Inactive);
            this.m_peripherals.SelectChannel(DigitalOutputChannel.SampleValve, State.Inactive);
        }

        /// <summary>
        /// Read Pump Manifold Pressure in KPa
        /// </summary>
        /// <returns></returns>
        public double ReadPumpVacuum()
        {
            ushort reading = m_peripherals.ReadSignal(AnalogInputChannel.PumpPressureSensor);
            // Index 5 is the slot in s_referenceVoltages used for the pump pressure sensor.
            return ConvertVacuumSensorReading(reading, channel: 5);        //physical index 0 ignored as we are always zero based
        }

        /// <summary>
        /// Read Waste Line Return Vacuum sensor in KPa
        /// </summary>
        /// <returns></returns>
        public double ReadReturnLineVacuum()
        {
            ushort reading = m_peripherals.ReadSignal(AnalogInputChannel.ReturnLinePressureSensor);
            // Index 0 is the slot in s_referenceVoltages used for the return-line sensor.
            return ConvertVacuumSensorReading(reading, channel: 0);        //physical index 0 ignored as we are always zero based
        }

        private double ConvertVacuumSensorReading(ushort reading, byte channel)
        {
            // The ADC reading is scaled by its channel's reference voltage over 4095, the full
            // scale of a 12-bit converter. For example, a reading of 2048 on a 5 V reference gives
            // about 2.5 V. The tare voltage is then subtracted and the result multiplied by the
            // kPa factor, so a tare of 0.5 V leaves 2.0 V to be scaled.
            double vin = reading * s_referenceVoltages[channel] / 4095d;
            // A reading equal to the tare voltage gives 0 kPa. Readings below the tare voltage
            // give negative values.
            return (vin - _vacuumTareVoltage) * _kpaPerVoltOver100;
        }

        #endregion IFluidic Defined Pump functionality.

        #region IFluidic Defined Presence Sensors functionality.

        /// <summary>
        /// Load cell scale factor, in grams per volt
        /// </summary>
        public double GramsPerVolt
        {
            internal get
            {
                return this._gramsPerVolt;
            }

            set
            {
                this._gramsPerVolt = value;
                SaveToFile(ConfigPath);
            }
        }

        /// <summary>
        /// Return the read voltage
        /// </summary>
        /// <param name="b">The bottle to be read voltage</param>
        /// <returns>The voltage represented by the input value</returns>
        public double SensedVoltage(Bottle b)
        {
            m_bottleLayout.ValidateBottle(b);
            AnalogInputChannel channel = m_bottleLayout.GetInputChannelForWeighedBottle(b);

            var rawReading = m_peripherals.ReadSignal(channel);
            // The reference voltage table is indexed by the analog channel value minus one, so the
            // enum's numbering must line up with the table.
            var totalVoltage = rawReading * s_referenceVoltages[(int)channel - 1] / 4095d;

            return totalVoltage;
        }

        /// <summary>
        /// Return gross value of load cell
        /// </summary>
        /// <param name="b">Specified bottle to get gross </param>
        /// <returns>Gross value</returns>
        public double GrossWeight(Bottle b)
        {
            m_bottleLayout.ValidateBottle(b);

            var totalVoltageEffect = SensedVoltage(b);
            var nominal = this.m_bottleLayout.GetFixtureTareForWeighedBottle(b);

            // Gross weight is the voltage above the fixture tare times grams per volt. For
            // example, 2.0 V sensed, 0.5 V tare and 100 g/V give 150 g.
            return (totalVoltageEffect - nominal) * _gramsPerVolt;
        }

        /// <summary>
        /// Return net value of load cell;
        /// </summary>
        /// <param name="b">Specified bottle to get value</param>
        /// <returns>net value of load cell</returns>
        public double NetWeight(Bottle b)
        {
            m_bottleLayout.ValidateBottle(b);
            // Net weight subtracts the empty-bottle tare in grams. With the example above and an
            // 80 g tare, the result is 70 g.
            return GrossWeight(b) - m_bottleLayout.BottleTareGrams[b.ID];
        }

        /// <summary>
        /// For setting the nominal values for each of our bottles...  these were historically hard-coded for the initial prototype.
        /// </summary>
        /// <param name="b">Specified bottel to be set</param>
        /// <param name="voltage">Specified voltage that represent a full-beaker</param>
        public void SetNominalVoltage(Bottle b, double voltage)
        {
            m_bottleLayout.SetFixtureTareForWeighedBottle(b, voltage);
            SaveToFile(ConfigPath);
        }

        /// <summary>
        /// For setting the bottle tare amounts
        /// </summary>
        /// <param name="b">Specified bottel to be set</param>
        /// <param name="weight">Specified weight that represent a full-beaker</param>
        public void SetBottleTare(Bottle b, double weight)
        {
            m_bottleLayout.SetBottleTareForWeighedBottle(b, weight);
            SaveToFile(ConfigPath);
        }

        #endregion IFluidic Defined Presence Sensors functionality.

        public enum DoorState
        {
            Closed = 0,
            Open = 1,
        }

        [Flags]
        public enum InstrumentReadiness
        {
            NotConnected = 0,
            Connected = 1,
            Initialized = 2,
        }

        internal enum LeakSensorReading
        {
            Low = 0,
            Mid = 1,
            High = 2,
        }

        public enum LeakState
        {
            Leaking = 0,
            Dry = 1,
            Unknown = 2,
        }
    }
}
