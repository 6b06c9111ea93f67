// Stands in for the fluidics instrument hardware (XYZ robot with cannula, syringe pump with its
// valve, peripheral board with vacuum, valves, door latch and sensor, leak sensor and bottle load
// cells). The application loads it from FakeFluidicsInstruments.dll when its config sets
// UseFakeHardware. Calibration (deck positions, tares, layout version) lives in the instrument file
// and goes through the instrument's own serialization; the hardware is simulated with real state.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using FenteRia;
using Prinera.Fluidics;
using Prinera.Fluidics.Hardware;
using static Prinera.Fluidics.Instrument;

namespace Fluidics.Test
{
    public class FluidicsTester : IConfigurableInstrument
    {
        /// <summary>Vacuum the simulated pump pulls while it runs, in kPa (gauge).</summary>
        private const double VacuumKPa = -60.0;
        /// <summary>Leak sensor counts of a dry sensor.</summary>
        private const int DryLeakSensorCounts = 1000;
        private const string SimulatedPort = "SIMULATED";
        private const string SimulatedFirmware = "simulated";

        private readonly Instrument _calibration;
        private readonly object _lock = new object();

        private IRobotConfiguration _robotConfiguration;
        private bool _connected;
        private bool _initialized;

        private Point _xy;
        private int _z;

        /// <summary>Peripheral board digital outputs, one bit per DigitalOutputChannel, High = 1.</summary>
        private int _digitalOutputs;
        /// <summary>The door itself: shut, or opened by the operator.</summary>
        private bool _doorOpen;
        /// <summary>Bottles the operator has taken off their load cells, by bottle ID.</summary>
        private readonly HashSet<string> _bottlesOffStation = new HashSet<string>();
        private LeakState _leakState = LeakState.Unknown;

        private bool _vacuumPumpOn;
        private bool _wasteValveOpen;
        private bool _sampleValveOpen;

        private PumpChannel? _selectedPort;
        private int _syringeUl;
        private readonly Dictionary<PumpChannel, int> _drawnUl = new Dictionary<PumpChannel, int>();
        private readonly Dictionary<PumpChannel, int> _dispensedUl = new Dictionary<PumpChannel, int>();
        /// <summary>Liquid in each bottle, in mL, by bottle ID. Reagent bottles start full, waste empty.</summary>
        private readonly Dictionary<string, double> _bottleMl = new Dictionary<string, double>();

        /// <param name="configPath">the instrument file holding the calibration</param>
        /// <param name="saveCalibration">true: calibration setters write the file back, as the real
        /// instrument does; false: changes stay in memory</param>
        public FluidicsTester(string configPath, bool saveCalibration)
        {
            InstrumentConfigFilePath = configPath;
            _calibration = Instrument.LoadFromFile(configPath);
            if (!saveCalibration)
            {
                _calibration.ConfigPath = null;
            }
        }

        /// <summary>Time a robot move takes, in milliseconds.</summary>
        public int Pause { get; set; }

        public string InstrumentConfigFilePath { get; }

        /// <summary>Microliters drawn through each pump port so far.</summary>
        public IReadOnlyDictionary<PumpChannel, int> DrawnUlByPort => _drawnUl;

        /// <summary>Microliters pushed out through each pump port so far.</summary>
        public IReadOnlyDictionary<PumpChannel, int> DispensedUlByPort => _dispensedUl;

        /// <summary>Whether the door latch output is driven (High), as LatchDoor(true) drives it.</summary>
        public bool IsDoorLatched => (_digitalOutputs & (1 << (int)DigitalOutputChannel.Door)) != 0;

        /// <summary>The operator pulls the door: it opens unless the latch holds it. Returns whether it opened.</summary>
        public bool OpenDoor()
        {
            _doorOpen = !IsDoorLatched;
            return _doorOpen;
        }

        /// <summary>The operator pushes the door shut.</summary>
        public void CloseDoor() => _doorOpen = false;

