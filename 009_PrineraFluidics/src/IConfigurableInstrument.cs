/*
 * Extends IInstrument with setup and calibration control. It covers robot and peripheral
 * initialization and rehoming, and raw motor and encoder positions in microns. It also covers
 * teaching XY positions and heights per DeckLocation, single-axis fine moves and bottle voltage
 * calibration. Finally, it can connect to the peripheral board, the pump or the robot alone.
 */
using Prinera.Fluidics.Hardware;
using FenteRia;
using System.Collections.Generic;
using System.Drawing;

namespace Prinera.Fluidics
{
    public interface IConfigurableInstrument : IInstrument
    {
        int SafeZRobotHeight { get; }
        int RobotMaxMoveZMicrons { get; }

        void InitializeRobot();
        void InitializePeripherals();
        void ReHomeRobot();
        void RetrieveFromChannel(PumpChannel channel, int amountUl, int speedCode);

        void HomeFromCurrentPosition();
 
        Point GetMotorXYPositionInMicrons();
        uint GetMotorZPositionInMicrons();
        Point GetXYPosition(DeckLocation loc);
        int GetHeight(DeckLocation loc);
        PointD_3D GetEncoderPosition();
        /// <summary>
        /// Counterparts of GetXYPosition and GetHeight, each taking a micron value for one
        /// DeckLocation.
        /// </summary>
        void SetXYLocation(DeckLocation loc, Point positionMicrons);
        void SetHeight(DeckLocation loc, int heightMicrons);
        void MoveToXY(Point positionMicrons);
        /// <summary>
        /// MoveToZ and MoveToZNoRetry take identical arguments; both encoder tolerances are
        /// optional and default to null.
        /// </summary>
        void MoveToZ(DeckLocation loc, int heightMicrons, int? encoderXYTol = null, int? encoderZTol = null);
        void MoveToZNoRetry(DeckLocation loc, int heightMicrons, int? encoderXYTol = null, int? encoderZTol = null);
        int GetNumberOfMissedMicrons(RobotEnums.Axis axis);
        void FineMoveX(RobotEnums.FineMoveDirection direction, RobotEnums.FineMoveStepSize stepSize);
        void FineMoveY(RobotEnums.FineMoveDirection direction, RobotEnums.FineMoveStepSize stepSize);
        void FineMoveZ(RobotEnums.FineMoveDirection direction, RobotEnums.FineMoveStepSize stepSize);
        
        void SetNominalVoltage(Bottle b, double voltage);
 
        /// <summary>
        /// Each of the three single-board connect calls returns a port name through its out
        /// parameter.
        /// </summary>
        void ConnectToPeripheralBoardOnly(out string portName);
        void ConnectToPumpOnly(out string portName);
        void ConnectToRobotOnly(out string portName);
        string PeripheralFirmwareVersion { get; }
        string PumpFirmwareVersion { get; }
        Dictionary<string, PumpChannel> AvailablePumpPorts { get; }
    }
}
