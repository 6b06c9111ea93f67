/*
 * Main instrument contract. It exposes the fixed deck objects: bottles, reservoir wells, sample
 * chambers, waste port, 96-well plate and home. It declares a connect, initialize, shutdown and
 * disconnect lifecycle, and fluid moves between those locations. It also covers bottle weighing,
 * vacuum control, door and leak sensing, and robot homing and configuration switching. It is
 * disposable, and IConfigurableInstrument extends it with lower-level robot control.
 */
using Prinera.Fluidics.Hardware;
using System;
using System.Threading;
using static Prinera.Fluidics.Instrument;

namespace Prinera.Fluidics
{
    public interface IInstrument : IDisposable
    {
        int LayoutVersion { get; }

        BufferBottle      BufferBottle      { get; }
        WaterBottle       WaterBottle       { get; }
        VacuumWasteBottle WasteBottle       { get; }
        DmsoBottle        DmsoBottle { get; }
        Cab1BufferBottle  Cab1Bottle        { get; }
        Cab2BufferBottle  Cab2Bottle        { get; }
        ACDBufferBottle   ACDBufferBottle   { get; }

        Well ReservoirLeftA1 { get; }
        Well ReservoirLeftB1 { get; }
        Well ReservoirLeftC1 { get; }

        Well ReservoirLeftA2 { get; }
        Well ReservoirLeftB2 { get; }
        Well ReservoirLeftC2 { get; }

        Well ReservoirLeftA4 { get; }
        Well ReservoirLeftB4 { get; }
        Well ReservoirLeftC4 { get; }

        Well ReservoirRightA1 { get; }
        Well ReservoirRightB1 { get; }

        SampleChamber SampleChamber { get; }
        SampleChamber SampleChamber2 { get; }

        WastePort      WastePort      { get; }
        Plate96        Plate96        { get; }
        Home           Home           { get; }

        bool IsConnected { get; }
        bool IsInitialized { get; }

        void Connect();
        void Initialize();
        void Shutdown();
        void Disconnect();

        /// <summary>
        /// Volume and speed parameters are integers; their names mark volumes as microliters and
        /// speeds as codes.
        /// </summary>
        void Retrieve(Well from, int volume, int speed);
        void RetrieveReagent(Bottle from, int amountUl, int speedCode);
        void Dispense(Well to, int amountUl, int speedCode);
        void Dispense(SampleChamber to, int amountUl, int speedCode);
        void DisposeToWastePort(int volume, int dispense_speed);
        /// <summary>
        /// Transfer overloads pair a well or bottle source with a well or sample chamber
        /// destination. Each takes separate draw and dispense speeds plus a wait in milliseconds.
        /// </summary>
        void Transfer(Well from, Well to, int amountUl, int fromSpeedCode, int toSpeedCode, int pauseMilliSec);
        void Transfer(Well from, SampleChamber to, int amountUl, int fromSpeedCode, int toSpeedCode, int pauseMilliSec);
        void Transfer(Bottle from, Well location, int volume, int draw_speed, int dispense_speed, int draw_wait_time);
        void Transfer(Bottle from, SampleChamber to, int amountUl, int fromSpeedCode, int toSpeedCode, int pauseMilliSec);

        /// <summary>
        /// Unlike Transfer, agitation takes separate draw and dispense volumes.
        /// </summary>
        void SampleAgitate(int drawVolumeUl, int fromSpeedCode, int dispenseVolumeUl, int toSpeedCode, int pauseMilliSec);
        void ZeroPump(DeckLocation loc, string backfillBottleName);
        /// <summary>
        /// Per-bottle scale readings; PhenoCyclerBottleLayout keeps the fixture voltage and bottle
        /// weight tares for weighed bottles.
        /// </summary>
        double SensedVoltage(Bottle b);
        double GrossWeight(Bottle b);
        double NetWeight(Bottle b);

        /// <summary>
        /// Takes one VacuumSource per call, while DisableVacuum takes none.
        /// </summary>
        void EnableVacuum(VacuumSource source);
        void DisableVacuum();
        double ReadPumpVacuum();
        double ReadReturnLineVacuum();

        DoorState DoorStatus { get; }
        void LatchDoor(bool locked);
        LeakState LeakSensorState { get; }
        int LeakSensorValue { get; }

        void ResetLostStepsRetryCount();
        void MoveToHome();
        /// <summary>
        /// Accepts any IRobotConfiguration, such as RobotConfigurationVer1 or
        /// RobotConfigurationVer2.
        /// </summary>
        void SwitchRobotConfiguration(IRobotConfiguration configuration);

        /// <summary>
        /// Both Sleep overloads take a cancellation token so that a wait can be cut short.
        /// </summary>
        void Sleep(int milliseconds, System.Threading.CancellationToken cancelToken);
        void Sleep(TimeSpan timeout, System.Threading.CancellationToken cancelToken);
    }
}