        /// <summary>The operator lifts a bottle off its load cell.</summary>
        public void RemoveBottle(Bottle b) => _bottlesOffStation.Add(b.ID);

        /// <summary>The operator seats a bottle holding the given liquid on its load cell.</summary>
        public void PlaceBottle(Bottle b, double liquidMl)
        {
            _bottlesOffStation.Remove(b.ID);
            _bottleMl[b.ID] = liquidMl;
        }

        #region Layout and calibration (the instrument file)

        public int LayoutVersion => _calibration.LayoutVersion;
        public BufferBottle BufferBottle => _calibration.BufferBottle;
        public WaterBottle WaterBottle => _calibration.WaterBottle;
        public VacuumWasteBottle WasteBottle => _calibration.WasteBottle;
        public DmsoBottle DmsoBottle => _calibration.DmsoBottle;
        public Cab1BufferBottle Cab1Bottle => _calibration.Cab1Bottle;
        public Cab2BufferBottle Cab2Bottle => _calibration.Cab2Bottle;
        public ACDBufferBottle ACDBufferBottle => _calibration.ACDBufferBottle;
        public Well ReservoirLeftA1 => _calibration.ReservoirLeftA1;
        public Well ReservoirLeftB1 => _calibration.ReservoirLeftB1;
        public Well ReservoirLeftC1 => _calibration.ReservoirLeftC1;
        public Well ReservoirLeftA2 => _calibration.ReservoirLeftA2;
        public Well ReservoirLeftB2 => _calibration.ReservoirLeftB2;
        public Well ReservoirLeftC2 => _calibration.ReservoirLeftC2;
        public Well ReservoirLeftA4 => _calibration.ReservoirLeftA4;
        public Well ReservoirLeftB4 => _calibration.ReservoirLeftB4;
        public Well ReservoirLeftC4 => _calibration.ReservoirLeftC4;
        public Well ReservoirRightA1 => _calibration.ReservoirRightA1;
        public Well ReservoirRightB1 => _calibration.ReservoirRightB1;
        public SampleChamber SampleChamber => _calibration.SampleChamber;
        public SampleChamber SampleChamber2 => _calibration.SampleChamber2;
        public WastePort WastePort => _calibration.WastePort;
        public Plate96 Plate96 => _calibration.Plate96;
        public Home Home => _calibration.Home;
        public int SafeZRobotHeight => _calibration.SafeZRobotHeight;
        public int RobotMaxMoveZMicrons => _calibration.RobotMaxMoveZMicrons;
        public Dictionary<string, PumpChannel> AvailablePumpPorts => _calibration.AvailablePumpPorts;

        public Point GetXYPosition(DeckLocation loc) => _calibration.GetXYPosition(loc);
        public int GetHeight(DeckLocation loc) => _calibration.GetHeight(loc);
        public void SetXYLocation(DeckLocation loc, Point positionMicrons) => _calibration.SetXYLocation(loc, positionMicrons);
        public void SetHeight(DeckLocation loc, int heightMicrons) => _calibration.SetHeight(loc, heightMicrons);
        public void SetNominalVoltage(Bottle b, double voltage) => _calibration.SetNominalVoltage(b, voltage);
        public void SwitchRobotConfiguration(IRobotConfiguration configuration) => _robotConfiguration = configuration;

        #endregion

        #region Connection

        public bool IsConnected => _connected;
        public bool IsInitialized => _initialized;
        public string PeripheralFirmwareVersion { get; private set; }
        public string PumpFirmwareVersion { get; private set; }

        public void Connect()
        {
            if (_connected)
                throw new InvalidOperationException("Cannot connect instrument that is already connected.");
            _connected = true;
            PeripheralFirmwareVersion = SimulatedFirmware;
            PumpFirmwareVersion = SimulatedFirmware;
        }

        public void ConnectToPeripheralBoardOnly(out string portName)
        {
            CheckNotConnected();
            portName = SimulatedPort;
            PeripheralFirmwareVersion = SimulatedFirmware;
        }

