/*
 * Defines the enums and interfaces for hardware-triggered acquisition: camera trigger modes, stage
 * axis flags and Z-motion modes. ITriggeredImagingSensor adds trigger configuration and
 * multi-frame capture to IImagingSensor. ITriggeredStage, which is independent of it, arms X
 * motion triggers and sets up Z moves.
 */
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using System;

namespace Dralaren.Acquisition
{
    /// <summary>
    /// Explicit values put Unmounted, Unsupported and Unknown below zero, so a value &gt;= 0 test
    /// separates them from the other three; default(TrinocPosition) is ViewOnly.
    /// </summary>
    public enum TrinocPosition
    {
        Unmounted = -3,
        Unsupported = -2,
        Unknown = -1,
        ViewOnly = 0,
        Shared = 1,
        CameraOnly = 2
    }

    /// <summary>
    /// eFromCurrentBand follows -1 implicitly and so equals 0, which also makes it the default
    /// value.
    /// </summary>
    public enum MaxExposureType
    {
        eFromCamera = -1,
        eFromCurrentBand
    }

    public enum SnapOrStreamStyle
    {
        ESnapshot = 0,
        ERgbStream,
        EMonoStream,
        ESetupStream,
        ECompositeStream,
        EUncompensatedMonoStream
    }

    /// <summary>
    /// Bit flags combine with |: XYZ is 1 | 2 | 4 = 7 and X | Z is 5; None is 0, so a default value
    /// means no axes.
    /// </summary>
    [Flags]
    public enum MotionAxes
    {
        None = 0,
        X = 1,
        Y = 2,
        Z = 4,
        XYZ = X | Y | Z
    }

    public enum TriggerInType
    {
        Internal,
        StartAcquisition,
        SyncExposure,
        Software,
        Hardware,
        FreeRun,
        Edge,
        OneStepStaged,
        SlowSoftware
    }

    public enum TriggerOutType
    {
        GlobalExpose,
        TrigEnableReady,
        LogicalLow,
        LogicalHigh,
        AutoOn,
        AlwaysOff,
        Custom,
        ReadoutStart,
        Exposure
    }

    public enum ZTriggeredMotionType
    {
        None,
        InterpolateFromPointsX,
        StepIncrement
    }

    public interface ITriggeredImagingSensor : IImagingSensor
    {
        float MaxTriggerInDelayMs { get; }
        float MaxTriggerOutDelayMs { get; }

        event Action<float> ExposureTimeChangedEvent;
        event Action RequestTriggerEvent;

        void ConfigureTriggerIn(TriggerInType type, float delayMs);
        void ConfigureTriggerOut(TriggerOutType type, float delayMs);
        void AcquireMultipleFrames(float expMs, CameraSettings settings, int frameCount);
        IntPtr GetNextFrame();
    }

    public interface ITriggeredStage
    {
        void WaitForMotionTriggerX(bool enableTrigger, int skipCount = 0);
        System.Collections.Generic.IEnumerable<double> GetCapturedXPositions();
        void SetXZInterpolationTable(System.Collections.Generic.IEnumerable<Pair<double, double>> xzPointsMicrons);
        void ConfigureZMotion(ZTriggeredMotionType motionType, float lookAheadMs, double incrementMicrons);
        void SetIncrementalZStep(double stepMicrons);
        /// <summary>
        /// waitFor accepts any combination of MotionAxes flags, such as X | Y.
        /// </summary>
        void SignalMotionCompleted(MotionAxes waitFor, double settleWithinMicrons);
    }
}