        public void ConnectToPumpOnly(out string portName)
        {
            CheckNotConnected();
            portName = SimulatedPort;
            PumpFirmwareVersion = SimulatedFirmware;
        }

        public void ConnectToRobotOnly(out string portName)
        {
            CheckNotConnected();
            portName = SimulatedPort;
        }

        public void Initialize()
        {
            CheckConnected();
            if (_initialized)
                throw new InvalidOperationException("Cannot initialize instrument that has already been initialized.");
            InitializeRobot();
            InitializePeripherals();
            // The pump initializes over the waste port under vacuum, emptying the syringe there.
            MoveToZ(WastePort, GetHeight(WastePort));
            EnableVacuum(VacuumSource.WastePort);
            AddToWaste(_syringeUl);
            _syringeUl = 0;
            _selectedPort = PumpChannel.Cannula;
            DisableVacuum();
            _initialized = true;
        }

        public void InitializeRobot()
        {
            CheckConnected();
            MoveRobot(Point.Empty, 0);
        }

        public void InitializePeripherals()
        {
            CheckConnected();
        }

        public void Shutdown()
        {
            DisableVacuumOutputs();
            _initialized = false;
        }

        public void Disconnect()
        {
            DisableVacuumOutputs();
            _initialized = false;
            _connected = false;
        }

        public void Dispose()
        {
            Disconnect();
        }

        #endregion

        #region Robot

        public void ReHomeRobot()
        {
            CheckConnected();
            MoveRobot(Point.Empty, 0);
        }

        public void HomeFromCurrentPosition() => ReHomeRobot();

        public void MoveToHome() => MoveToZ(Home, GetHeight(Home));

        public void ResetLostStepsRetryCount()
        {
            // The simulated robot never loses steps, so there is no retry count to reset.
        }

        public int GetNumberOfMissedMicrons(RobotEnums.Axis axis) => 0;

        public Point GetMotorXYPositionInMicrons() => _xy;

        public uint GetMotorZPositionInMicrons() => (uint)_z;

        public PointD_3D GetEncoderPosition() => new PointD_3D(_xy.X, _xy.Y, _z);

        public void MoveToXY(Point positionMicrons) => MoveRobot(positionMicrons, 0);

        public void MoveToZ(DeckLocation loc, int heightMicrons, int? encoderXYTol = null, int? encoderZTol = null)
        {
            MoveRobot(GetXYPosition(loc), heightMicrons);
        }

        public void MoveToZNoRetry(DeckLocation loc, int heightMicrons, int? encoderXYTol = null, int? encoderZTol = null)
        {
            MoveRobot(GetXYPosition(loc), heightMicrons);
        }

        public void FineMoveX(RobotEnums.FineMoveDirection direction, RobotEnums.FineMoveStepSize stepSize)
        {
            MoveRobot(new Point(_xy.X + FineStep(direction, stepSize), _xy.Y), _z);
        }

        public void FineMoveY(RobotEnums.FineMoveDirection direction, RobotEnums.FineMoveStepSize stepSize)
        {
            MoveRobot(new Point(_xy.X, _xy.Y + FineStep(direction, stepSize)), _z);
        }

        public void FineMoveZ(RobotEnums.FineMoveDirection direction, RobotEnums.FineMoveStepSize stepSize)
        {
            MoveRobot(_xy, _z + FineStep(direction, stepSize));
        }

        private static int FineStep(RobotEnums.FineMoveDirection direction, RobotEnums.FineMoveStepSize stepSize)
        {
            // The step size's value is the distance in microns.
            return direction == RobotEnums.FineMoveDirection.Negative ? -(int)stepSize : (int)stepSize;
        }

        private void MoveRobot(Point xy, int z)
        {
            CheckConnected();
            if (xy.X < 0 || xy.Y < 0)
                throw new ArgumentException($"XY destination {xy} is outside the robot's travel.");
            if (z < 0 || z > RobotMaxMoveZMicrons)
                throw new ArgumentException($"Z destination must be between 0 and {RobotMaxMoveZMicrons} microns.");
            if (Pause > 0)
                Thread.Sleep(Pause);
            _xy = xy;
            _z = z;
        }

        #endregion

        #region Pump

        public void Retrieve(Well from, int volume, int speed)
        {
            MoveToZ(from, GetHeight(from));
            Withdraw(PumpChannel.Cannula, volume);
        }

        public void RetrieveReagent(Bottle from, int amountUl, int speedCode)
        {
            RetrieveFromChannel(_calibration.GetPumpChannelFromId(from.ID), amountUl, speedCode);
        }

        public void RetrieveFromChannel(PumpChannel channel, int amountUl, int speedCode)
        {
            Withdraw(channel, amountUl);
        }

        public void Dispense(Well to, int amountUl, int speedCode)
        {
            MoveToZ(to, GetHeight(to));
            Expel(PumpChannel.Cannula, amountUl);
        }

        public void Dispense(SampleChamber to, int amountUl, int speedCode)
        {
            EnableVacuum(VacuumSource.WastePort);
            Expel(ChannelFor(to), amountUl);
            // Liquid pushed through the chamber under vacuum ends in the waste bottle.
            AddToWaste(amountUl);
            DisableVacuum();
        }

        public void DisposeToWastePort(int volume, int dispense_speed)
        {
            EnableVacuum(VacuumSource.WastePort);
            MoveToZ(WastePort, GetHeight(WastePort));
            Expel(PumpChannel.Cannula, volume);
            AddToWaste(volume);
            DisableVacuum();
        }

        public void Transfer(Well from, Well to, int amountUl, int fromSpeedCode, int toSpeedCode, int pauseMilliSec)
        {
            Retrieve(from, amountUl, fromSpeedCode);
            Dispense(to, amountUl, toSpeedCode);
        }

        public void Transfer(Well from, SampleChamber to, int amountUl, int fromSpeedCode, int toSpeedCode, int pauseMilliSec)
        {
            Retrieve(from, amountUl, fromSpeedCode);
            Dispense(to, amountUl, toSpeedCode);
        }

        public void Transfer(Bottle from, Well location, int volume, int draw_speed, int dispense_speed, int draw_wait_time)
        {
            RetrieveReagent(from, volume, draw_speed);
            Dispense(location, volume, dispense_speed);
        }

        public void Transfer(Bottle from, SampleChamber to, int amountUl, int fromSpeedCode, int toSpeedCode, int pauseMilliSec)
        {
            RetrieveReagent(from, amountUl, fromSpeedCode);
            Dispense(to, amountUl, toSpeedCode);
        }

        public void SampleAgitate(int drawVolumeUl, int fromSpeedCode, int dispenseVolumeUl, int toSpeedCode, int pauseMilliSec)
        {
            EnableVacuum(VacuumSource.WastePort);
            Withdraw(PumpChannel.SampleChamber1, drawVolumeUl);
            Expel(PumpChannel.SampleChamber1, dispenseVolumeUl);
            DisableVacuum();
        }

        public void ZeroPump(DeckLocation loc, string backfillBottleName)
        {
            bool isWastePort = loc.Name == WastePort.Name;
            if (isWastePort)
                EnableVacuum(VacuumSource.WastePort);
            else
                MoveToZ(loc, GetHeight(loc));

            PumpChannel backfill = _calibration.GetPumpChannelFromId(backfillBottleName);
            // The syringe empties through the cannula, then refills to its operating point from the
            // backfill bottle.
            int expelled = _syringeUl;
            Expel(PumpChannel.Cannula, expelled);
            if (isWastePort)
                AddToWaste(expelled);
            int operatingPointUl = (int)(ConfigVariables.PumpOperatingPointMicrosteps * CavroPump.MillilitersPerDispenseUnit * 1000.0);
            Withdraw(backfill, operatingPointUl);

            if (isWastePort)
                DisableVacuum();
        }

        private PumpChannel ChannelFor(SampleChamber chamber)
        {
            switch (chamber.Index)
            {
                case 0: return PumpChannel.SampleChamber1;
                case 1: return PumpChannel.SampleChamber2;
                default: throw new ArgumentException("Only 2 sample chambers are currently accepted!");
            }
        }

        private void Withdraw(PumpChannel channel, int microliters)
        {
            lock (_lock)
            {
                SelectPort(channel);
                if (microliters < 0 || _syringeUl + microliters > Instrument.MAX_PUMP_VOLUME_UL)
                    throw new PumpErrorException(CavroErrorCode.InvalidOperand, $"draw {microliters} uL on port {channel}");
                _syringeUl += microliters;
                Add(_drawnUl, channel, microliters);
                Bottle bottle = BottleFor(channel);
                if (bottle != null)
                    _bottleMl[bottle.ID] = BottleMl(bottle) - microliters / 1000.0;
            }
        }

        private void Expel(PumpChannel channel, int microliters)
        {
            lock (_lock)
            {
                SelectPort(channel);
                if (microliters < 0 || microliters > _syringeUl)
                    throw new PumpErrorException(CavroErrorCode.InvalidOperand, $"dispense {microliters} uL on port {channel}");
                _syringeUl -= microliters;
                Add(_dispensedUl, channel, microliters);
            }
        }

        private void SelectPort(PumpChannel channel)
        {
            if (!_connected || !_initialized)
                throw new InvalidOperationException("Pump called before the instrument was connected and initialized.");
            if (!AvailablePumpPorts.ContainsValue(channel))
                throw new InvalidOperationException($"The port associated with channel {channel} is not available as an access port");
            _selectedPort = channel;
        }

        private static void Add(Dictionary<PumpChannel, int> totals, PumpChannel channel, int microliters)
        {
            totals.TryGetValue(channel, out int sum);
            totals[channel] = sum + microliters;
        }

        private void AddToWaste(int microliters)
        {
            VacuumWasteBottle waste = WasteBottle;
            _bottleMl[waste.ID] = BottleMl(waste) + microliters / 1000.0;
        }

        private double BottleMl(Bottle b)
        {
            if (!_bottleMl.TryGetValue(b.ID, out double ml))
            {
                ml = b is VacuumWasteBottle ? 0.0 : b.CapacityMl ?? 0.0;
                _bottleMl[b.ID] = ml;
            }
            return ml;
        }

        private Bottle BottleFor(PumpChannel channel)
        {
            switch (channel)
            {
                case PumpChannel.WaterBottle: return WaterBottle;
                case PumpChannel.DmsoBottle: return DmsoBottle;
                case PumpChannel.AC1BufferBottle: return BufferBottle;
                case PumpChannel.CAB1Bottle: return Cab1Bottle;
                case PumpChannel.CAB2Bottle: return Cab2Bottle;
                case PumpChannel.ACDBufferBottle: return ACDBufferBottle;
                default: return null;
            }
        }

        #endregion

        #region Load cells

        /// <summary>
        /// The load cell reads its own unloaded voltage plus the load on it (the empty bottle and its
        /// liquid, nothing when the bottle is off the station) scaled by the calibrated grams per
        /// volt. The stored fixture tare plays no part: it only takes effect in GrossWeight.
        /// </summary>
        public double SensedVoltage(Bottle b)
        {
            CheckConnected();
            _calibration.m_bottleLayout.ValidateBottle(b);
            AnalogInputChannel channel = _calibration.m_bottleLayout.GetInputChannelForWeighedBottle(b);
            // Each simulated cell has its own unloaded offset, as real cells and fixtures differ.
            double unloaded = 0.5 + 0.05 * (int)channel;
            double gramsPerVolt = _calibration.GramsPerVolt;
            double density = b is ReagentBottle reagent ? reagent.DensityInGramsPerCm3 : 1.0;
            double grams = _bottlesOffStation.Contains(b.ID) ? 0.0 : b.EmptyWeightGrams + BottleMl(b) * density;
            return gramsPerVolt > 0 ? unloaded + grams / gramsPerVolt : unloaded;
        }

        public double GrossWeight(Bottle b)
        {
            _calibration.m_bottleLayout.ValidateBottle(b);
            return (SensedVoltage(b) - _calibration.m_bottleLayout.GetFixtureTareForWeighedBottle(b)) * _calibration.GramsPerVolt;
        }

        public double NetWeight(Bottle b)
        {
            _calibration.m_bottleLayout.ValidateBottle(b);
            return GrossWeight(b) - _calibration.m_bottleLayout.BottleTareGrams[b.ID];
        }

        #endregion

        #region Peripherals

        public void EnableVacuum(VacuumSource source)
        {
            CheckConnected();
            _vacuumPumpOn = true;
            _wasteValveOpen = source == VacuumSource.WastePort;
            _sampleValveOpen = source != VacuumSource.WastePort;
        }

        public void DisableVacuum()
        {
            CheckConnected();
            DisableVacuumOutputs();
        }

        private void DisableVacuumOutputs()
        {
            _vacuumPumpOn = false;
            _wasteValveOpen = false;
            _sampleValveOpen = false;
        }

        /// <summary>Pump manifold pressure: the pump's vacuum while it runs, else ambient.</summary>
        public double ReadPumpVacuum()
        {
            CheckConnected();
            return _vacuumPumpOn ? VacuumKPa : 0.0;
        }

        /// <summary>Waste return line: under vacuum only while the pump runs with the waste valve open.</summary>
        public double ReadReturnLineVacuum()
        {
            CheckConnected();
            return _vacuumPumpOn && _wasteValveOpen ? VacuumKPa : 0.0;
        }

        /// <summary>
        /// As the instrument reads it: the door input bit is High while the door is open, and any
        /// other input reads Closed. A latched door is held shut, so it reads Closed.
        /// </summary>
        public DoorState DoorStatus
        {
            get
            {
                CheckConnected();
                int digitalInputs = _doorOpen ? 1 << (int)DigitalInputChannel.Door : 0;
                return (digitalInputs & (1 << (int)DigitalInputChannel.Door)) != 0 ? DoorState.Open : DoorState.Closed;
            }
        }

        /// <summary>Drives the door latch output High to lock, Low to release; releasing does not open the door.</summary>
        public void LatchDoor(bool locked)
        {
            CheckConnected();
            int bit = 1 << (int)DigitalOutputChannel.Door;
            _digitalOutputs = locked ? _digitalOutputs | bit : _digitalOutputs & ~bit;
        }

        public int LeakSensorValue
        {
            get
            {
                CheckConnected();
                return DryLeakSensorCounts;
            }
        }

        /// <summary>Same rule as the instrument: no sensor on layout 1, hysteresis otherwise.</summary>
        public LeakState LeakSensorState
        {
            get
            {
                if (LayoutVersion == 1)
                    return LeakState.Unknown;
                _leakState = LeakUtils.GetLeakSensorState(_leakState, LeakUtils.GetLeakSensorReading(LeakSensorValue));
                return _leakState;
            }
        }

        #endregion

        public void Sleep(int milliseconds, CancellationToken cancelToken)
        {
            ParallelTaskRunner.SleepWithCancel(milliseconds, cancelToken);
        }

        public void Sleep(TimeSpan timeout, CancellationToken cancelToken)
        {
            ParallelTaskRunner.SleepWithCancel((int)timeout.TotalMilliseconds, cancelToken);
        }

        private void CheckConnected()
        {
            if (!_connected)
                throw new InvalidOperationException("The instrument is not connected.");
        }

        private void CheckNotConnected()
        {
            if (_connected)
                throw new InvalidOperationException("Cannot connect instrument that is already connected.");
        }
    }
}
